using System.Data;
using System.IO;
using System.Text;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// Writes a DataSet into the data layer's string serialization and reads it back: its schema
    /// and its rows as a diffgram, so row states and original values survive.
    /// </summary>
    internal class DataSetSurrogate
    {
        private readonly string _schema;
        private readonly string _diffGram;

        internal DataSetSurrogate(DataSet dataSet)
        {
            using (var writer = new StringWriter())
            {
                dataSet.WriteXmlSchema(writer);
                _schema = writer.ToString();
            }
            using (var writer = new StringWriter())
            {
                dataSet.WriteXml(writer, XmlWriteMode.DiffGram);
                _diffGram = writer.ToString();
            }
        }

        /// <summary>
        /// Reads a surrogate written by <see cref="SerializeToString"/> starting at pos; pos is left
        /// behind it.
        /// </summary>
        internal DataSetSurrogate(string value, ref int pos)
        {
            var serializer = new PrimitiveSerializer();
            _schema = serializer.DeSerializeString(value, ref pos);
            _diffGram = serializer.DeSerializeString(value, ref pos);
        }

        internal void SerializeToString(StringBuilder builder)
        {
            new PrimitiveSerializer().Serialize(builder, _schema, _diffGram);
        }

        internal DataSet ConvertToDataSet()
        {
            var dataSet = new DataSet();
            using (var reader = new StringReader(_schema))
            {
                dataSet.ReadXmlSchema(reader);
            }
            dataSet.EnforceConstraints = false;
            using (var reader = new StringReader(_diffGram))
            {
                dataSet.ReadXml(reader, XmlReadMode.DiffGram);
            }
            dataSet.EnforceConstraints = true;
            return dataSet;
        }
    }
}
