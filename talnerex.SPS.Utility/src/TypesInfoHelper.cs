/*
 * Regenerates a type-info file from the schema. GetXmlTypesInfoFromDb builds an XML document
 * listing each object type that has a Height, Width or IsDialogCentered meta entry.
 * RebuildTypeInfosScript runs it through the given XSLT and overwrites the target file with the
 * result. The target is written only when it already exists; otherwise the transform still runs
 * and its output is discarded.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.Utility
{
    public class TypesInfoHelper
    {
        public static void RebuildTypeInfosScript(string typesInfoAbsPath, string xsltAbsPath)
        {
            if (string.IsNullOrEmpty(xsltAbsPath))
                throw new ArgumentNullException("xsltAbsPath");

            if (string.IsNullOrEmpty(typesInfoAbsPath))
                throw new ArgumentNullException("typesInfoAbsPath");

            using (Stream xmlTypesInfo = GetXmlTypesInfoFromDb())
            using (Stream typInfoStream = TransfromUtility.TransformData(xmlTypesInfo, xsltAbsPath))
            {
                // This TransformData overload leaves the stream at its end, so without the rewind
                // the file would be rewritten empty.
                typInfoStream.Position = 0;
                using (StreamReader reader = new StreamReader(typInfoStream))
                {
                    if (File.Exists(typesInfoAbsPath))
                    {
                        FileHelper.SetReadOnly(typesInfoAbsPath, false);
                        // StreamWriter with only a path truncates the existing file and writes
                        // UTF-8.
                        using (StreamWriter sw = new StreamWriter(typesInfoAbsPath))
                        {
                            sw.Write(reader.ReadToEnd());
                        }
                    }
                }
            }
        }

        private static Stream GetXmlTypesInfoFromDb()
        {
            try
            {
                Stream stream = new MemoryStream();
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("ROOT");

                    // Sorting by Name keeps the generated XML, and so the written file, in a
                    // stable order across rebuilds.
                    foreach (var objectType in SPSDataEngineSchemaReader.ObjectTypes.Filter(o =>
                        o.MetaInfo.ContainsKey("Height") || o.MetaInfo.ContainsKey("Width") || o.MetaInfo.ContainsKey("IsDialogCentered"))
                        .OrderBy(o => o.Name))
                    {
                        writer.WriteStartElement("TYPE");
                        writer.WriteAttributeString("Name", objectType.Name);
                        // The "N" format gives 32 hex digits without hyphens, upper-cased here.
                        writer.WriteAttributeString("ID", objectType.ID.ToString("N").ToUpperInvariant());
                        // PROPERTY elements always appear in the order Height, IsDialogCentered,
                        // Width, and any missing key is left out.
                        WriteMetaInfo(writer, objectType, "Height");
                        WriteMetaInfo(writer, objectType, "IsDialogCentered");
                        WriteMetaInfo(writer, objectType, "Width");
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
                stream.Position = 0;
                return stream;
            }
            catch (Exception exp)
            {
                // On failure the error is traced and null is returned to the caller.
                System.Diagnostics.Trace.WriteLine(exp.ToString());
            }

            return null;
        }

        /// <summary>
        /// Writes &lt;PROPERTY Name="key" Value="..."&gt; from the meta entry's Value, only when
        /// the key is present.
        /// </summary>
        private static void WriteMetaInfo(XmlWriter writer, ObjectType objectType, string key)
        {
            if (objectType.MetaInfo.ContainsKey(key))
            {
                writer.WriteStartElement("PROPERTY");
                writer.WriteAttributeString("Name", key);
                writer.WriteAttributeString("Value", objectType.MetaInfo[key].Value);
                writer.WriteEndElement();
            }
        }
    }
}
