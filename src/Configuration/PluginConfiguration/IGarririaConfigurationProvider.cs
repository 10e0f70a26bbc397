namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// Gives the configuration read from the file, plus the default and user-selected database and
    /// language.
    /// </summary>
    /// <remarks>
    /// Reads the available configuration and the database and language the user selected.
    /// </remarks>
    public interface IGarririaConfigurationProvider
    {
        IGarririaPluginConfiguration LoadAvailableConfiguration();

        /// <summary>
        /// Defaults are the first entries in the file; they return null when nothing exists.
        /// </summary>
        IGarririaPluginConfigurationDatabase GetDefaultDatabase();
        IGarririaPluginConfigurationDatabaseLanguage GetDefaultLanguage();

        IGarririaPluginConfigurationDatabase GetSelectedDatabase();
        IGarririaPluginConfigurationDatabaseLanguage GetSelectedLanguage();
    }
}
