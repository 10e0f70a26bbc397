namespace Garriria.RevitPlugin.Model.Rules.Parser
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;

    using Garriria.RevitPlugin.Model.Rules.Configuration;

    /// <summary>
    /// Entity containing the result of a rule evaluation
    /// </summary>
    public interface IRuleEvaluationResult
    {
        /// <summary>
        /// Gets or sets the rule that was executed
        /// </summary>
        IRule Rule { get; set; }

        /// <summary>
        /// Gets or sets the evaluation result, which is a list of element ids on which the rule evaluated positively.
        /// </summary>
        List<ElementId> RuleEvaluatedPositiveOnItems { get; set; }

        /// <summary>
        /// Gets or sets the evaluation result, which is a list of element ids on which the rule evaluated negatively.
        /// </summary>
        List<ElementId> RuleEvaluatedNegativeOnItems { get; set; }
    }

}
