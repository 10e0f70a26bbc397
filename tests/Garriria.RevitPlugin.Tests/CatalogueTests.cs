using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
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
        var error = Assert.ThrowsAny<Exception>(() => catalogue.GetSystem("X999", token, new ProjectInformation()));
        Assert.Contains("X999", error.Message);
    }
}
