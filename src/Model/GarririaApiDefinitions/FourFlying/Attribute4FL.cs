/*
 * Plain data holder for one attribute: string Id, Unit, Lod and DataType, with its name and value
 * held as IValue4FL objects.
 */
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;

[ConcreteOf(typeof(IAttribute4FL))]
internal class Attribute4FL : IAttribute4FL
{
    public string Id { get; set; }
    public string Unit { get; set; }
    public string Lod { get; set; }
    public IValue4FL Name { get; set; }
    public IValue4FL Value { get; set; }
    public string DataType { get; set; }
}
