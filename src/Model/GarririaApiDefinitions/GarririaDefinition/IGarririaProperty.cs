using System;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    /// <summary>
    /// Interface GarririaProperty
    /// </summary>
    public interface IGarririaProperty : IEquatable<IGarririaProperty>, ICloneable
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        string Code { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        string Label { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        string Value { get; set; }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        string DataType { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        string Unit { get; set; }

        /// <summary>
        /// Gets or sets the lang.
        /// </summary>
        /// <value>The lang.</value>
        string Lang { get; set; }

        /// <summary>
        /// Gets or sets the LOD.
        /// </summary>
        /// <value>The LOD.</value>
        ILOD LOD { get; set; }
    }
}
