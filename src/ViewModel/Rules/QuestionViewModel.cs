/*
 * Holds two view models for a rules question. PropertyQuestionViewModel lets the user pick a
 * property from name/id pairs. QuestionViewModel offers a fixed list of options. QuestionViewModel
 * throws ArgumentException for property-selection questions, so callers choose the class from
 * IQuestion.IsPropertySelection. Both expose matching Label, IsPropertyTarget, Question and
 * HasSelection members.
 */
using Garriria.RevitPlugin.Model.Rules.Configuration;
using Garriria.RevitPlugin.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garriria.RevitPlugin.ViewModel.Rules
{
    internal class PropertyQuestionViewModel : ViewModelBase, IQuestionViewModel
    {
        string label;
        IQuestion question;
        TargetProperty selectedPropertyTarget = null!;

        List<TargetProperty> targets = new List<TargetProperty>();
        ReadOnlyObservableCollection<OptionViewModel> roOptions = null!;

        internal PropertyQuestionViewModel(IQuestion question, List<System.Tuple<string,string>> availableParameters)
        {
            this.question = question;
            this.label = question.Label;
            
            // Each pair becomes one target, with Item1 as Property and Item2 as Id; for example
            // ("Width","42") gives Property "Width" and Id "42".
            this.targets = availableParameters.Select(x => new TargetProperty() { Property = x.Item1, Id = x.Item2 }).ToList();
           
        }

        public string Label => label;

        public bool IsPropertyTarget => question.IsPropertySelection;

        /// <summary>
        /// The setter raises no change notification, so bindings on HasSelection are not refreshed
        /// when a target is picked.
        /// </summary>
        public TargetProperty SelectedPropertyTarget
        {
            get => selectedPropertyTarget;
            set
            {
                selectedPropertyTarget = value;
            }
        }
        public List<TargetProperty> TargetProperties => targets; 
        public IQuestion Question => question;
        /// <summary>
        /// False until a target has been assigned.
        /// </summary>
        public bool HasSelection => this.selectedPropertyTarget != null;

        public class TargetProperty
        {
            public string Property { get; set; }
            public string Id { get; set; }
        }
    }

    internal class QuestionViewModel : ViewModelBase, IQuestionViewModel
    {
        string label;
        IQuestion question;
        ObservableCollection<OptionViewModel> options = new ObservableCollection<OptionViewModel>();
        OptionViewModel selectedOption = null!;
        ReadOnlyObservableCollection<OptionViewModel> roOptions = null!;

        internal QuestionViewModel(IQuestion question)
        {
            this.question = question;
            this.label = question.Label;
            
            if (!this.question.IsPropertySelection)
                SetOptions(question);
            else
                throw new System.ArgumentException("Should use PropertyQuestionViewModel");
        }

        /// <summary>
        /// The default is found by comparing each Option.Code with DefaultOption. If no code
        /// matches, selectedOption stays null and HasSelection is false. The field is set directly,
        /// so no notification is raised during construction.
        /// </summary>
        private void SetOptions(IQuestion question)
        {
            question.Options.ForEach(x => options.Add(new OptionViewModel(x)));
            if (question.DefaultOption != null)
                selectedOption = options.FirstOrDefault(x => x.Option.Code == question.DefaultOption)!;
        }


        public string Label => label;

        public bool IsPropertyTarget => question.IsPropertySelection;

        public OptionViewModel SelectedOption
        {
            get => selectedOption;
            set
            {
                if (selectedOption == value)
                    return;

                selectedOption = value;
                OnPropertyChanged("SelectedOption");
            }
        }

        /// <summary>
        /// Created on first read and cached; as a wrapper over options, it shows any later changes
        /// to that collection.
        /// </summary>
        public ReadOnlyObservableCollection<OptionViewModel> Options => roOptions ?? (roOptions = new ReadOnlyObservableCollection<OptionViewModel>(options));

        public IQuestion Question => question;

        public bool HasSelection => selectedOption != null;
    }
}
