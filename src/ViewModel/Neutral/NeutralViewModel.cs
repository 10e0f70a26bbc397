/*
 * Converts every stored Garriria element type in the active document and reports progress to a
 * dialog. The constructor queues the work on the external event manager at once. The queued action
 * runs inside Revit, updates all types in one transaction and posts message and percentage changes
 * through the SynchronizationContext captured at construction. A background task waits for the
 * action's Completed signal and then posts the close request on that same context.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Utils.ExtStorage;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Garriria.RevitPlugin.ViewModel.Neutral
{
	/// <summary>
	/// Drives the progress dialog that converts the stored Garriria types of the active document.
	/// The neutral flag selects the direction.
	/// </summary>
	internal class NeutralViewModel : ViewModelBase
	{
		private string message;
		private double percentage;

		public NeutralViewModel(bool neutral = false)
		{
			ProcessNeutral(neutral);
		}

		public string Message
		{
			get
			{
				return this.message;
			}
			set
			{
				// An equal value returns early, so no changing or changed notifications are raised
				// for it.
				if (string.Equals(this.message, value))
				{
					return;
				}
				OnPropertyChanging(() => Message);
				this.message = value;
				OnPropertyChanged(() => Message);
			}
		}

		public double Percentage
		{
			get
			{
				return this.percentage;
			}
			set
			{
				if (this.percentage == value)
				{
					return;
				}
				OnPropertyChanging(() => this.Percentage);
				this.percentage = value;
				OnPropertyChanged(() => this.Percentage);
			}
		}

		private void ProcessNeutral(bool neutral)
        {
			// Captured here because the queued action and the waiting task run off the UI thread
			// and post their property changes through it, so the constructor needs a current
			// SynchronizationContext.
			SynchronizationContext context = SynchronizationContext.Current;
			IExternalEventManager manager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
			IGarririaSystemToTargetElementType elementTypeFetcher = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>();
			IFourFlyingInterface fourFlyingInterface = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>();
			IGarririaSystemAndMaterialJsonSerializer deserialiser = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();

			QueueItemAction action = new QueueItemAction {
				ActionToExecute = delegate (UIApplication app) {
					var document = app.ActiveUIDocument.Document;
					context.Post(X => this.Message = "Searching for Garriria Types", null);
					var elements = elementTypeFetcher.FetchAllGarririaElementTypes(document);
					context.Post(X => this.Message = string.Format("Found {0} GarririaTypes", elements.Count()), null);
					var availLods = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs();
					var elementsWithStorage = elements.Where(X => X.IsExtended<GarririaElementStorage>());
					var elementsWithStorageCount = elementsWithStorage.Count();
					context.Post(X => this.Message = string.Format("Found {0} GarririaTypes with back store", elementsWithStorageCount), null);
					int counter = 0;
					// All type updates share one transaction, which is committed only after the
					// loop has processed every stored type.
					using (var transaction = new Transaction(document, "Updating Types"))
                    {
						transaction.Start();
						foreach (var element in elementsWithStorage)
						{
							var store = element.Extend<GarririaElementStorage>();
							var storedSystem = deserialiser.DeserializeToSystem(store.JsonObject, CancellationToken.None);
							Model.Types.ParameterLogic.ProcessNeutral(storedSystem, store.CurrentLOD, element, document, neutral);
							counter++;
							// Example: the 3rd of 8 stored types gives 3 / 8 × 100 = 37.5, which
							// Math.Round turns into 38.
							context.Post(X => this.Percentage = Math.Round(((double)counter / elementsWithStorageCount) * 100, 0), null);
						}
						transaction.Commit();
					}
					context.Post(X => this.Percentage = 100.0, null);
					context.Post(X => this.Message = "Completed", null);
				}
			};
			manager.EnqueueItem(action);
			Task.Factory.StartNew(() =>
			{
				// Blocks a thread-pool thread rather than the UI thread until the queued action
				// signals completion.
				action.Completed.WaitOne();
				context.Post(X => this.OnCloseRequested(), null);
			});
		}
	}
}
