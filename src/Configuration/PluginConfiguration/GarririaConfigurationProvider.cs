/*
 * Reads the plugin's configuration once from an XML resource in the assembly and answers which
 * database and language are the default and which the user has chosen. The deserialized object is
 * kept in cache: the constructor fills it, and each getter reloads only while it is still null.
 * All callers therefore share one instance, and any change made to it is seen everywhere. Defaults
 * are the first entries in file order; selections are matched against codes in Settings.Default,
 * read afresh on each call.
 */
using Garriria.RevitPlugin.Properties;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    internal class GarririaConfigurationProvider : IGarririaConfigurationProvider
    {
        private IGarririaPluginConfiguration cache = null;
        private FileInfo sourcefile;

        public GarririaConfigurationProvider()
        {
            LoadAvailableConfiguration();
        }

        /// <summary>
        /// Returns null when the configuration lists no databases.
        /// </summary>
        public IGarririaPluginConfigurationDatabase GetDefaultDatabase()
        {
            if (this.cache is null) {
                LoadAvailableConfiguration();
            }

            return this.cache.AvailableDatabases.FirstOrDefault();
        }

        public IGarririaPluginConfigurationDatabaseLanguage GetDefaultLanguage()
        {
            IGarririaPluginConfigurationDatabase defaultDatabase = this.GetDefaultDatabase();

            // A missing database gives a null language rather than an exception, and
            // GetSelectedLanguage follows the same pattern.
            if (defaultDatabase is null) {
                return null;
            }
            else {
                return defaultDatabase.Languages.FirstOrDefault();
            }
        }

        public IGarririaPluginConfigurationDatabase GetSelectedDatabase()
        {
            if (cache is null) {
                LoadAvailableConfiguration();
            }

            // Compares DatabaseCode with the saved setting ignoring case, so "abc" matches "ABC".
            // No match returns null; it does not fall back to the default database.
            return cache.AvailableDatabases.FirstOrDefault(X => String.Equals(X.DatabaseCode, Settings.Default.DatabaseCode, StringComparison.OrdinalIgnoreCase));
        }

        public IGarririaPluginConfigurationDatabaseLanguage GetSelectedLanguage()
        {
            IGarririaPluginConfigurationDatabase selectedDatabase = this.GetSelectedDatabase();

            if (selectedDatabase is null) {
                return null;
            }
            else {
                // The language is searched only within the selected database, so a code that
                // exists only under another database still gives null.
                return selectedDatabase.Languages.FirstOrDefault(X => String.Equals(X.Code, Settings.Default.Language, StringComparison.OrdinalIgnoreCase));
            }
        }

        public IGarririaPluginConfiguration LoadAvailableConfiguration()
        {
            if (this.cache is null) {
                Assembly assembly = GetType().Assembly;

                // Takes the first resource whose name contains "GarririaPluginSettings", ignoring
                // case. Adding a second such resource can change which one is read.
                String resname = assembly.GetManifestResourceNames()
                                     .Where(z => z.Contains("GarririaPluginSettings", StringComparison.OrdinalIgnoreCase))
                                     .FirstOrDefault();

                using (Stream manifeststream = assembly
                                                 .GetManifestResourceStream(resname)) {
                    // Built for the concrete class, because XmlSerializer cannot create an object
                    // for an interface type.
                    XmlSerializer ser = new XmlSerializer(typeof(GarririaPluginConfiguration));
                    this.cache = ser.Deserialize(manifeststream) as IGarririaPluginConfiguration;
                }
            }
            return this.cache;

        }
    }
}
