namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    using System.Collections.Generic;

    /// <summary>
    /// Entity holding a question of a rule
    /// </summary>
    public interface IQuestion
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Gets or sets the default option.
        /// </summary>
        string DefaultOption { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this question is a property selection.
        /// </summary>
        bool IsPropertySelection { get; set; }

        /// <summary>
        /// Gets or sets the target types of the property selection.
        /// </summary>
        List<string> PropertySelectionTargetTypes { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        List<IOption> Options { get; set; }
    }
}
