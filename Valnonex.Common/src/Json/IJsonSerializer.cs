/*
 * Serializes objects to JSON strings and back, including deserializing onto an existing value.
 */
namespace Valnonex.Common.Json
{
    public interface IJsonSerializer
    {
        T Deserialize<T>(string value) where T : class;
        string SerializeObject(object value);
        object PrepareForSerialization(object value);

        T DeserializeAndMap<T>(string json, T val) where T : class;
    }

}
