/*
 * Wraps Newtonsoft's JsonConvert so that registered adapters can take over conversion per type.
 * Reads ask the provider for an exact-type reader adapter and pass it a callback that deserializes
 * into whatever Type the adapter chooses. Writes look up a writer adapter by runtime type, base
 * types included, and serialize what the adapter returns. Without an adapter, plain JsonConvert is
 * used. A null Settings falls back to JsonConvert.DefaultSettings.
 */
using Newtonsoft.Json;

namespace Valnonex.Common.Json
{
    public class NewtonSoftJsonSerializer : IJsonSerializer
    {
        public IJsonAdapterProvider AdapterProvider { get; set; }

        public JsonSerializerSettings Settings { get; set; }

        public NewtonSoftJsonSerializer(IJsonAdapterProvider adapterProvider)
        {
            AdapterProvider = adapterProvider;
        }

        public T Deserialize<T>(string value) where T : class
        {
            var adapter = AdapterProvider.GetReaderAdapter<T>();
            if (adapter == null)
            {
                // This needs either Settings or JsonConvert.DefaultSettings to be set, because the
                // DefaultSettings delegate is invoked directly.
                return JsonConvert.DeserializeObject<T>(value, Settings ?? JsonConvert.DefaultSettings());
            }

            // The adapter supplies the Type to deserialize into and builds the T from the
            // resulting object.
            return adapter.AdaptFromJson<T>(t => JsonConvert.DeserializeObject(value, t, Settings ?? JsonConvert.DefaultSettings()));
        }

        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(PrepareForSerialization(value), Settings ?? JsonConvert.DefaultSettings());
        }

        public object PrepareForSerialization(object value)
        {
            // The runtime type is used, so a subclass is served by an adapter registered for one
            // of its base classes.
            var adapter = AdapterProvider.GetWriterAdapter(value.GetType());
            if (adapter == null)
            {
                return value;
            }

            return adapter.AdaptToJson(value);
        }

        public T DeserializeAndMap<T>(string json, T val) where T : class
        {
            var adapter = AdapterProvider.GetReaderAdapter<T>();
            if (adapter == null)
            {
                // Without an adapter, val is ignored and a fresh object is returned; the as cast
                // yields null if the result is not a T.
                return JsonConvert.DeserializeObject(json, typeof(T), Settings ?? JsonConvert.DefaultSettings()) as T;
            }

            // With an adapter, MapFromJson gets both the deserializing callback and the existing
            // val to map onto.
            return adapter.MapFromJson(t => JsonConvert.DeserializeObject(json, t, Settings ?? JsonConvert.DefaultSettings()), val);
        }
    }
}
