namespace Garriria.RevitPlugin.Model.Types.model
{
    /// <summary>
    /// Mdl <see cref="MdlLayer"/> types
    /// </summary>
    internal enum MdlLayerType
    {
        /// <summary>
        /// Kind of layer in a model layer stack.
        /// </summary>
        Plate,
        Profile,
        Air,
        Insulation,
        PartialProfile,
        System
    }
}
