using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Valnonex.Web.UI.Controls.Utility
{
    /// <summary>Turns objects into the JSON the client scripts read, and client JSON back into objects.</summary>
    public interface IJsonSerializer
    {
        string ToJson(object value);

        T GetJsonData<T>(string json);
    }

    /// <summary>
    /// The JSON serializers of the web UI: GetJsonSerializer for plain objects (public properties),
    /// GetDataContractJsonSerializer for data contracts.
    /// </summary>
    public static class JavaScriptSerializerFactory
    {
        public static IJsonSerializer GetJsonSerializer()
        {
            return new JavaScriptSerializer();
        }

        public static IJsonSerializer GetDataContractJsonSerializer()
        {
            return new DataContractJsonSerializerAdapter();
        }

        private class DataContractJsonSerializerAdapter : IJsonSerializer
        {
            public string ToJson(object value)
            {
                if (value == null)
                    return "null";
                using (var stream = new MemoryStream())
                {
                    new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            public T GetJsonData<T>(string json)
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
