using Autodesk.Revit.DB;

namespace Garriria.RevitPlugin.Model.SharedParameters
{
    /// <summary>
    /// Manages shared parameter definitions.
    /// </summary>
    internal interface ISharedParameters
    {
        /// <summary>
        /// Ensures the definition.
        /// </summary>
        /// <param name="name">The new name.</param>
        /// <param name="type">The type.</param>
        void EnsureDefinition(string name, ForgeTypeId type);

        /// <summary>
        /// Retrieves the parameter definition.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The <see cref="Definition"/>.</returns>
        Definition RetrieveParameterDefinition(string name);

        /// <summary>
        /// Deletes the private shared-parameter file; the next call to GetDefinitions recreates it empty.
        /// </summary>
        void Reset();
    }
}
