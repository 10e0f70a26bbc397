using Autodesk.Revit.DB.ExtensibleStorage;
using Garriria.RevitPlugin.Utils.ExtStorage;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model;

/// <summary>
/// V2 store that keeps the settings data in a single string field.
/// </summary>
[RevitExtendedObject("GarririaSettingsV2",
    "GarririaSettingsV2",
    "{EBD0E280-9D18-4EDD-9DAC-E5C816C98372}")]
[RevitExtendedObjectReadAccess(AccessLevel.Vendor)]
[RevitExtendedObjectWriteAccess(AccessLevel.Vendor)]
public class GarririaMainSettingsV2Store
{
    public string? Data { get; set; }
}

/// <summary>Classification mapping selection.</summary>
public class ClassificationSelection
{
    /// <summary>PIM code of the chosen classification.</summary>
    public string? ClassificationCodePim { get; set; }
    /// <summary>Whether this mapping rule is active.</summary>
    public bool IsActiveForMapping { get; set; }
    /// <summary>Garriria property code to write the classification code to.</summary>
    public string? TargetPropertyCode { get; set; }
}

/// <summary>Version 2 settings model.</summary>
public class GarririaMainSettingsV2
{
    public int LOD { get; set; }
    public bool DisplayNonNeutral { get; set; }
    public string? ActiveLanguage { get; set; }
    /// <summary>
    /// May be null when none have been chosen; callers must treat null as an empty list.
    /// </summary>
    public List<ClassificationSelection>? ClassificationSelections { get; set; }

    /// <summary>
    /// Same defaults as the first settings version, so a project reads the same way before and
    /// after switching versions.
    /// </summary>
    public GarririaMainSettingsV2()
    {
        DisplayNonNeutral = true;
        LOD = 100;
    }
}
