namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    using System.Collections.Generic;

    /// <summary>
    /// Entity holding a collection of rules
    /// </summary>
    public interface IRuleSet
    {
        /// <summary>
        /// Gets or sets the rules.
        /// </summary>
        List<IRule> Rules { get; set; }
    }
}
