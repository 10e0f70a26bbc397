/*
 * Runs the update view model against types linked to catalogue systems, and reads parameter values
 * back in a chosen unit. Analyse builds a fresh UpdateViewModel and runs its analyse command on
 * the host application. The update test installs a plain SynchronizationContext for the view
 * model's work, restores the caller's afterwards, and uses Until to wait for the updated-type
 * list.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model.SharedParameters;
using Garriria.RevitPlugin.ViewModel.Update;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

/// <summary>
/// Bijwerken: the analysis compares the system read back from each stored type with the
/// catalogue's, and Update relinks the types that differ.
/// </summary>
public class UpdateTests
{
    [Fact]
    public void AnalysisFindsOnlyAChangedTypeAtAnyLodAndUpdateRelinksAndNamesIt()
    {
        Catalogue.Start();
        var doc = RevitHost.OpenDocument();
        var wall = RevitHost.TypeNamed(doc, "Wall 100");
        // The description parameter is written by the link; a hand edit to it is what makes the
        // type differ.
        var description = wall.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
        // Below the top LOD (300), a type holds only the properties up to its own.
        Systems.Link(doc, SelectorFlowTests.Download("W112"), wall, 200);
        // A second W112 link, on a new type at LOD 100, that stays unchanged and so must never be
        // reported.
        Systems.Link(doc, SelectorFlowTests.Download("W112"), Systems.NewWallType(doc, "Wall low"), 100);
        // The value the link wrote, kept so the test can check that Update restores it.
        var catalogueName = description.AsString();
        var context = SynchronizationContext.Current;
        // Set before any command runs and restored in finally.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        try
        {
            // Fresh links at LODs 200 and 100 both match the catalogue.
            Assert.False(Analyse().HasTypesToUpdate);

            using (var t = new Transaction(doc, "edit"))
            {
                t.Start();
                description.Set("edited by hand");
                t.Commit();
            }
            var update = Analyse();
            // Listed by system code; the unedited W112 type does not add a second entry.
            Assert.Equal(new[] { "W112" }, update.TypesToUpdate);

            update.CommandUpdate.Execute(null);
            Assert.Equal(catalogueName, description.AsString());
            // UpdatedTypes fills later; Until waits until it is non-empty, and only the edited
            // "Wall 100" appears.
            Assert.Equal(new[] { "Wall 100" }, SelectorFlowTests.Until(() => update.UpdatedTypes.Count > 0 ? update.UpdatedTypes : null));
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    [Fact]
    public void ReadBackUsesTheUnitAskedForEachTimeAndAnUnsetTextReadsAsNull()
    {
        var doc = RevitHost.OpenDocument();
        var wall = RevitHost.TypeNamed(doc, "Wall 100");
        Systems.Link(doc, Systems.Load("W111"), wall, 300);
        // "Notitie" is bound as a text parameter but never given a value.
        Systems.Write(doc, () => { wall.Category.SetParameterTypeBinding("Notitie", SpecTypeId.String.Text, doc); return 0; });

        // The same parameter is read in mm and then in m. 3600 mm and 3.6 m show that the unit
        // asked for is applied on every read.
        Assert.Equal(3600, double.Parse(wall.GetParameterValue("Max. wandhoogte toepassingsgebied 1", "mm")), 6);
        Assert.Equal(3.6, double.Parse(wall.GetParameterValue("Max. wandhoogte toepassingsgebied 1", "m")), 6);
        // An unset text parameter reads as null, not as an empty string.
        Assert.Null(wall.GetParameterValue("Notitie", null));
    }

    private static UpdateViewModel Analyse()
    {
        var update = new UpdateViewModel();
        // The UIApplication is passed as the command parameter.
        update.CommandAnalyse.Execute(RevitHost.UiApp);
        return update;
    }
}
