namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// Reads the available configuration and the database and language the user selected.
    /// </summary>
    internal interface IGarririaConfigurationProvider
    {
        IGarririaPluginConfiguration LoadAvailableConfiguration();

        IGarririaPluginConfigurationDatabase GetSelectedDatabase();

        IGarririaPluginConfigurationDatabaseLanguage GetSelectedLanguage();
    }
}
