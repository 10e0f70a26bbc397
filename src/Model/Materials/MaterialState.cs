/*
 * Declares an extensible storage record, identified by the schema name and GUID in its attribute,
 * that holds a material code, a system as JSON and a timestamp, with public read and write access.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;

namespace Garriria.RevitPlugin.Model.Materials
{
    [RevitExtendedObject("GarririaMaterialState", "GarririaMaterialState", "{26A63E7E-AE61-4399-9A27-14E198ECB98E}")]
    [RevitExtendedObjectReadAccess(AccessLevel.Public)]
    [RevitExtendedObjectWriteAccess(AccessLevel.Public)]
    public class MaterialState
    {
        public string MaterialCode { get; set; }
        public string SystemJson { get; set; }
       
        public DateTime TimeStamp { get; set; }
    }
}
