/*
 * Builds the internal structure class that stores a hierarchy as paths, one row per node with its
 * Path string, Depth, IDGuid, an optional IDBase and an optional UsedInType. CreateClass registers
 * the class with a clustered int primary key. It then adds a computed IDFixed column that renders
 * ID as a ten-character zero-padded string. Finally it creates unique and lookup indexes and
 * registers each with both the data-index builder and the schema builder's index list.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Hierarchie {
    internal class PathClassBuilder {
        /// <summary>
        /// Maximum length of the Path attribute, passed as the length of its short string type.
        /// </summary>
        public static readonly int StructureClassPathLength = 900;
        private readonly string _structureName;
        private readonly SchemaBuilderSchemaClass _schemaBuilderSchemaClass;

        /// <summary>
        /// The computed column is built from dataClass.SchemaObjectClass and its FirstTable, which
        /// this method reads only after the class has been registered with AddSPSClass.
        /// </summary>
        internal SPSClass CreateClass() {

            // Create Structure Class
            var dataClass = new SPSClass(SequentialGuid.NewSqlGuid(), "Schema-" + _structureName, InternalType.Internal, ObjectClassType.StructureClass);
            dataClass.InternalProtectionLevel = ProtectionLevel.Internal;
            var attributePath = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Path", AttributeAllowNull.NotAllowNull, AttributeType.StringTypeShort, PathClassBuilder.StructureClassPathLength, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            var attributeDepth = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Depth", AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            var attributeIDGuid = new SPSAttribute(SequentialGuid.NewSqlGuid(), "IDGuid", AttributeAllowNull.NotAllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            // IDBase and UsedInType allow null, unlike Path, Depth and IDGuid, so a row may have
            // no base node and no using type.
            var attributeIDBase = new SPSAttribute(SequentialGuid.NewSqlGuid(), "IDBase", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            var attributeUsedInType = new SPSAttribute(SequentialGuid.NewSqlGuid(), "UsedInType", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            dataClass.AttributeCollection.AddOnlyToCollection(attributePath);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeDepth);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeIDGuid);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeIDBase);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeUsedInType);

            dataClass.DisableHistory = true;
            // This class gets a clustered int primary key, whereas the parent–child class gets
            // none; the IDFixed expression below reads an ID column of this class.
            _schemaBuilderSchemaClass.SchemaBuilderObjectClass.AddSPSClass(dataClass, PrimaryKeyIndex.PrimaryKeyClusteredInt, true);
            _schemaBuilderSchemaClass.SchemaBuilder.Classes.AddOnlyToCollection(dataClass);

            // IDFixed is a nullable short string of length 10, matching the width of the
            // expression result. It is not added to AttributeCollection but is written straight to
            // the database below.
            var attributeIDFixed = ObjectAttribute.CreateNewObjectAttribute(SequentialGuid.NewSqlGuid(), "IDFixed", "", AttributePrimaryKey.NotPrimaryKey, AttributeProxyRole.ForProxy, AttributeType.StringTypeShort, 10, 0, 0, AttributeAllowNull.AllowNull, AttributeTimeStamp.NotTimeStamp, AttributeIndexType.NoIndex, InternalType.Internal, null, LanguageDependent.NotSupported, _schemaBuilderSchemaClass.SchemaManager.WriteContext, dataClass.SchemaObjectClass, _schemaBuilderSchemaClass.SchemaManager);
            ColumnExpressionParser expressionParser = new ColumnExpressionParser();
            // The expression prefixes nine zeros and keeps the rightmost ten characters: ID 42
            // gives '00000000042', trimmed to '0000000042', while ID 1234567890 stays
            // '1234567890'.
            ExpressionTable expression = expressionParser.ParseAndAddSchemaInfo(dataClass.SchemaObjectClass, null, "right(('000000000' + cast(ID, string)),10) AS IDFixed");
            SchemaDataTable schemaDataTable = dataClass.SchemaObjectClass.FirstTable;
            // The parsed column named IDFixed is added to the class's first data table, in that
            // table's storage location.
            _schemaBuilderSchemaClass.SchemaBuilderDB.AddAttributeToDb(attributeIDFixed, expression["IDFixed"], schemaDataTable, schemaDataTable.StoredIn);

            // Create DatenIndex Class IdGuidIndex
            var indexIdGuid = new SPSIndex(SequentialGuid.NewSqlGuid(), "IdGuidIndex_" + dataClass.Name, InternalType.Internal, AttributeIndexType.UniqueIndex);
            // The index is unique, so no two rows may share the same IDGuid.
            indexIdGuid.Attributes = new SPSAttribute[] { attributeIDGuid };
            
            var indexIdBase = new SPSIndex(SequentialGuid.NewSqlGuid(), "IdBaseIndex_" + dataClass.Name, InternalType.Internal, AttributeIndexType.Index);
            indexIdBase.Attributes = new SPSAttribute[] { attributeIDBase };
            // Path is included so that a lookup by IDBase also has the node's path at hand.
            indexIdBase.IncludeAttributes.Add(attributePath);

            var indexPath = new SPSIndex(SequentialGuid.NewSqlGuid(), "PathIndex_" + dataClass.Name, InternalType.Internal, AttributeIndexType.Index);
            indexPath.Attributes = new SPSAttribute[] { attributePath };

            // The indexes are registered in the order IdGuid, Path, IdBase, which differs from the
            // order of creation; each goes to the data-index builder and to the schema builder's
            // index list.
            _schemaBuilderSchemaClass.SchemaBuilderDataIndex.AddSPSIndex(indexIdGuid, false);
            _schemaBuilderSchemaClass.SchemaBuilderDataIndex.AddSPSIndex(indexPath, false);
            _schemaBuilderSchemaClass.SchemaBuilderDataIndex.AddSPSIndex(indexIdBase, false);

            _schemaBuilderSchemaClass.SchemaBuilder.Index.AddOnlyToCollection(indexIdGuid);
            _schemaBuilderSchemaClass.SchemaBuilder.Index.AddOnlyToCollection(indexPath);
            _schemaBuilderSchemaClass.SchemaBuilder.Index.AddOnlyToCollection(indexIdBase);

            return dataClass;
        }

        /// <summary>
        /// Takes the structure name used in the class and index names, and the schema builder
        /// context that CreateClass registers into.
        /// </summary>
        internal PathClassBuilder(string structureName, SchemaBuilderSchemaClass schemaBuilderSchemaClass) {
            _structureName = structureName;
            _schemaBuilderSchemaClass = schemaBuilderSchemaClass;
        }
    }
}
