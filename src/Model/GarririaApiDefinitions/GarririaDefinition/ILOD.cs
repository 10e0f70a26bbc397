using System;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Interface ILOD
    /// </summary>
    public interface ILOD : IComparable<ILOD>
    {
        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        string DisplayName { get; }

        /// <summary>
        /// Gets a value indicating whether [generates frames].
        /// </summary>
        /// <value><c>true</c> if [generates frames]; otherwise, <c>false</c>.</value>
        bool GeneratesFrames { get; }

        /// <summary>
        /// Gets a value indicating whether [generates plate detail].
        /// </summary>
        /// <value><c>true</c> if [generates plate detail]; otherwise, <c>false</c>.</value>
        bool GeneratesPlateDetail { get; }

        /// <summary>
        /// Gets a value indicating whether [generates insulation].
        /// </summary>
        /// <value><c>true</c> if [generates insulation]; otherwise, <c>false</c>.</value>
        bool GeneratesInsulation { get; }

        /// <summary>
        /// Gets a value indicating whether [add insulation name to frame].
        /// </summary>
        /// <value><c>true</c> if [add insulation name to frame]; otherwise, <c>false</c>.</value>
        bool AddInsulationNameToFrame { get; }

        /// <summary>
        /// Gets the LOD number.
        /// </summary>
        /// <value>The LOD number.</value>
        int LodNumber { get; }
    }
}
