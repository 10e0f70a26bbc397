using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Configuration;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    /// <summary>
    /// Shown after a system is downloaded: maps the system's classification values onto text
    /// parameters of the target types, then creates a new type for the system or writes the values
    /// to an existing one. The chosen mapping is saved in the document for the next download.
    /// </summary>
    internal class DownloadMappingViewModel : ViewModelBase
    {
        private readonly IGarririaSystem system;
        private readonly MappingViewmodel mapping;
        private readonly GarririaMainSettingsV2 settings;
        private ICommand? commandNewType;
        private ICommand? commandLinkType;
        private ICommand? commandCancel;

        public DownloadMappingViewModel(IGarririaSystem system, List<ClassificationTarget> targets) : base("Garriria")
        {
            this.system = system;
            var lang = Settings.Default.Language;
            var codes = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>().GetClassificationCodes().ToList();
            // Only the classification properties in the current language are offered, one row per
            // code.
            var available = system.Properties
                .Where(X => codes.Contains(X.Code))
                .Where(X => string.Equals(X.Lang, lang, StringComparison.OrdinalIgnoreCase))
                .Select(X => new AvailableClassification() { PimPropertyKey = X.Code, PimLabel = X.Label, PimValue = X.Value })
                .ToList();

            // The saved selections are read on Revit's thread; a document without them gives the
            // defaults, and a null selection list counts as none.
            settings = RunInRevit(app => ReadSettings(app.ActiveUIDocument.Document));
            settings.ClassificationSelections ??= new List<ClassificationSelection>();
            mapping = new MappingViewmodel(targets, available, settings);
        }

        public string SystemCode => system.Code;

        public MappingViewmodel Mapping => mapping;

        #region new type
        /// <summary>
        /// Asks a name (the system's name suggested, names used in the category refused), then
        /// duplicates the category's target type under it and links the system at the document's
        /// standard LOD.
        /// </summary>
        public ICommand CommandNewType => commandNewType ?? (commandNewType = new RelayCommand(X =>
        {
            var types = RunInRevit(app => CategoryTypes(app.ActiveUIDocument.Document));
            ServiceLocator.Instance.Resolve<IWindowController>().ShowWindow(new NewTypeViewmodel(SystemName(), types, name => CreateType(name)));
        }, X => CanMap()));

        private void CreateType(string name)
        {
            Execute(app =>
            {
                var doc = app.ActiveUIDocument.Document;
                var lodNumber = (ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc) ?? new GarririaMainSettings()).LOD;
                var lod = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().FirstOrDefault(X => X.LodNumber == lodNumber);
                using (var transaction = new Transaction(doc, "Garriria new type"))
                {
                    transaction.Start();
                    var newType = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>().FetchTargettedElementType(system, doc).Duplicate(name);
                    system.LinkGarririaSystemToRevitTypeAndReturnTypeId(newType.Id.IntegerValue, lod, doc);
                    WriteMappedValues(newType);
                    StoreSelections(doc);
                    transaction.Commit();
                }
            }, Resources.Languages.Resources.CreateSuccess);
        }
        #endregion

        #region link type
        /// <summary>
        /// Lets the user pick a type of the system's category and writes the mapped values to it.
        /// </summary>
        public ICommand CommandLinkType => commandLinkType ?? (commandLinkType = new RelayCommand(X =>
        {
            var types = RunInRevit(app => CategoryTypes(app.ActiveUIDocument.Document));
            ServiceLocator.Instance.Resolve<IWindowController>().ShowWindow(new LinkTypeViewModel(types, type => LinkType(type.Id)));
        }, X => CanMap()));

        private void LinkType(ElementId typeId)
        {
            Execute(app =>
            {
                var doc = app.ActiveUIDocument.Document;
                using (var transaction = new Transaction(doc, "Garriria link type"))
                {
                    transaction.Start();
                    WriteMappedValues((ElementType)doc.GetElement(typeId));
                    StoreSelections(doc);
                    transaction.Commit();
                }
            }, Resources.Languages.Resources.LinkSuccess);
        }
        #endregion

        public ICommand CommandCancel => commandCancel ?? (commandCancel = new RelayCommand(X => OnCloseRequested(), X => true));

        /// <summary>
        /// Two active rows writing to the same target are flagged by the governance and block both
        /// actions.
        /// </summary>
        private bool CanMap()
        {
            return !mapping.Viewmodels.Any(X => X.HasErrors);
        }

        /// <summary>
        /// Runs the Revit work, then tells the user and closes; a failure is shown and the window
        /// stays open.
        /// </summary>
        private void Execute(Action<UIApplication> work, string successMessage)
        {
            try
            {
                RunInRevit<object>(app =>
                {
                    work(app);
                    return null;
                });
            }
            catch (Exception e)
            {
                ShowError(e);
                return;
            }
            ServiceLocator.Instance.Resolve<IWindowController>().ShowWindow(new NotificationViewModel(successMessage));
            OnCloseRequested();
        }

        private static void ShowError(Exception e)
        {
            ServiceLocator.Instance.Resolve<ILogger>().Error(e, "Mapping the downloaded system failed");
            MessageBox.Show(e.Message, Resources.Languages.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Queues the work on Revit's thread and waits for it; called from the window's thread,
        /// never from Revit's.
        /// </summary>
        private static T RunInRevit<T>(Func<UIApplication, T> work)
        {
            var item = new QueueItemFunction<T>() { FunctionToExecute = work };
            ServiceLocator.Instance.GetInstance<IExternalEventManager>().EnqueueItem(item);
            item.Completed.WaitOne(Timeout.Infinite);
            item.ReThrowIfNeeded();
            return item.Result;
        }

        private static GarririaMainSettingsV2 ReadSettings(Document doc)
        {
            var store = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettingsV2Store>>().GetEntity(doc);
            if (string.IsNullOrEmpty(store?.Data))
            {
                return new GarririaMainSettingsV2();
            }
            return JsonConvert.DeserializeObject<GarririaMainSettingsV2>(store.Data);
        }

        /// <summary>
        /// The rows shown replace their saved selections; saved selections for classifications
        /// this system lacks are kept.
        /// </summary>
        private void StoreSelections(Document doc)
        {
            var shown = mapping.Viewmodels.Select(X => new ClassificationSelection()
            {
                ClassificationCodePim = X.ClassificationCode,
                IsActiveForMapping = X.IsEnabled,
                TargetPropertyCode = X.TargetPropertyKey
            }).ToList();
            settings.ClassificationSelections = settings.ClassificationSelections
                .Where(X => !shown.Any(Y => Y.ClassificationCodePim == X.ClassificationCodePim))
                .Concat(shown)
                .ToList();
            ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettingsV2Store>>()
                .SetEntity(new GarririaMainSettingsV2Store() { Data = JsonConvert.SerializeObject(settings) }, doc);
        }

        /// <summary>
        /// Writes each active row's value to the type's parameter with the row's target id.
        /// </summary>
        private void WriteMappedValues(ElementType type)
        {
            foreach (var row in mapping.Viewmodels.Where(X => X.IsEnabled && !string.IsNullOrEmpty(X.TargetPropertyKey)))
            {
                type.Parameters.Cast<Parameter>()
                    .FirstOrDefault(X => string.Equals(X.GetTypeId().TypeId, row.TargetPropertyKey))
                    ?.Set(row.ClassificationValue);
            }
        }

        private List<ElementType> CategoryTypes(Document doc)
        {
            var category = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>().TranslateCategory(system);
            return new FilteredElementCollector(doc).OfCategory(category).WhereElementIsElementType().OfType<ElementType>().ToList();
        }

        /// <summary>
        /// The system's name in the current language, or its code when it has none.
        /// </summary>
        private string SystemName()
        {
            return system.Properties.FirstOrDefault(X => X.Code == FLAttribute.PIBNAME.ToString()
                && string.Equals(X.Lang, Settings.Default.Language, StringComparison.OrdinalIgnoreCase))?.Value ?? system.Code;
        }
    }
}
