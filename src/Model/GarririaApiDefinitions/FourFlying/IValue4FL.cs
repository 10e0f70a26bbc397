/*
 * Holds one text in three locales, with one string property per locale code.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    internal interface IValue4FL
    {
        string nl_NL { get; set; }

        string fr_FR { get; set; }

        string en_US { get; set; }
    }
}
