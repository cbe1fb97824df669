using System.IO;
using System.Xml.Serialization;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    /// <summary>
    /// SerializationManager used for xml textbox content serializing purpose. 
    /// E.g. on loading the custom email content prototype form the node description
    /// </summary>
    public static class SerializationManager
    {
        /// <summary>
        /// Allows to serialize an object to a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string SerializeToString<T>(T item)
        {
            // XmlSerializer needs T to be public with a public parameterless constructor;
            // otherwise the constructor throws InvalidOperationException.
            string retVal;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            using (StringWriter textWriter = new StringWriter())
            {
                // StringWriter reports UTF-16, so the XML declaration written here says utf-16
                // whatever encoding the text is later stored in.
                xmlSerializer.Serialize(textWriter, item);

                retVal = textWriter.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Allows to restore a serialized object from a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="from"></param>
        /// <returns></returns>
        public static T DeSerializeFromString<T>(string from)
        {
            // Input that does not match the XML shape of T makes Deserialize throw
            // InvalidOperationException; a null string throws ArgumentNullException from
            // StringReader.
            T retVal;
            using (StringReader reader = new StringReader(from))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                retVal = (T)xmlSerializer.Deserialize(reader);
            }

            return retVal;
        }
    }
}
