/*
 * Holds one element parameter mapping read from and written to XML: a Garriria parameter, a local
 * parameter, an optional Revit ForgeTypeId and value translations. ForgeTypeId is not serialized
 * directly; it round-trips only through the string Type attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace Garriria.RevitPlugin.Configuration
{
    public class GarririaElementParameterMapping : IGarririaElementParameterMapping
    {
        [XmlAttribute]
        public string GarririaParameter { get; set; }
        [XmlAttribute]
        public string LocalParameter { get; set; }
        [XmlIgnore]
        public ForgeTypeId ForgeTypeId {get; set; }
        [XmlAttribute("Type")]
        public string Type
        {
            get { return ForgeTypeId?.ToString(); }
            set
            {
                ForgeTypeId = new ForgeTypeId(value);
            }
        }

        /// <summary>
        /// XmlSerializer finds this method by its ShouldSerialize naming convention and writes the
        /// Type attribute only when it returns true, so an empty ForgeTypeId leaves Type out.
        /// </summary>
        public bool ShouldSerializeType()
        {
            return !ForgeTypeId.Empty();
        }
        /// <summary>
        /// The setter keeps only GarririaParameterValueMapping instances, so other
        /// IGarririaParameterValueMapping implementations are dropped.
        /// </summary>
        [XmlIgnore]
        public List<IGarririaParameterValueMapping> Translators { get { return Mapping.OfType<IGarririaParameterValueMapping>().ToList(); } set { Mapping = value.OfType<GarririaParameterValueMapping>().ToList(); } }
        public List<GarririaParameterValueMapping> Mapping { get; set; }
    }
}
