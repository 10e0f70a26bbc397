/*
 * Connects Revit to the Garriria system selector website through an HTTP relay and downloads the
 * system a user picks there. Run starts a background thread that registers a relay channel under a
 * per-instance GUID, opens the website with that GUID and then polls the relay for requests. Later
 * runs, while that thread is alive, only reopen the website. Each request names a system code that
 * DownloadSystem fetches and maps in Revit's API context via the external event queue before
 * showing a mapping window on the UI dispatcher. The outcome is posted back to the relay under the
 * request's data key.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using Garriria.RevitPlugin.Properties;
using System.Net.Http;
using System.Text;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.Utils;
using Garriria.RevitPlugin.ViewModel.Selector;
using System.Runtime.InteropServices;
using Serilog;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using System.Reflection;

namespace Garriria.RevitPlugin.Controllers
{

    /// <summary>
    /// Request read from the relay: dataKey addresses the reply, payload is the system code passed
    /// to DownloadSystem.
    /// </summary>
    public class GypPayLoad
    {
        public Guid dataKey { get; set; }
        public string payload { get; set; }
    }

    /// <summary>
    /// Reply posted back to the relay; message is set only when ok is false, from the exception
    /// text.
    /// </summary>
    public class GypPayLoadResponse
    {
        public bool ok { get; set; }
        public string message { get; set; }
    }
    [Export(typeof(IBaseLogicController))]
    class BaseLogicController : IBaseLogicController
    {
        /// <summary>
        /// Relay polling thread; Run treats null or Stopped as no connection, and OpenSocket sets
        /// it to null when the worker ends through its catch.
        /// </summary>
        Thread socketThread;
        /// <summary>
        /// Created once per controller and used both as the relay channel id and as BimId in the
        /// website URL.
        /// </summary>
        private Guid? applicationIDForWebSocket;

        [DllImport("user32.DLL", EntryPoint = "SetForegroundWindow")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
        private CancellationTokenSource websocketCloseRequested = new CancellationTokenSource();
        HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Cancelled by CloseSocket; the waits that take its token then throw, which ends
        /// OpenSocket through its catch.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        [ImportingConstructor]
        public BaseLogicController()
        {
            applicationIDForWebSocket = Guid.NewGuid();
        }

        public void Run(ExternalCommandData commandData)
        {
            var logger = ServiceLocator.Instance.Resolve<ILogger>();
            logger.Information("Run Command");


            // Read on the calling thread and handed to the worker thread as captured values.
            var projectId = commandData.Application.ActiveUIDocument.Document.ProjectInformation.UniqueId.ToString();
            string revitVersion = "Revit" + commandData.Application.Application.VersionNumber + "." + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Only a missing or finished worker is replaced; a running worker already polls the
            // relay, so only the website is reopened.
            if (socketThread == null || socketThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                logger.Information("No Socket thread, create new one");
                socketThread = new Thread(() => OpenSocket(projectId, revitVersion));
                socketThread.Start();
            }
            else
            {
                OpenWebsite(projectId, revitVersion);
            }
        }

        private void OpenWebsite(string projectId, string revitVersion)
        {
            var logger = ServiceLocator.Instance.Resolve<ILogger>();
            logger.Information("Open website");
            Configuration.PluginConfiguration.IGarririaPluginConfigurationDatabase selectedDb = ServiceLocator.Instance.GetInstance<Configuration.PluginConfiguration.IGarririaConfigurationProvider>().GetSelectedDatabase();
            // The URL comes from the selected database, so without one the call fails here.
            if (selectedDb == null) { throw new InvalidOperationException("Database not yet selected"); }
            string url = selectedDb.SystemSelectorUrl;
            // Fallback: the selector URL of the database language whose code matches the Language
            // setting, compared without case.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = selectedDb.Languages.FirstOrDefault(X => String.Equals(X.Code, Properties.Settings.Default.Language, StringComparison.OrdinalIgnoreCase)).SysteemSelectorUrl;
            }

            // UseShellExecute hands the URL to the shell so it opens in the default browser, with
            // the relay channel GUID passed as BimId.
            Process.Start(new ProcessStartInfo($"{url}?pluginversion={revitVersion}&BimId={applicationIDForWebSocket.Value}") { UseShellExecute = true });
        }

        private void OpenSocket(string projectId, string revitVersion)
        {
            var logger = ServiceLocator.Instance.Resolve<ILogger>();
            logger.Information("Opening relay connection");
            try
            {
                logger.Information($"Relay ID {applicationIDForWebSocket}");
                // Registers the channel with a body-less POST; blocking on Result holds up only
                // this worker thread.
                var baseResult = httpClient.PostAsync($"{Settings.Default.RelayServiceUrl}/Relay/{applicationIDForWebSocket}/GypData", null).Result;
                if (baseResult.IsSuccessStatusCode == false)
                {
                    logger.Information("Failed to register on relay service");
                    // This and every other failure reach the outer catch, which logs it and clears
                    // socketThread so the next Run starts a new worker.
                    throw new Exception();
                }
                logger.Information("Open website");
                // The website is opened only after registration succeeded, so its requests have a
                // channel to arrive in.
                OpenWebsite(applicationIDForWebSocket.ToString(), revitVersion);
                var token = cancelSource.Token;
                while (!token.IsCancellationRequested)
                {
                    // A success status means the relay delivered one request body.
                    var result = httpClient.GetAsync($"{Settings.Default.RelayServiceUrl}/Relay/{applicationIDForWebSocket}/GypData", token).Result;
                    if (result.IsSuccessStatusCode)
                    {
                        logger.Information("Got Message from site by relay");
                        var requestData = JsonConvert.DeserializeObject<GypPayLoad>(result.Content.ReadAsStringAsync().Result);
                        var dataToRespondWith = new GypPayLoadResponse();

                        logger.Information($"data key {requestData.dataKey}");
                        try
                        {
                            logger.Information($"Downloading system {requestData.payload} on request of UI");
                            // Blocks until the system is fetched, wall parameters are collected
                            // and the window call returns; any exception becomes a failed reply
                            // instead of ending the loop.
                            DownloadSystem(requestData.payload);
                            dataToRespondWith.ok = true;
                            logger.Information("download accepted, sending response ok");
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Failed downoading system");
                            dataToRespondWith.ok = false;
                            dataToRespondWith.message = ex.Message;
                        }
                        try
                        {
                            // The reply goes to the request's dataKey path; the continue in both
                            // branches skips the one-second delay, so the next poll starts at
                            // once.
                            httpClient.PostAsync($"{Settings.Default.RelayServiceUrl}/Relay/{applicationIDForWebSocket}/GypData/{requestData.dataKey}", new StringContent(JsonConvert.SerializeObject(dataToRespondWith), Encoding.UTF8, "application/json")).Wait(token);
                            logger.Information("Response sent back to UI");
                            continue;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Failed posting result");
                            continue;
                        }
                    }
                    // A 401 ends the worker via the outer catch; other failure statuses retry
                    // after one second.
                    if (result.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exception();
                    }
                    // Passing the token lets CloseSocket interrupt the delay instead of waiting it
                    // out.
                    Task.Delay(1000).Wait(token);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Open Socket worker");
                socketThread = null;
            }
        }


        public void CloseSocket()
        {
            cancelSource.Cancel();
        }

        /// <summary>
        /// Runs two functions through the external event queue and blocks the calling thread on
        /// each until it has executed in Revit's API context, rethrowing any exception it raised.
        /// The first fetches the system and converts it; the second lists writable string
        /// parameters of wall types as classification targets. A null system returns without
        /// showing a window.
        /// </summary>
        public void DownloadSystem(string garririaCode)
        {
            var externalEventManager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
            var logger = ServiceLocator.Instance.Resolve<ILogger>();
            var functionItem = new QueueItemFunction<IGarririaSystem>()
            {
                FunctionToExecute = (app) =>
                {
                    Trace.TraceInformation("getting token 4fl");
                    logger.Information("getting token 4fl");
                    // The token fetched here is passed to GetSystem below.
                    var token = ServiceLocator.Instance.GetInstance<Model.GarririaApiDefinitions.FourFlying.IFourFlyingInterface>().GetToken();
                    Trace.TraceInformation("fetchng system 4FL");
                    logger.Information("fetchng system 4FL");
                    Model.ProjectInformation info = new Model.ProjectInformation();
                    var project = app.ActiveUIDocument.Document.ProjectInformation;
                    // ClientId is always set from settings; the project fields and building type
                    // are filled only when the document has project information.
                    info.ClientId = Properties.Settings.Default.UserCode;
                    if (project != null)
                    {
                        info.Address = project.Address;
                        info.Author = project.Author;
                        info.BuildingName = project.BuildingName;
                        info.ClientName = project.ClientName;
                        info.IssueDate = project.IssueDate;
                        info.Name = project.Name;
                        info.Number = project.Number;
                        info.OrganizationDescription = project.OrganizationDescription;
                        info.OrganizationName = project.OrganizationName;
                        info.Status = project.Status;
                        // The building type comes from the document's energy analysis settings,
                        // when they exist.
                        var energySettings = Autodesk.Revit.DB.Analysis.EnergyDataSettings.GetFromDocument(app.ActiveUIDocument.Document);
                        if (energySettings != null)
                        {
                            info.BuildingType = energySettings.BuildingType.ToString();
                        }
                    }
                    var fourFlyingSystem = ServiceLocator.Instance.GetInstance<Model.GarririaApiDefinitions.FourFlying.IFourFlyingInterface>().GetSystem(garririaCode, token, info);
                    // The callback given to ToSystem fetches each material from the same fetched
                    // system object; its second argument is not used.
                    return Model.GarririaApiDefinitions.FourFlying.Mapping.FourFlyingToGarriria.ToSystem(fourFlyingSystem, (s, atr) =>
                    {
                        return fourFlyingSystem.FetchMaterial(s);
                    });
                },
            };
            externalEventManager.EnqueueItem(functionItem);
            // Waits until ExternalEventManager.Execute has run the item, whether it succeeded or
            // threw.
            functionItem.Completed.WaitOne(Timeout.Infinite);
            // Rethrows an exception raised inside the Revit context on this thread, so OpenSocket
            // reports it as a failed reply.
            functionItem.ReThrowIfNeeded();
            IGarririaSystem system = functionItem.Result;
            if (system == null)
            {
                return;
            }

            var getSchemaPropertiesItem = new QueueItemFunction<List<ClassificationTarget>>()
            {
                FunctionToExecute = (app) =>
                {
                    var doc = app.ActiveUIDocument.Document;

                    FilteredElementCollector collector = new FilteredElementCollector(doc);

                    // Only wall types are scanned, not placed wall instances.
                    List<Element> elements = collector.OfCategory(BuiltInCategory.OST_Walls).WhereElementIsElementType().ToList();
                    var mapped = new List<ClassificationTarget>();
                    foreach (var element in elements)
                    {
                        foreach (Parameter p in element.Parameters)
                        {
                            try
                            {
                                //exclude unwanted paramters
                                if (p.IsReadOnly) { continue; }
                                // With the read-only check above, keeps only writable text
                                // parameters as targets.
                                if (p.StorageType != StorageType.String) { continue; }
                                var definition = p.Definition;

                                var name = definition.Name;

                                var groupName = LabelUtils.GetLabelForGroup(definition.GetGroupTypeId());

                                string completeName = $"{name}";

                                // Any exception while reading a parameter's definition or type id
                                // skips just that parameter through the empty catch below.
                                var parameterId = p.GetTypeId();
                                // A label and type id pair is added once however many wall types
                                // carry it; a parameter shared by three wall types yields one
                                // target.
                                if (!mapped.Any(z => z.Label.Equals(completeName) && z.Target.Equals(parameterId.TypeId)))
                                {
                                    mapped.Add(new ClassificationTarget()
                                    {
                                        Label = completeName,
                                        Target = parameterId.TypeId
                                    });
                                }
                            }
                            //we are not interested anyway, as it cannot be mapped
                            catch { }
                        }
                    }


                    return mapped.Distinct().ToList();
                },
            };
            externalEventManager.EnqueueItem(getSchemaPropertiesItem);
            getSchemaPropertiesItem.Completed.WaitOne(Timeout.Infinite);
            getSchemaPropertiesItem.ReThrowIfNeeded();
            var properties = getSchemaPropertiesItem.Result;

            // Send runs the window creation synchronously on the dispatcher context's thread and
            // returns after it has finished.
            ServiceLocator.Instance.Resolve<IThreadDispatcher>().Context.Send(x =>
            {

                var windowController = ServiceLocator.Instance.Resolve<IWindowController>();
                var mappingViewModel = new DownloadMappingViewModel(system, properties);
                windowController.ShowWindow(mappingViewModel);
            }, null);

        }

        public class VdsRegistrationResult
        {
            public bool Success { get; set; }
            public Guid? AppId { get; set; }
        }

        public class VdsTextureResult
        {
            public bool Success { get; set; }
            public string Message { get; set; }
        }
    }
}
