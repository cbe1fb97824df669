using System.IO;
using System.Runtime.Serialization;

namespace talnerex.Portal.Common.DataLayer.DataObjectExtensions
{
    /// <summary>
    /// Copies of data contracts (bookings, services, ...) made by serializing and reading them
    /// back: the copy shares no object with the original; members not serialized (such as a
    /// booking's Parent) are not copied.
    /// </summary>
    public static class ObjectCloneExtensions
    {
        public static T CloneObject<T>(this T source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
