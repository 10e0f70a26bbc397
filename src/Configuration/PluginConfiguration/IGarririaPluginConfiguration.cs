using System.Collections.Generic;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// Root of the configuration: the databases offered and the plugin id.
    /// </summary>
    public interface IGarririaPluginConfiguration
    {
        List<IGarririaPluginConfigurationDatabase> AvailableDatabases { get; set; }
        string GarririaPluginId { get; set; }
    }
}
