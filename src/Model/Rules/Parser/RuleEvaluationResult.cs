/*
 * Records which element ids one rule evaluated positive and negative on. The constructor creates
 * both lists empty, not null, so callers can add to them right away.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model.Rules.Configuration;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model.Rules.Parser
{
	[ConcreteOf(typeof(IRuleEvaluationResult))]
	public class RuleEvaluationResult : IRuleEvaluationResult
	{
		public IRule Rule { get; set; }
		public List<ElementId> RuleEvaluatedPositiveOnItems { get; set; }
		public List<ElementId> RuleEvaluatedNegativeOnItems { get; set; }

		public RuleEvaluationResult()
		{
			RuleEvaluatedNegativeOnItems = new List<ElementId>();
			RuleEvaluatedPositiveOnItems = new List<ElementId>();
		}
	}
}
