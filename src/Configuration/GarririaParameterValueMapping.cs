using System.Xml.Serialization;

namespace Garriria.RevitPlugin.Configuration
{
    /// <summary>
    /// One value translation between a Garriria value and the internal value.
    /// </summary>
    public class GarririaParameterValueMapping : IGarririaParameterValueMapping
    {
        public string Garriria { get; set; }
        public string Internal { get; set; }
    }
}
