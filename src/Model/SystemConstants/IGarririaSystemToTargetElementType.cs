namespace Garriria.RevitPlugin.Model.SystemConstants
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;

    using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

    /// <summary>
    /// Finds the element types and categories that belong to a Garriria system.
    /// </summary>
    internal interface IGarririaSystemToTargetElementType
    {
        /// <summary>
        /// Translates the category of a garriria system.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <returns><see cref="BuiltInCategory"/> containing the required category for the given <paramref name="system"/>.</returns>
        BuiltInCategory TranslateCategory(IGarririaSystem system);

        /// <summary>
        /// Gets a single target element type for the given <paramref name="system"/>, by the system's name without loading in into the document.
        /// <para>When multiple instances are available, the first is returned.</para>
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="doc">The doc.</param>
        /// <returns>Returns an <see cref="ElementType"/> for the given system name if available, otherwise null</returns>
        ElementType FetchTargettedElementType(IGarririaSystem system, Document doc);

        /// <summary>
        /// Returns every matching element type, not only the first.
        /// </summary>
        IEnumerable<ElementType> FetchAllTargetElementTypes(IGarririaSystem system, Document doc);

        /// <summary>
        /// Gets a single target element type for the given <paramref name="systemName"/>.
        /// <para>When multiple instances are available, the first is returned.</para>
        /// </summary>
        /// <param name="systemName">Full name of the revit element.</param>
        /// <param name="doc">The doc.</param>
        /// <returns>Returns an <see cref="ElementType"/> for the given system name if available, otherwise null</returns>
        ElementType FetchTargettedElementTypeByName(string systemName, Document doc);

        /// <summary>
        /// Gets a collection of  target element types for the given <paramref name="doc"/>.
        /// <para>Only matched the ApplicationId and the SystemTypeVersion properties/paramers</para>
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <returns>Returns a collection of <see cref="ElementType"/> that have both the ApplicationId and SystemType parameters set</returns>
        IEnumerable<ElementType> FetchAllGarririaElementTypes(Document doc);

        /// <summary>
        /// Gets a collection of element id's that are using the supplied <see cref="ElementType"/>.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="elementType">Type of the element.</param>
        /// <returns>Returns a collection of element id's that use the supplied <see cref="ElementType"/>. Returns an empty list if the doc or type are null.</returns>
        List<ElementId> FetchAllElementsUsingGarririaElementType(Document doc, ElementType elementType);
    }
}
