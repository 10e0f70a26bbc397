/*
 * A named group of IAttribute4FL entries, as held in the PropertySets lists of materials and
 * systems.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    using System.Collections.Generic;

    internal interface IFourFlyingPropertyset
    {
        List<IAttribute4FL> Attributes { get; set; }

        string Name { get; set; }
    }
}
