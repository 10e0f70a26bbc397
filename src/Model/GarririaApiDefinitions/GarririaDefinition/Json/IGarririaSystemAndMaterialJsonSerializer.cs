using System.IO;
using System.Threading;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json
{
    /// <summary>
    /// Serializer for transforming c# objects representing a <see cref="IGarririaSystem"/> and <see cref="IGarririaMaterial"/>
    /// </summary>
    internal interface IGarririaSystemAndMaterialJsonSerializer
    {
        /// <summary>
        /// Sérializes the supplied <see cref="Stream"/> to a <see cref="IGarririaSystem"/>
        /// </summary>
        /// <param name="source">The source json object</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a <see cref="IGarririaSystem"/> deserialized from supplied json object</returns>
        IGarririaSystem DeserializeToSystem(Stream source, CancellationToken cancellationToken);

        /// <summary>
        /// Sérializes the supplied <see cref="Stream"/> to a <see cref="IGarririaMaterial"/>
        /// </summary>
        /// <param name="source">The source json object</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a <see cref="IGarririaMaterial"/> deserialized from supplied json object</returns>
        IGarririaMaterial DeserializeToMaterial(Stream source, CancellationToken cancellationToken);

        /// <summary>
        /// Serializes the supplied <see cref="IGarririaSystem"/> to a <see cref="Stream"/>
        /// </summary>
        /// <param name="source">The source <see cref="IGarririaSystem"/></param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a <see cref="Stream"/> containing a json string</returns>
        Stream Serialize(IGarririaSystem source, CancellationToken cancellationToken);

        /// <summary>
        /// Serializes the supplied <see cref="IGarririaMaterial"/> to a <see cref="Stream"/>
        /// </summary>
        /// <param name="source">The source <see cref="IGarririaMaterial"/></param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a <see cref="Stream"/> containing a json string</returns>
        Stream Serialize(IGarririaMaterial source, CancellationToken cancellationToken);

        /// <summary>
        /// Sérializes the supplied string to a <see cref="IGarririaSystem"/>
        /// </summary>
        /// <param name="source">The source json string</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a <see cref="IGarririaSystem"/> deserialized from supplied json object</returns>
        IGarririaSystem DeserializeToSystem(string source, CancellationToken cancellationToken);

        /// <summary>
        /// Sérializes the supplied string to a <see cref="IGarririaMaterial"/>
        /// </summary>
        /// <param name="source">The source json string</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a <see cref="IGarririaMaterial"/> deserialized from supplied json object</returns>
        IGarririaMaterial DeserializeToMaterial(string source, CancellationToken cancellationToken);

        /// <summary>
        /// Serializes the supplied <see cref="IGarririaSystem"/> to a json string
        /// </summary>
        /// <param name="source">The source <see cref="IGarririaSystem"/></param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a string containing a json string</returns>
        string SerializeToString(IGarririaSystem source, CancellationToken cancellationToken);

        /// <summary>
        /// Serializes the supplied <see cref="IGarririaMaterial"/> to a json string
        /// </summary>
        /// <param name="source">The source <see cref="IGarririaMaterial"/></param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Returns a string containing a json string</returns>
        string SerializeToString(IGarririaMaterial source, CancellationToken cancellationToken);
    }
}
