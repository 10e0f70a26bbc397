/*
 * Exposes methods that page JavaScript calls through CefSharp callbacks, and each public method
 * runs its work inside ProcessRequest, which sends the returned object to resolve as JSON or sends
 * the innermost exception message to reject. Work that touches the Revit document is wrapped in a
 * queue item and handed to the external event manager. The calling thread then blocks on the
 * item's Completed handle and calls ReThrowIfNeeded before using any result. Systems are fetched
 * with a service token and converted to domain systems, then either linked to a duplicated element
 * type or turned into layer layouts. Database and language choices come from the loaded
 * configuration and are saved in the application settings.
 */
using CefSharp;
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.ExposedFunctions.Models;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.Materials;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Model.Types.model;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Autodesk.Revit.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Garriria.RevitPlugin.Model.LOD;
using Line = Autodesk.Revit.DB.Line;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Collections.Concurrent;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace Garriria.RevitPlugin.ExposedFunctions;

/// <summary>
/// MEF export so a composition container can supply this class wherever IExposedJavascriptFunctions
/// is imported.
/// </summary>
[Export(typeof(IExposedJavascriptFunctions))]
public class ExposedJavascriptFunctions : IExposedJavascriptFunctions
{
    /// <summary>
    /// No dependencies are injected here; every method resolves its services from ServiceLocator at
    /// call time.
    /// </summary>
    [ImportingConstructor]
    public ExposedJavascriptFunctions()
    {
    }

    #region Lod

    /// <summary>
    /// Declared async void so the JavaScript call returns at once; the page learns the outcome only
    /// through resolve or reject, because ProcessRequest catches every exception.
    /// </summary>
    public async void ChangeGarririaLODForLayoutTool(
        IJavascriptCallback resolve,
        IJavascriptCallback reject)
    {
        await ProcessRequest(
            resolve,
            reject,
            () =>
            {
                var eventmanager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
                // The LOD is built inline with fixed number and flags rather than looked up from
                // the LOD provider, so this call always applies these exact settings.
                var customLod = new Model.GarririaApiDefinitions.GarririaDefinition.LOD
                {
                    DisplayName = "LOD 600",
                    LodNumber = 600,
                    GeneratesFrames = true,
                    GeneratesPlateDetail = true,
                    GeneratesInsulation = false,
                    AddInsulationNameToFrame = true
                };

                // The action receives the UIApplication from whoever executes the queue, so
                // document access happens there and not on this calling thread.
                var queueentry = new QueueItemAction()
                {
                    ActionToExecute = (app) =>
                    {
                        LodLogic.ChangeAllToLodWithoutChangingStandardLod(customLod, app.ActiveUIDocument.Document);
                    }
                };

                eventmanager.EnqueueItem(queueentry);
                // Waiting must come before ReThrowIfNeeded, otherwise the check would run before
                // the action had executed and could miss its failure; after a successful wait,
                // resolve receives "true".
                queueentry.Completed.WaitOne();
                queueentry.ReThrowIfNeeded();
                return true;
            }, "ChangeGarririaLODForLayoutTool");
    }

    #endregion

    public async void GetGarririaPluginVersion(IJavascriptCallback resolve, IJavascriptCallback reject)
    {
        await ProcessRequest(
            resolve,
            reject,
            () => new GarririaPluginInformation
            {
                GarririaVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            }, "GetGarririaPluginVersion");
    }

    /// <summary>
    /// Filled from the object the page passes to DownloadGarririaSystem by converting it through a
    /// JObject.
    /// </summary>
    public class DownloadSystemDTO
    {
        public string garririaSystemCode { get; set; }
        public int lod { get; set; }
        public string typeName { get; set; }
    }

    /// <summary>
    /// Serves two purposes: each instance sent by GetDatabaseSettings describes one database and
    /// language pair, while SetActiveDatabase reads only DbCode and LanguageCode from the incoming
    /// one.
    /// </summary>
    public class ExportDatabaseConfiguration
    {
        public string DbCode { get; set; }
        public string DbLabel { get; set; }
        public string LanguageCode { get; set; }
        public string LanguageLabel { get; set; }
        public bool ActiveConfiguration { get; set; }
    }

    /// <summary>
    /// Reports failure by resolving with false instead of calling reject, because the catch inside
    /// the lambda handles every exception before ProcessRequest can see it.
    /// </summary>
    public async void DownloadGarririaSystem(object config, IJavascriptCallback resolve, IJavascriptCallback reject)
    {

        var logger = ServiceLocator.Instance.Resolve<ILogger>();
        await ProcessRequest(resolve, reject, () =>
        {
            try
            {
                // The page object arrives as a plain CLR object; the JObject round trip maps its
                // keys onto the DTO properties.
                JObject jsonObject = JObject.FromObject(config);


                var inputconfig = jsonObject.ToObject<DownloadSystemDTO>();
                logger.Information("getting token 4fl");
                Trace.TraceInformation("getting token 4fl");
                // The token is fetched on the calling thread before queuing, and the queued action
                // then uses it through the closure.
                var token = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>().GetToken();

                Trace.TraceInformation("fetchng system 4FL");
                logger.Information("fetchng system 4FL");
                var eventmanager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
                var queueentry = new QueueItemAction()
                {
                    ActionToExecute = (app) =>
                    {
                        var doc = app.ActiveUIDocument.Document;
                        var projectinfo = new ProjectInformation();
                        var revitProjectInfo = doc.ProjectInformation;
                        // ClientId is always set from the user settings; the remaining fields are
                        // copied only when the document has project information.
                        projectinfo.ClientId = Properties.Settings.Default.UserCode;
                        if (revitProjectInfo != null)
                        {
                            projectinfo.Address = revitProjectInfo.Address;
                            projectinfo.Author = revitProjectInfo.Author;
                            projectinfo.BuildingName = revitProjectInfo.BuildingName;
                            projectinfo.ClientName = revitProjectInfo.ClientName;
                            projectinfo.IssueDate = revitProjectInfo.IssueDate;
                            projectinfo.Name = revitProjectInfo.Name;
                            projectinfo.Number = revitProjectInfo.Number;
                            projectinfo.OrganizationDescription = revitProjectInfo.OrganizationDescription;
                            projectinfo.OrganizationName = revitProjectInfo.OrganizationName;
                            projectinfo.Status = revitProjectInfo.Status;
                            // Building type is added only when the document has energy data
                            // settings.
                            EnergyDataSettings energySettings = EnergyDataSettings.GetFromDocument(doc);

                            if (energySettings != null)
                            {
                                projectinfo.BuildingType = energySettings.BuildingType.ToString();
                            }
                        }


                        // If no available LOD has the requested number, correctLod stays null and
                        // is passed on to the linking step as is.
                        var correctLod = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODsForLayoutTool().ToList()
                            .Where(x => x.LodNumber == inputconfig.lod).FirstOrDefault();
                        var system = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>().GetSystem(inputconfig.garririaSystemCode, token, projectinfo);

                        // The material callback ignores the attribute array and looks materials up
                        // by code alone.
                        var garririaSystem = FourFlyingToGarriria.ToSystem(system, (Y, atr) => system.FetchMaterial(Y));

                        // First throws when no target element type matches, and the catch below
                        // turns that failure into a false result.
                        var correctElementType = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>().FetchAllTargetElementTypes(garririaSystem, app.ActiveUIDocument.Document).ToList().First();
                        // Duplicating and linking share one transaction so they commit together;
                        // an exception before Commit leaves the transaction uncommitted, and
                        // disposing it rolls both steps back.
                        using (Transaction tr = new Transaction(app.ActiveUIDocument.Document, "Transaction generating new Garriria type"))
                        {
                            tr.Start();
                            // The variable is reassigned so that the link step uses the new copy
                            // and not the source type; Revit rejects a type name that is already
                            // in use.
                            correctElementType = correctElementType.Duplicate(inputconfig.typeName);
                            TypeLogic.LinkGarririaSystemToRevitTypeAndReturnTypeId(garririaSystem, correctElementType.Id.IntegerValue, correctLod, app.ActiveUIDocument.Document);
                            tr.Commit();
                        }
                    }
                };
                eventmanager.EnqueueItem(queueentry);
                queueentry.Completed.WaitOne();
                queueentry.ReThrowIfNeeded();
            }
            catch (Exception e)
            {
                // Errors are written to both Trace and the resolved logger, and the request then
                // resolves with false.
                Trace.TraceError(e.Message);
                Trace.TraceError(e.StackTrace);
                logger.Error(e.Message);
                logger.Error(e.StackTrace);
                return false;
            }

            return true;

        }, "DownloadGarririaSystem");
    }


    /// <summary>
    /// The layout is always produced for LOD 600. A system that cannot be fetched yields null,
    /// which reaches the page as "null".
    /// </summary>
    public async void GetGarririaSystemData(string garririaSystemCode, IJavascriptCallback resolve, IJavascriptCallback reject)
    {
        await ProcessRequest(resolve, reject, () =>
        {
            var systemToElementType = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>();
            var eventmanager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
            var queueentry = new QueueItemFunction<GarririaSystemData>()
            {
                FunctionToExecute = (app) => FetchSystemDataFromFourFlying(garririaSystemCode, 600, systemToElementType, app.ActiveUIDocument.Document)
            };
            eventmanager.EnqueueItem(queueentry);
            queueentry.Completed.WaitOne(Timeout.Infinite);
            queueentry.ReThrowIfNeeded();
            return queueentry.Result;
        }, "GetGarririaSystemData");
    }

    /// <summary>
    /// Runs inside the queued function. It fetches a token and the system with empty project
    /// information, then builds the layer detail for the given LOD number.
    /// </summary>
    private GarririaSystemData? FetchSystemDataFromFourFlying(string garririaCode, int lod, IGarririaSystemToTargetElementType systemToElementType, Document document)
    {

        var jsonserial = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();

        Trace.TraceInformation("getting token 4fl");
        var token = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>().GetToken();

        Trace.TraceInformation("fetching system 4FL");
        var fourFlyingSystem = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>().GetSystem(garririaCode, token, new ProjectInformation());

        // A missing system is reported as null and not as an error.
        if (fourFlyingSystem == null)
        {
            return null;
        }

        var system = FourFlyingToGarriria.ToSystem(fourFlyingSystem, (string y, IAttribute4FL[] atr) => fourFlyingSystem.FetchMaterial(y));

        var category = ServiceLocator.Instance.Resolve<IGarririaSystemToTargetElementType>().TranslateCategory(system);
        var lods = ServiceLocator.Instance.Resolve<ILodProvider>().GetAvailableLODsForLayoutTool();
        var realLod = lods.FirstOrDefault(z => z.LodNumber == lod);
        if (realLod == null)
        {
            // An unavailable LOD number throws; ReThrowIfNeeded passes the exception back, and
            // ProcessRequest sends its message to reject.
            throw new ArgumentException($"LOD {lod} is not supported");
        }

        var layerdetail = TypeLogic.GenerateLayerDetail(system, realLod, category);

        return new GarririaSystemData()
        {
            garririaSystemCode = system.Code,
            systemLayout = ConvertLayersToSystemLayout(layerdetail).ToList()
        };
    }

    /// <summary>
    /// Lazy iterator; callers call ToList so that every layer is converted before the result leaves
    /// the queued function.
    /// </summary>
    private IEnumerable<SystemLayout> ConvertLayersToSystemLayout(System.Collections.Generic.List<MdlLayer> layerdetail)
    {
        foreach (var layer in layerdetail)
        {
            yield return new SystemLayout()
            {
                layerIndex = layer.index,
                layerThickness = layer.thickness,
                layerTypeCode = layer.PseudoMaterialType == MaterialLib_PseudoTypes.None ? layer.Name : null,
                layerType = ToLayerType(layer.LayerType).ToString()
            };
        }
    }

    /// <summary>
    /// Plate becomes Board and Profile stays Profile; every other layer type falls to Other.
    /// </summary>
    private LayerType ToLayerType(MdlLayerType type)
    {
        switch (type)
        {
            case MdlLayerType.Plate:
                return LayerType.Board;
            case MdlLayerType.Profile:
                return LayerType.Profile;
            default:
                return LayerType.Other;
        }
    }

    public async void GetDatabaseSettings(IJavascriptCallback resolve, IJavascriptCallback reject)
    {
        await ProcessRequest(resolve, reject, () =>
        {
            var configuration = ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().LoadAvailableConfiguration();

            // Flattens databases by language, so one database with two languages yields two
            // entries.
            var listofAllDatabases = configuration.AvailableDatabases.SelectMany(z =>
                z.Languages.Select(a => new ExportDatabaseConfiguration()
                {
                    DbCode = z.DatabaseCode,
                    LanguageCode = a.Code,
                    LanguageLabel = a.Label,
                    DbLabel = z.DatabaseLabel
                })).ToList();


            // The comparison ignores case against the saved database code and language. ToList is
            // needed for ForEach, and since the entries are the same objects, the flags also
            // appear in listofAllDatabases.
            listofAllDatabases
                .Where(z => string.Equals(z.DbCode, Properties.Settings.Default.DatabaseCode, StringComparison.OrdinalIgnoreCase))
                .Where(z => string.Equals(z.LanguageCode, Properties.Settings.Default.Language, StringComparison.OrdinalIgnoreCase))
                .ToList()
                .ForEach(z => { z.ActiveConfiguration = true; });
            return listofAllDatabases;
        }, "GetDatabaseSettings");
    }


    /// <summary>
    /// Validates the chosen pair against the loaded configuration before saving it. Any failure,
    /// including an unknown code, resolves with false and not through reject.
    /// </summary>
    public async void SetActiveDatabase(object setting, IJavascriptCallback resolve, IJavascriptCallback reject)
    {
        var logger = ServiceLocator.Instance.Resolve<ILogger>();

        await ProcessRequest(resolve, reject, () =>
        {
            try
            {
                JObject jsonObject = JObject.FromObject(setting);
                var inputconfig = jsonObject.ToObject<ExportDatabaseConfiguration>();
                var configuration = ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().LoadAvailableConfiguration();

                // Matching here is exact and case sensitive, unlike the case-insensitive marking
                // in GetDatabaseSettings.
                var databasechoice = configuration.AvailableDatabases.FirstOrDefault(z => z.DatabaseCode == inputconfig.DbCode);

                if (databasechoice == null)
                {
                    throw new ArgumentException($"Database {inputconfig.DbCode} not found");
                }

                var languagechoice = databasechoice.Languages.FirstOrDefault(z => z.Code == inputconfig.LanguageCode);
                if (languagechoice == null)
                {
                    throw new ArgumentException($"Language {inputconfig.LanguageCode} not found");
                }
                logger.Information("setting database configuration");
                Properties.Settings.Default.DatabaseCode = databasechoice.DatabaseCode;
                Properties.Settings.Default.Language = languagechoice.Code;
                // Save persists both values, so later calls to GetDatabaseSettings mark this pair
                // as active.
                Properties.Settings.Default.Save();
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                Trace.TraceError(e.StackTrace);
                logger.Error(e.Message);
                logger.Error(e.StackTrace);
                return false;
            }
        }, "SetActiveDatabase");
    }

    public async void GetUsedGarririaSystemsData(IJavascriptCallback resolve, IJavascriptCallback reject)
    {

        await ProcessRequest(resolve, reject, () =>
        {
            // Calls the parameterless overload, which does the queuing and waiting.
            return GetUsedGarririaSystems();
        }, "GetUsedGarririaSystemsData");
    }

    /// <summary>
    /// Runs inside the queued function and adds one entry per stored type that has both an
    /// available LOD and at least one element using the type.
    /// </summary>
    private List<GarririaSystemsData> GetUsedGarririaSystems(UIApplication app)
    {
        var serializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
        var systemToElementType = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>();
        var res = new List<GarririaSystemsData>();
        var typesource = systemToElementType.FetchAllGarririaElementTypes(app.ActiveUIDocument.Document);
        // Only types that carry Garriria extensible storage can be turned back into a system.
        var storedTypes = typesource.Where(X => X.IsExtended<GarririaElementStorage>())
            .Select(X => new Tuple<ElementType, GarririaElementStorage>(X, X.Extend<GarririaElementStorage>()))
            .ToList();
        // Each return inside this lambda skips only the current type, as continue would.
        storedTypes.ForEach(z =>
        {
            var sys = serializer.DeserializeToSystem(z.Item2.JsonObject, CancellationToken.None);
            var targetCat = ServiceLocator.Instance.Resolve<IGarririaSystemToTargetElementType>().TranslateCategory(sys);
            // The LOD is the one recorded in the type's storage; a type whose LOD is no longer
            // offered for the layout tool is left out.
            var lod = ServiceLocator.Instance.Resolve<ILodProvider>().GetAvailableLODsForLayoutTool().FirstOrDefault(x => x.LodNumber == z.Item2.CurrentLOD);
            if (lod == null)
            {
                return;
            }
            // Element ids are sent to the page as long values taken from IntegerValue.
            var usedByElements = systemToElementType.FetchAllElementsUsingGarririaElementType(app.ActiveUIDocument.Document, z.Item1).Select<ElementId, long>(x => x.IntegerValue).ToList();
            if (usedByElements.Count() == 0)
            {
                return;
            }
            var layerdetail = TypeLogic.GenerateLayerDetail(sys, lod, targetCat);
            res.Add(new GarririaSystemsData()
            {
                garririaSystemCode = sys.Code,
                systemLayout = ConvertLayersToSystemLayout(layerdetail).ToList(),
                usedByElements = usedByElements
            });
        });
        return res;
    }

    /// <summary>
    /// Returns object so that ProcessRequest serializes the list produced by the queued function
    /// without needing its type.
    /// </summary>
    private object GetUsedGarririaSystems()
    {
        var serializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
        var systemToElementType = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>();
        var eventmanager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
        var queueentry = new QueueItemFunction<List<GarririaSystemsData>>()
        {
            FunctionToExecute = (app) => GetUsedGarririaSystems(app)
        };
        eventmanager.EnqueueItem(queueentry);
        queueentry.Completed.WaitOne(Timeout.Infinite);
        queueentry.ReThrowIfNeeded();
        return queueentry.Result;
    }

    /// <summary>
    /// Recurses to the innermost exception, so an exception wrapping one that wraps an
    /// ArgumentException yields the ArgumentException message.
    /// </summary>
    private string GetInnerException(Exception ex)
    {
        if (ex.InnerException != null)
        {
            return GetInnerException(ex.InnerException);
        }
        return ex.Message;
    }

    /// <summary>
    /// The action runs synchronously on the calling thread before the first await, so queued
    /// document work blocks this thread until it finishes. Any exception from the action or from
    /// resolve goes to reject.
    /// </summary>
    private async Task ProcessRequest(
        IJavascriptCallback resolve,
        IJavascriptCallback reject,
        Func<object?> action,
        string methodName)
    {
        var logger = ServiceLocator.Instance.Resolve<ILogger>();

        try
        {
            // Skips all work when the page callback is already disposed or cannot run, so nothing
            // is computed for a page that cannot receive it.
            if (resolve.IsDisposed || !resolve.CanExecute)
            {
                return;
            }

            if (!resolve.IsDisposed && resolve.CanExecute)
            {
                var result = action();

                if (result == null)
                {
                    // Checked again because the action may have blocked for a long time, during
                    // which the page could have disposed the callback.
                    if (!resolve.IsDisposed && resolve.CanExecute)
                    {
                        // SerializeObject(null) produces the text "null", so the page still
                        // receives a value.
                        await resolve.ExecuteAsync(JsonConvert.SerializeObject(null));
                    }
                }
                else
                {
                    if (!resolve.IsDisposed && resolve.CanExecute)
                    {
                        await resolve.ExecuteAsync(JsonConvert.SerializeObject(result));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logs under the method name passed in, so each exposed call can be told apart in the
            // logs.
            logger.Error($"Error calling JS {methodName}");
            logger.Error(ex.Message);
            logger.Error(ex.StackTrace);
            Trace.TraceError($"Error calling JS {methodName}");
            Trace.TraceError(ex.Message);
            System.Diagnostics.Trace.TraceError(ex.StackTrace);
            // Reject receives only the innermost message, without the stack trace.
            if (!reject.IsDisposed && reject.CanExecute)
            {
                await reject.ExecuteAsync(GetInnerException(ex));
            }
        }
    }
}
