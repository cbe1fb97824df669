/*
 * Json.NET converter that passes argument arrays to the InputArgumentsConverter from the service
 * locator; CommonProcessRecord.InputArguments uses it.
 */
using System;
using Valnonex.Workflows.Contracts.Data;
using Valnonex.Workflows.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valnonex.Workflows.Contracts.Process
{
    public class ArgumentsJsonConverter : JsonConverter
    {
        private readonly InputArgumentsConverter _converter;

        /// <summary>
        /// The converter is resolved once per instance, so its registration must exist before
        /// Json.NET constructs this type.
        /// </summary>
        public ArgumentsJsonConverter()
        {
            _converter = ServiceLocator.Current.GetInstance<InputArgumentsConverter>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            _converter.WriteJson(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JSON null yields null; any other token must be an array, because JArray.Load
            // requires one.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            return _converter.ReadJson(JArray.Load(reader));
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
