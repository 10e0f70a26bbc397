using System.Collections.Generic;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// Root of the configuration: the databases offered and the plugin id.
    /// </summary>
    /// <remarks>
    /// An entity representing the configuration of the Garriria Revit plugin, as opposed to the user preferences.
    /// <para>Contains a collection of available databases, each with their own supported languages, login urls and login base url for database selector.</para>
    /// </remarks>
    public interface IGarririaPluginConfiguration
    {
        /// <summary>
        /// Gets a collection of available databases
        /// </summary>
        List<IGarririaPluginConfigurationDatabase> AvailableDatabases { get; set; }

        /// <summary>
        /// The Garriria plugin ID
        /// </summary>
        string GarririaPluginId { get; set; }
    }
}
