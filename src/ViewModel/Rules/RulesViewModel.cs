/*
 * Lists rules as checkable items and checks that every question of each ticked rule has an answer.
 * It then runs the ticked rules against the document. The parameterless constructor fills the list
 * with fixed sample rules and no parameters; the other stores the UI document and builds one
 * RuleViewModel per rule. Execution gathers answers and property targets and passes the fully
 * answered rules to IRuleLogic.RunRules. It keeps the results in Result and then closes the
 * dialog.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Model.Rules;
using Garriria.RevitPlugin.Model.Rules.Configuration;
using Garriria.RevitPlugin.Model.Rules.Parser;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel.Rules
{
    internal class RulesViewModel : ViewModelBase
    {
        private ICommand commandCancel;
        private ICommand commandExecute;
        private UIDocument uiDocument;
        private int rulesCount;
        private ReadOnlyObservableCollection<RuleViewModel> roRules;
        private ObservableCollection<RuleViewModel> rules = new ObservableCollection<RuleViewModel>();

        public RulesViewModel()
		{
            // Both sample questions share one option list, and both sample rules share one
            // question list.
            var optionList = new List<IOption>() {
                new Option() { Code = "1", Label = "Option1" },
                new Option() { Code = "2", Label = "Option2" }
            };
           
            var questions = new List<IQuestion>() {
                new Question() {Code = "1", Label ="Question1", Options = optionList },
                new Question() {Code = "2", Label ="Question2", Options = optionList }
            };

            var ruleList = new List<IRule>()
            {
                new Rule() { Label="Rule1",  Questions = questions},
                new Rule() { Label="Rule2",  Questions = questions}
            };

            SetRules(ruleList, new Dictionary<string, List<Tuple<string, string>>>());
        }

		public RulesViewModel(UIDocument uiDocument, List<IRule> ruleSet, Dictionary<string, List<Tuple<string,string>>> availableParameters) : base("Garriria")
        {
            this.uiDocument = uiDocument;
            // RulesCount starts as the number of rules passed in; its setter can change it later
            // without touching the rules collection.
            rulesCount = ruleSet.Count();
			SetRules(ruleSet, availableParameters);
		}

        private void SetRules(List<IRule> ruleList, Dictionary<string, List<Tuple<string, string>>> availableParameters)
        {
            ruleList.ForEach(x =>
            {
                rules.Add(new RuleViewModel(x, availableParameters));
            });
        }

        public ReadOnlyObservableCollection<RuleViewModel> Rules
        {
            get
            {
                if (roRules == null)
                    roRules = new ReadOnlyObservableCollection<RuleViewModel>(rules);

                return roRules;
            }
        }

        public int RulesCount
        {
            get
            { return rulesCount; }
            set
            {
                if (value == rulesCount)
                    return;

                rulesCount = value;
                OnPropertyChanged("RulesCount");
            }
        }

        internal IList<IRuleEvaluationResult> Result { get; set; }

        internal UIDocument Document
        {
            get { return this.uiDocument; }
        }

        public ICommand CommandCancel
        {
            get
            {
                if (commandCancel == null)
                    commandCancel = new RelayCommand((object X) =>
                    {
                        // Cancel only closes through the base CommandClose and does not set
                        // Result.
                        CommandClose.Execute(null);
                    },
                    (object X) => { return true; });

                return commandCancel;
            }
        }

        public ICommand CommandExecute
        {
            get
            {
                if (commandExecute == null)
                    commandExecute = new RelayCommand((object x) =>
                    {
                        ExecuteRules(x);
                    },
                    (object x) => { return CanExecuteRules(x); });

                return commandExecute;
            }
        }

        private bool CanExecuteRules(object x)
        {
            // Enabled only when at least one rule is ticked and every question of every ticked
            // rule reports HasSelection; a ticked rule without questions passes.
            if (Rules.Any(r => r.IsChecked))
            {
                foreach (var rule in rules.Where(y => y.IsChecked))
                {
                    if (rule.Questions.Any())
                    {
                        foreach (var question in rule.Questions)
                        {
                            if (!question.HasSelection)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private void ExecuteRules(object x)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Holds the IRule objects of ticked rules; later lookups match them back by Label, so
            // rules sharing a label all resolve to the first one.
            var ruleset = Rules.Where(rule => rule.IsChecked == true)
                .Select((r) => r.Rule)
                .ToList();

            // Answers and target properties are collected from all checked rules into single maps
            // keyed by question code; rules that share a question share its entry.
            var answers = new Dictionary<string, string>();
            var targetProps = new Dictionary<string, string>();

            var log = ServiceLocator.Instance.Resolve<ILogger>();

            try
            {
                var newRuleset = new List<IRule>();
                foreach (var rule in rules.Where(z => z.IsChecked == true))
                {
                    if (rule.Questions != null && rule.Questions.Count() > 0)
                    {
                        bool okToAdd = true;
                        // Choice questions record the chosen option code, or null when none is
                        // chosen, and in that case mark the rule as incomplete.
                        rule.Questions.OfType<QuestionViewModel>().ToList().ForEach(q =>
                        {
                            answers[q.Question.Code] = q.SelectedOption?.Option.Code;

                            if (q.SelectedOption == null)
                            {
                                okToAdd = false;
                            }
                        });

                        rule.Questions.OfType<PropertyQuestionViewModel>().ToList().ForEach(q =>
                        {
                            // Property questions record the Id of the chosen target as a string
                            // under the question code.
                            targetProps[q.Question.Code] = q.SelectedPropertyTarget.Id.ToString();

                            if (q.SelectedPropertyTarget == null)
                            {
                                okToAdd = false;
                            }
                        });
                        // A rule with an unanswered question is left out of the run, but the
                        // answers it recorded stay in the shared maps used by the other rules.
                        if(okToAdd)
                            newRuleset.Add(ruleset.FirstOrDefault(z => z.Label == rule.Label));
                    }
                    else
                    {
                        newRuleset.Add(ruleset.FirstOrDefault(z => z.Label == rule.Label));
                    }

                }
                // RunRules is called only when at least one rule remains; otherwise Result keeps
                // whatever value it held before.
                if (newRuleset.Count() > 0)
                {
                    IList<IRuleEvaluationResult> results = ServiceLocator.Instance.GetInstance<IRuleLogic>().
                    RunRules(uiDocument.Document, newRuleset, answers, targetProps, CancellationToken.None);
                    Result = results;
                }
            }
            catch (Exception ex)
            {
                // A failure while collecting answers or running rules is written to the console
                // and logged at Debug level, and the dialog still closes below.
                Console.WriteLine(ex.Message);
                log.Debug(ex.Message);
            }

            // The close request and the cursor reset run both after success and after a caught
            // failure.
            base.OnCloseRequested();
            Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
