using System.Collections.Generic;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    /// <summary>
    /// One product database with its languages and service addresses.
    /// </summary>
    /// <remarks>
    /// Entity representing a Garriria database server along with the languages it supports, urls used for authentication and metadata.
    /// </remarks>
    public interface IGarririaPluginConfigurationDatabase
    {
        /// <summary>
        /// Gets the database code, a unique code for this database.
        /// </summary>
        string DatabaseCode { get; set; }

        /// <summary>
        /// Gets the label for this database which will be displayed in the UI
        /// </summary>
        string DatabaseLabel { get; set; }

        /// <summary>
        /// Gets a collection of languages, supported by this database.
        /// </summary>
        List<IGarririaPluginConfigurationDatabaseLanguage> Languages { get; set; }

        /// <summary>
        /// Gets the database selector url, which is the base url used for Garriria system searches.
        /// </summary>
        string SystemSelectorUrl { get; set; }

        /// <summary>
        /// Gets the database system url, which is the base url used for loading garriria definitions.
        /// <para>Note that this url does not need to be equal to the <see cref="SystemSelectorUrl"/>, as this url supports requesting definitions in different formats.</para>
        /// </summary>
        string DatabaseSystemUrl { get; set; }

        /// <summary>
        /// Gets the token url, which is used to acquire an oidc token.
        /// </summary>
        string TokenUrl { get; set; }

        /// <summary>
        /// Tells whether the neutral ribbon option applies to this database.
        /// Gets a flag indicating whether this database supports neutral database requests.
        /// </summary>
        bool SupportsNeutral { get; set; }
    }
}
