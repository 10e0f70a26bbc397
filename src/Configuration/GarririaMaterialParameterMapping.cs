/*
 * Holds one material parameter mapping for XML configuration: a Garriria parameter, a local
 * parameter, optional Asset and AssitType attributes, and value translations, with Translators
 * wrapping the serialized Mapping list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace Garriria.RevitPlugin.Configuration
{
    public class GarririaMaterialParameterMapping : IGarririaMaterialParameterMapping
    {
        [XmlAttribute]
        public string GarririaParameter { get; set; }
        [XmlAttribute]
        public string LocalParameter { get; set; }

        [XmlAttribute]
        public string Asset { get; set; }

        /// <summary>
        /// Found by XmlSerializer's ShouldSerialize convention, so a null or whitespace Asset or
        /// AssitType is left out of the XML.
        /// </summary>
        public bool ShouldSerializeAsset() => !string.IsNullOrWhiteSpace(Asset);
        [XmlAttribute]
        public string AssitType { get; set; }
         public bool ShouldSerializeAssitType() => !string.IsNullOrWhiteSpace(AssitType);


 
        [XmlIgnore]
        public List<IGarririaParameterValueMapping> Translators { get { return Mapping.OfType<IGarririaParameterValueMapping>().ToList(); } set { Mapping = value.OfType<GarririaParameterValueMapping>().ToList(); } }
        public List<GarririaParameterValueMapping> Mapping { get; set; }
    }
}
