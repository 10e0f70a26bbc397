/*
 * Declares the storage record that marks a material as tracked, holding its Garriria code and the
 * timestamp MaterialLogic compares with downloaded materials.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;

namespace Garriria.RevitPlugin.Model.Materials
{
    [RevitExtendedObject("Garriria_Material", "Garriria_Material", "{0AF18AC9-6D89-436E-8B7A-92C39952E93B}")]
    [RevitExtendedObjectReadAccess(AccessLevel.Public)]
    [RevitExtendedObjectWriteAccess(AccessLevel.Public)]
    public class MaterialTracker
    {
        public string GarririaCode { get; set; }

        /// <summary>
        /// Not stored directly; StoredTimeStamp carries its value.
        /// </summary>
        [RevitExtendedIgnoreField]
        public DateTime TimeStamp { get; set; }

        [RevitExtendedUnitType("autodesk.spec.aec:length-2.0.0")]
        [RevitExtendedDefaultDisplayUnitType("autodesk.unit.unit:millimeters-1.0.1")]
        public double StoredTimeStamp
        {
            get => TimeStamp.ToOADate();
            set => TimeStamp = DateTime.FromOADate(value);
        }
    }
}
