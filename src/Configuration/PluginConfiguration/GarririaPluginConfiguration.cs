/*
 * Root object of the configuration XML, read by XmlSerializer from the element Config. Code works
 * with the AvailableDatabases list of interfaces, which the serializer skips. ConcreteDatabases is
 * the array the serializer actually reads and writes, converting to and from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    [ConcreteOf(typeof(IGarririaPluginConfiguration))]
    [XmlRoot(ElementName = "Config")]
    public class GarririaPluginConfiguration : IGarririaPluginConfiguration
    {
        [XmlIgnore]
        public List<IGarririaPluginConfigurationDatabase> AvailableDatabases { get; set; }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public GarririaPluginConfigurationDatabase[] ConcreteDatabases
        {
            get
            {
                if (this.AvailableDatabases != null) {
                    // Items that are not GarririaPluginConfigurationDatabase are left out when
                    // writing.
                    return this.AvailableDatabases.OfType<GarririaPluginConfigurationDatabase>().ToArray();
                }
                else {
                    return null;
                }
            }
            set
            {
                // Runs when the serializer assigns the array it has read, which is the only way
                // AvailableDatabases gets filled from XML.
                this.AvailableDatabases = value.OfType<IGarririaPluginConfigurationDatabase>().ToList();
            }
        }
        public String GarririaPluginId { get; set; }
    }
}
