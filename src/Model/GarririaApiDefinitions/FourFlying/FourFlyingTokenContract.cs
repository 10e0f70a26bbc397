/*
 * Shape of the token response: one required "token" string, and deserialization fails without it.
 */
using Newtonsoft.Json;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
	internal class FourFlyingTokenContract
	{
		[JsonProperty(PropertyName = "token", Required = Required.Always, Order = 1)]
		public string Token { get; set; }
	}
}
