namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// A language offered by one database, with its own help and selector addresses.
    /// </summary>
    /// <remarks>
    /// Entity describing a language, supported by a database.
    /// <para>It gives the user some flexibility, to differentiate between different tenants in the Garriria database infrastructure.</para>
    /// </remarks>
    public interface IGarririaPluginConfigurationDatabaseLanguage
    {
        /// <summary>
        /// Gets the language code, usually an ISO language code
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Gets the label for this language, which will be displayed in the UI.
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// Gets the help url, which points to a help site, specifically for this language
        /// </summary>
        string HelpUrl { get; set; }

        /// <summary>
        /// Gets or sets the systeem selector URL, which points to the system selector for this language
        /// </summary>
        string SysteemSelectorUrl { get; set; }
    }
}
