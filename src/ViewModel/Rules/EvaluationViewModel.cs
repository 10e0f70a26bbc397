/*
 * Presents one rule evaluation result: the rule and result labels, how many elements the rule
 * evaluated positive and negative on, and a command that selects and zooms to the positive
 * elements. The constructor reads everything from the result once. Highlighting does not touch the
 * document during the click. It queues an action on the external event manager, and that action
 * later sets the selection and calls ShowElements.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.Model.Rules.Configuration;
using Garriria.RevitPlugin.Model.Rules.Parser;
using Garriria.RevitPlugin.MVVM;
using System.Collections.Generic;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel.Rules
{
    internal class EvaluationViewModel : ViewModelBase
    {
        UIDocument uiDocument;
        string rule;
        string result;
        int positiveCount;
        int negativeCount;
        ICommand commandHighlight;
        List<ElementId> positiveElements;

        /// <summary>
        /// Set from the positive count alone, so elements where the rule evaluated positive are the
        /// ones this flag reports.
        /// </summary>
        bool hasFailedElements;

        internal EvaluationViewModel(UIDocument uiDocument, IRuleEvaluationResult evaluation)
        {
            this.uiDocument = uiDocument;
            rule = evaluation.Rule.Label;
            result = evaluation.Rule.ResultLabel;
            positiveCount = evaluation.RuleEvaluatedPositiveOnItems.Count;
            negativeCount = evaluation.RuleEvaluatedNegativeOnItems.Count;
            positiveElements = evaluation.RuleEvaluatedPositiveOnItems;
            hasFailedElements = positiveCount > 0;
        }

        public string Rule => rule;

        public string Result => result;

        public int PositiveCount => positiveCount;

        public int NegativeCount => negativeCount;

        public bool HasFailedElements
        {
            get => hasFailedElements;
            set
            {
                if (value == hasFailedElements)
                    return;

                hasFailedElements = value;
                OnPropertyChanged("HasFailedElements");
            }
        }

        /// <summary>
        /// Built on first read and cached; both delegates ignore the command parameter and pass
        /// null.
        /// </summary>
        public ICommand CommandHighlight => commandHighlight ?? (commandHighlight = new RelayCommand(
            x => {
                Highlight(null);
                 
            }, x => {
                return CanHighlight(null);
            }));
        /// <summary>
        /// The positive count is fixed at construction, so the enabled state never changes for this
        /// instance.
        /// </summary>
        private bool CanHighlight(object x)
        {
            if (positiveCount > 0)
                return true;

            return false;
        }
        /// <summary>
        /// The service locator is queried on each click, and the selection change waits until the
        /// queued item is executed.
        /// </summary>
        private void Highlight(object x)
        {
            var eventManager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
            var queueItem = new QueueItemAction() { ActionToExecute = (Autodesk.Revit.UI.UIApplication app) =>
            {
                uiDocument.Selection.SetElementIds(this.positiveElements);
                uiDocument.ShowElements(this.positiveElements); 
            } };
            eventManager.EnqueueItem(queueItem);
        }
    }
}
