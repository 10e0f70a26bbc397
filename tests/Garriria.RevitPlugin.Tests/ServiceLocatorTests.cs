/*
 * Pins down how ServiceLocator.Instance answers: ILodProvider is one shared instance for both
 * GetInstance and Resolve, IExposedJavascriptFunctions resolves to its export, IRuleLogic is a new
 * RuleLogic on each request, an unknown interface throws, and a registered instance takes
 * precedence.
 */
using Garriria.RevitPlugin.ExposedFunctions;
using Garriria.RevitPlugin.Model.Rules;
using Garriria.RevitPlugin.Model.SystemConstants;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

public class ServiceLocatorTests
{
    [Fact]
    public void ResolvesSingletonsExportsAndConcretes()
    {
        var locator = ServiceLocator.Instance;

        var lods = locator.GetInstance<ILodProvider>();
        Assert.IsType<LodProvider>(lods);
        Assert.Same(lods, locator.Resolve<ILodProvider>());

        Assert.IsType<ExposedJavascriptFunctions>(locator.GetInstance<IExposedJavascriptFunctions>());

        var rules = locator.GetInstance<IRuleLogic>();
        Assert.IsType<RuleLogic>(rules);
        // NotSame: a second request builds a new instance.
        Assert.NotSame(rules, locator.GetInstance<IRuleLogic>());

        // No registration or export exists for IDisposable, so GetInstance throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => locator.GetInstance<IDisposable>());
    }

    [Fact]
    public void RegisteredInstanceWins()
    {
        var locator = ServiceLocator.Instance;
        var original = locator.GetInstance<IGarririaSystemToTargetElementType>();
        var mine = new GarririaSystemToTargetElementType();
        try
        {
            locator.RegisterServiceByInstance<IGarririaSystemToTargetElementType>(mine);
            Assert.True(locator.IsRegistered<IGarririaSystemToTargetElementType>());
            Assert.Same(mine, locator.Resolve<IGarririaSystemToTargetElementType>());
        }
        finally
        {
            // Put back so later tests resolve the original instance.
            locator.RegisterServiceByInstance(original);
        }
    }
}
