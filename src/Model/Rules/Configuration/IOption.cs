namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    /// <summary>
    /// Entity holding an option of a question
    /// </summary>
    public interface IOption
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        string Label { get; set; }
    }
}
