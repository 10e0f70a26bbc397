namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// A language offered by one database, with its own help and selector addresses.
    /// </summary>
    public interface IGarririaPluginConfigurationDatabaseLanguage
    {
        string Code { get; set; }
        string Label { get; set; }
        string HelpUrl { get; set; }
        string SysteemSelectorUrl { get; set; }
    }
}
