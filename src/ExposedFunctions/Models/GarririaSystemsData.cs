/*
 * Data shapes for system information: a system code with the element ids using it and its layers,
 * or the same without element ids; each SystemLayout gives one layer's index, type, thickness and
 * type code.
 */
using System.Collections.Generic;

namespace Garriria.RevitPlugin.ExposedFunctions.Models
{
    public class GarririaSystemsData
    {
        public string garririaSystemCode { get; set; }
        public List<long> usedByElements { get; set; }
        public List<SystemLayout> systemLayout { get; set; }
    }

    public class GarririaSystemData
    {
        public string garririaSystemCode { get; set; }
        public List<SystemLayout> systemLayout { get; set; }
    }

    public class SystemLayout
    {
        public int layerIndex { get; set; }
        public string layerType { get; set; }
        public double layerThickness { get; set; }
        public string layerTypeCode { get; set; }
    }
}
