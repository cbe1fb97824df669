/*
 * XML and JSON serialization helpers. Deserialize and Serialize use XmlSerializer for any T, and
 * Serialize writes through NonXsiTextWriter so the output carries no xmlns:xsi or xmlns:xsd
 * declarations. The JSON method uses DataContractJsonSerializer with an in-memory stream.
 */
using System;

namespace talnerex.SPS.Utility
{
    public class SerializeHelper
    {
        public static T Deserialize<T>(string xml)
        {
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // A new XmlSerializer is built on every call; XML that does not fit T's mapping makes
            // Deserialize throw.
            return (T)ser.Deserialize(new System.Xml.XmlTextReader(new System.IO.StringReader(xml)));
        }

        public static string Serialize<T>(T control)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            serializer.Serialize(new NonXsiTextWriter(stringWriter), control);
            return stringWriter.ToString();
        }

        /// <summary>
        /// Serialize an object to json format using DataContractJsonSerializer.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the object to serialize.
        /// </typeparam>
        /// <param name="objectToSerialize">
        /// The object to serialize.
        /// </param>
        /// <returns>
        /// The json serialized objec.
        /// </returns>
        [Obsolete("Please use talnerex.SPS.Instrumentation.DataContractJsonSerializer instead")]
        public static string SerializeToJosn<T>(T objectToSerialize)
        {
            string serializedObject = null;
            using (var stream = new System.IO.MemoryStream())
            {
                var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                ser.WriteObject(stream, objectToSerialize);
                // Rewinds so the reader starts at the first written byte;
                // DataContractJsonSerializer writes UTF-8, which StreamReader reads by default.
                stream.Position = 0;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
                {
                    serializedObject = sr.ReadToEnd();
                    sr.Close();
                }
            }

            return serializedObject;
        }
    }

    /// <summary>
    /// Removes the xmlns:xsd and xmlns:xsi attributes. WriteStartAttribute sets _skip instead of
    /// opening them, WriteString discards their value while _skip is set, and WriteEndAttribute
    /// clears the flag without closing anything. Every other attribute passes through unchanged.
    /// </summary>
    internal class NonXsiTextWriter : System.Xml.XmlTextWriter
    {
        private bool _skip = false;

        public NonXsiTextWriter(System.IO.TextWriter w) : base(w) { }
        public NonXsiTextWriter(System.IO.Stream w, System.Text.Encoding encoding) : base(w, encoding) { }
        public NonXsiTextWriter(string filename, System.Text.Encoding encoding) : base(filename, encoding) { }

        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            if (prefix == "xmlns" && (localName == "xsd" || localName == "xsi"))
                _skip = true;
            else
                base.WriteStartAttribute(prefix, localName, ns);
        }

        public override void WriteString(string text)
        {
            // _skip is set only between a skipped attribute's start and end, so only that
            // attribute's value is dropped.
            if (_skip) return;
            base.WriteString(text);
        }

        public override void WriteEndAttribute()
        {
            if (_skip) _skip = false;
            else base.WriteEndAttribute();
        }
    }
}
