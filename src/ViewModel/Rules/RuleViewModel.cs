/*
 * Wraps one rule for the rules dialog: its label, a checked flag and one question view model per
 * question. Property-selection questions receive the parameters that are available for their
 * target types. Other questions get a plain question view model. The question list is filled once
 * in the constructor and is exposed read-only.
 */
using Garriria.RevitPlugin.Model.Rules.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garriria.RevitPlugin.ViewModel.Rules
{
	internal class RuleViewModel : ViewModelBase
	{
		private bool isChecked;
		private string label;
		private ReadOnlyObservableCollection<IQuestionViewModel> roQuestions;
        private IRule rule;
		private ObservableCollection<IQuestionViewModel> questions = new ObservableCollection<IQuestionViewModel>();

		internal RuleViewModel(IRule rule, Dictionary<string,  List<Tuple<string, string>>> availableParameters)
		{
			label = rule.Label;
            this.rule = rule;
            SetQuestions(rule, availableParameters);
		}

		private void SetQuestions(IRule rule, Dictionary<string, List<Tuple<string, string>>> availableParameters)
		{
			rule.Questions.ForEach(x=> 
            {
                if (x.IsPropertySelection)
                {
                    // Joins the parameter dictionary on its keys with the question's target types
                    // and flattens the matching lists; a target type with no entry adds nothing,
                    // and a type listed twice adds its parameters twice.
                    var availableProps = availableParameters.Join(x.PropertySelectionTargetTypes, a => a.Key, b => b, (a, b) => a.Value).ToList().SelectMany(z => z).ToList();
                    questions.Add(new PropertyQuestionViewModel(x, availableProps));
                }
                else
                    questions.Add(new QuestionViewModel(x));
            });
		}

		public bool IsChecked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value)
					return;

				isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}

		public string Label
		{
			get
			{
				return label;
			}
		}

        public ReadOnlyObservableCollection<IQuestionViewModel> Questions
        {
            get
            {
                if (roQuestions == null)
                    roQuestions = new ReadOnlyObservableCollection<IQuestionViewModel>(questions);

                return roQuestions;
            }
        }

        public IRule Rule
        {
            get
            {
                return rule;
            }
        }
    }
}
