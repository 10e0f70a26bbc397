/*
 * Settings class tagged with a schema name, GUID and Vendor read and write access from Revit
 * extensible storage; new instances start at LOD 100 with DisplayNonNeutral on.
 */
using Garriria.RevitPlugin.Utils.ExtStorage;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Garriria.RevitPlugin.Model;

[RevitExtendedObject("GarririaMainState",
    "GarririaMainState",
    "{24AEFF17-D0AF-4B68-B1F7-01F4FE236968}")]
[RevitExtendedObjectReadAccess(AccessLevel.Vendor)]
[RevitExtendedObjectWriteAccess(AccessLevel.Vendor)]
public class GarririaMainSettings
{
    public int LOD { get; set; }
    public bool DisplayNonNeutral { get; set; }
    public string? ActiveLanguage { get; set; }

    public GarririaMainSettings()
    {
        DisplayNonNeutral = true;
        LOD = 100;
    }
}
