using System.Collections.Generic;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// One product database with its languages and service addresses.
    /// </summary>
    public interface IGarririaPluginConfigurationDatabase
    {
        string DatabaseCode { get; set; }
        string DatabaseLabel { get; set; }
        List<IGarririaPluginConfigurationDatabaseLanguage> Languages { get; set; }
        string SystemSelectorUrl { get; set; }
        string DatabaseSystemUrl { get; set; }
        string TokenUrl { get; set; }
        /// <summary>
        /// Tells whether the neutral ribbon option applies to this database.
        /// </summary>
        bool SupportsNeutral { get; set; }
    }
}
