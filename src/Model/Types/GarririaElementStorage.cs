/*
 * Record tagged with a schema name, GUID and Vendor read and write access for Revit extensible
 * storage; it pairs a level-of-detail integer with a JSON string.
 */
using Garriria.RevitPlugin.Utils.ExtStorage;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Garriria.RevitPlugin.Model.Types;

//Background Element <-> Settings information storage
[RevitExtendedObject("Garriria_Background_Store",
    "Garriria Detail Storage",
    "{F79ACBB2-6993-41A7-8A19-DFF1674DA3B1}")]
[RevitExtendedObjectReadAccess(AccessLevel.Vendor)]
[RevitExtendedObjectWriteAccess(AccessLevel.Vendor)]
public class GarririaElementStorage
{
    public int CurrentLOD { get; set; }
    public string? JsonObject { get; set; }
}
