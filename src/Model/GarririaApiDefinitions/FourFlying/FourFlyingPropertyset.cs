/*
 * Holds one named property set and its attributes; the ConcreteOf attribute marks it as
 * IFourFlyingPropertyset's concrete type.
 */
using System.Collections.Generic;

using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
	[ConcreteOf(typeof(IFourFlyingPropertyset))]
	internal class FourFlyingPropertyset : IFourFlyingPropertyset
	{
		public List<IAttribute4FL> Attributes { get; set; }
		public string Name { get; set; }
	}
}
