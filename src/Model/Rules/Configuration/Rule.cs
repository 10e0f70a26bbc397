using Autodesk.Revit.DB;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using System;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    /// <summary>
    /// Represent a rule.
    /// </summary>
    [ConcreteOf(typeof(IRule))]
    internal class Rule : IRule
    {
        /// <summary>
        /// TargetPlatform, Language and the labels are plain data filled by JSON deserialization.
        /// </summary>
        public string TargetPlatform { get; set; }
        /// <summary>
        /// Gets or sets the applicable targets categories.
        /// </summary>
        public List<BuiltInCategory> TargetCategories { get; set; }

        /// <summary>
        /// Gets or sets the language for the <inheritdoc cref="Label"/> and <inheritdoc cref="ResultLabel"/>.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the human language rule definition. 
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the human language definition of the result.
        /// </summary>
        public string ResultLabel { get; set; }

        /// <summary>
        /// Gets or sets the questions asked by this rule.
        /// </summary>
        public List<IQuestion> Questions { get; set; }

        /// <summary>
        /// Gets or sets the rule compiled by the rules parser.
        /// </summary>
        public Func<Element, IGarririaSystem, Dictionary<string, string>, Dictionary<string, string>, Tuple<bool, string>> CompiledRule { get; set; }

    }
}
