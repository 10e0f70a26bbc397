/*
 * Tests the LOD action view model, the rules view model and the rules command's grouping of
 * numeric parameters against documents opened through RevitHost. The document helper stores LODs
 * on two element types inside one committed transaction, and it can also store a standard LOD.
 * Each LOD view model is then built and initialised against that document. The tests check which
 * change options are offered and when each command can run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Commands;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.Rules.Configuration;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Garriria.RevitPlugin.ViewModel.Lod;
using Garriria.RevitPlugin.ViewModel.Rules;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

public class WindowModelTests
{
    /// <summary>
    /// A document whose wall type is stored at LOD 100 and floor type at LOD 300.
    /// </summary>
    private static Document DocumentWithStoredLods(int? standardLod = null)
    {
        var doc = RevitHost.OpenDocument();
        // Revit only allows changes inside a started transaction, and the stored values are
        // visible to the view model only after the commit below.
        using var t = new Transaction(doc, "lods");
        t.Start();
        RevitHost.TypeNamed(doc, "Wall 100").UpdateExtend(new GarririaElementStorage { CurrentLOD = 100 });
        RevitHost.TypeNamed(doc, "Floor 200").UpdateExtend(new GarririaElementStorage { CurrentLOD = 300 });
        // With no standard LOD given, no main-settings entity is stored at all.
        if (standardLod != null)
            ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().SetEntity(new GarririaMainSettings { LOD = standardLod.Value }, doc);
        t.Commit();
        return doc;
    }

    private static LodActionViewModel LodAction(Document doc, int lodNumber)
    {
        var vm = new LodActionViewModel(new LOD { DisplayName = $"LOD {lodNumber}", LodNumber = lodNumber });
        // Initialise reads the document; a view model that skips it cannot change the standard
        // LOD.
        vm.Initialise(doc);
        return vm;
    }

    /// <summary>
    /// With walls at 100 and floors at 300, a target of 100 offers only change-all. A target of 300
    /// offers only raising the lower type. A target of 200 lies between the two, so it offers both
    /// directions.
    /// </summary>
    [Theory]
    [InlineData(100, true, false, false)]
    [InlineData(300, false, true, false)]
    [InlineData(200, false, false, true)]
    public void LodActionOffersTheChangesTheStoredLodsAllow(int target, bool all, bool lower, bool both)
    {
        var vm = LodAction(DocumentWithStoredLods(), target);

        Assert.Equal((all, lower, both), (vm.ShowChangeAll, vm.ShowChangeLower, vm.ShowChangeBoth));
        Assert.True(vm.ShouldShowForm);
        Assert.Equal(all, vm.CommandChangeAllToNewLod.CanExecute(null));
        Assert.Equal(lower, vm.CommandRaiseLowerLodToNewLod.CanExecute(null));
        // When both directions are offered, the selection command stays disabled until a direction
        // is ticked.
        Assert.Equal(!both, vm.CommandExecuteSelection.CanExecute(null));
    }

    [Fact]
    public void LodActionInBothDirectionsRunsOnlyTheTickedChanges()
    {
        var vm = LodAction(DocumentWithStoredLods(), 200);

        // Ticking the increase option enables the selection and raise commands, while change-all
        // stays unavailable for a target between the stored LODs.
        vm.IncreaseElementsIsChecked = true;

        Assert.True(vm.CommandExecuteSelection.CanExecute(null));
        Assert.True(vm.CommandRaiseLowerLodToNewLod.CanExecute(null));
        Assert.False(vm.CommandChangeAllToNewLod.CanExecute(null));
    }

    [Fact]
    public void LodActionChangesTheStandardLodOnlyToAnotherLod()
    {
        var doc = DocumentWithStoredLods(standardLod: 200);
        var notInitialised = new LodActionViewModel(new LOD { LodNumber = 300 });

        Assert.False(notInitialised.CommandChangeStandardLod.CanExecute(null));
        // Choosing the LOD that is already standard (200) cannot run. Choosing another LOD (300)
        // can, and so can any LOD on a document with no standard stored.
        Assert.False(LodAction(doc, 200).CommandChangeStandardLod.CanExecute(null));
        Assert.True(LodAction(doc, 300).CommandChangeStandardLod.CanExecute(null));
        Assert.True(LodAction(RevitHost.OpenDocument(), 100).CommandChangeStandardLod.CanExecute(null));
        Assert.False(LodAction(RevitHost.OpenDocument(), 200).ShouldShowForm);
    }

    [Fact]
    public void RulesRunOnlyWhenACheckedRuleHasEveryQuestionAnswered()
    {
        var choice = new Question { Code = "Q", Label = "Q", Options = new List<IOption> { new Option { Code = "A", Label = "A" } } };
        var property = new Question { Code = "P", Label = "P", IsPropertySelection = true, PropertySelectionTargetTypes = new List<string> { "num" } };
        var rules = new List<IRule>
        {
            new Rule { Label = "Plain", Questions = new List<IQuestion>() },
            new Rule { Label = "Choice", Questions = new List<IQuestion> { choice } },
            new Rule { Label = "Property", Questions = new List<IQuestion> { property } },
        };
        // The "num" key matches the property question's target type, so its single tuple becomes
        // the only target property offered below.
        var parameters = new Dictionary<string, List<Tuple<string, string>>> { ["num"] = new() { Tuple.Create("Fire", "fire-id") } };
        var vm = new RulesViewModel(null, rules, parameters);
        var (plain, withChoice, withProperty) = (vm.Rules[0], vm.Rules[1], vm.Rules[2]);

        // With no rule checked, nothing can run. Checking a rule whose question is unanswered
        // blocks execution again, even though the plain rule is already checked.
        Assert.False(vm.CommandExecute.CanExecute(null));
        plain.IsChecked = true;
        Assert.True(vm.CommandExecute.CanExecute(null));

        withChoice.IsChecked = true;
        Assert.False(vm.CommandExecute.CanExecute(null));
        var question = (QuestionViewModel)withChoice.Questions.Single();
        question.SelectedOption = question.Options.Single();
        Assert.True(vm.CommandExecute.CanExecute(null));

        withProperty.IsChecked = true;
        Assert.False(vm.CommandExecute.CanExecute(null));
        var propertyQuestion = (PropertyQuestionViewModel)withProperty.Questions.Single();
        propertyQuestion.SelectedPropertyTarget = propertyQuestion.TargetProperties.Single();
        Assert.True(vm.CommandExecute.CanExecute(null));
    }

    [Fact]
    public void RulesCommandGroupsTheWallsNumericParametersByDataTypePrefix()
    {
        var doc = RevitHost.OpenDocument();
        var walls = new FilteredElementCollector(doc).OfClass(typeof(Wall)).ToList();
        // Every wall gets the same number parameter, yet Fire is expected once, so duplicates
        // across walls collapse. The text parameter, like the one on the wall type, is expected
        // nowhere.
        foreach (var wall in walls)
        {
            wall.AddParameter("Fire", SpecTypeId.Number);
            wall.AddParameter("Comment", SpecTypeId.String.Text);
        }
        walls[0].AddParameter("Layers", SpecTypeId.Int.Integer);
        RevitHost.TypeNamed(doc, "Wall 100").AddParameter("TypeNumber", SpecTypeId.Number);
        var prefixes = new List<string> { "autodesk.spec.aec:number", "autodesk.spec:spec.int64", "autodesk.spec:spec.int32" };
        var rules = new List<IRule>
        {
            new Rule { Questions = new List<IQuestion> { new Question { Options = new List<IOption>() } } },
            new Rule { Questions = new List<IQuestion> { new Question { IsPropertySelection = true, PropertySelectionTargetTypes = prefixes } } },
            new Rule { Questions = new List<IQuestion> { new Question { IsPropertySelection = true, PropertySelectionTargetTypes = prefixes.Take(1).ToList() } } },
        };

        var grouped = GarririaRulesCommand.NumericParameters(doc, rules);

        // The keys follow the order of the prefixes. Each id is the parameter name prefixed with
        // "revit.projectparameter:". The int32 group stays empty because no wall has such a
        // parameter.
        Assert.Equal(prefixes, grouped.Keys);
        Assert.Equal(new[] { Tuple.Create("Fire", "revit.projectparameter:Fire") }, grouped["autodesk.spec.aec:number"]);
        Assert.Equal(new[] { Tuple.Create("Layers", "revit.projectparameter:Layers") }, grouped["autodesk.spec:spec.int64"]);
        Assert.Empty(grouped["autodesk.spec:spec.int32"]);
    }
}
