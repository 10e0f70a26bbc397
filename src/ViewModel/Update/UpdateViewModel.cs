/*
 * Drives a two-step update of Revit element types against systems downloaded from the FourFlying
 * service. The analyse command reads each type's stored GarririaElementStorage JSON and rebuilds
 * its current system. It then downloads the system with the same code and queues every type whose
 * download differs, posting messages and percentage through the caller's SynchronizationContext.
 * The update command passes the queue to the external event manager, which relinks each type in
 * one Revit transaction, and a background task waits for that run before publishing the updated
 * names. GoAnalyze must run before GoUpdate, as only it fills the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Resources.Languages;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;

namespace Garriria.RevitPlugin.ViewModel.Update;

internal class UpdateViewModel : ViewModelBase
{
    private bool resultVisible;

    private bool progressVisible;
    private bool secondProgressVisible = false;

    private string message;

    private double percentage;

    private RelayCommand commandUpdate;

    private RelayCommand commandAnalyze;

    private bool analysisCompleted;

    /// <summary>
    /// Names shown as the result; GoUpdate's Revit action adds one entry per relinked type, or a
    /// single placeholder when none was relinked.
    /// </summary>
    private ObservableCollection<string> updatedTypes = new();

    /// <summary>
    /// Filled by GoAnalyze and read by GoUpdate: Item1 is the downloaded converted system, Item2
    /// the Revit type's integer id, Item3 the LOD matching the stored level or null.
    /// </summary>
    private ObservableCollection<Tuple<IGarririaSystem, int, ILOD>> typesToBeUpdated= new();

    public UpdateViewModel()
    {
        ResultVisible = true;
    }

    public string Message
    {
        get => message;
        set
        {
            // Equal values return early, so neither the changing nor the changed notification is
            // raised.
            if (string.Equals(message, value))
            {
                return;
            }

            OnPropertyChanging(() => Message);
            message = value;
            OnPropertyChanged(() => Message);
        }
    }
    /// <summary>
    /// TypesToUpdate builds a new list on every read and raises nothing by itself, so bindings see
    /// queue changes only after this call.
    /// </summary>
    internal void RefreshUI()
    {
        OnPropertyChanged(() => TypesToUpdate);
    }
        

    public double Percentage
    {
        get => percentage;
        set
        {
            // Exact double comparison; a repeated rounded value such as 33 raises no notification.
            if (percentage == value)
            {
                return;
            }

            OnPropertyChanging(() => Percentage);
            percentage = value;
            OnPropertyChanged(() => Percentage);
        }
    }

    /// <summary>
    /// Shares its backing field with the analysis-completed flag, so showing the analysis panel and
    /// marking completion are one state.
    /// </summary>
    public bool AnalysisVisible
    {
        get => analysisCompleted;
        private set
        {
            if (analysisCompleted == value)
            {
                return;
            }

            analysisCompleted = value;
            OnPropertyChanged(() => AnalysisVisible);
        }
    }

    public bool ResultVisible
    {
        get => resultVisible;
        set
        {
            if (resultVisible == value)
            {
                return;
            }

            resultVisible = value;
            OnPropertyChanged(() => ResultVisible);
        }
    }

    public bool ProgressVisible
    {
        get => progressVisible;
        set
        {
            if (progressVisible == value)
            {
                return;
            }

            progressVisible = value;
            OnPropertyChanged(() => ProgressVisible);
        }
    }

    public bool SecondProgressVisible
    {
        get => secondProgressVisible;
        set
        {
            if (secondProgressVisible == value)
            {
                return;
            }

            secondProgressVisible = value;
            OnPropertyChanged(() => SecondProgressVisible);
        }
    }

    public List<string> TypesToUpdate
    {
        get
        {
            return typesToBeUpdated.Select(X => X.Item1.Code).ToList();
        }
    }

    public ObservableCollection<string> UpdatedTypes
    {
        get => updatedTypes;
        set
        {
            if (updatedTypes == value)
            {
                return;
            }

            updatedTypes = value;
            OnPropertyChanged(() => UpdatedTypes);
        }
    }

    public bool HasTypesToUpdate => typesToBeUpdated.Count > 0;

    public ICommand CommandAnalyse
    {
        // Created once on first read; the predicate always allows execution, so a second analysis
        // can start at any time.
        get { return commandAnalyze ?? (commandAnalyze = new RelayCommand(X => GoAnalyze(X), X => true)); }
    }

    private void GoAnalyze(object parameter)
    {
        // Captured on the invoking thread; every Post below runs there, so the command must be
        // invoked where a SynchronizationContext is current.
        SynchronizationContext context = SynchronizationContext.Current;
        // Each analysis queues the types anew, so a second run does not queue them twice.
        typesToBeUpdated.Clear();
        IExternalEventManager externalEventManager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
        IGarririaSystemToTargetElementType garririaElementTypeFetcher =
            ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>();
        IFourFlyingInterface fourFlying = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>();
        IGarririaSystemAndMaterialJsonSerializer jsonSerializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
        ILogger logger = ServiceLocator.Instance.Resolve<ILogger>();

       
        List<string> updatedTypes = new List<string>();


        // The parameter must be a UIApplication with an active document; anything else leaves
        // uiapp null and the next line throws.
        UIApplication uiapp = parameter as UIApplication;
        Document doc = uiapp.ActiveUIDocument.Document;



        context.Post(X => { Message = Resources.Languages.Resources.SearchingTypes; }, null);
        IEnumerable<ElementType> elements = garririaElementTypeFetcher.FetchAllGarririaElementTypes(doc);

        context.Post(X => { Message = string.Format(Resources.Languages.Resources.TypesFound, elements.Count()); }, null);
        // Used later to find the LOD whose number equals the level stored on each type.
        IEnumerable<ILOD> allLods = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs();

            
        // Only types carrying GarririaElementStorage are compared. The other fetched types appear
        // only in the count message.
        IEnumerable<ElementType> extendedTypes = elements.Where(X => X.IsExtended<GarririaElementStorage>());


        // Denominator of the percentage; when it is zero the loop never runs, so no division by
        // zero happens.
        int count = extendedTypes.Count();

        int counter = 0;

        foreach (ElementType type in extendedTypes)
        {
            GarririaElementStorage elementStorage = type.Extend<GarririaElementStorage>();
            int currentLod = elementStorage.CurrentLOD;
            // The stored JSON becomes a system, which RevitTypeToSystem combines with the Revit
            // type; that result is what the download is compared with.
            var storedSystem = jsonSerializer.DeserializeToSystem(elementStorage.JsonObject, CancellationToken.None);
            IGarririaSystem currentVisualSystem = storedSystem.RevitTypeToSystem(type, uiapp.ActiveUIDocument.Document);

            // A token is requested for every type, before the request for that type's code.
            string token = fourFlying.GetToken();

            context.Post(X => { Message = string.Format(Resources.Languages.Resources.DownloadingDefinitions, currentVisualSystem.Code); }, null);
            // Project details sent along with the download: ClientId always comes from the user
            // settings, the rest only when the document has project information, and BuildingType
            // only when energy settings exist.
            var project = new ProjectInformation();
            ProjectInfo projectInformation = doc.ProjectInformation;
            project.ClientId = Settings.Default.UserCode;
            if (projectInformation is not null)
            {
                project.Address = projectInformation.Address;
                project.Author = projectInformation.Author;
                project.BuildingName = projectInformation.BuildingName;
                project.ClientName = projectInformation.ClientName;
                project.IssueDate = projectInformation.IssueDate;
                project.Name = projectInformation.Name;
                project.Number = projectInformation.Number;
                project.OrganizationDescription = projectInformation.OrganizationDescription;
                project.OrganizationName = projectInformation.OrganizationName;
                project.Status = projectInformation.Status;

                EnergyDataSettings energyInformation = EnergyDataSettings.GetFromDocument(doc);
                if (energyInformation is not null)
                {
                    project.BuildingType = energyInformation.BuildingType.ToString();
                }
            }

            // A failed download is reported like a failed conversion, and the analysis goes on.
            try
            {
                var fetchedSystem = fourFlying.GetSystem(currentVisualSystem.Code, token, project);
                // The material resolver ignores its attributes argument and asks the fetched
                // system for each material.
                IGarririaSystem fourFlyingConverted = fetchedSystem.ToSystem((X, attributes) => fetchedSystem.FetchMaterial(X));
                // Only systems that differ are queued, so types already matching the download are
                // left untouched by GoUpdate.
                if (!currentVisualSystem.Equals(fourFlyingConverted))
                {
                    typesToBeUpdated.Add(new Tuple<IGarririaSystem, int, ILOD>(fourFlyingConverted, type.Id.IntegerValue,
                        allLods.FirstOrDefault(Y => Y.LodNumber == currentLod)));
                }

                // Counts successful comparisons only; with 1 of 3 done, 1 / 3 * 100 = 33.33 rounds
                // to 33.
                counter++;
                context.Post(X => { Percentage = Math.Round((double)counter / count * 100, 0); }, null);
            }
            catch (Exception e)
            {
                // A failure is written to Trace and Serilog and shown in a modal box; the loop
                // waits until the box is closed, and the counter is not advanced.
                Trace.TraceError("Cannot convert downloaded system " + currentVisualSystem.Code + " \n ex : " + e.Message);
                logger.Error("Cannot convert downloaded system " + currentVisualSystem.Code + " \n ex : " + e.Message);
                ShowDataError("Cannot convert downloaded system " + currentVisualSystem.Code + " \n ex : " + e.Message);
            }


        }
        // Forces the bar to 100 even when failed types kept the counter below the total.
        context.Post(X => { Percentage = 100; }, null);
        context.Post(X => { Message = "Completed"; }, null);
        this.UpdatedTypes = new ObservableCollection<string>(updatedTypes);
        AnalysisVisible = true;
        // Set directly on the invoking thread rather than posted, unlike the message and
        // percentage.
        ProgressVisible = false;
        analysisCompleted = true;
    }

    // Apart from GoAnalyze, so that the analysis compiles without WPF until an error is shown.
    private static void ShowDataError(string text) => MessageBox.Show(text, "Data Error");

    public ICommand CommandUpdate
    {
        // Created once; the command takes no parameter and is always executable.
        get { return commandUpdate ?? (commandUpdate = new RelayCommand(X => GoUpdate(), X => true)); }
    }

    private void GoUpdate()
    {
        SynchronizationContext context = SynchronizationContext.Current;

        IExternalEventManager externalEventManager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
        // The action runs later inside Revit's external event with a UIApplication, not on the
        // thread that enqueued it.
        QueueItemAction act = new QueueItemAction
        {
            ActionToExecute = app =>
            {
                Document doc = app.ActiveUIDocument.Document;

                // All relinks share one transaction and one commit, so the types change together
                // as one undoable step.
                using (Transaction trans = new Transaction(doc, "Updating Types"))
                {
                    trans.Start();
                    foreach (Tuple<IGarririaSystem, int, ILOD> typeToUpdate in typesToBeUpdated)
                    {
                        // Each relinked type is named in the result list. Item3 may be null when no LOD matched.
                        var typeId = typeToUpdate.Item1.LinkGarririaSystemToRevitTypeAndReturnTypeId(typeToUpdate.Item2, typeToUpdate.Item3, doc);
                        // A returned id of -1 means the type was not linked, so it is left out of
                        // the result list; otherwise the name is read from the element with that
                        // id.
                        if (typeId != -1) updatedTypes.Add(doc.GetElement(new ElementId(typeId)).Name);
                    }
                    trans.Commit();
                }
                
                context.Post(X => { Percentage = 100; }, null);
                context.Post(X => { Message = "Completed"; }, null);
                // Makes the result list never empty, so the view always shows either names or the
                // no-updates message.
                if (updatedTypes.Count == 0)
                {
                    updatedTypes.Add(Resources.Languages.Resources.NoUpdatedTypes);
                }
            }
        };

        externalEventManager.EnqueueItem(act);
        // Blocks a pool thread until the Revit action signals completion, then publishes a copy of
        // the names through the UpdatedTypes setter on that thread.
        Task.Factory.StartNew(() =>
        {
            act.Completed.WaitOne();
            UpdatedTypes = new ObservableCollection<string>(updatedTypes);
        });

        // Requested right after queuing, without waiting for the Revit action or the publishing
        // task.
        base.OnCloseRequested();
    }
}
