/*
 * Serializes tracking objects to JSON with nulls omitted, reference loops ignored, ISO dates and
 * enums written as names. The string overload enforces the limit from Init and signals overflow
 * with null; the buffer overload writes UTF-8 into the caller's array and reports the bytes used.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public class TrackingObjectJsonSerializer : ITrackingObjectSerializer
    {
        /// <summary>
        /// Zero, the value before Init, means no limit.
        /// </summary>
        private int _maxLength;

        public void Init(int maxLength)
        {
            _maxLength = maxLength;
        }

        public string Serialize(object trackingObject)
        {
            var serializer = GetSerializer();
            // A StringBuilder with a maximum capacity throws ArgumentOutOfRangeException once the
            // JSON outgrows the limit, and the catch maps that to null.
            var stringBuilder = _maxLength > 0
                ? new StringBuilder(_maxLength, _maxLength)
                : new StringBuilder();
            try
            {
                using (var stringWriter = new StringWriter(stringBuilder))
                using (var jsonTextWriter = new JsonTextWriter(stringWriter) as JsonWriter)
                {
                    serializer.Serialize(jsonTextWriter, trackingObject);
                }

                var res = stringBuilder.ToString();

                // Output exactly at the limit is rejected too; with a limit of 100, only results
                // of up to 99 characters are returned.
                if (_maxLength == 0 || res.Length < _maxLength)
                {
                    return res;
                }

                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        public void Serialize(object trackingObject, byte[] target, out int lastPosition)
        {
            var serializer = GetSerializer();

            // The MemoryStream is fixed to the target array, so JSON longer than the array throws
            // NotSupportedException.
            var ms = new MemoryStream(target);
            // Encoding.UTF8 makes the writer emit a byte order mark first, so the buffer starts
            // with three preamble bytes, which lastPosition counts.
            var sw = new StreamWriter(ms, Encoding.UTF8);
            using (var jsonTextWriter = new JsonTextWriter(sw) as JsonWriter)
            {
                serializer.Serialize(jsonTextWriter, trackingObject);
                sw.Flush();

                lastPosition = (int)ms.Position;
            }
        }

        private static JsonSerializer GetSerializer()
        {
            var serializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            serializer.Converters.Add(new IsoDateTimeConverter());
            serializer.Converters.Add(new StringEnumConverter());
            return serializer;
        }
    }
}
