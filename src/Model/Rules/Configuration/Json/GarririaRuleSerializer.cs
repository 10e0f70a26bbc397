/*
 * Converts rule sets to and from JSON with Newtonsoft.Json, using en-US culture both ways. Reading
 * adds JsonInterfaceResolver, which replaces each interface type the service locator's concrete
 * factory can resolve with its concrete type. Writing serializes the runtime objects without that
 * converter. The string overloads wrap the stream ones through UTF-8 bytes in memory.
 */
using System;
using System.IO;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Globalization;

namespace Garriria.RevitPlugin.Model.Rules.Configuration.Json
{
    [AutoRegisterSingleton("IGarririaRuleSerializer")]
    public class GarririaRuleSerializer : IGarririaRuleSerializer
    {
        public IRuleSet Deserialize(Stream source, CancellationToken cancellationToken)
        {
            IRuleSet ruleSet = null;
            var deserializer = new JsonSerializer();
            // A fixed culture keeps number and date text from depending on the machine's settings.
            deserializer.Culture = new CultureInfo("en-US");
            deserializer.Converters.Add(new JsonInterfaceResolver());
            // Disposing the reader also closes source, so the caller cannot reuse the stream
            // afterwards.
            using (var sr = new StreamReader(source))
            {
                sr.ReadToEnd();
                // Seeking requires a seekable source; a forward-only stream throws here.
                source.Seek(0, SeekOrigin.Begin);
                var jsonReader = new JsonTextReader(sr);
                ruleSet = deserializer.Deserialize(jsonReader, typeof(IRuleSet)) as IRuleSet;
            }
            return ruleSet;
        }
        public IRuleSet Deserialize(string source, CancellationToken cancellationToken)
        {
            var streamSource = new MemoryStream();
            var bytes = Encoding.UTF8.GetBytes(source);
            streamSource.Write(bytes, 0, bytes.Length);
            streamSource.Seek(0, SeekOrigin.Begin);
            return Deserialize(streamSource, cancellationToken);
        }
        public Stream Serialize(IRuleSet source, CancellationToken cancellationToken)
        {
            var serializer = new JsonSerializer();
            serializer.Culture = new CultureInfo("en-US");
            var ms = new MemoryStream();
            // The writer is flushed rather than disposed, because disposing it would close ms. The
            // stream is rewound so the caller reads from the start, and the caller owns it.
            var sw = new StreamWriter(ms);
            serializer.Serialize(sw, source);
            sw.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        public string SerializeToString(IRuleSet source, CancellationToken cancellationToken)
        {
            using (var sr = new StreamReader(Serialize(source, cancellationToken)))
            {
                return sr.ReadToEnd();
            }
        }
    }
    public class JsonInterfaceResolver : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return ServiceLocator.Instance.GetInstance<MVVM.IConcreteFactory>().CanResolveInterface(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var concreteFactory = ServiceLocator.Instance.GetInstance<MVVM.IConcreteFactory>();
            // Deserializes into the concrete type the factory maps to the requested interface;
            // existingValue is ignored.
            return serializer.Deserialize(reader, concreteFactory.GetConcreteTypeForInterface(objectType));
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
