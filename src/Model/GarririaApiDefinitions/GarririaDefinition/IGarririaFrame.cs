using System;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Interface GarririaFrame
    /// </summary>
    public interface IGarririaFrame : IEquatable<IGarririaFrame>, ICloneable
    {
        /// <summary>
        /// Gets or sets the horizontal profile.
        /// </summary>
        /// <value>The horizontal profile.</value>
        IGarririaProfile HorizontalProfile { get; set; }

        /// <summary>
        /// Gets or sets the vertical profile.
        /// </summary>
        /// <value>The vertical profile.</value>
        IGarririaProfile VerticalProfile { get; set; }

        /// <summary>
        /// Gets or sets the insulation.
        /// </summary>
        /// <value>The insulation.</value>
        IGarririaInsulation Insulation { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        List<IGarririaProperty> Properties { get; set; }

        /// <summary>
        /// Gets or sets the side1.
        /// </summary>
        /// <value>The side1.</value>
        IGarririaSide ExtriorSide { get; set; }

        /// <summary>
        /// Gets or sets the side2.
        /// </summary>
        /// <value>The side2.</value>
        IGarririaSide Side2 { get; set; }

        /// <summary>
        /// Gets or sets the side3.
        /// </summary>
        /// <value>The side3.</value>
        IGarririaSide Side3 { get; set; }

        /// <summary>
        /// Gets or sets the side4.
        /// </summary>
        /// <value>The side4.</value>
        IGarririaSide Side4 { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        bool IsEmpty { get; }
    }
}
