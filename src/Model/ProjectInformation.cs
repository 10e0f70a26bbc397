namespace Garriria.RevitPlugin.Model
{
    /// <summary>
    /// The project's details sent with a system request to the catalogue.
    /// </summary>
    public class ProjectInformation
    {
        public string ClientId { get; set; }
        public string Address { get; set; }
        public string Author { get; set; }
        public string BuildingName { get; set; }
        public string ClientName { get; set; }
        public string IssueDate { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string OrganizationDescription { get; set; }
        public string OrganizationName { get; set; }
        public string Status { get; set; }
        public string BuildingType { get; set; }
    }
}
