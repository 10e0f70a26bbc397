/*
 * Carries the plugin's Garriria version as a single string.
 */
namespace  Garriria.RevitPlugin.ExposedFunctions.Models
{
public class GarririaPluginInformation  {
        public string GarririaVersion { get; set ; }
}
}
