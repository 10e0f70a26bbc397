/*
 * Checks the JSON serializers obtained from the service locator and the equality that the round
 * trip relies on. The system round trip builds a GarririaSystem with a property tagged with a LOD
 * and a frame with an exterior side, a material and insulation, then compares the result through
 * IGarririaSystem equality. The equality test shows that objects with filled lists differ from
 * objects whose lists are left unset. The rule test shows that interface-typed collections come
 * back as their concrete classes.
 */
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.Rules.Configuration;
using Garriria.RevitPlugin.Model.Rules.Configuration.Json;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

public class SerializerTests
{
    [Fact]
    public void SystemSurvivesJsonRoundTrip()
    {
        // A LOD that carries a number and a flag, attached to the one property.
        var lod = new LOD { DisplayName = "LOD 300", LodNumber = 300, GeneratesFrames = true };
        var board = new GarririaMaterial { ID = "GB-A", Name = "Board", Properties = new() };
        var system = new GarririaSystem
        {
            Code = "W111",
            TimeStamp = new DateTime(2026, 1, 2),
            Width = 75,
            Rule = "rule",
            Properties = new() { new GarririaProperty { Code = "ASIRW", Value = "44", LOD = lod } },
            Frames = new()
            {
                new GarririaFrame
                {
                    Properties = new(),
                    ExtriorSide = new GarririaSide { Thickness = 12.5, MaterialId = "GB-A", Material = board },
                    Insulation = new GarririaInsulation { Thickness = 40 },
                },
            },
        };
        // Obtained from the locator, as the add-in would get it.
        var serializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();

        var json = serializer.SerializeToString(system, CancellationToken.None);
        var back = serializer.DeserializeToSystem(json, CancellationToken.None);

        // Compares through the IGarririaSystem equality; the next two lines read nested values
        // directly, so a loose Equals cannot hide a lost LOD number or thickness.
        Assert.Equal<IGarririaSystem>(system, back);
        Assert.Equal(300, back.Properties[0].LOD.LodNumber);
        Assert.Equal(12.5, back.Frames[0].ExtriorSide.Thickness);
    }

    [Fact]
    public void ASystemFrameOrMaterialWithPropertiesDiffersFromOneWithoutLists()
    {
        var property = new GarririaProperty { Code = "ASIRW", Value = "44" };
        var system = new GarririaSystem { Code = "W111", Properties = new() { property }, Frames = new() { new GarririaFrame() } };

        // Each pair differs only in lists set on one side and left unset on the other, and every
        // comparison must be false.
        Assert.False(system.Equals(new GarririaSystem { Code = "W111" }));
        Assert.False(system.Equals(new GarririaSystem { Code = "W111", Properties = new() { property } }));
        Assert.False(new GarririaFrame { Properties = new() { property } }.Equals(new GarririaFrame()));
        Assert.False(new GarririaMaterial { ID = "GB-A", Properties = new() { property } }.Equals(new GarririaMaterial { ID = "GB-A" }));
    }

    [Fact]
    public void RuleSetReadsInterfacesThroughTheFactory()
    {
        // The JSON has no type names, so the serializer itself must decide which concrete class to
        // build for each interface-typed list.
        const string json = @"{""Rules"":[{""Label"":""Height"",""Language"":""nl_NL"",
            ""Questions"":[{""Code"":""Q1"",""Options"":[{""Code"":""A"",""Label"":""Yes""}]}]}]}";

        var set = ServiceLocator.Instance.GetInstance<IGarririaRuleSerializer>().Deserialize(json, CancellationToken.None);

        // IsType on every level shows that Rule, Question and Option are the classes that were
        // created.
        var rule = Assert.IsType<Rule>(Assert.Single(set.Rules));
        var question = Assert.IsType<Question>(Assert.Single(rule.Questions));
        Assert.Equal("Yes", Assert.IsType<Option>(Assert.Single(question.Options)).Label);
    }
}
