/*
 * One database entry in the configuration, shaped for XmlSerializer the same way as the root.
 * Languages is the list the code uses, and ConcreteLanguages is the array the serializer fills and
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    [ConcreteOf(typeof(IGarririaPluginConfigurationDatabase))]
    [XmlRoot(ElementName = "Database")]
    public class GarririaPluginConfigurationDatabase : IGarririaPluginConfigurationDatabase
    {
        /// <summary>
        /// DatabaseCode and DatabaseLabel are read as XML attributes of the database element. The
        /// URLs and SupportsNeutral further down have no such marker, so they are read as child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public String DatabaseCode { get; set; }
        [XmlAttribute]
        public String DatabaseLabel { get; set; }
        [XmlIgnore]
        public List<IGarririaPluginConfigurationDatabaseLanguage> Languages { get; set; }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public GarririaPluginConfigurationDatabaseLanguage[] ConcreteLanguages
        {
            get
            {
                if (this.Languages != null) {
                    // Only GarririaPluginConfigurationDatabaseLanguage items survive the conversion
                    // to the array.
                    return this.Languages.OfType<GarririaPluginConfigurationDatabaseLanguage>().ToArray();
                }
                else {
                    return null;
                }
            }
            set
            {
                // Called with the array read from XML; it replaces Languages with a new list that
                // holds the same items.
                this.Languages = value.OfType<IGarririaPluginConfigurationDatabaseLanguage>().ToList();
            }
        }

        public String SystemSelectorUrl { get; set; }
        public String DatabaseSystemUrl { get; set; }
        public string TokenUrl { get; set; }
        /// <summary>
        /// If the element is absent from the XML, this keeps the bool default of false.
        /// </summary>
        public bool SupportsNeutral { get; set; }
    }
}
