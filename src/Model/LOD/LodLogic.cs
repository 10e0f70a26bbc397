/*
 * Extension methods that change a document's level of detail. ChangeStandardLod stores the chosen
 * LodNumber in the document's main settings. The other methods either build on it or bypass it,
 * and then push the level onto element types. Each step runs inside its own Revit transaction, so
 * callers must not already hold an open transaction on the document.
 */
using System.Linq;
using System.Threading;

namespace Garriria.RevitPlugin.Model.LOD
{
    using Autodesk.Revit.DB;
    using GarririaApiDefinitions.GarririaDefinition;
    using Model.SystemConstants;
    using Types;
    using Utils.EntityGuards;
    using Utils.ExtStorage;
    using GarririaApiDefinitions.GarririaDefinition.Json;

    internal static class LodLogic
    {
        /// <summary>
        /// Reads the main settings, or starts from new ones if the document has none, overwrites
        /// only the LOD number, and writes them back within one transaction.
        /// </summary>
        public static void ChangeStandardLod(this ILOD lod, Document doc)
        {
            using (var transactionLod = new Transaction(doc, "Standard LOD"))
            {
                transactionLod.Start();
                var mainSettingsGuard = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>();
                var mainSettings = mainSettingsGuard.GetEntity(doc) ?? new GarririaMainSettings();
                mainSettings.LOD = lod.LodNumber;
                mainSettingsGuard.SetEntity(mainSettings, doc);
                transactionLod.Commit();
            }
        }

        public static void ChangeAllToLod(this ILOD lod, Document doc)
        {
            // The standard level is committed first in its own transaction, so it stays saved even
            // if the update below fails and rolls back.
            lod.ChangeStandardLod(doc);

            using (var transactionType = new Transaction(doc, "Standard LOD update all"))
            {
                transactionType.Start();
                // Decrease and increase run in one transaction, so either both passes land or
                // neither does; CancellationToken.None means these passes can't be cancelled.
                doc.DecreaseLodAllObjects(lod, CancellationToken.None);
                doc.IncreaseLodAllObjects(lod, CancellationToken.None);
                transactionType.Commit();
            }
        }

        public static void ChangeAllToLodWithoutChangingStandardLod(this ILOD lod, Document doc)
        {
            using (var transactionType = new Transaction(doc, "Standard LOD update all"))
            {
                transactionType.Start();
                doc.DecreaseLodAllObjects(lod, CancellationToken.None);
                doc.IncreaseLodAllObjects(lod, CancellationToken.None);
                transactionType.Commit();
            }
        }

        /// <summary>
        /// Unlike ChangeAllToLod, this touches only types whose stored level is below the target,
        /// and no type is lowered.
        /// </summary>
        public static void UpgradeLowerLods(this ILOD lod, Document doc)
        {
            lod.ChangeStandardLod(doc);
            using (var transactionType = new Transaction(doc, "Standard LOD"))
            {
                transactionType.Start();
                
                // ToList takes a snapshot of the types and their storage before the loop relinks
                // any of them. The strict less-than means that, for a target of 300, a type at 200
                // is relinked, while one at 300 or 400 is left as it is.
                foreach (var storedType in ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>()
                    .FetchAllGarririaElementTypes(doc)
                    .Where(X => X.IsExtended<GarririaElementStorage>())
                    .Select(X => new {Type = X, Storage = X.Extend<GarririaElementStorage>()})
                    .ToList()
                    .Where(X => X.Storage.CurrentLOD < lod.LodNumber))
                {
                    // The type's stored JSON is turned back into a system, which is relinked to
                    // the same type id at the new level.
                    var system = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>()
                        .DeserializeToSystem(storedType.Storage.JsonObject, CancellationToken.None);

                    system.LinkGarririaSystemToRevitTypeAndReturnTypeId(storedType.Type.Id.IntegerValue, lod, doc);
                }
                transactionType.Commit();
            }
        }
    }
}
