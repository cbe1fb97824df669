/*
 * Reads and writes one fragment as XML. Deserialize loads the reader into a document and takes the
 * time zone from the first child of the root. It requires exactly one child whose name is a known
 * class, fetches that stored fragment by its ID, and hands it to the base class. The base class
 * copies the fragment's data set and zone into the wrapped object and fills the row from the XML.
 * Serialize collects extra XML attributes (object ID, created state, using type, time zone) and,
 * if the class filter allows, writes the fragment's rows through the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Xml;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// Class for serialization of the <see cref="SPSFragment"/> object.
    /// </summary>
    internal class SPSFragmentSerialization : SerializationStrategy
    {
        private readonly SPSFragment _fragment;

        public SPSFragmentSerialization(SPSFragment data)
            : base(data)
        {
            _fragment = data;
        }

        public override void Deserialize(XmlReader reader)
        {
            XmlDocument document = new XmlDocument();
            document.Load(reader);
            // The zone is taken from the first child of the root only.
            TimeZoneInfo timeZoneInfo = GetTimeOffset(document.SelectSingleNode("/*/*"));
            XmlNodeList root = document.SelectNodes("/*/*");
            List<XmlNode> classes = new List<XmlNode>();
            SPSFragment fragment = null;

            foreach (XmlNode node in root)
            {
                // Elements whose names are not known classes are skipped.
                if (node == null || !SPSDataEngineSchemaReader.ClassExists(node.Name))
                {
                    continue;
                }

                XmlNode idNode = node.SelectSingleNode("./ID");
                // A known class element with a missing or empty ID is rejected here; text that is
                // not a Guid instead throws from the Guid constructor below.
                if (idNode == null || idNode.InnerText == "")
                {
                    throw new SerializationException(ResourceHelper.GetString(typeof(SPSFragmentSerialization), "ClassNotFound"));
                }

                Guid id = new Guid(idNode.InnerText);
                // The class name is mapped to its ID to fetch the stored fragment; with several
                // matching elements the last fetch would be kept, but the count check below
                // rejects that case.
                fragment = ObjectBroker.GetFragment(SPSDataEngineSchemaReader.ClassGetIDFromName(node.Name), id);
                dataRelObject = dataObject as SPSDataRelationBase;

                classes.Add(node);
            }

            // Exactly one known class element must be present; none or several is rejected.
            if (classes.Count != 1)
            {
                throw new SerializationException(ResourceHelper.GetString(typeof(SPSFragmentSerialization), "StructureIncorrect"));
            }

            // The zone goes onto the fragment so ConvertXmlToObject carries it to the wrapped
            // object, where dateInvariant values are shifted back to UTC with it.
            fragment.SerializationTimeZoneInfo = timeZoneInfo;
            ConvertXmlToObject(classes, fragment);
        }

        public override void Serialize(XmlWriter writer)
        {
            Dictionary<string, string> additionalAttributes = new Dictionary<string, string>();
            if (_fragment.ObjectID != Guid.Empty)
                additionalAttributes.Add("objectID", _fragment.ObjectID.ToString());

            // Row 0 must exist when the table is set; the column scan below is skipped when FragmentTable is null.
            if (_fragment.FragmentTable != null && _fragment.FragmentTable.Rows[0].RowState == DataRowState.Added)
                additionalAttributes.Add("state", "created");

            string usedInType = "";
            if (_fragment.FragmentTable != null)
            foreach (DataColumn col in _fragment.FragmentTable.Columns)
            {
                // The first column prefixed UsedInType that holds a non-empty Guid wins, and its
                // suffix becomes objectType; for example a column UsedInTypeOrder gives "Order".
                if (col.ColumnName.StartsWith("UsedInType") && _fragment[col.ColumnName] != DBNull.Value && _fragment[col.ColumnName] != null && ((Guid)_fragment[col.ColumnName]) != Guid.Empty)
                {
                    usedInType = col.ColumnName.Replace("UsedInType", "");
                    break;
                }
            }
            if (usedInType != "")
                additionalAttributes.Add("objectType", usedInType);

            additionalAttributes.Add("TimeZoneInfo", _fragment.SerializationTimeZoneInfo.Id);
            // With no class filter the fragment is always written; with one, only when its class
            // name is listed.
            if (!filter.ClassFilterExists || (filter.ClassFilterExists && filter.IsClass(_fragment.ClassName)))
                ConvertObjectToXml(new ClassInfo(_fragment.ClassName, _fragment.ClassID), writer, additionalAttributes);
        }
    }
}
