namespace Garriria.RevitPlugin.Configuration
{
    /// <summary>
    /// Mapping of a parameter value, matches values from GARRIRIA to the internal representation
    /// </summary>
    public interface IGarririaParameterValueMapping
    {
        /// <summary>
        /// Gets the Garriria Value
        /// </summary>
        string Garriria { get; }

        /// <summary>
        /// Gets the Internal (revit) value
        /// </summary>
        string Internal { get; }
    }
}
