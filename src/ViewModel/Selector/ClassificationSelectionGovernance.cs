/*
 * Flags mapping conflicts among registered classification selectors. Validate re-evaluates every
 * registered selector each time. It clears the error on disabled selectors and on those with a
 * null or empty target key. It sets the error on each enabled selector whose target key is shared
 * by at least one other enabled selector. Selectors join the set only through AddViewmodel.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    class ClassificationSelectionGovernance
    {
        List<ClassificationSelectorViewModel> viewmodels = new List<ClassificationSelectorViewModel>();
        public ClassificationSelectionGovernance()
        {
            viewmodels = new List<ClassificationSelectorViewModel>();
        }
        public void AddViewmodel(ClassificationSelectorViewModel model)
        {
            viewmodels.Add(model);
        }
        public void Validate(ClassificationSelectorViewModel requestor)
        {
            // selector is disabled - no errors possibly
            var disabledSelectors = viewmodels.Where(z=>!z.IsEnabled).ToList();

            // selector has no target set - no errors possibly
            var selectorsWithoutTarget = viewmodels.Except(disabledSelectors).Where(z => string.IsNullOrEmpty(z.TargetPropertyKey)).ToList();

            // selector has a target set
            var remainingSelectors = viewmodels.Except(disabledSelectors).Except(selectorsWithoutTarget).ToList();

            disabledSelectors.ForEach(z => z.SetError(false));
            selectorsWithoutTarget.ForEach(z => z.SetError(false));

            // Keys are compared with default string equality, so case matters. For enabled keys A,
            // A and B, the A group has two members and both get an error, while B is cleared.
            var groups = remainingSelectors.GroupBy(z => z.TargetPropertyKey).ToList();
            groups.ForEach(z =>
            {
                z.ToList().ForEach(y =>
                {
                    y.SetError(z.Count() > 1);
                });
            });
        }
    }
}
