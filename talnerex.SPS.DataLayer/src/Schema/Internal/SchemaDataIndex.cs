/*
 * Represents a database index over object attributes, with ordered key attributes and optional
 * included attributes. CreateNewDataIndex persists the index through InsertSelf and then writes
 * one relation row per key attribute, carrying its position, and one per included attribute,
 * mirroring each in memory. DeleteSelf removes those relation rows and the key attributes'
 * back-references before deleting the index row itself, and SaveSelf writes only the index type
 * and database name.
 */
using System;
using System.Collections.Generic;
using Valnonex.DataLayer.Common;
using Valnonex.Resources;
using SequentialGuid;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal {
    /// <summary>
    /// This class is only used by the schema builder and other internal classes. 
    /// </summary>
    public class SchemaDataIndex : BasicSchemaClass, IIndex {

        #region constants
        internal const string ClassName = "BasicSchemaDataIndex";
        private const string PrimaryTable = "SchemaDataIndex";
        #endregion

        private readonly Dictionary<int, ObjectAttribute> _keyAttributes;
        private readonly List<ObjectAttribute> _includeAttributes;
        private AttributeIndexType _indexType;
        private String _dbName;

        internal static SchemaDataIndex CreateNewDataIndex(Guid id, string name, bool isSchemaObject, List<ObjectAttribute> keyAttributes, List<ObjectAttribute> includeAttributes, AttributeIndexType indexType, ISchemaWriteContext context, SchemaManager schemaManager) {
            SchemaDataIndex dataIndex = new SchemaDataIndex(id, name, indexType, schemaManager);
            // The boolean flag maps to InternalType.Internal when true and
            // InternalType.NotInternal when false.
            dataIndex.IsSchemaObject = isSchemaObject ? InternalType.Internal : InternalType.NotInternal;
            dataIndex.InsertSelf(context);
            string relationName = "BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex";
            // Each key attribute keeps its list position as ordinal: for key attributes [A, B], A
            // is written with Ordinal 0 and B with Ordinal 1, and the same numbers become the
            // dictionary keys.
            for (int i = 0; i < keyAttributes.Count; i++) {
                ObjectAttribute objectAttribute = keyAttributes[i];
                DictionaryWriter writer = new DictionaryWriter();
                // Each relation row gets a fresh sequential Guid as its own ID.
                writer.Write("ID", SequentialGuid.NewSqlGuid());
                writer.Write("UsedInIndex", objectAttribute.ID);
                writer.Write("ContainsAttribute", dataIndex.ID);
                writer.Write("Ordinal", i);

                context.InsertRelationRow(relationName, writer);
                dataIndex._keyAttributes.Add(i, objectAttribute);
                // Only key attributes get a back-reference to the index; included attributes are
                // recorded in the index alone.
                objectAttribute.BelongsToIndex.Add(dataIndex);
            }
            // includeAttributes may be null, in which case no included relation rows are written.
            if (includeAttributes != null) {
                string relationName2 = "SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex";
                foreach (ObjectAttribute objectAttribute in includeAttributes) {
                    DictionaryWriter writer = new DictionaryWriter();
                    writer.Write("ID", SequentialGuid.NewSqlGuid());
                    writer.Write("IncludedInIndex", objectAttribute.ID);
                    writer.Write("IncludedAttribute", dataIndex.ID);
                    context.InsertRelationRow(relationName2, writer);

                    dataIndex._includeAttributes.Add(objectAttribute);
                }
            }
            return dataIndex;
        }

        internal SchemaDataIndex(Guid id, string name, AttributeIndexType indexType, SchemaManager schemaManager)
            : base(id, name, schemaManager) {
            _indexType = indexType;
            _includeAttributes = new List<ObjectAttribute>();
            _keyAttributes = new Dictionary<int, ObjectAttribute>();
        }

        internal SchemaDataIndex(SchemaManager schemaManager)
            : base(schemaManager) {
            _includeAttributes = new List<ObjectAttribute>();
            _keyAttributes = new Dictionary<int, ObjectAttribute>();
        }
        internal override string NameSortCondition {
            get { return "ID"; }
        }

        internal override object[] NameSelectCondition {
            get { return new object[] { new Guid(@"00000000000000000000000000000000"), }; }
        }

        internal override void DeleteSelf(ISchemaWriteContext context) {
            string relationNameKey = "BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex";
            // Relation rows are deleted by matching the index ID in the column that
            // CreateNewDataIndex filled with it for each relation.
            context.DeleteRelationRows(relationNameKey, "ContainsAttribute", ID);

            string relationNameInclude = "SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex";
            context.DeleteRelationRows(relationNameInclude, "IncludedAttribute", ID);

            // Each key attribute drops its reference to this index, matching the back-references
            // added when the index was created.
            foreach (ObjectAttribute item in _keyAttributes.Values) {
                if (item.BelongsToIndex.Contains(ID))
                    item.BelongsToIndex.Remove(ID);
            }
            base.DeleteSelf(context);
        }

        internal override void SaveSelf(ISchemaRowWriter writer) {
            UpdateWriter(writer, "IndexType", _indexType);
            UpdateWriter(writer, "DBName", _dbName);
        }

        public override string InstanceClassName {
            get {
                return ClassName;
            }
        }

        internal override string SqlTableName {
            get {
                return PrimaryTable;
            }
        }

        public AttributeIndexType IndexType {
            get { return _indexType; }
            internal set { _indexType = value; }
        }

        public String DBName {
            get {
                return _dbName;
            }
            internal set {
                _dbName = value;
            }
        }

        public List<ObjectAttribute> Attributes {
            // Returns a new list of the key attributes taken from the dictionary's values, so
            // changing it does not change the index.
            get { return new List<ObjectAttribute>(this._keyAttributes.Values); }
        }

        public List<ObjectAttribute> IncludedAttributes {
            get { return new List<ObjectAttribute>(this._includeAttributes); }
        }

        internal Dictionary<int, ObjectAttribute> ObjectAttributes {
            // Unlike Attributes, this returns the live dictionary keyed by ordinal, so changes
            // made through it change the index.
            get {
                return _keyAttributes;
            }
        }

        internal List<ObjectAttribute> IncludedObjectAttributes {
            get {
                return _includeAttributes;
            }
        }
    }
}
