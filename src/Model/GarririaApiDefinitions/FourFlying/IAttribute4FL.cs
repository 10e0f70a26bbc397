/*
 * One FourFlying attribute: id, unit, LOD and data type held as strings, with Name and Value each
 * an IValue4FL of per-language strings.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    using Autodesk.Revit.DB;

    using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

    internal interface IAttribute4FL
    {
        string Id { get; set; }

        string Unit { get; set; }

        string Lod { get; set; }

        IValue4FL Name { get; set; }

        IValue4FL Value { get; set; }

        string DataType { get; set; }
    }

}
