/*
 * Supplies the level-of-detail options: five fixed entries, LOD 100 to LOD 500, built once per
 * provider. The generation flags grow with the number: 100 sets none, 200 adds frames, and 300 to
 * 500 also add plate detail and insulation. A separate list for the layout tool appends a sixth
 * entry numbered 600.
 */
using System.Collections.Generic;
using System.Linq;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

namespace Garriria.RevitPlugin.Model.SystemConstants
{
    using LOD = Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.LOD;

    [AutoRegisterSingleton("ILodProvider")]
    internal class LodProvider : ILodProvider
    {
        private List<ILOD> lods;
        
        public LodProvider()
        {
            lods = new List<ILOD>
            {
                new LOD() { DisplayName = "LOD 100", LodNumber = 100 },
                new LOD() { DisplayName = "LOD 200", LodNumber = 200, GeneratesFrames = true },
                new LOD() { DisplayName = "LOD 300", LodNumber = 300, GeneratesFrames = true, GeneratesPlateDetail = true, GeneratesInsulation = true },
                new LOD() { DisplayName = "LOD 400", LodNumber = 400, GeneratesFrames = true, GeneratesPlateDetail = true, GeneratesInsulation = true },
                new LOD() { DisplayName = "LOD 500", LodNumber = 500, GeneratesFrames = true, GeneratesPlateDetail = true, GeneratesInsulation = true }
            };
        }

        public IEnumerable<ILOD> GetAvailableLODs()
        {
            // Hands back the same list instance on every call.
            return lods;
        }
        
        public IEnumerable<ILOD> GetAvailableLODsForLayoutTool()
        {
            // Copying keeps the added entry out of the shared list, so repeated calls each return
            // exactly six entries.
            var newLods = lods.ToList();
            // Unlike LOD 300 to 500, this entry turns insulation off and AddInsulationNameToFrame
            // on.
            newLods.Add(new LOD() { DisplayName = "LayoutTool", LodNumber = 600, GeneratesFrames = true, GeneratesPlateDetail = true, GeneratesInsulation = false, AddInsulationNameToFrame = true });
            return newLods;
        }
    }
}
