/*
 * Concrete classes for the FourFlying interfaces, each tagged with ConcreteOf to name the
 * interface it implements. A material carries general, composition and property-set attributes,
 * and a system adds a list of sub-system materials it can search by name. Names are read through
 * each attribute value's GetValue in the configured language.
 */
using Garriria.RevitPlugin.MVVM;
using System.Collections.Generic;
using System.Linq;
using System;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    [ConcreteOf(typeof(IMaterial4FL))]
    class Material4FL : IMaterial4FL
    {
        public string Id { get; set; }
        public DateTime TimeStamp { get; set; }
        public List<IAttribute4FL> GeneralAttributes { get; set; }
        public List<IAttribute4FL> CompositionAttributes { get; set; }
        public List<IFourFlyingPropertyset> PropertySets { get; set; }

        /// <summary>
        /// Builds a new list on every read: general attributes, then composition attributes, then
        /// each property set's attributes in order. Throws if any source list is null.
        /// </summary>
        public List<IAttribute4FL> AllAttributes
        {
            get
            {
                return GeneralAttributes.Concat(CompositionAttributes)
                .Concat(PropertySets.SelectMany(X => X.Attributes)).ToList();
            }
        }

    }

    [ConcreteOf(typeof(ISystem4FL))]
    class System4FL : ISystem4FL
    {
        public string Id { get; set; }
        public DateTime TimeStamp { get; set; }
        public List<IAttribute4FL> GeneralAttributes { get; set; }
        public List<IAttribute4FL> CompositionAttributes { get; set; }
        public List<IFourFlyingPropertyset> PropertySets { get; set; }
        public List<IMaterial4FL> SubSystemsMaterials { get; set; }

        public IMaterial4FL FetchMaterial(string identifier)
        {
            IMaterial4FL material;

            // The first pass matches trade mark plus brand name, trimmed. For example, "Acme" and
            // "Board" give "Acme Board". A missing trade mark gives " Board", which trims to
            // "Board".
            material = SubSystemsMaterials.FirstOrDefault(X =>
            identifier == (X.GeneralAttributes.
            FirstOrDefault(Z => string.Equals(Z.Id, FLAttribute.ZBN_TRADE_MARK.ToString(), StringComparison.OrdinalIgnoreCase))?.Value?.GetValue(Settings.Default.Language) + " " +
            X.GeneralAttributes.
            FirstOrDefault(Z => string.Equals(Z.Id, FLAttribute.ZBN_BRANDNAME.ToString(), StringComparison.OrdinalIgnoreCase))?.Value?.GetValue(Settings.Default.Language)).Trim());

            // The second pass matches the brand name alone. A missing brand compares as an empty
            // string.
            if (material == null)
                material = SubSystemsMaterials.FirstOrDefault(X =>
                identifier == (X.GeneralAttributes.
                FirstOrDefault(Z => string.Equals(Z.Id, FLAttribute.ZBN_BRANDNAME.ToString(), StringComparison.OrdinalIgnoreCase))?.Value?.GetValue(Settings.Default.Language) ?? ""));

            // The last pass matches the PIBNAME attribute. Identifiers are compared
            // case-sensitively in every pass, while attribute ids are compared ignoring case.
            if (material == null)
                material = SubSystemsMaterials.FirstOrDefault(X =>
                identifier == (X.GeneralAttributes.
                FirstOrDefault(Z => string.Equals(Z.Id, FLAttribute.PIBNAME.ToString(), StringComparison.OrdinalIgnoreCase))?.Value?.GetValue(Settings.Default.Language) ?? ""));


            // Throws when no pass finds a material, so callers never receive null.
            return material ?? throw new ArgumentException($"Could not locate material '{identifier}' within json file");

        }
    }

    [ConcreteOf(typeof(IValue4FL))]
    class Value4FL : IValue4FL
    {
        public string nl_NL { get; set; }
        public string fr_FR { get; set; }
        public string en_US { get; set; }
    }
}
