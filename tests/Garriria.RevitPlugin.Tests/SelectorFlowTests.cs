/*
 * Exercises the selector flow. A relay loop receives system codes over a local channel, the
 * download-mapping view model writes mapped classification values onto new or linked types, and
 * each mapping row validates its target. UI collaborators are replaced process-wide through
 * ServiceSwap: RecordingWindows captures every shown view model and answers dialogs through
 * OnShow, and InlineDispatcher stands in where WPF would be needed. Download fetches and converts
 * a catalogue system for direct use. Until polls a reader every 50 ms for up to 30 seconds;
 * UpdateTests uses both helpers as well.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Controllers;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Utils;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Garriria.RevitPlugin.ViewModel;
using Garriria.RevitPlugin.ViewModel.Selector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Res = Garriria.RevitPlugin.Resources.Languages.Resources;

namespace Garriria.RevitPlugin.Tests;

public class SelectorFlowTests
{
    [Fact]
    public void RelayLoopAnswersOkForAGoodCodeAndTheMessageForAnUnknownOne()
    {
        // The value Start returns is used as the host that registers channels, carries messages
        // and holds the replies.
        var host = Catalogue.Start();
        RevitHost.OpenDocument();
        var windows = new RecordingWindows();
        var controller = (BaseLogicController)ServiceLocator.Instance.GetInstance<IBaseLogicController>();
        // The channel id comes from the controller's private field by reflection; the host uses it
        // as the key for registration, sending and replies.
        var channel = typeof(BaseLogicController).GetField("applicationIDForWebSocket", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(controller).ToString();
        // Both swaps are disposed when the method returns, after the finally block has run.
        using var swapWindows = ServiceSwap.Swap<IWindowController>(windows);
        using var swapDispatcher = ServiceSwap.Swap<IThreadDispatcher>(new InlineDispatcher());
        // The relay URL is pointed at a local port and restored in finally, because
        // Settings.Default is shared by the whole process.
        var relay = Settings.Default.RelayServiceUrl;
        Settings.Default.RelayServiceUrl = "http://127.0.0.1:5580";
        try
        {
            // Run opens the socket, and messages are sent only once the host reports that the
            // channel is registered.
            controller.Run(new ExternalCommandData { Application = RevitHost.UiApp });
            Until(() => host.IsRegistered(channel));
            // Both codes are sent before any reply is awaited, so the loop has to keep serving
            // after the first message.
            var good = host.Send(channel, "W111");
            var unknown = host.Send(channel, "X999");

            // Until counts a null reply as "not yet", so each line waits for its own reply string.
            var goodReply = JObject.Parse(Until(() => host.GetReply(channel, good)));
            var unknownReply = JObject.Parse(Until(() => host.GetReply(channel, unknown)));

            Assert.True((bool)goodReply["ok"]);
            // Assert.Single shows that exactly one window opened, the DownloadMappingViewModel for
            // W111; the unknown code opens none.
            Assert.Equal("W111", Assert.IsType<DownloadMappingViewModel>(Assert.Single(windows.Shown)).SystemCode);
            Assert.False((bool)unknownReply["ok"]);
            // The failure message names the code that was not found.
            Assert.Contains("X999", (string)unknownReply["message"]);
        }
        finally
        {
            // The socket is closed even when an assert fails, so the channel does not outlive the
            // test.
            controller.CloseSocket();
            Settings.Default.RelayServiceUrl = relay;
        }
    }

    [Fact]
    public void NewTypeAndLinkTypeWriteTheMappedClassificationsAndStoreTheSelections()
    {
        Catalogue.Start();
        var doc = RevitHost.OpenDocument();
        var wall = RevitHost.TypeNamed(doc, "Wall 100");
        // Two text parameters on "Wall 100" become the mapping targets; each target key is the
        // parameter's ForgeTypeId string.
        var sfb = wall.AddParameter("NL-SfB code", SpecTypeId.String.Text);
        var stabu = wall.AddParameter("STABU code", SpecTypeId.String.Text);
        var targets = new[] { sfb, stabu }.Select(X => new ClassificationTarget { Label = X.Definition.Name, Target = X.GetTypeId().TypeId }).ToList();
        var system = Download("W111");
        var windows = new RecordingWindows();
        using var swap = ServiceSwap.Swap<IWindowController>(windows);

        var first = new DownloadMappingViewModel(system, targets);
        var rows = first.Mapping.Viewmodels.ToDictionary(X => X.ClassificationCode);
        // NL-SfB is enabled and pointed at the first parameter. STABU is only given a target and
        // is not enabled here, which is why the created type's STABU value stays null below.
        rows["NL-SfB"].IsEnabled = true;
        rows["NL-SfB"].TargetPropertyKey = targets[0].Target;
        rows["STABU"].TargetPropertyKey = targets[1].Target;
        // Answers the naming dialog: the proposed name comes from the catalogue, an existing type
        // name disables Confirm, and a fresh name confirms.
        windows.OnShow = vm =>
        {
            var naming = (NewTypeViewmodel)vm;
            Assert.Equal("Metalstud wand 75 mm, enkel beplaat", naming.TypeName);
            naming.TypeName = "Wall 100";
            Assert.False(naming.CommandConfirm.CanExecute(null));
            naming.TypeName = "W111 mapped";
            naming.CommandConfirm.Execute(null);
        };
        // ShowWindow calls OnShow inline, so by the time Execute returns the type exists and the
        // asserts below can read it at once.
        first.CommandNewType.Execute(null);

        var created = RevitHost.TypeNamed(doc, "W111 mapped");
        // Only the enabled row writes its value.
        Assert.Equal("22.21", created.LookupParameter("NL-SfB code").AsString());
        Assert.Null(created.LookupParameter("STABU code").AsString());
        // A type created through this view model is stored at LOD 100.
        Assert.Equal(100, created.Extend<GarririaElementStorage>().CurrentLOD);
        // The last shown view model is the success notification; notifications are recorded but
        // never passed to OnShow.
        Assert.Equal(Res.CreateSuccess, Assert.IsType<NotificationViewModel>(windows.Shown.Last()).NotificationMessage);
        // The selections are kept as JSON in the document's GarririaMainSettingsV2Store entity.
        var stored = JsonConvert.DeserializeObject<GarririaMainSettingsV2>(
            ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettingsV2Store>>().GetEntity(doc).Data);
        Assert.Contains(stored.ClassificationSelections, X => X.ClassificationCodePim == "NL-SfB" && X.IsActiveForMapping && X.TargetPropertyCode == targets[0].Target);

        // A second download starts from the stored selections.
        var second = new DownloadMappingViewModel(system, targets);
        // The new view model preloads the NL-SfB target from the stored selections without any row
        // being set by hand.
        Assert.Equal(targets[0].Target, second.Mapping.Viewmodels.Single(X => X.ClassificationCode == "NL-SfB").TargetPropertyKey);
        windows.OnShow = vm =>
        {
            var picking = (LinkTypeViewModel)vm;
            // Linking picks the existing "Wall 100" instead of creating a type, and the same
            // mapped value is then written onto it.
            picking.SelectedType = picking.Types.Single(X => X.Name == "Wall 100");
            picking.CommandConfirm.Execute(null);
        };
        second.CommandLinkType.Execute(null);

        Assert.Equal("22.21", wall.LookupParameter("NL-SfB code").AsString());
        Assert.Equal(Res.LinkSuccess, Assert.IsType<NotificationViewModel>(windows.Shown.Last()).NotificationMessage);
    }

    [Fact]
    public void TwoEnabledRowsOnOneTargetBothCarryTheErrorUntilOneMovesOrIsDisabled()
    {
        Catalogue.Start();
        RevitHost.OpenDocument();
        // Targets "a" and "b" are bare keys; validation needs no matching parameter in the
        // document.
        var targets = new[] { "a", "b" }.Select(X => new ClassificationTarget { Label = X, Target = X }).ToList();
        var rows = new DownloadMappingViewModel(Download("W112"), targets).Mapping.Viewmodels.ToDictionary(X => X.ClassificationCode);
        var pair = new[] { rows["NL-SfB"], rows["STABU"] };
        // For each row, true only when it has errors and its single TargetPropertyKey error is the
        // mapping-target message.
        bool[] Errors() => pair.Select(X => X.HasErrors && X.GetErrors(nameof(X.TargetPropertyKey)).Cast<string>().Single() == Res.Error_MappingTarget).ToArray();
        foreach (var row in pair) { row.IsEnabled = true; row.TargetPropertyKey = "a"; }

        // Both rows carry the error, not just the one set last.
        Assert.Equal(new[] { true, true }, Errors());
        // Moving one row to "b" clears the error on both rows.
        pair[1].TargetPropertyKey = "b";
        Assert.Equal(new[] { false, false }, Errors());
        pair[1].TargetPropertyKey = "a";
        Assert.Equal(new[] { true, true }, Errors());
        // Disabling one row clears both, so a disabled row does not count as a duplicate.
        pair[1].IsEnabled = false;
        Assert.Equal(new[] { false, false }, Errors());
    }

    internal static IGarririaSystem Download(string code)
    {
        var catalogue = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>();
        // A fresh token and an empty ProjectInformation for every fetch.
        var fetched = catalogue.GetSystem(code, catalogue.GetToken(), new ProjectInformation());
        // Every material is fetched through the same fetched system; the lambda's second argument
        // is ignored.
        return fetched.ToSystem((X, atr) => fetched.FetchMaterial(X));
    }

    internal static T Until<T>(Func<T> read)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        T value;
        // read runs at least once. The loop stops when the value is set or when the deadline
        // passes, whichever comes first.
        while (!IsSet(value = read()) && DateTime.UtcNow < end)
            Thread.Sleep(50);
        // An unset final value fails with "Timed out" instead of being returned.
        Assert.True(IsSet(value), "Timed out");
        return value;
    }

    /// <summary>
    /// For a bool, "set" means true; for anything else it means non-null. A non-nullable value such
    /// as an int therefore always counts as set, so Until returns at once.
    /// </summary>
    private static bool IsSet<T>(T value) => value is bool b ? b : value != null;
}

/// <summary>
/// Records the view models the add-in shows, and plays the user's part in a dialog.
/// </summary>
internal class RecordingWindows : IWindowController
{
    /// <summary>
    /// Kept in show order; the tests read the last entry to find notifications.
    /// </summary>
    public List<ViewModelBase> Shown { get; } = new();

    public Action<ViewModelBase> OnShow { get; set; }

    public void ShowWindow(ViewModelBase vm)
    {
        Shown.Add(vm);
        // Notifications skip OnShow, so a dialog handler that casts its argument never receives a
        // NotificationViewModel.
        if (vm is not NotificationViewModel)
            OnShow?.Invoke(vm);
    }

    /// <summary>
    /// Always false, so the add-in always sees no open window.
    /// </summary>
    public bool HasOpenWindow() => false;
}

/// <summary>
/// Runs sent work at once on the calling thread, where the add-in's dispatcher would need WPF.
/// </summary>
internal class InlineDispatcher : IThreadDispatcher
{
    /// <summary>
    /// A base SynchronizationContext, not tied to any UI thread.
    /// </summary>
    public SynchronizationContext Context { get; } = new();

    public void Dispose() { }
}

/// <summary>
/// Replaces a process-wide service and puts back what was there, or nothing.
/// </summary>
internal static class ServiceSwap
{
    public static IDisposable Swap<T>(T instance)
    {
        // Whether a registration existed decides how Restore undoes the swap.
        var had = ServiceLocator.Instance.IsRegistered<T>();
        var previous = had ? ServiceLocator.Instance.Resolve<T>() : default;
        ServiceLocator.Instance.RegisterServiceByInstance(instance);
        return new Restore(() =>
        {
            if (had)
                ServiceLocator.Instance.RegisterServiceByInstance(previous);
            else
                ((Dictionary<Type, object>)typeof(ServiceLocator).GetField("instances", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(ServiceLocator.Instance)).Remove(typeof(T));
        });
    }

    private sealed class Restore(Action restore) : IDisposable
    {
        /// <summary>
        /// Runs the captured action on every call.
        /// </summary>
        public void Dispose() => restore();
    }
}
