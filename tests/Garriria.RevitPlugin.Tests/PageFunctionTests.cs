/*
 * Drives the page-callable functions through the IExposedJavascriptFunctions instance that the
 * service locator returns. Each call gets two recording callbacks and blocks until one of them
 * fires. Call builds the Answer pair and waits up to 30 seconds for whichever callback completes
 * first. Resolved then fails on any rejection and parses the single argument passed to resolve as
 * JSON. xUnit makes a new instance for every test, so each test gets its own active document.
 * Tests that change process-wide state (saved settings, the registered catalogue) put it back in
 * finally blocks so that later tests start from the same state.
 */
using System.Net.Http;
using Autodesk.Revit.DB;
using CefSharp;
using Garriria.RevitPlugin.ExposedFunctions;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

/// <summary>
/// The seven functions a page calls, reached as the page's host reaches them (the MEF export through
/// the service locator), answering through stand-in resolve and reject callbacks.
/// </summary>
public class PageFunctionTests
{
    /// <summary>
    /// The document this test's constructor opened; no other test instance shares it.
    /// </summary>
    private readonly Document doc;

    /// <summary>
    /// Each test starts on a new active document, against the catalogue stand-in (LOCAL, nl_NL).
    /// </summary>
    public PageFunctionTests()
    {
        // OpenDocument also sets this document as the UIApplication's active UI document and
        // raises view activation, so code that asks the host for the active document finds this
        // one.
        doc = RevitHost.OpenDocument();
        Catalogue.Start();
    }

    /// <summary>
    /// A property rather than a cached field, so every use asks the locator again and picks up any
    /// service registered in the meantime.
    /// </summary>
    private static IExposedJavascriptFunctions Page => ServiceLocator.Instance.GetInstance<IExposedJavascriptFunctions>();

    [Fact]
    public void GetGarririaPluginVersionAnswersTheAddinsVersion()
    {
        // The resolved value is a JSON object string; Version.ToString() on an assembly version
        // gives all four parts, so the page value must carry all four.
        var answer = Call((resolve, reject) => Page.GetGarririaPluginVersion(resolve, reject));

        Assert.Equal(typeof(AddinBase).Assembly.GetName().Version.ToString(), (string)answer.Resolved()["GarririaVersion"]);
    }

    [Fact]
    public void GetDatabaseSettingsListsEveryDatabaseAndLanguageWithTheSavedPairActive()
    {
        var entries = (JArray)Call((resolve, reject) => Page.GetDatabaseSettings(resolve, reject)).Resolved();

        // Six entries, and the Distinct count on the DbCode/LanguageCode key shows that no
        // database-language pair is listed twice.
        Assert.Equal(6, entries.Count);
        Assert.Equal(6, entries.Select(X => $"{X["DbCode"]}/{X["LanguageCode"]}").Distinct().Count());
        // Assert.Single fails on zero or on more than one flagged entry, so exactly one pair may
        // be marked active.
        var active = Assert.Single(entries, X => (bool)X["ActiveConfiguration"]);
        Assert.Equal("LOCAL", (string)active["DbCode"]);
        Assert.Equal("nl_NL", (string)active["LanguageCode"]);
        Assert.Equal("Local catalogue", (string)active["DbLabel"]);
    }

    [Fact]
    public void SetActiveDatabaseStoresAKnownPairAndRefusesAnUnknownOne()
    {
        // SetActive persists to Settings.Default, so the finally block must run even when an
        // assert fails; otherwise GARRIRIA/fr_FR would leak into later tests.
        try
        {
            // Both an unknown database and a known database with a language it does not offer
            // resolve false.
            Assert.False(SetActive("NOPE", "nl_NL"));
            Assert.False(SetActive("GARRIRIA", "de_DE"));
            // A refused pair leaves the stored database and language exactly as they were.
            Assert.Equal(("LOCAL", "nl_NL"), (Settings.Default.DatabaseCode, Settings.Default.Language));

            Assert.True(SetActive("GARRIRIA", "fr_FR"));
            Assert.Equal(("GARRIRIA", "fr_FR"), (Settings.Default.DatabaseCode, Settings.Default.Language));
        }
        finally
        {
            // Save() wrote the pair to the user's settings file; put the stored defaults back.
            Settings.Default.Reset();
            // Start runs again after Reset, as it does in the constructor, so the next test begins
            // from the restored defaults.
            Catalogue.Start();
        }
    }

    [Fact]
    public void GetGarririaSystemDataAnswersTheLayoutAtLod600()
    {
        // No LOD is passed; the layout that comes back is the one the test name ties to LOD 600.
        var data = Call((resolve, reject) => Page.GetGarririaSystemData("W111", resolve, reject)).Resolved();

        Assert.Equal("W111", (string)data["garririaSystemCode"]);
        // Each layer is flattened to "index type thickness code". Thickness is printed with the
        // invariant culture so that 12.5 cannot turn into 12,5 under another locale. The profile
        // layer's code also carries the insulation text.
        Assert.Equal(new[]
            {
                "0 Board 12.5 Garriria GB-A 12.5",
                "1 Profile 50 Garriria MS-50 - 40 mm Garriria MW Acoustic",
                "2 Board 12.5 Garriria GB-A 12.5",
            },
            data["systemLayout"].Select(X => $"{X["layerIndex"]} {X["layerType"]} {((double)X["layerThickness"]).ToString(System.Globalization.CultureInfo.InvariantCulture)} {X["layerTypeCode"]}"));
    }

    [Fact]
    public void DownloadGarririaSystemDuplicatesTheTargetTypeAndLinksTheSystem()
    {
        // Downloading W111 at LOD 300 under a new type name resolves true.
        Assert.True(Download("W111", 300, "W111 page"));

        // Exactly one WallType has the requested name, and its storage records the LOD that was
        // asked for.
        var type = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>(), X => X.Name == "W111 page");
        Assert.Equal(300, type.Extend<GarririaElementStorage>().CurrentLOD);
        // The source types were built with one layer, so more than one layer shows that the
        // catalogue layout replaced it.
        Assert.True(type.GetCompoundStructure().GetLayers().Count > 1);
        // "Wall 100" still exists, so the new type was added beside it and the source was not
        // renamed.
        Assert.Contains(new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>(), X => X.Name == "Wall 100");

        // A name already in use and an empty name both resolve false.
        Assert.False(Download("W112", 300, "W111 page"));
        Assert.False(Download("W112", 300, ""));
        // Neither refused download adds a type; the first one is still the only "W111 page".
        Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>(), X => X.Name == "W111 page");
    }

    [Fact]
    public void GetUsedGarririaSystemsDataAnswersTheLinkedTypesWallsUse()
    {
        Assert.True(Download("W111", 300, "W111 used"));
        Assert.True(Download("W112", 300, "W112 unused"));
        var type = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().Single(X => X.Name == "W111 used");
        Wall wall;
        // Placing a wall needs an open transaction, as in RevitHost.OpenDocument.
        using (var t = new Transaction(doc, "use"))
        {
            t.Start();
            wall = RevitHost.AddWall(doc, type, 3000, 2000);
            t.Commit();
        }

        var used = (JArray)Call((resolve, reject) => Page.GetUsedGarririaSystemsData(resolve, reject)).Resolved();

        // Only W111 is listed. W112 has no walls, and the two setup walls use "Wall 100", which
        // carries no Garriria storage.
        var entry = Assert.Single(used);
        Assert.Equal("W111", (string)entry["garririaSystemCode"]);
        // usedByElements holds element ids as integers; the wall added above is the only user.
        Assert.Equal(new long[] { wall.Id.IntegerValue }, entry["usedByElements"].Select(X => (long)X));
        Assert.NotEmpty((JArray)entry["systemLayout"]);
    }

    [Fact]
    public void ChangeGarririaLodForLayoutToolBringsEveryStoredTypeToLod600()
    {
        // Two types linked at different starting LODs, 300 and 100.
        Assert.True(Download("W111", 300, "W111 lod"));
        Assert.True(Download("D112", 100, "D112 lod"));

        Assert.True((bool)Call((resolve, reject) => Page.ChangeGarririaLODForLayoutTool(resolve, reject)).Resolved());

        // Only types carrying GarririaElementStorage are counted; the three setup types have none,
        // so exactly the two downloads are found.
        var stored = new FilteredElementCollector(doc).WhereElementIsElementType().OfType<ElementType>()
            .Where(X => X.IsExtended<GarririaElementStorage>()).ToList();
        Assert.Equal(2, stored.Count);
        // Both types end at 600, whatever LOD they started from.
        Assert.All(stored, X => Assert.Equal(600, X.Extend<GarririaElementStorage>().CurrentLOD));
    }

    [Fact]
    public void AFailureRejectsWithTheInnermostMessage()
    {
        // The registered catalogue is kept so the finally block can put it back; otherwise every
        // later test would meet the failing one.
        var catalogue = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>();
        ServiceLocator.Instance.RegisterServiceByInstance<IFourFlyingInterface>(new UnreachableCatalogue());
        try
        {
            // GetToken throws before any system is fetched.
            var answer = Call((resolve, reject) => Page.GetGarririaSystemData("W111", resolve, reject));

            // Resolve never fires. Reject receives a single argument: the HttpRequestException's
            // message, not the AggregateException wrapper's.
            Assert.Null(answer.Resolve.Received);
            Assert.Equal(new object[] { "No such host is known." }, answer.Reject.Received);
        }
        finally
        {
            ServiceLocator.Instance.RegisterServiceByInstance(catalogue);
        }
    }

    /// <summary>
    /// Sends the pair under the keys DbCode and LanguageCode, as the page would, and reads back the
    /// resolved boolean.
    /// </summary>
    private static bool SetActive(string db, string language) =>
        (bool)Call((resolve, reject) => Page.SetActiveDatabase(
            new Dictionary<string, object> { ["DbCode"] = db, ["LanguageCode"] = language }, resolve, reject)).Resolved();

    /// <summary>
    /// Sends the keys garririaSystemCode, lod and typeName, and reads back whether the download
    /// succeeded.
    /// </summary>
    private static bool Download(string code, int lod, string name) =>
        (bool)Call((resolve, reject) => Page.DownloadGarririaSystem(
            new Dictionary<string, object> { ["garririaSystemCode"] = code, ["lod"] = lod, ["typeName"] = name }, resolve, reject)).Resolved();

    /// <summary>
    /// Calls a page function and waits until it has answered through one of its callbacks.
    /// </summary>
    private static Answer Call(Action<IJavascriptCallback, IJavascriptCallback> call)
    {
        // Fresh callbacks for every call, so an answer from one call can never satisfy the wait of
        // another.
        var answer = new Answer(new Callback(), new Callback());
        call(answer.Resolve, answer.Reject);
        // WhenAny completes on whichever callback fires first; Wait returns false after 30
        // seconds, which becomes a failed assert instead of a hang.
        var done = Task.WhenAny(answer.Resolve.Done, answer.Reject.Done).Wait(TimeSpan.FromSeconds(30));
        Assert.True(done, "the page function did not answer");
        return answer;
    }

    private sealed record Answer(Callback Resolve, Callback Reject)
    {
        public JToken Resolved()
        {
            // A rejection fails the test and shows the first rejected argument as the reason.
            Assert.True(Reject.Received == null, $"rejected: {Reject.Received?[0]}");
            // Resolve must have received exactly one argument, a string. JToken.Parse accepts an
            // object, an array or a bare true or false.
            var parms = Assert.IsType<object[]>(Resolve.Received);
            return JToken.Parse(Assert.IsType<string>(Assert.Single(parms)));
        }
    }

    /// <summary>
    /// A page's callback: records what the function sends it.
    /// </summary>
    private sealed class Callback : IJavascriptCallback
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps waiting continuations from running inline on the
        /// thread that calls ExecuteAsync.
        /// </summary>
        private readonly TaskCompletionSource<object[]> received = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task Done => received.Task;

        /// <summary>
        /// Null until the callback has executed. A call with no arguments gives an empty array, so
        /// "not called" and "called with nothing" stay distinct.
        /// </summary>
        public object[] Received => received.Task.IsCompleted ? received.Task.Result : null;

        public bool IsDisposed => false;

        public bool CanExecute => true;

        public Task ExecuteAsync(params object[] parms)
        {
            // TrySetResult keeps the first arguments it receives and ignores any later call
            // instead of throwing.
            received.TrySetResult(parms);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The catalogue as seen when its host cannot be reached: the web call's failure comes wrapped.
    /// </summary>
    private sealed class UnreachableCatalogue : IFourFlyingInterface
    {
        /// <summary>
        /// The inner HttpRequestException is wrapped in an AggregateException, so the message
        /// asserted above has to come from the inner exception.
        /// </summary>
        public string GetToken() => throw new AggregateException(new HttpRequestException("No such host is known."));

        /// <summary>
        /// Throws a different exception from GetToken, so reaching it would not produce the
        /// asserted message.
        /// </summary>
        public ISystem4FL GetSystem(string code, string token, ProjectInformation projectInformation) => throw new NotSupportedException();
    }
}
