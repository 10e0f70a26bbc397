/*
 * Refreshes tracked project materials. Each Revit material that carries a tracker is looked up by
 * its code through the supplied downloader. When the downloaded timestamp differs from the tracked
 * one, the material library is asked to ensure the downloaded version.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;

namespace Garriria.RevitPlugin.Model.Materials
{
    using System.Threading;

    internal static class MaterialLogic
    {
        public static void UpdateMaterials(System.Func<string, IGarririaMaterial> materialDownloader,
            CancellationToken cancellationToken, Document doc)
        {
            // Collected into a list up front, so the loop works over a fixed set of trackers.
            var materialTrackers = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Materials)
                .WhereElementIsNotElementType()
                .OfType<Material>()
                .Where(X => X.IsExtended<MaterialTracker>())
                .Select(X => X.Extend<MaterialTracker>())
                .ToList();

            var materialLib = ServiceLocator.Instance.GetInstance<IMaterialLib>();
            
            foreach (var materialInProject in materialTrackers)
            {
                // Checked before each download; cancelling throws and leaves the materials already
                // updated in place.
                cancellationToken.ThrowIfCancellationRequested();
                
                var material = materialDownloader.Invoke(materialInProject.GarririaCode);

                // A null result skips the material; any timestamp difference, older or newer,
                // triggers an update.
                if (material != null && material.TimeStamp != materialInProject.TimeStamp)
                {
                    System.Diagnostics.Trace.TraceInformation($"Material update detected for material '{materialInProject.GarririaCode}', updating material library accordingly");
                    materialLib.EnsureMaterial(material, doc);
                }
            }
        }
    }
}
