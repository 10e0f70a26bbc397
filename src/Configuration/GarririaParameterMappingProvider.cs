/*
 * Loads the parameter mapping from an XML resource embedded in the assembly and serves it to
 * callers. The constructor deserializes it once into cache, and each getter reloads only if cache
 * is null. Getters return a new list copy, so callers can change the result without touching the
 * cache. GetNonNeutralCodes returns two fixed attribute names and does not read the configuration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;

namespace Garriria.RevitPlugin.Configuration
{
    /// <summary>
    /// Root of the XML document; XmlSerializer maps each public property to a child element named
    /// after it.
    /// </summary>
    public class ParameterMapping
    {
        public string Version { get; set; }
        public List<GarririaElementParameterMapping> ElementParameters { get; set; }
        public List<GarririaMaterialParameterMapping> MaterialParameters { get; set; }
        public List<string> ClassificationCodes { get; set; }
    }
    class GarririaParameterMappingProvider : IGarririaParameterMappingProvider
    {
        private ParameterMapping cache;

        public GarririaParameterMappingProvider()
        {
            ReadoutConfiguration();
        }
        public IEnumerable<string> GetClassificationCodes() {
            if(cache == null) { ReadoutConfiguration(); }
            return cache.ClassificationCodes.ToList();
        }
        public IEnumerable<IGarririaElementParameterMapping> GetElementParameterMapping()
        {
            if (cache == null) { ReadoutConfiguration(); }
            return cache.ElementParameters.ToList();
        }

        public IEnumerable<IGarririaMaterialParameterMapping> GetMaterialParameterMapping()
        {
            if (cache == null) { ReadoutConfiguration(); }
            return cache.MaterialParameters.ToList();
        }

        public IEnumerable<string> GetNonNeutralCodes()
        {
            yield return FLAttribute.FABRIKANT.ToString();
            yield return FLAttribute.URL.ToString();
        }

        private void ReadoutConfiguration()
        {
            // Picks the first manifest resource whose name contains both the fixed numeric token
            // and, compared without case, GarririaParameterSettings.
            var resName =  this.GetType().Assembly.GetManifestResourceNames().FirstOrDefault(z => z.Contains("2025") && z.Contains("GarririaParameterSettings",   System.StringComparison.OrdinalIgnoreCase));
            using (var stream = this.GetType().Assembly.GetManifestResourceStream(resName))
            {
                var serializer = new XmlSerializer(typeof(ParameterMapping));
                cache = serializer.Deserialize(stream) as ParameterMapping;
            }
        }
    }
}
