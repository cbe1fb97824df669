/*
 * Converts objects to and from JSON text with the framework's data contract JSON serializer, going
 * through an in-memory stream and UTF-8. The shorter ToJson overloads end in the three-argument
 * one, and the generic GetJsonData casts what the non-generic one returns. Each call builds its
 * own serializer, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Valnonex.Contracts.Platform;

namespace talnerex.SPS.Instrumentation
{
    /// <summary>
    /// JSON of data contracts (the framework's data contract JSON serializer, UTF-8) for the web pages
    /// and their AJAX methods.
    /// </summary>
    public class DataContractJsonSerializer : IDataContractJsonSerializer
    {
        public string ToJson(object objectToSerialize, Type contractType)
        {
            return ToJson(objectToSerialize, contractType, null);
        }

        public string ToJson(object objectToSerialize, Type contractType, IEnumerable<Type> knownTypes)
        {
            var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(contractType, knownTypes);
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, objectToSerialize);
                // ToArray copies every written byte whatever the stream position, so the whole
                // JSON is decoded.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Serializes as the object's own type (typeof(T) for null).
        /// </summary>
        public string ToJson<T>(T objectToSerialize)
        {
            // The runtime type wins over T: ToJson<object>(someOrder) serializes as the order's
            // class, while a null serializes against typeof(T).
            return ToJson(objectToSerialize, objectToSerialize == null ? typeof(T) : objectToSerialize.GetType());
        }

        public object GetJsonData(string json, Type dataType)
        {
            var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(dataType);
            // A null json makes UTF8.GetBytes throw ArgumentNullException before anything is read.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return serializer.ReadObject(stream);
            }
        }

        public T GetJsonData<T>(string json)
        {
            return (T)GetJsonData(json, typeof(T));
        }
    }
}
