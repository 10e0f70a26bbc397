using System;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Interface GarririaMaterial
    /// </summary>
    public interface IGarririaMaterial : IEquatable<IGarririaMaterial>, ICloneable
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the RGB.
        /// </summary>
        /// <value>The RGB.</value>
        int RGB { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        List<IGarririaProperty> Properties { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        DateTime TimeStamp { get; set; }
    }
}
