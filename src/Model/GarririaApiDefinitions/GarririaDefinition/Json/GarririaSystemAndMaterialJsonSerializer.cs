/*
 * Converts Garriria system and material objects to and from UTF-8 JSON with Newtonsoft.Json. Each
 * string deserializer encodes its text into a rewound MemoryStream and hands it to the matching
 * stream deserializer. That deserializer builds a serializer with en-US culture and the
 * JsonInterfaceResolver converter, then casts the result to the requested interface. Serialize
 * writes into a new MemoryStream, rewinds it and returns it open, and SerializeToString reads that
 * stream back into text. No state is shared between calls, because each call builds its own
 * serializer.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model.Rules.Configuration.Json;
using Newtonsoft.Json;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;

[AutoRegisterSingleton(nameof(IGarririaSystemAndMaterialJsonSerializer))]
internal class GarririaSystemAndMaterialJsonSerializer : IGarririaSystemAndMaterialJsonSerializer
{
    public IGarririaMaterial DeserializeToMaterial(Stream source, CancellationToken cancellationToken)
    {
        IGarririaMaterial returnValue = null;
        // Culture is fixed to en-US so culture-sensitive conversions give the same result whatever
        // the current thread culture is.
        var serializer = new JsonSerializer {Culture = new CultureInfo("en-US")};
        serializer.Converters.Add(new JsonInterfaceResolver());
        // Disposing the StreamReader also closes source, so the caller's stream can no longer be
        // used after this returns.
        using (var streamReader = new StreamReader(source, Encoding.UTF8))
        {
            var jsonTextReader = new JsonTextReader(streamReader);
            // The "as" cast yields null when the JSON root does not produce an IGarririaMaterial,
            // rather than throwing.
            returnValue = serializer.Deserialize(jsonTextReader, typeof(IGarririaMaterial)) as IGarririaMaterial;
        }

        return returnValue;
    }

    public IGarririaMaterial DeserializeToMaterial(string source, CancellationToken cancellationToken)
    {
        var memoryStream = new MemoryStream();
        // A null source makes ToArray throw ArgumentNullException, and an empty string gives a
        // zero-length buffer.
        var buffer = Encoding.UTF8.GetBytes(source.ToArray());
        memoryStream.Write(buffer, 0, buffer.Length);
        // Rewinding is required: after Write the position is at the end, so the reader would find
        // no JSON to read.
        memoryStream.Seek(0, SeekOrigin.Begin);
        return DeserializeToMaterial(memoryStream, cancellationToken);
    }

    public IGarririaSystem DeserializeToSystem(Stream source, CancellationToken cancellationToken)
    {
        IGarririaSystem returnValue = null;
        var serializer = new JsonSerializer {Culture = new CultureInfo("en-US")};
        serializer.Converters.Add(new JsonInterfaceResolver());
        using (var streamReader = new StreamReader(source, Encoding.UTF8))
        {
            var jsonTextReader = new JsonTextReader(streamReader);
            returnValue = serializer.Deserialize(jsonTextReader, typeof(IGarririaSystem)) as IGarririaSystem;
        }

        return returnValue;
    }

    public IGarririaSystem DeserializeToSystem(string source, CancellationToken cancellationToken)
    {
        using (var memoryStream = new MemoryStream())
        {
            var buffer = Encoding.UTF8.GetBytes(source.ToArray());
            memoryStream.Write(buffer, 0, buffer.Length);
            memoryStream.Seek(0, SeekOrigin.Begin);
            return DeserializeToSystem(memoryStream, cancellationToken);
        }
    }

    public Stream Serialize(IGarririaSystem source, CancellationToken cancellationToken)
    {
        var serializer = new JsonSerializer
        {
            Culture = new CultureInfo("en-US")
        };
        // The writer is flushed but not disposed, since disposing it would also close memoryStream
        // before the caller reads it.
        var memoryStream = new MemoryStream();
        var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8);

        serializer.Serialize(streamWriter, source);
        streamWriter.Flush();
        memoryStream.Seek(0, SeekOrigin.Begin);
        return memoryStream;
    }

    public Stream Serialize(IGarririaMaterial source, CancellationToken cancellationToken)
    {
        var serializer = new JsonSerializer
        {
            Culture = new CultureInfo("en-US")
        };
        var memoryStream = new MemoryStream();
        var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8);

        serializer.Serialize(streamWriter, source);
        streamWriter.Flush();
        memoryStream.Seek(0, SeekOrigin.Begin);
        return memoryStream;
    }

    public string SerializeToString(IGarririaSystem source, CancellationToken cancellationToken)
    {
        // Disposing the reader closes the stream returned by Serialize, so nothing from that call
        // stays open.
        using (var sr = new StreamReader(Serialize(source, cancellationToken), Encoding.UTF8))
        {
            return sr.ReadToEnd();
        }
    }

    public string SerializeToString(IGarririaMaterial source, CancellationToken cancellationToken)
    {
        using (var sr = new StreamReader(Serialize(source, cancellationToken), Encoding.UTF8))
        {
            return sr.ReadToEnd();
        }
    }
}
