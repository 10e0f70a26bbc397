/*
 * Classifies a layer as Board, Profile or Other, with implicit values 0, 1 and 2.
 */
namespace Garriria.RevitPlugin.ExposedFunctions.Models
{
    public enum LayerType
    {
        Board,
        Profile,
        Other
    }
}
