/*
 * Tests for the catalogue path. The first test fetches a system through the registered
 * IFourFlyingInterface from the in-process catalogue and expects an unknown code to throw. The
 * second reads a stored reply, empties some of its sections, and converts it the same way. Each
 * test calls Catalogue.Start first so the services are registered and the settings point at the
 * LOCAL database.
 */
using CatalogueServer;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

public class CatalogueTests
{
    [Fact]
    public void FetchesASystemWithAToken()
    {
        Catalogue.Start();
        var catalogue = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>();

        var token = catalogue.GetToken();
        var system = catalogue.GetSystem("W111", token, new ProjectInformation());

        Assert.False(string.IsNullOrEmpty(token));
        Assert.NotNull(system);
        // An unknown code must make GetSystem throw, and the message must name the code that was
        // asked for.
        var error = Assert.ThrowsAny<Exception>(() => catalogue.GetSystem("X999", token, new ProjectInformation()));
        Assert.Contains("X999", error.Message);
    }

    [Fact]
    public void AReplyWithEmptySectionsStillConverts()
    {
        Catalogue.Start();
        var reply = JObject.Parse(File.ReadAllText(Path.Combine(CatalogueHost.DefaultDataFolder, "W111.json")));
        // Blank out a product's composition and another product's property set, then add an empty
        // property set "Leeg" to the system. This checks that the mapping copes with sections that
        // are present but empty.
        var products = (JObject)reply["W111"]!["LinkedProducts"]!;
        products["GB-A-12.5"]!["Attributes"]!["composition"] = new JObject();
        products["MW-ACOUSTIC"]!["Attributes"]!["propertyset"] = new JObject();
        reply["W111"]!["Attributes"]!["propertyset"]!["Leeg"] = new JObject();

        var fl = reply.VisitSystem();
        // The material resolver ignores the attribute argument and resolves each source through
        // FetchMaterial.
        var system = fl.ToSystem((s, atr) => fl.FetchMaterial(s));

        // The empty set must still come through as exactly one property set with no attributes.
        Assert.Empty(Assert.Single(fl.PropertySets, X => X.Name == "Leeg").Attributes);
        Assert.Equal("Garriria GB-A 12.5", system.Frames[0].ExtriorSide.Material.ID);
        Assert.Equal("Garriria MW Acoustic", system.Frames[0].Insulation.Material.ID);
    }
}
