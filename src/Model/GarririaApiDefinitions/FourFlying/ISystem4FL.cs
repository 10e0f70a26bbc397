/*
 * A FourFlying system with the same attribute layout as a material plus SubSystemsMaterials;
 * FetchMaterial returns one IMaterial4FL for an identifier string, and its matching rule is left
 * to the implementation.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    using System;
    using System.Collections.Generic;

    internal interface ISystem4FL
    {
        string Id { get; set; }

        DateTime TimeStamp { get; set; }

        List<IAttribute4FL> GeneralAttributes { get; set; }

        List<IAttribute4FL> CompositionAttributes { get; set; }

        List<IFourFlyingPropertyset> PropertySets { get; set; }

        List<IMaterial4FL> SubSystemsMaterials { get; set; }

        IMaterial4FL FetchMaterial(string identifier);
    }
}
