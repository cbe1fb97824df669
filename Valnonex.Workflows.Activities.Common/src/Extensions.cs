/*
 * Deep-copies an object by serializing it into a memory stream and reading it straight back, with
 * either BinaryFormatter or XmlSerializer. The copy shares no references with the source, and a
 * null source gives default(T).
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Valnonex.Workflows.Activities.Common
{
    internal static class Extensions
    {
        /// <summary>
        /// The serializable check runs before the null check, so a null source of a
        /// non-serializable T still throws ArgumentException.
        /// </summary>
        public static T DeepCloneBinary<T>(this T source)
        {
            if (!typeof(T).IsSerializable)
            {
                throw new System.ArgumentException("The type must be serializable.", "source");
            }
            if (source == null)
            {
                return default(T);
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, source);
                // Rewind before reading back, because Deserialize reads from the current position,
                // which is the end of what was just written.
                memoryStream.Position = 0;
                return (T)formatter.Deserialize(memoryStream);
            }
        }
        public static T DeepCloneXml<T>(this T source)
        {
            if (source == null)
            {
                return default(T);
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(memoryStream, source);
                memoryStream.Position = 0;
                return (T)serializer.Deserialize(memoryStream);
            }
        }
    }
}
