namespace Garriria.RevitPlugin.Model.Materials
{
    using System;

    using Autodesk.Revit.DB;

    using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

    /// <summary>
    /// Library of garriria materials
    /// </summary>
    internal interface IMaterialLib
    {
        /// <summary>
        /// Ensures the existance of a <see cref="Material"/>, if no <see cref="Material"/> exists garririaMaterial provided is used to create it.
        /// </summary>
        /// <param name="material">Clean Garriria material</param>
        /// <param name="doc">Current Document </param>
        /// <returns>Returns a <see cref="Material"/></returns>
        ElementId EnsureMaterial(IGarririaMaterial material, Document doc);

        /// <summary>
        /// Ensures the existance of a <see cref="Material"/> which is created in the library, by it's type.
        /// </summary>
        /// <param name="type">The material type enum value</param>
        /// <param name="doc">Current Document</param>
        /// <returns>Returns a <see cref="Material"/> in its default state (transient Types), if no <see cref="Material"/> exists it will be created.</returns>
        ElementId EnsureMaterial(MaterialLib_PseudoTypes type, Document doc);

        /// <summary>
        /// Retrieves the <see cref="Material"/> in the current document specified by it's default type.
        /// </summary>
        /// <param name="type">The material type enum value</param>
        /// <param name="doc">Current Document</param>
        /// <returns>Returns a <see cref="Material"/> in its default state (transient Types). If no instance exists null will be returned.</returns>
        ElementId GetMaterialId(MaterialLib_PseudoTypes type, Document doc);

        /// <summary>
        /// Looks up a material by its code.
        /// </summary>
        ElementId GetMaterialId(string materialCode, Document doc);

        /// <summary>
        /// Cached lookups must be cleared when the document changes.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Returns the tracker state together with the material id for the code.
        /// </summary>
        Tuple<MaterialTracker, ElementId> GetMaterialState(string materialCode, Document doc);
    }

    /// <summary>
    /// <see cref="Material"/>s with preset values for internal use
    /// </summary>
    internal enum MaterialLib_PseudoTypes
    {
        /// <summary>
        /// Numbering starts at 1; None marks no pseudo material.
        /// </summary>
        GARRIRIA_SummaryBoard = 1,
        GARRIRIA_SummaryFrame,
        GARRIRIA_SummarySystem,
        GARRIRIA_Air,
        GARRIRIA_Profile,
        None
    }
}
