using Autodesk.Revit.DB;
using CatalogueServer;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.LOD;
using Garriria.RevitPlugin.Model.Rules;
using Garriria.RevitPlugin.Model.SharedParameters;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Garriria.RevitPlugin.ViewModel.Neutral;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

/// <summary>Systems from the catalogue stand-in's data, linked to the types of a host document.</summary>
internal static class Systems
{
    // Read as FourFlyingInterface reads the catalogue's reply, without the HTTP round trip.
    public static IGarririaSystem Load(string code)
    {
        // Start first so the add-in's services and settings are in place before VisitSystem and
        // ToSystem run.
        Catalogue.Start();
        // The code names the data file: "W111" reads W111.json from the catalogue's data folder.
        var fl = JToken.Parse(File.ReadAllText(Path.Combine(CatalogueHost.DefaultDataFolder, code + ".json"))).VisitSystem();
        return fl.ToSystem((s, atr) => fl.FetchMaterial(s));
    }

    /// <summary>
    /// Single throws when the provider offers no LOD, or more than one, with that number.
    /// </summary>
    public static ILOD Lod(int number) => ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().Single(X => X.LodNumber == number);

    /// <summary>
    /// The tests treat the first wall type in the document as the one they link.
    /// </summary>
    public static WallType WallType(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().First();

    /// <summary>
    /// If change throws, Commit is skipped and the using statement disposes the uncommitted
    /// transaction. The result is returned so callers can check what the change gave back.
    /// </summary>
    public static T Write<T>(Document doc, Func<T> change)
    {
        using var t = new Transaction(doc, "test");
        t.Start();
        var result = change();
        t.Commit();
        return result;
    }

    /// <summary>
    /// Returns the id the add-in reports for the linked type. The tests below expect -1 when it
    /// refuses to link.
    /// </summary>
    public static int Link(Document doc, IGarririaSystem system, ElementType type, int lod) =>
        Write(doc, () => system.LinkGarririaSystemToRevitTypeAndReturnTypeId(type.Id.IntegerValue, Lod(lod), doc));

    // A second wall type, as the add-in makes one (Duplicate in a transaction).
    public static WallType NewWallType(Document doc, string name) => Write(doc, () => (WallType)WallType(doc).Duplicate(name));

    /// <summary>
    /// Throws for types that are not HostObjAttributes. Widths are in internal units (feet); they
    /// are converted to millimetres and rounded to three decimals so values like 12.5 compare
    /// exactly.
    /// </summary>
    public static double[] WidthsMm(ElementType type) =>
        ((HostObjAttributes)type).GetCompoundStructure().GetLayers().Select(X => Math.Round(UnitUtils.ConvertFromInternalUnits(X.Width, UnitTypeId.Millimeters), 3)).ToArray();

    /// <summary>
    /// Throws if the element lacks the built-in parameter, because get_Parameter then gives no
    /// object to call AsString on.
    /// </summary>
    public static string Text(Element element, BuiltInParameter id) => element.get_Parameter(id).AsString();

    /// <summary>
    /// Gives null when no parameter has that name, which is why some callers use ?. on the result.
    /// </summary>
    public static Parameter Named(Element element, string name) => element.Parameters.OfType<Parameter>().FirstOrDefault(X => X.Definition.Name == name);

    public static int StoredLod(ElementType type) => type.Extend<GarririaElementStorage>().CurrentLOD;
}

public class LinkingTests
{
    [Fact]
    public void LinkGivesTheTypeTheLayersMaterialsParametersAndStoredSystemOfItsLod()
    {
        var doc = RevitHost.OpenDocument();
        var wallType = Systems.WallType(doc);

        // Link at LOD 300. The expected widths below are that LOD's five layers; LOD 200 gives
        // three (see LodTests).
        var id = Systems.Link(doc, Systems.Load("W111"), wallType, 300);

        // Linking reuses the given type: the returned id is its own id, not a new type's.
        Assert.Equal(wallType.Id.IntegerValue, id);
        var structure = wallType.GetCompoundStructure();
        var layers = structure.GetLayers();
        Assert.Equal(new[] { 12.5, 5, 40, 5, 12.5 }, Systems.WidthsMm(wallType));
        Assert.Equal(new[] { MaterialFunctionAssignment.Finish1, MaterialFunctionAssignment.Structure, MaterialFunctionAssignment.Insulation, MaterialFunctionAssignment.Structure, MaterialFunctionAssignment.Finish1 },
            layers.Select(X => X.Function));
        Assert.Equal(new[] { "Garriria GB-A 12.5", "GARRIRIA_Profile", "Garriria MW Acoustic", "GARRIRIA_Profile", "Garriria GB-A 12.5" },
            layers.Select(X => doc.GetElement(X.MaterialId)?.Name));
        // Each board counts as one shell layer, one on the exterior and one on the interior.
        Assert.Equal(1, structure.GetNumberOfShellLayers(ShellLayerType.Exterior));
        Assert.Equal(1, structure.GetNumberOfShellLayers(ShellLayerType.Interior));
        // Layers run from the exterior face: two boards there make a two-layer exterior shell.
        var twoOutside = Systems.Load("W111");
        twoOutside.Frames[0].Side2 = twoOutside.Frames[0].ExtriorSide;
        // Use a second type so the first type's linked structure, which the assertions below still
        // read, stays as it is.
        var other = Systems.NewWallType(doc, "Wall two outside");
        Systems.Link(doc, twoOutside, other, 300);
        var shells = other.GetCompoundStructure();
        // The two exterior boards make a two-layer exterior shell; the interior stays at one
        // layer.
        Assert.Equal((2, 1), (shells.GetNumberOfShellLayers(ShellLayerType.Exterior), shells.GetNumberOfShellLayers(ShellLayerType.Interior)));
        // Mapped parameters (with the value translator), label-named ones, units.
        Assert.Equal("W111", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MODEL));
        Assert.Equal("Garriria", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MANUFACTURER));
        Assert.Equal("EI 30", Systems.Text(wallType, BuiltInParameter.FIRE_RATING));
        // AsValueString formats the stored length with its unit.
        Assert.Equal("3600 mm", Systems.Named(wallType, "Max. wandhoogte toepassingsgebied 1").AsValueString());
        Assert.Equal("Garriria MW Acoustic", Systems.Named(wallType, "Isolatie frame 1").AsString());
        var store = wallType.Extend<GarririaElementStorage>();
        Assert.Equal(300, store.CurrentLOD);
        // The type's storage holds the system as JSON; deserializing it gives back the same code
        // and both frames.
        var stored = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>().DeserializeToSystem(store.JsonObject, CancellationToken.None);
        Assert.Equal("W111", stored.Code);
        Assert.Equal(2, stored.Frames.Count);
    }

    [Fact]
    public void LinkToAnInstanceOrANonHostTypeReturnsMinusOneAndStoresNothing()
    {
        var doc = RevitHost.OpenDocument();
        // This FamilySymbol is in the walls category but is not a host type. The next one has no
        // category at all.
        var symbol = doc.AddElement(new FamilySymbol(doc.AddElement(new Family())), BuiltInCategory.OST_Walls);
        var noCategory = doc.AddElement(new FamilySymbol(doc.AddElement(new Family())));

        var wall = new FilteredElementCollector(doc).OfClass(typeof(Wall)).First();

        Assert.Equal(-1, Systems.Link(doc, Systems.Load("W111"), symbol, 300));
        Assert.Equal(-1, Systems.Link(doc, Systems.Load("W111"), noCategory, 300));
        // Pass a wall instance's id instead of a type's id; the link must also refuse it.
        Assert.Equal(-1, Systems.Write(doc, () => Systems.Load("W111").LinkGarririaSystemToRevitTypeAndReturnTypeId(wall.Id.IntegerValue, Systems.Lod(300), doc)));
        // A refused link must leave no storage entity on the element.
        Assert.False(symbol.IsExtended<GarririaElementStorage>());
    }
}

public class LodTests
{
    [Fact]
    public void ChangeAllToLodBringsEveryLinkedTypeToTheLodAndNoOthers()
    {
        var doc = RevitHost.OpenDocument();
        var w111 = Systems.WallType(doc);
        var w112 = Systems.NewWallType(doc, "Wall 135");
        var plain = Systems.NewWallType(doc, "Wall plain");
        // One type starts above the target LOD (300) and one below it (100), so ChangeAllToLod has
        // to lower one and raise the other.
        Systems.Link(doc, Systems.Load("W111"), w111, 300);
        Systems.Link(doc, Systems.Load("W112"), w112, 100);

        Systems.Lod(200).ChangeAllToLod(doc);

        Assert.Equal(200, Systems.StoredLod(w111));
        Assert.Equal(200, Systems.StoredLod(w112));
        // At LOD 200, W111 has three layers instead of the five it has at LOD 300.
        Assert.Equal(new[] { 12.5, 50, 12.5 }, Systems.WidthsMm(w111));
        Assert.Equal(new[] { 30, 75, 30.0 }, Systems.WidthsMm(w112));
        // Lowered: the LOD 300 values are gone; raised: the LOD 200 values are there.
        Assert.True(string.IsNullOrEmpty(Systems.Named(w111, "Isolatie frame 1")?.AsString()));
        Assert.Equal("Garriria MR-50", Systems.Named(w111, "Regel frame 1").AsString());
        Assert.Equal("EI 90", Systems.Text(w112, BuiltInParameter.FIRE_RATING));
        // The unlinked type keeps its single 100 mm layer and gets no storage.
        Assert.Equal(new[] { 100.0 }, Systems.WidthsMm(plain));
        Assert.False(plain.IsExtended<GarririaElementStorage>());
        // The document-wide settings also record the new LOD.
        Assert.Equal(200, ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc).LOD);
    }

    [Fact]
    public void UpgradeLowerLodsRaisesOnlyTypesBelowTheLodAndStoresTheStandardLod()
    {
        var doc = RevitHost.OpenDocument();
        var low = Systems.WallType(doc);
        var high = Systems.NewWallType(doc, "Wall 135");
        Systems.Link(doc, Systems.Load("W111"), low, 100);
        Systems.Link(doc, Systems.Load("W112"), high, 400);
        // Record the widths before the upgrade, to show the LOD 400 type is not touched.
        var highWidths = Systems.WidthsMm(high);

        // Only types below 300 are raised: the LOD 100 type becomes 300, and the LOD 400 type
        // keeps 400.
        Systems.Lod(300).UpgradeLowerLods(doc);

        Assert.Equal(300, Systems.StoredLod(low));
        Assert.Equal(new[] { 12.5, 5, 40, 5, 12.5 }, Systems.WidthsMm(low));
        Assert.Equal(400, Systems.StoredLod(high));
        Assert.Equal(highWidths, Systems.WidthsMm(high));
        Assert.Equal(300, doc.ProjectInformation.Extend<GarririaMainSettings>().LOD);
    }
}

public class NeutralTests
{
    [Fact]
    public void NeutralResetsTheNonNeutralCodesAndLeavingWritesThemBack()
    {
        var doc = RevitHost.OpenDocument();
        var wallType = Systems.WallType(doc);
        var ceilingType = new FilteredElementCollector(doc).OfClass(typeof(CeilingType)).Cast<CeilingType>().First();
        Systems.Link(doc, Systems.Load("W111"), wallType, 300);
        Systems.Link(doc, Systems.Load("D112"), ceilingType, 100);
        // Install a plain SynchronizationContext while the view models are built, and restore the
        // previous one in finally so later tests on this thread don't inherit it.
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        try
        {
            // Turning neutral on clears the manufacturer and URL on every linked type, here a wall
            // and a ceiling type, but keeps the model code.
            new NeutralViewModel(true);
            Assert.Equal("", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MANUFACTURER));
            Assert.Equal("", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_URL));
            Assert.Equal("W111", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MODEL));
            Assert.Equal("", Systems.Text(ceilingType, BuiltInParameter.ALL_MODEL_MANUFACTURER));

            // Turning neutral off writes the stored values back, including each type's own URL.
            new NeutralViewModel(false);
            Assert.Equal("Garriria", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MANUFACTURER));
            Assert.Equal("https://catalogue.garriria.example/systems/W111", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_URL));
            Assert.Equal("https://catalogue.garriria.example/systems/D112", Systems.Text(ceilingType, BuiltInParameter.ALL_MODEL_URL));
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    [Fact]
    public void InNeutralModeLinkingAndRaisingTheLodLeaveTheNonNeutralCodesOut()
    {
        var doc = RevitHost.OpenDocument();
        var wallType = Systems.WallType(doc);
        var guard = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>();
        // Store settings with DisplayNonNeutral off before linking. The lambda returns 0 only
        // because Write needs a result.
        Systems.Write(doc, () => { guard.SetEntity(new GarririaMainSettings { DisplayNonNeutral = false }, doc); return 0; });

        Systems.Link(doc, Systems.Load("W111"), wallType, 100);
        Assert.True(string.IsNullOrEmpty(Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MANUFACTURER)));
        // Raising the LOD rewrites the parameters, and must still leave the non-neutral codes out
        // without switching the setting back on.
        Systems.Lod(300).ChangeAllToLod(doc);

        Assert.True(string.IsNullOrEmpty(Systems.Text(wallType, BuiltInParameter.ALL_MODEL_URL)));
        Assert.Equal("W111", Systems.Text(wallType, BuiltInParameter.ALL_MODEL_MODEL));
        Assert.False(guard.GetEntity(doc).DisplayNonNeutral);
    }
}

public class RuleTests
{
    [Fact]
    public void RunRulesSplitsWallsOverAndUnderTheSystemLimitAndLeavesOutThoseItCannotEvaluate()
    {
        var doc = RevitHost.OpenDocument();
        var wallType = Systems.WallType(doc);
        var noLimitType = Systems.NewWallType(doc, "Wall no limit");
        // A length limit in the catalogue's Dutch notation: 4,5 m.
        var shortLength = Systems.Load("W111");
        // The catalogue writes decimals with a comma, so "4,5" must be read as 4.5 m.
        shortLength.Properties.Where(X => X.Code == "DILATATIE").ToList().ForEach(X => X.Value = "4,5");
        Systems.Link(doc, shortLength, wallType, 300);
        var noLimit = Systems.Load("W111");
        // Without its maximum height, the walls of this type cannot be checked by the height rule.
        noLimit.Properties.RemoveAll(X => X.Code == "maxheight1integer");
        Systems.Link(doc, noLimit, noLimitType, 300);
        var walls = new FilteredElementCollector(doc).OfClass(typeof(Wall)).ToList(); // 3000, 2500 mm
        var high = Systems.Write(doc, () => RevitHost.AddWall(doc, wallType, 4000, 5000));
        var unknown = Systems.Write(doc, () => RevitHost.AddWall(doc, noLimitType, 4000, 5000));
        // The fire rating (W111: 30) and sound insulation Rw (W111: 44) the walls must reach, in number parameters on the walls.
        var category = doc.Settings.Categories.OfType<Category>().Single(X => X.BuiltInCategory == BuiltInCategory.OST_Walls);
        // Bind two number instance parameters to the walls category. Their ids are handed to the
        // rules below.
        Systems.Write(doc, () => { category.SetParameterInstanceBinding("Vereiste brandwerendheid", SpecTypeId.Number, RevitHost.UiApp);
            category.SetParameterInstanceBinding("Vereiste Rw", SpecTypeId.Number, RevitHost.UiApp); return 0; });
        var required = Systems.Named(high, "Vereiste brandwerendheid");
        var requiredRw = Systems.Named(high, "Vereiste Rw");
        // Set returns a bool, and && stops at the first false. The second wall (walls[1]) gets no
        // required values.
        Systems.Write(doc, () => required.Set(60.0) && Systems.Named(walls[0], "Vereiste brandwerendheid").Set(30.0)
            && requiredRw.Set(48.0) && Systems.Named(walls[0], "Vereiste Rw").Set(44.0));
        var logic = ServiceLocator.Instance.GetInstance<IRuleLogic>();
        var rules = logic.FetchActiveRules(doc, CancellationToken.None).ToList();

        // The first dictionary gives the rule options. The second maps the rules' parameter keys
        // to the ids of the two bound wall parameters.
        var results = logic.RunRules(doc, rules, new Dictionary<string, string> { ["DIN_18183"] = "TOEP1" },
            new Dictionary<string, string> { ["BrandwerendheidParam"] = required.GetTypeId().TypeId, ["GeluidisolatieRwParam"] = requiredRw.GetTypeId().TypeId },
            CancellationToken.None);

        var height = results.Single(X => X.Rule.Label == "Maximum Wandhoogte");
        // Only the 4000 mm wall is over the 3600 mm height limit. The noLimit wall appears in
        // neither list because its limit is missing.
        Assert.Equal(new[] { high.Id }, height.RuleEvaluatedPositiveOnItems);
        // Sorted by id, so the check does not depend on the order of the results.
        Assert.Equal(walls.Select(X => X.Id), height.RuleEvaluatedNegativeOnItems.OrderBy(X => X));
        var fire = results.Single(X => X.Rule.Label == "Brandwerendheid");
        // Fire: the 60 required is above W111's 30, so it is positive. walls[0] requires exactly
        // 30, so it is negative.
        Assert.Equal(new[] { high.Id }, fire.RuleEvaluatedPositiveOnItems);
        Assert.DoesNotContain(high.Id, fire.RuleEvaluatedNegativeOnItems);
        Assert.Contains(walls[0].Id, fire.RuleEvaluatedNegativeOnItems);
        var length = results.Single(X => X.Rule.Label == "Maximale lengte"); // 5000, 4000 and 5000 mm against 4,5 m
        Assert.Equal(new[] { walls[0].Id, high.Id }, length.RuleEvaluatedPositiveOnItems.OrderBy(X => X));
        Assert.Contains(walls[1].Id, length.RuleEvaluatedNegativeOnItems);
        var sound = results.Single(X => X.Rule.Label == "Geluidsisolatie Rw");
        // Sound: the 48 required is above W111's Rw of 44, so it is positive. walls[0] requires
        // exactly 44, so it is negative.
        Assert.Equal(new[] { high.Id }, sound.RuleEvaluatedPositiveOnItems);
        Assert.Contains(walls[0].Id, sound.RuleEvaluatedNegativeOnItems);
    }
}

public class EntityGuardTests
{
    [Fact]
    public void SettingsRoundTripOnProjectInfoAndMoveToAnotherElementWhenItIsDeleted()
    {
        var doc = RevitHost.OpenDocument();
        var guard = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>();

        // The lambda returns 0 only because Write needs a result.
        Systems.Write(doc, () => { guard.SetEntity(new GarririaMainSettings { LOD = 400, DisplayNonNeutral = false, ActiveLanguage = "fr_FR" }, doc); return 0; });

        var stored = doc.ProjectInformation.Extend<GarririaMainSettings>();
        // The settings are stored on the document's ProjectInformation element.
        Assert.Equal((400, false, "fr_FR"), (stored.LOD, stored.DisplayNonNeutral, stored.ActiveLanguage));
        Assert.Equal(400, guard.GetEntity(doc).LOD);

        // Add a second ProjectInfo before deleting the current one, so the guard has an element to
        // move the settings to.
        var other = doc.AddElement(new ProjectInfo());
        Systems.Write(doc, () => doc.Delete(doc.ProjectInformation.Id));

        Assert.True(other.IsExtended<GarririaMainSettings>());
        Assert.Equal(400, other.Extend<GarririaMainSettings>().LOD);
        Assert.Equal("fr_FR", guard.GetEntity(doc).ActiveLanguage);
    }

    [Fact]
    public void AViewActivatedInADocumentWithoutProjectInformationLeavesItUntracked()
    {
        var guard = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>();
        var family = new Document("Family");
        // Leave the family document with no ProjectInformation at all.
        Systems.Write(family, () => family.Delete(family.ProjectInformation.Id));

        RevitHost.UiApp.RaiseViewActivated(family, family.AddElement(new Autodesk.Revit.DB.View()));

        // After the view activation the guard does not track this document, so GetEntity throws
        // with "not tracked" in its message.
        Assert.Contains("not tracked", Assert.ThrowsAny<Exception>(() => guard.GetEntity(family)).Message);
    }
}
