/*
 * Writes a fragment list as XML. For each row of the list's first table, it asks the base class to
 * write the class named after that table. Three extra XML attributes are added from the row: the
 * row's Expression-ObjectID as objectID, the suffix of the first UsedInType column holding a
 * non-empty Guid as objectType, and the list's serialization time zone id as TimeOffset. Reading
 * back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace talnerex.SPS.DataLayer.Serialize
{
    internal class SPSFragmentListSerialization : SerializationStrategy
    {
        private readonly SPSFragmentList _fragmentList;

        public SPSFragmentListSerialization(SPSFragmentList data)
            : base(data)
        {
            _fragmentList = data;
        }

        public override void Deserialize(XmlReader reader)
        {
            // SerializationManager rewraps this exception, so callers see a SerializationException
            // with this one as its inner exception.
            throw new NotSupportedException(ResourceHelper.GetString(typeof(SPSFragmentListSerialization), "NotSupported"));
        }

        public override void Serialize(XmlWriter writer)
        {
            string className = _fragmentList.FragmentListDataSet.Tables[0].TableName;
            Guid classID = SPSDataEngineSchemaReader.ClassGetIDFromName(className);

            foreach(DataRow dataRow in _fragmentList.FragmentListDataSet.Tables[0].Rows)
            {
                Dictionary<string, string> additionalAttributes = new Dictionary<string, string>();
                additionalAttributes.Add("objectID", dataRow["Expression-ObjectID"].ToString());
                string usedInType = "";
                foreach(DataColumn col in _fragmentList.FragmentListDataSet.Tables[0].Columns)
                {
                    // Takes the first UsedInType column with a non-empty Guid. For a column named
                    // UsedInTypeOrder the objectType becomes Order; when no column matches, it
                    // stays empty.
                    if (col.ColumnName.StartsWith("UsedInType") && dataRow[col.ColumnName] != DBNull.Value && dataRow[col.ColumnName] != null && ((Guid)dataRow[col.ColumnName]) != Guid.Empty)
                    {
                        usedInType = col.ColumnName.Replace("UsedInType", "");
                        break;
                    }
                }
                additionalAttributes.Add("objectType", usedInType);
                additionalAttributes.Add("TimeOffset", this._fragmentList.SerializationTimeZoneInfo.Id);

                // A row is skipped only when a class filter exists and does not include this
                // class.
                if (!filter.ClassFilterExists || (filter.ClassFilterExists && filter.IsClass(className)))
                    ConvertObjectToXml(new ClassInfo(className, classID), writer, additionalAttributes);
            }
        }
    }
}
