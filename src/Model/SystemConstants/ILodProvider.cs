/*
 * Returns the available ILOD levels, and a separate set offered to the layout tool.
 */
namespace Garriria.RevitPlugin.Model.SystemConstants
{
    using System.Collections.Generic;

    using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

    internal interface ILodProvider
    {
        IEnumerable<ILOD> GetAvailableLODs();

        IEnumerable<ILOD> GetAvailableLODsForLayoutTool();
    }
}
