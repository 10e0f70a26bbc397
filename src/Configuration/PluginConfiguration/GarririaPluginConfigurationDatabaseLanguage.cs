/*
 * A language entry within a database element. All four values are read as XML attributes, so a
 * single element holds the whole entry.
 */
using System;
using System.Xml.Serialization;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    [ConcreteOf(typeof(IGarririaPluginConfigurationDatabaseLanguage))]
    [XmlRoot(ElementName = "Language")]
    public class GarririaPluginConfigurationDatabaseLanguage : IGarririaPluginConfigurationDatabaseLanguage
    {
        /// <summary>
        /// GetSelectedLanguage matches this code against the saved language setting, ignoring case.
        /// </summary>
        [XmlAttribute]
        public String Code { get; set; }
        [XmlAttribute]
        public String Label { get; set; }

        [XmlAttribute]
        public String HelpUrl { get; set; }

        [XmlAttribute]
        public String SysteemSelectorUrl { get; set; }
    }
}
