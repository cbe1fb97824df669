/*
 * Converts workflow arguments and bookmark values to and from text. An argument array becomes a
 * JSON array of objects with Name, Value and TypeName, where Value is the argument's XML
 * serialization and TypeName its assembly-qualified type; reading resolves the type and
 * XML-deserializes. Bookmark values are wrapped in a BookmarkArgument JSON holding serialized text
 * and a type tag. Subclasses supply Create to build concrete arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valnonex.Workflows.Contracts
{
    public abstract class InputArgumentsConverter : MarshalByRefObject
    {
        /// <summary>
        /// JSON envelope for a bookmark value: its serialized text and the type tag that picks the
        /// deserializer.
        /// </summary>
        protected class BookmarkArgument
        {
            public string SerializedValue { get; set; }

            public string ValueType { get; set; }
        }

        /// <summary>
        /// Type tag marking a bookmark value that is an IWorkflowArgument array stored in the
        /// argument JSON format instead of XML.
        /// </summary>
        private const string WfArgumentTypeName = "IWorkflowArgument[]";

        /// <summary>
        /// Builds the concrete argument object for each entry that ReadJson reads.
        /// </summary>
        protected abstract IWorkflowArgument Create(string name, object value);

        public IWorkflowArgument[] ReadArgumentsFromJson(string argumentsJson)
        {
            // Null input gives null rather than an empty array.
            if (argumentsJson == null)
                return null;
            return ReadJson(JArray.Parse(argumentsJson));
        }

        public IWorkflowArgument[] ReadJson(JArray array)
        {
            List<IWorkflowArgument> arguments = new List<IWorkflowArgument>();

            foreach (JObject jobj in array)
            {
                // Each element's Value is XML text and TypeName the type that rebuilds it, as
                // WriteJson produces them.
                arguments.Add(Create(jobj["Name"].Value<string>(), GetValue(jobj["TypeName"]?.Value<string>(), jobj["Value"]?.Value<string>())));
            }

            return arguments.ToArray();
        }

        public string CreateArgumentsJson(IWorkflowArgument[] arguments)
        {
            if (arguments == null)
                return null;

            StringBuilder stringBuilder = new StringBuilder();
            using (JsonWriter jsonWriter = new JsonTextWriter(new System.IO.StringWriter(stringBuilder)))
            {
                WriteJson(jsonWriter, arguments);
            }

            return stringBuilder.ToString();
        }

        public void WriteJson(JsonWriter writer, object value)
        {
            writer.Formatting = Newtonsoft.Json.Formatting.Indented;
            writer.WriteStartArray();
            if (!(value is System.Collections.IEnumerable items))
            {
                return;
            }

            foreach (IWorkflowArgument argument in items.Cast<IWorkflowArgument>())
            {
                // Null entries and arguments with a null Value are skipped, so they are absent
                // after a round trip.
                if (argument?.Value == null)
                {
                    continue;
                }

                // The runtime type, not the declared one, is recorded, so GetValue rebuilds that
                // same type.
                Type type = argument.Value.GetType();
                writer.WriteStartObject();
                writer.WritePropertyName("Name");
                writer.WriteValue(argument.Name);
                writer.WritePropertyName("Value");
                writer.WriteValue(GetSerializedValue(argument.Value));
                writer.WritePropertyName("TypeName");
                writer.WriteValue(type.AssemblyQualifiedName);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        protected static string GetSerializedValue(object value)
        {
            if (value == null)
                return null;

            // XmlSerializer is built for the runtime type, which must be XML-serializable.
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            using (System.IO.StringWriter writer = new System.IO.StringWriter())
            using (XmlWriter xmlWriter = XmlWriter.Create(writer))
            {
                serializer.Serialize(xmlWriter, value);
                return writer.ToString();
            }
        }

        protected static object GetValue(string typeName, string value)
        {
            // Resolution tries Type.GetType first, then looks the name up in every assembly loaded
            // in the current AppDomain, and finally calls Type.GetType with throwOnError so an
            // unresolvable name raises an exception.
            Type type = Type.GetType(typeName, false)
                        ?? AppDomain.CurrentDomain.GetAssemblies()
                               .Select(a => a.GetType(typeName, false))
                               .FirstOrDefault(x => x != null)
                        ?? Type.GetType(typeName, true);
            XmlSerializer serializer = new XmlSerializer(type);
            using (var reader = new System.IO.StringReader(value))
            using (var xmlReader = XmlReader.Create(reader))
                return serializer.Deserialize(xmlReader);
        }

        public string SerializeBookmarkArgument(object bookmarkValue)
        {
            SerializeBookmarkArgument(bookmarkValue, out string serializedValue, out string valueType);
            var bookmarkArgument = new BookmarkArgument
            { SerializedValue = serializedValue, ValueType = valueType };
            return JsonConvert.SerializeObject(bookmarkArgument);
        }

        protected virtual void SerializeBookmarkArgument(object bookmarkValue, out string serializedValue, out string valueType)
        {
            if (bookmarkValue != null)
            {
                if (bookmarkValue is IWorkflowArgument[] wfArgs)
                {
                    // An argument array is stored as argument JSON, tagged with the fixed type
                    // name.
                    valueType = WfArgumentTypeName;
                    serializedValue = CreateArgumentsJson(wfArgs);
                }
                else
                {
                    serializedValue = GetSerializedValue(bookmarkValue);
                    // Other values use XML with the full type name, which lacks the assembly, so
                    // GetValue may need its AppDomain search to resolve it.
                    valueType = bookmarkValue.GetType().FullName;
                }
            }
            else
            {
                // A null value gives both fields null, which DeserializeBookmarkArgument maps back
                // to null.
                valueType = null;
                serializedValue = null;
            }
        }

        public virtual object DeserializeBookmarkArgument(string serializedArguments)
        {
            if (string.IsNullOrEmpty(serializedArguments))
                return null;

            var bookmarkArgument = JsonConvert.DeserializeObject<BookmarkArgument>(serializedArguments);
            return DeserializeBookmarkArgument(bookmarkArgument.SerializedValue, bookmarkArgument.ValueType);
        }

        protected virtual object DeserializeBookmarkArgument(string serializedValue, string valueType)
        {
            // Either part null gives null; the fixed tag routes to ReadArgumentsFromJson and any
            // other tag to GetValue.
            return valueType != null && serializedValue != null ? (valueType == WfArgumentTypeName ? ReadArgumentsFromJson(serializedValue) : GetValue(valueType, serializedValue)) : null;
        }
    }
}
