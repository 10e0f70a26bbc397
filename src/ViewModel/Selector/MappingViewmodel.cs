/*
 * Builds one ClassificationSelectorViewModel per available classification, pre-filled from saved
 * settings by matching PimPropertyKey to ClassificationCodePim. Every view model is registered
 * with a shared governance object, and each one calls governance.Validate with itself through its
 * callback. Saved target keys that name no current target are then cleared, and one final
 * validation runs over the whole set.
 */
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using System.Collections.Generic;
using System.Linq;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    internal class MappingViewmodel : Observable
    {
        ClassificationSelectionGovernance governance = new ClassificationSelectionGovernance();

        List<ClassificationTarget> possibleTargets = null!;
        List<ClassificationSelectorViewModel> viewmodels = new List<ClassificationSelectorViewModel>();

        public MappingViewmodel(List<ClassificationTarget> targets, List<AvailableClassification> availableClassifications, GarririaMainSettingsV2 settings)
        {
            this.possibleTargets = targets.ToList();

            // A left join: a classification with no saved selection gets a null target code and an
            // inactive flag. If several saved selections share a code, that classification
            // produces one view model per match.
            this.viewmodels = (from classification in availableClassifications
                                join saved in settings.ClassificationSelections on classification.PimPropertyKey equals saved.ClassificationCodePim into savedMatches
                                from selection in savedMatches.DefaultIfEmpty()
                                select new ClassificationSelectorViewModel(classification.PimLabel, classification.PimPropertyKey, classification.PimValue, selection?.TargetPropertyCode, (selection?.IsActiveForMapping == true), y =>
                                {
                                    governance.Validate(y);
                                })).ToList();
            viewmodels.ForEach(governance.AddViewmodel);

            (from z in viewmodels
             where !string.IsNullOrEmpty(z.TargetPropertyKey)
             join target in targets on z.TargetPropertyKey equals target.Target into matches
             from match in matches.DefaultIfEmpty()
             where match == null
             select z).Select(z =>
             {
                 // Runs only for view models whose key matches no entry in targets; for example, a
                 // saved key "X" with no target named "X" becomes empty. The trailing ToList
                 // forces this lazy query to run.
                 z.TargetPropertyKey = string.Empty;
                 return z;
             }).ToList();

            // Runs after every view model is registered and stale keys are cleared, so validation
            // sees the final state.
            governance.Validate(null);
        }

        public List<ClassificationTarget> Targets => possibleTargets;

        public List<ClassificationSelectorViewModel> Viewmodels => viewmodels;
    }

}
