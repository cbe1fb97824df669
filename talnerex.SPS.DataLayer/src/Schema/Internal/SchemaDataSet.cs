/*
 * Wraps an ADO.NET DataSet of schema data, adding XML read and write in several forms and cached
 * DataViews over its tables. Each Get...View method builds a view once per cache key and returns
 * the stored view on later calls; keys are built from the instance class name plus a suffix or
 * sort condition and compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// This class is only used by the schema builder and other internal classes. 
    /// </summary>
    internal class SchemaDataSet
    {
        #region private variables
        readonly DataSet _schemaDataSet;

        #endregion

        public SchemaDataSet()
            : this(new DataSet()) {
        }

        /// <summary>
        /// Cache of views shared by all three Get...View methods; the suffixes keep their keys
        /// apart.
        /// </summary>
        private readonly Dictionary<string, DataView> _performanceViews = new Dictionary<string, DataView>(StringComparer.InvariantCultureIgnoreCase);

        public SchemaDataSet(DataSet set) {
            _schemaDataSet = set;
        }

        internal SchemaDataSet Clone() {
            // DataSet.Clone copies the table structure without rows, and the new wrapper starts
            // with an empty view cache.
            return new SchemaDataSet(_schemaDataSet.Clone());
        }

        public DataTableCollection Tables {
            get { return DataSet.Tables; }
        }

        public DataSet DataSet {
            get { return _schemaDataSet; }
        }

        public DataRelationCollection Relations {
            get { return _schemaDataSet.Relations; }
        }

        #region IO Methods
        internal void WriteXml(String fileName, XmlWriteMode xmlWriteMode) {
            DataSet.WriteXml(fileName, xmlWriteMode);
        }

        internal void ReadXml(String fileName, XmlReadMode xmlReadMode) {
            DataSet.ReadXml(fileName, xmlReadMode);
        }

        internal void WriteXml(XmlWriter writer, XmlWriteMode xmlWriteMode) {
            DataSet.WriteXml(writer, xmlWriteMode);
        }

        internal void ReadXml(XmlReader xmlReader, XmlReadMode xmlReadMode) {
            DataSet.ReadXml(xmlReader, xmlReadMode);
        }

        internal void WriteXml(Stream writer, XmlWriteMode xmlWriteMode) {
            DataSet.WriteXml(writer, xmlWriteMode);
        }

        internal void ReadXml(Stream reader, XmlReadMode xmlReadMode) {
            DataSet.ReadXml(reader, xmlReadMode);
        }
        #endregion

        internal DataView GetOwnerView(string instanceClassName) {
            // Views over the table named after the class plus -CI are sorted by the Owner column
            // and cached under that same table name.
            if (_performanceViews.ContainsKey(instanceClassName + "-CI")) {
                return _performanceViews[instanceClassName + "-CI"];
            }
            DataTable ciTable = _schemaDataSet.Tables[instanceClassName + "-CI"];
            DataView ownerView = new DataView(ciTable, "", "Owner", DataViewRowState.CurrentRows);
            _performanceViews.Add(instanceClassName + "-CI", ownerView);
            return ownerView;
        }

        internal DataView GetMetaInfoView(string instanceClassName) {
            if (_performanceViews.ContainsKey(instanceClassName + "-meta")) {
                return _performanceViews[instanceClassName + "-meta"];
            }

            DataTable metaTable = _schemaDataSet.Tables["Schema-MetaInfo"];
            DataTable instanceTable = _schemaDataSet.Tables[instanceClassName];
            // The meta view sorts Schema-MetaInfo by the first child column of the relation named
            // after the class plus .MetaInfo on the instance table, so that relation must exist.
            DataView metaView = new DataView(metaTable, "", instanceTable.ChildRelations[instanceClassName + ".MetaInfo"].ChildColumns[0].ColumnName, DataViewRowState.CurrentRows);
            _performanceViews.Add(instanceClassName + "-meta", metaView);
            return metaView;
        }

        internal DataView GetNameView(string instanceClassName, string sortCondition) {
            // The key is the class name joined directly to the sort condition, so class Foo sorted
            // by Name is cached as FooName.
            if (_performanceViews.ContainsKey(instanceClassName + sortCondition)) {
                return _performanceViews[instanceClassName + sortCondition];
            }
            DataTable nameTable = _schemaDataSet.Tables[instanceClassName];
            DataView nameView = new DataView(nameTable, "", sortCondition, DataViewRowState.CurrentRows);
            _performanceViews.Add(instanceClassName + sortCondition, nameView);
            return nameView;
        }
    }
}
