/*
 * Works out which LOD changes a dialog should offer for one target LOD, and queues the chosen
 * change to run against the Revit document. Initialise reads the current LOD of each stored
 * Garriria element type and the document's main settings. It sets the flags that the Show
 * properties and the commands' CanExecute checks read. Each command's action wraps its LodLogic
 * call in a QueueItemAction, hands it to the external event manager so it runs later inside Revit,
 * then asks the view to close. ExecuteSelection runs whichever of the change-all and raise-lower
 * commands are currently enabled.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.LOD;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Utils;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel.Lod
{
	internal class LodActionViewModel : ViewModelBase
	{
		private RelayCommand commandChangeStandardLOD;
		private RelayCommand commandChangeAllToNewLod;
		private RelayCommand commandRaiseLowerLodToNewLod;
		private RelayCommand commandExecuteSelection;
		/// <summary>
		/// Set by Initialise when some stored element type has a LOD above the target, and
		/// hasElementsWithLowerLod when one lies below; both stay false when no type has stored
		/// data.
		/// </summary>
		private bool hasElementsWithHigherLod;
		private bool hasElementsWithLowerLod;
		private ILOD targetLod;
		/// <summary>
		/// True when no main settings exist or their LOD differs from the target, so the standard
		/// is not offered as a change to the value it already holds.
		/// </summary>
		private bool? canChangeStandardLod;
		private bool changeAllIsChecked;
		private bool increaseElementsIsChecked;

		public LodActionViewModel(ILOD lod)
		{
			this.targetLod = lod;	
		}

		/// <summary>
		/// Must run before the commands are used. Until then canChangeStandardLod is null and
		/// changing the standard LOD stays disabled.
		/// </summary>
		public void Initialise(Document doc)
		{
			var types = new List<ElementType>(ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>().FetchAllGarririaElementTypes(doc));
			var log = ServiceLocator.Instance.Resolve<ILogger>();
			// Only element types that carry GarririaElementStorage count, and their CurrentLOD
			// values are reduced to distinct numbers before the minimum and maximum are taken.
			var lods = types.Where(X => X.IsExtended<GarririaElementStorage>()).Select(X => X.Extend<GarririaElementStorage>()).Select(X => X.CurrentLOD).Distinct();
			var mainSettings = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc);
			// With no main settings stored in the document there is no standard to compare
			// against, so changing it is allowed.
			if(mainSettings == null)
            {
				canChangeStandardLod = true;
			}
            else
            {
				canChangeStandardLod = (mainSettings.LOD != targetLod.LodNumber);
			}
			Trace.TraceInformation("Updating LOD vm");
			log.Information("Updating LOD vm");
			// With no stored LODs both flags keep their current values, which are false on a new
			// instance, so ShouldShowForm is false.
			if (lods.Count() == 0)
				return;

			var minLodNumber = lods.Min();
			var maxLodNumber = lods.Max();
			// Example: stored LODs {100, 300} with target 200 give max 300 > 200 and min 100 <
			// 200, so both flags are true and ShowChangeBoth applies; {300} alone sets only the
			// higher flag, so ShowChangeAll applies.
			hasElementsWithHigherLod = maxLodNumber > targetLod.LodNumber;
			hasElementsWithLowerLod = minLodNumber < targetLod.LodNumber;
		}
	
		public ILOD TargetLod
		{
			get
			{
				return targetLod;
			}
		}

		public bool ChangeAllIsChecked { get
		{ return changeAllIsChecked; }
			set
			{
				if (value == changeAllIsChecked)
					return;

				changeAllIsChecked = value;
				OnPropertyChanged("ChangeAllIsChecked");
			}
		}

         public bool IncreaseElementsIsChecked { get {
			 return increaseElementsIsChecked; }
			set
			{
				if (value == increaseElementsIsChecked) 
					return;

				increaseElementsIsChecked = value;
				OnPropertyChanged("IncreaseElementsIsChecked");
			}
		} 

        /// <summary>
        /// The three Show properties exclude one another: when both higher and lower elements exist
        /// only ShowChangeBoth is true, otherwise at most one of ShowChangeLower and ShowChangeAll
        /// is.
        /// </summary>
        public bool ShowChangeBoth {get { return hasElementsWithHigherLod && hasElementsWithLowerLod;} }

		public bool ShowChangeLower
		{
			get
			{
				return hasElementsWithLowerLod && !ShowChangeBoth;
			}
		}
		public bool ShowChangeAll
		{
			get
			{
				return hasElementsWithHigherLod && !ShowChangeBoth;
			}
		}

		/// <summary>
		/// False when every stored type already sits at the target LOD or no stored types were
		/// found.
		/// </summary>
		public bool ShouldShowForm
        {
			get { return ShowChangeBoth || ShowChangeLower || ShowChangeAll;  }
        }

		public ICommand CommandChangeStandardLod
		{
			get
			{
				// Commands are built on first access and cached, so every binding gets the same
				// instance.
				if (commandChangeStandardLOD == null)
					commandChangeStandardLOD = new RelayCommand((object X) =>
					{
						this.ChangeStandardLod(this.targetLod);
					},
					(object X) => { return this.CanChangeStandardLod(this.targetLod); });

				return commandChangeStandardLOD;
			}
		}

		private bool CanChangeStandardLod(ILOD targetLod) 
		{
			// Returns false until Initialise has run, and after that the value it computed.
			if (!canChangeStandardLod.HasValue)
				return false;
			return canChangeStandardLod.Value;
		}

		private void ChangeStandardLod(ILOD targetLod)
		{
			IExternalEventManager em = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
			QueueItemAction queueItemActionInstance = new QueueItemAction
			{
				ActionToExecute = delegate (UIApplication app)
				{
					// Runs later on Revit's side through the external event, with the target LOD
					// captured when the command ran.
					LodLogic.ChangeStandardLod(targetLod, app.ActiveUIDocument.Document);
				}
			};
			em.EnqueueItem(queueItemActionInstance);
			// The close is requested straight after queuing, without waiting for the queued change
			// to finish.
			this.OnCloseRequested();
		}
		public ICommand CommandChangeAllToNewLod
		{
			get
			{
				if (commandChangeAllToNewLod == null)
					commandChangeAllToNewLod = new RelayCommand((object X) =>
					{
						this.ChangeAllToLod(this.targetLod);
					},
					(object X) => {
						// Enabled when only higher-LOD elements exist, or when both kinds exist
						// and the user ticked the change-all option.
						return (ShowChangeBoth && ChangeAllIsChecked) || ShowChangeAll;}
					); 

				return commandChangeAllToNewLod;
			}
		}
		private void ChangeAllToLod(ILOD targetLod)
		{
			IExternalEventManager em = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
			QueueItemAction queueItemActionInstance = new QueueItemAction
			{
				ActionToExecute = delegate (UIApplication app)
				{
					LodLogic.ChangeAllToLod(targetLod, app.ActiveUIDocument.Document);
				}
			};
			em.EnqueueItem(queueItemActionInstance);
			this.OnCloseRequested();
		}
		public ICommand CommandRaiseLowerLodToNewLod
		{
			get
			{
				if (commandRaiseLowerLodToNewLod == null)
					commandRaiseLowerLodToNewLod = new RelayCommand((object X) =>
						{
							this.RaiseLod(this.targetLod);
						},
						(object X) =>
						{
							// Enabled when only lower-LOD elements exist, or when both kinds exist
							// and the user ticked the increase option.
							return (ShowChangeBoth && IncreaseElementsIsChecked) || ShowChangeLower;
						}
					);

				return commandRaiseLowerLodToNewLod;
			}
		}
		private void RaiseLod(ILOD targetLod)
		{
			IExternalEventManager em = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
			QueueItemAction queueItemActionInstance = new QueueItemAction
			{
				ActionToExecute = delegate (UIApplication app)
				{
					LodLogic.UpgradeLowerLods(targetLod, app.ActiveUIDocument.Document);
				}
			};
			em.EnqueueItem(queueItemActionInstance);
			this.OnCloseRequested();
		}

		public ICommand CommandExecuteSelection
		{
			get
			{
				if (commandExecuteSelection == null)
					commandExecuteSelection = new RelayCommand((object x) =>
					{
						ExecuteSelection();
					},
					(object x) => { return CanExecuteSelection(); });

				return commandExecuteSelection;
			}
		}

		private bool CanExecuteSelection()
		{
			// When both kinds exist at least one option must be ticked; otherwise this returns
			// true, including when neither kind exists.
			if ((ShowChangeBoth && (changeAllIsChecked || increaseElementsIsChecked)) || !ShowChangeBoth)
				return true;

			return false;
		}

		private void ExecuteSelection()
		{
			// Each command checks its own CanExecute, so with both options ticked both changes are
			// queued, change-all first; if neither is enabled nothing is queued.
			if (CommandChangeAllToNewLod.CanExecute(null))
				CommandChangeAllToNewLod.Execute(null);
			if(CommandRaiseLowerLodToNewLod.CanExecute(null))
				CommandRaiseLowerLodToNewLod.Execute(null);
		}



	}
}
