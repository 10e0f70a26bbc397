using System;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Interface GarririaSideInFrame
    /// </summary>
    public interface IGarririaSide : IEquatable<IGarririaSide>, ICloneable
    {
        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        /// <value>The material.</value>
        IGarririaMaterial Material { get; set; }

        /// <summary>
        /// Gets or sets the material id.
        /// </summary>
        /// <value>The material id.</value>
        string MaterialId { get; set; }

        /// <summary>
        /// Gets or sets the thickness.
        /// </summary>
        /// <value>The thickness.</value>
        double Thickness { get; set; }
    }
}
