namespace Garriria.RevitPlugin.Model.Rules.Configuration.Json
{
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Serializer for transformation of a rule.json file to and from c# objects
    /// </summary>
    internal interface IGarririaRuleSerializer
    {
        /// <summary>
        /// Deserializes the supplied <see cref="Stream" /> to a <see cref="IRuleSet" />
        /// </summary>
        /// <param name="source">The source json object</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>
        /// Returns a <see cref="IRuleSet" /> deserialized from supplied json object
        /// </returns>
        IRuleSet Deserialize(Stream source, CancellationToken cancellationToken);

        /// <summary>
        /// Deserializes the supplied <see cref="string" /> to a <see cref="IRuleSet" />
        /// </summary>
        /// <param name="source">The source json string</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>
        /// Returns a <see cref="IRuleSet" /> deserialized from supplied json object
        /// </returns>
        IRuleSet Deserialize(string source, CancellationToken cancellationToken);
    }
}
