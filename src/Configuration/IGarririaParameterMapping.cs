namespace Garriria.RevitPlugin.Configuration
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;

    /// <summary>
    /// Maps a Garriria parameter to a local element parameter, with its type and value translations.
    /// </summary>
    internal interface IGarririaElementParameterMapping
    {
        string GarririaParameter { get; }

        string LocalParameter { get; }

        ForgeTypeId ForgeTypeId { get; }

        List<IGarririaParameterValueMapping> Translators { get; }
    }

    /// <summary>
    /// Maps a Garriria parameter to a material parameter or asset property, with value translations.
    /// </summary>
    internal interface IGarririaMaterialParameterMapping
    {
        string GarririaParameter { get; }

        string LocalParameter { get; }

        string Asset { get; }

        string AssitType { get; }

        List<IGarririaParameterValueMapping> Translators { get; }
    }

    /// <summary>
    /// Supplies the parameter mappings and the code lists used by the plugin.
    /// </summary>
    internal interface IGarririaParameterMappingProvider
    {
        IEnumerable<IGarririaElementParameterMapping> GetElementParameterMapping();

        IEnumerable<IGarririaMaterialParameterMapping> GetMaterialParameterMapping();

        IEnumerable<string> GetNonNeutralCodes();

        IEnumerable<string> GetClassificationCodes();
    }
}
