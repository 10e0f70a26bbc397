using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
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
    public void AnalysisFindsOnlyAChangedTypeAndUpdateRelinksIt()
    {
        Catalogue.Start();
        var doc = RevitHost.OpenDocument();
        var lod = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().First(X => X.LodNumber == 300);
        var wall = RevitHost.TypeNamed(doc, "Wall 100");
        var description = wall.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
        using (var t = new Transaction(doc, "link"))
        {
            t.Start();
            SelectorFlowTests.Download("W112").LinkGarririaSystemToRevitTypeAndReturnTypeId(wall.Id.IntegerValue, lod, doc);
            t.Commit();
        }
        var catalogueName = description.AsString();
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        try
        {
            Assert.False(Analyse().HasTypesToUpdate);

            using (var t = new Transaction(doc, "edit"))
            {
                t.Start();
                description.Set("edited by hand");
                t.Commit();
            }
            var update = Analyse();
            Assert.Equal(new[] { "W112" }, update.TypesToUpdate);

            update.CommandUpdate.Execute(null);
            Assert.Equal(catalogueName, description.AsString());
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    private static UpdateViewModel Analyse()
    {
        var update = new UpdateViewModel();
        update.CommandAnalyse.Execute(RevitHost.UiApp);
        return update;
    }
}
