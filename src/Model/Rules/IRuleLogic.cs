namespace Garriria.RevitPlugin.Model.Rules
{
    using System.Collections.Generic;
    using System.Threading;

    using Autodesk.Revit.DB;

    using Garriria.RevitPlugin.Model.Rules.Configuration;
    using Garriria.RevitPlugin.Model.Rules.Parser;

    /// <summary>
    /// Fetches and evaluates the rules for a document.
    /// </summary>
    public interface IRuleLogic
    {
        /// <summary>
        /// Fetches the active rules for the current document.
        /// </summary>
        /// <param name="doc">The current document.</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a list of rules, holding all the ruledefinitions where tagets are supported in this source.</returns>
        IList<IRule> FetchActiveRules(Document doc, CancellationToken cancellationToken);

        /// <summary>
        /// Runs the rules for the supplied list of rules.
        /// </summary>
        /// <param name="doc">The current document.</param>
        /// <param name="rules">List of rules to be executed</param>
        /// <param name="questionAnswers">Dictionary of question codes and given answer </param>
        /// <param name="parameterSelections">Dictionary of parameter codes and list of column indexes that should be used to evaluate a rule question </param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a list of rule evaluation results, holding all the positively evaluated rule targets.</returns>
        IList<IRuleEvaluationResult> RunRules(Document doc, List<IRule> rules, Dictionary<string, string> questionAnswers, Dictionary<string, string> parameterSelections, CancellationToken cancellationToken);
    }
}
