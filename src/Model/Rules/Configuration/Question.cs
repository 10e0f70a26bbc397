/*
 * Plain data holder for a question that a rule asks, with its selectable answer options; the
 * ConcreteOf attribute ties it to IQuestion.
 */
using Garriria.RevitPlugin.MVVM;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    [ConcreteOf(typeof(IQuestion))]
    public class Question : IQuestion
    {
        public string Code { get; set; }
        public string Label { get; set; }
        public List<IOption> Options { get; set; }
        public string DefaultOption { get; set; }
        public bool IsPropertySelection { get; set; }
        public List<string> PropertySelectionTargetTypes { get; set; }
    }
}
