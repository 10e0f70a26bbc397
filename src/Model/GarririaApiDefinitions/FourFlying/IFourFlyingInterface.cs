/*
 * Fetches a token, then a FourFlying system by code using that token and the project information.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
    internal interface IFourFlyingInterface
    {
        string GetToken();

        ISystem4FL GetSystem(string code, string token, ProjectInformation pInfo);
    }
}
