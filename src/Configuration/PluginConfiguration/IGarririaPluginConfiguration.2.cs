namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// An entity representing the configuration of the Garriria Revit plugin, as opposed to the user preferences.
    /// <para>Contains a collection of available databases, each with their own supported languages, login urls and login base url for database selector.</para>
    /// </summary>
    public interface IGarririaPluginConfiguration
    {
        /// <summary>
        /// Gets a collection of available databases
        /// </summary>
        List<IGarririaPluginConfigurationDatabase> AvailableDatabases { get; }

        /// <summary>
        /// The Garriria plugin ID
        /// </summary>
        string GarririaPluginId { get; }
    }

    /// <summary>
    /// Entity representing a Garriria database server along with the languages it supports, urls used for authentication and metadata.
    /// </summary>
    public interface IGarririaPluginConfigurationDatabase
    {
        /// <summary>
        /// Gets the database code, a unique code for this database.
        /// </summary>
        string DatabaseCode { get; }

        /// <summary>
        /// Gets the label for this database which will be displayed in the UI
        /// </summary>
        string DatabaseLabel { get; }

        /// <summary>
        /// Gets the database selector url, which is the base url used for Garriria system searches.
        /// </summary>
        string SystemSelectorUrl { get; }

        /// <summary>
        /// Gets the database system url, which is the base url used for loading garriria definitions.
        /// <para>Note that this url does not need to be equal to the <see cref="SystemSelectorUrl"/>, as this url supports requesting definitions in different formats.</para>
        /// </summary>
        string DatabaseSystemUrl { get; }

        /// <summary>
        /// Gets the token url, which is used to acquire an oidc token.
        /// </summary>
        string TokenUrl { get; }

        /// <summary>
        /// Gets a flag indicating whether this database supports neutral database requests.
        /// </summary>
        bool SupportsNeutral { get; }

        /// <summary>
        /// Gets a collection of languages, supported by this database.
        /// </summary>
        List<IGarririaPluginConfigurationDatabaseLanguage> Languages { get; }
    }

    /// <summary>
    /// Entity describing a language, supported by a database.
    /// <para>It gives the user some flexibility, to differentiate between different tenants in the Garriria database infrastructure.</para>
    /// </summary>
    public interface IGarririaPluginConfigurationDatabaseLanguage
    {
        /// <summary>
        /// Gets the language code, usually an ISO language code
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Gets the label for this language, which will be displayed in the UI.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Gets the help url, which points to a help site, specifically for this language
        /// </summary>
        string HelpUrl { get; }

        /// <summary>
        /// Gets or sets the systeem selector URL, which points to the system selector for this language
        /// </summary>
        string SysteemSelectorUrl { get; set; }
    }
}
