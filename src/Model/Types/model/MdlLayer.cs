/*
 * Holds one layer of a model build-up: its material or pseudo material type, index, thickness,
 * name and layer type.
 */
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.Materials;

namespace Garriria.RevitPlugin.Model.Types.model
{
    internal class MdlLayer
    {
        public IGarririaMaterial Material { get; set; }
        /// <summary>
        /// Stays None unless a pseudo type is set.
        /// </summary>
        public MaterialLib_PseudoTypes PseudoMaterialType { get; set; } = MaterialLib_PseudoTypes.None;

        public int index { get; set; }
        public double thickness { get; set; }
        public string Name { get; set; }
        public MdlLayerType LayerType { get; set; }
    }
}
