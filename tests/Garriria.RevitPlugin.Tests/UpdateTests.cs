using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Xunit;

namespace Garriria.RevitPlugin.Tests;

/// <summary>
/// Bijwerken's analysis compares the system read back from each stored type with the catalogue's.
/// UpdateViewModel.CommandAnalyse itself cannot run here: its error path shows a MessageBox, so
/// compiling it needs WPF.
/// </summary>
public class UpdateTests
{
    [Fact]
    public void AStoredTypeReadsBackItsMappedValuesForTheComparison()
    {
        Catalogue.Start();
        var doc = RevitHost.OpenDocument();
        var lod = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().First(X => X.LodNumber == 100);
        var ceiling = RevitHost.TypeNamed(doc, "Ceiling 50");
        using (var t = new Transaction(doc, "link"))
        {
            t.Start();
            SelectorFlowTests.Download("D112").LinkGarririaSystemToRevitTypeAndReturnTypeId(ceiling.Id.IntegerValue, lod, doc);
            t.Commit();
        }

        var stored = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>()
            .DeserializeToSystem(ceiling.Extend<GarririaElementStorage>().JsonObject, CancellationToken.None);
        var current = stored.RevitTypeToSystem(ceiling, doc);

        Assert.Equal("D112", current.Properties.Single(X => X.Code == "SYSTEEMCODE" && X.Lang == "nl_NL").Value);
    }
}
