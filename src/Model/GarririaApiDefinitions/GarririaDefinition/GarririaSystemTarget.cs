namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Numbering starts at 1, so a default value of 0 is no valid target.
    /// </summary>
    public enum GarririaSystemTarget
    {
        /// <summary>
        /// Reperesents a floor element
        /// </summary>
        Floor = 1,

        /// <summary>
        /// Reperesents a ceiling element
        /// </summary>
        Ceiling = 2,

        /// <summary>
        /// Reperesents a wall element
        /// </summary>
        Wall = 3
    }
}
