/*
 * State record tagged with a schema name, GUID and Vendor access for Revit extensible storage; it
 * holds a system GUID, a JSON string and a timestamp.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Garriria.RevitPlugin.Utils.ExtStorage;
using System;

namespace Garriria.RevitPlugin.Model;

[RevitExtendedObject("GarririaSystemState",
    "GarririaSystemState",
    "{E2CE9455-B125-4A1B-920E-2FA16F4E453B}")]
[RevitExtendedObjectReadAccess(AccessLevel.Vendor)]
[RevitExtendedObjectWriteAccess(AccessLevel.Vendor)]
public class SystemState
{
    public Guid SystemGuid { get; set; }
    public string? SystemJson { get; set; }
    public DateTime TimeStamp { get; set; }
}
