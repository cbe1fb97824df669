/*
 * Json.NET converter that writes an IObjectReference array as a JSON array of serialized elements
 * and reads such an array back as ObjectReference[]. CommonProcessRecord.RelatedObjects uses it
 * through its attribute.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valnonex.Workflows.Contracts.Data
{
    public class ObjectReferenceConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            IObjectReference[] objectReferences = value as IObjectReference[];
            foreach (IObjectReference objectReference in objectReferences)
            {
                serializer.Serialize(writer, objectReference);
            }

            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Any token other than an array start, such as null, yields null.
            if (reader.TokenType != JsonToken.StartArray)
                return null;

            JArray array = JArray.Load(reader);
            // Each element must be a JSON object, and each becomes a concrete ObjectReference.
            return array.Cast<JObject>().Select(jObject => serializer.Deserialize<ObjectReference>(jObject.CreateReader())).ToArray();
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
