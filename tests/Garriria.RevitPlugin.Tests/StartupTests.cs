/*
 * Covers start-up pieces: ribbon panel lookup on a bare UIControlledApplication, the services
 * AddinBase registers once RevitHost has opened a document, and button relabelling when a language
 * is saved.
 */
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Configuration;
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.Translations;
using Garriria.RevitPlugin.Utils;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

public class StartupTests
{
    [Fact]
    public void GetRibbonPanelReusesAnExistingPanel()
    {
        var app = new UIControlledApplication(new UIApplication(new Autodesk.Revit.ApplicationServices.Application()));

        // Asks twice with the same tab and title; the second call returns the first panel, and
        // only one panel exists on the add-ins tab.
        var first = app.GetRibbonPanel("addins", "DorraVel Garriria");
        var second = app.GetRibbonPanel("addins", "DorraVel Garriria");

        Assert.Same(first, second);
        Assert.Single(app.GetRibbonPanels(Tab.AddIns));
    }

    [Fact]
    public void RegisteredServicesWorkOnAnActivatedDocument()
    {
        var doc = RevitHost.OpenDocument();
        var guard = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>();

        // A freshly opened document has no GarririaMainSettings entity yet, so GetEntity gives
        // null.
        Assert.Null(guard.GetEntity(doc));
        // A document not opened through RevitHost is not tracked by the guard, and asking for its
        // entity throws.
        Assert.ThrowsAny<Exception>(() => guard.GetEntity(new Autodesk.Revit.DB.Document()));
        Assert.Contains(ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().LoadAvailableConfiguration().AvailableDatabases,
            X => X.DatabaseCode == "LOCAL");
        Assert.NotEmpty(ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>().GetClassificationCodes());
        // Without a swap, the locator returns the FourFlyingInterface class itself.
        Assert.IsType<FourFlyingInterface>(ServiceLocator.Instance.GetInstance<IFourFlyingInterface>());
    }

    [Fact]
    public void SavingALanguageRelabelsTheRibbonButtons()
    {
        // Uses the panel on RevitHost.Controlled, the application AddinBase registered its
        // services with.
        var panel = RevitHost.Controlled.GetRibbonPanel("addins", "DorraVel Garriria");
        var rules = (PushButton)panel.AddItem(new PushButtonData("Regels", "Regels", "", ""));
        var other = (PushButton)panel.AddItem(new PushButtonData("Other", "Other", "", ""));

        // Only the button named "Regels" gets a translation ("Rules" in en_US); "Other" keeps its
        // text.
        ServiceLocator.Instance.GetInstance<ITranslator>().TranslateRibbon("en_US");

        Assert.Equal("Rules", rules.ItemText);
        Assert.Equal("Other", other.ItemText);
    }
}
