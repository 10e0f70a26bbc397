using System;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Interface GarririaInsulation
    /// </summary>
    public interface IGarririaInsulation : IEquatable<IGarririaInsulation>, ICloneable
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        string Type { get; set; }

        /// <summary>
        /// Gets or sets the thickness.
        /// </summary>
        /// <value>The thickness.</value>
        double Thickness { get; set; }

        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        /// <value>The material.</value>
        IGarririaMaterial Material { get; set; }
    }
}
