/*
 * A FourFlying material with an id, a timestamp, general and composition attribute lists and
 * property sets; AllAttributes is read-only, and how it combines these is left to the
 * implementation.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    using System;
    using System.Collections.Generic;

    internal interface IMaterial4FL
    {
        string Id { get; set; }

        DateTime TimeStamp { get; set; }

        List<IAttribute4FL> GeneralAttributes { get; set; }

        List<IAttribute4FL> CompositionAttributes { get; set; }

        List<IFourFlyingPropertyset> PropertySets { get; set; }

        List<IAttribute4FL> AllAttributes { get; }
    }
}
