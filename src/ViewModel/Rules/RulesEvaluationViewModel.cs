/*
 * Wraps each evaluation result in an EvaluationViewModel, in input order, all sharing the same
 * UIDocument, and exposes them read-only for binding.
 */
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Model.Rules.Parser;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garriria.RevitPlugin.ViewModel.Rules
{
    internal class RulesEvaluationViewModel : ViewModelBase
    {
        ObservableCollection<EvaluationViewModel> evaluations = new ObservableCollection<EvaluationViewModel>();
        ReadOnlyObservableCollection<EvaluationViewModel> roEvaluations = null!;
        internal RulesEvaluationViewModel(UIDocument uiDocument, IList<IRuleEvaluationResult> resultSet)
        {
            SetResult(uiDocument, resultSet);

        }

        private void SetResult(UIDocument uiDocument, IList<IRuleEvaluationResult> resultSet)
        {
            foreach (var r in resultSet)
            {
                evaluations.Add(new EvaluationViewModel(uiDocument, r));
            }

        }
        /// <summary>
        /// Created lazily and cached; a read-only view over the same collection that SetResult
        /// filled.
        /// </summary>
        public ReadOnlyObservableCollection<EvaluationViewModel> Evaluations => roEvaluations ?? (roEvaluations = new (evaluations));

    }

}
