using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;

using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    /// <summary>
    /// Entity holding a rule
    /// </summary>
    public interface IRule
    {
        /// <summary>
        /// Gets or sets a value indicating that and on what kind of platform this rule can execute.
        /// </summary>
        /// <value>
        /// The target platform.
        /// </value>
        string TargetPlatform { get; set; }

        /// <summary>
        /// Gets or sets the target Revit categories. This rule will evaluate items in these categories
        /// </summary>
        /// <value>
        /// The target categories.
        /// </value>
        List<BuiltInCategory> TargetCategories { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        string Label { get; set; }

        /// <summary>
        /// Gets or sets the rule language so that the result labels can be translated.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        string Language { get; set; }

        /// <summary>
        /// Gets or sets the compiled rule.
        /// </summary>
        /// <value>
        /// The compiled rule.
        /// </value>
        Func<Element, IGarririaSystem, Dictionary<string, string>, Dictionary<string, string>, Tuple<bool, string>> CompiledRule { get; set; }

        /// <summary>
        /// Gets or sets the label for the rule result. Can be translated and used when configuring parameters.
        /// </summary>
        /// <value>
        /// The rule result.
        /// </value>
        string ResultLabel { get; set; }

        /// <summary>
        /// Gets or sets the questions that were loaded with this rule.
        /// </summary>
        /// <value>
        /// The questions.
        /// </value>
        List<IQuestion> Questions { get; set; }
    }
}
