/*
 * Turns a string into GZip-compressed BinaryFormatter bytes and back again. Unzip expects bytes
 * made by Zip: it decompresses them and deserializes through a binder that refuses every type it
 * is asked to resolve. A failure in either step is rethrown wrapped in a general Exception.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Valnonex.Common
{
    public class GZip
    {
        public static string Unzip(byte[] zippedData)
        {
            // Only null is rejected here. An empty or non-GZip array fails inside the try below
            // and surfaces as "Cannot unzip data".
            if (zippedData == null)
            {
                throw new Exception("Entered data is empty");
            }

            using (var gzipStream = new MemoryStream(zippedData))
            {
                var bf = new BinaryFormatter { Binder = new StringOnlyBinder() };

                object deserialized;

                try
                {
                    using (var gzip = new GZipStream(gzipStream, CompressionMode.Decompress, true))
                    {
                        deserialized = bf.Deserialize(gzip);
                    }
                }
                catch (Exception exc)
                {
                    throw new Exception("Cannot unzip data", exc);
                }

                // A payload that deserializes to something other than a string comes back as null
                // rather than throwing.
                return deserialized as string;
            }
        }

        public static byte[] Zip(string obj)
        {
            using (var gzipFile = new MemoryStream())
            {
                var bf = new BinaryFormatter();

                //gzipped file
                try
                {
                    // leaveOpen keeps the MemoryStream usable after the GZipStream is disposed.
                    // Disposing the GZipStream writes the final compressed block and footer, so
                    // ToArray must come after this using block.
                    using (var fileGzip = new GZipStream(gzipFile, CompressionMode.Compress, true))
                    {
                        bf.Serialize(fileGzip, obj);
                    }
                }
                catch (Exception exc)
                {
                    throw new Exception("Cannot Zip Data", exc);
                }

                return gzipFile.ToArray();
            }
        }

        /// <summary>
        /// Rejects every type, so that only plain string payloads can be read
        /// </summary>
        private sealed class StringOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Only string data can be unzipped");
            }
        }
    }
}
