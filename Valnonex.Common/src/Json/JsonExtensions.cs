/*
 * Provides object and string extension methods for JSON, all routed through one shared
 * NewtonSoftJsonSerializer. The static constructor creates that serializer with an empty
 * JsonAdapterProvider. It also replaces Newtonsoft's global JsonConvert.DefaultSettings with
 * indented output and string-enum and ISO-date converters; the serializer uses these whenever its
 * own Settings is null. Adapters only take effect after they are registered on the current
 * provider or after SetJsonAdapterProvider swaps the provider in.
 */
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Valnonex.Common.Json
{
    public static class JsonExtensions
    {
        private static NewtonSoftJsonSerializer JsonSerializer { get; }

        static JsonExtensions()
        {
            JsonSerializer = new NewtonSoftJsonSerializer(new JsonAdapterProvider());
            // This is a process-wide side effect that applies to every JsonConvert call relying on
            // default settings, not only to these extensions.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
                                               {
                                                   Formatting = Formatting.Indented,
                                                   Converters = { new StringEnumConverter(), new IsoDateTimeConverter() }
                                               };
        }

        public static void SetJsonAdapterProvider(IJsonAdapterProvider provider)
        {
            // Replaces the provider on the shared serializer, so every later call from any caller
            // uses it.
            JsonSerializer.AdapterProvider = provider;
        }

        public static string ToJson(this object obj)
        {
            return JsonSerializer.SerializeObject(obj);
        }

        public static JObject ToJObject(this object obj)
        {
            // Bypasses the serializer and its adapters, calling JObject.FromObject directly.
            return JObject.FromObject(obj);
        }

        public static object PrepareForSerialization(this object obj)
        {
            // Strings and existing JSON tokens pass through untouched; without this check a string
            // would be taken as an IEnumerable of chars.
            if (obj is string || obj is JObject || obj is JValue)
            {
                return obj;
            }

            var enumerable = obj as IEnumerable;
            if (enumerable != null)
            {
                return enumerable.PrepareForSerialization();
            }

            return JsonSerializer.PrepareForSerialization(obj);
        }

        public static IEnumerable PrepareForSerialization(this IEnumerable list)
        {
            // Lazy: each element is looked up against the writer adapters only when the result is
            // enumerated. Nested lists inside elements are not recursed into.
            return list.Cast<object>().Select(obj => JsonSerializer.PrepareForSerialization(obj));
        }

        public static T FromJson<T>(this string json) where T : class
        {
            return JsonSerializer.Deserialize<T>(json);
        }

        public static T MapFromJson<T>(this T val, string json) where T : class
        {
            return JsonSerializer.DeserializeAndMap(json, val);
        }

        public static T MapFromJson<T>(this T val, JObject json) where T : class
        {
            // The JObject is turned back into a string before being mapped.
            return JsonSerializer.DeserializeAndMap(json.ToString(), val);
        }
    }
}
