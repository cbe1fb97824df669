/*
 * Builds the internal structure class that stores the parent–child links of a hierarchy as rows of
 * three Guid values (Parent, Child, ChildObjectId), together with three indexes over them.
 * CreateClass first creates the class and registers it through the object-class builder. It then
 * creates the indexes and hands each one both to the data-index builder and to the schema
 * builder's index list. The class name and all index names are derived from the structure name
 * passed to the constructor.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Hierarchie
{
    internal class ParentChildClassBuilder
    {
        public static readonly int StructureClassPathLength = 900;
        private readonly string _structureName;
        /// <summary>
        /// Supplies every builder and collection that CreateClass writes into: the object-class
        /// builder, the data-index builder and the schema builder's class and index lists.
        /// </summary>
        private readonly SchemaBuilderSchemaClass _schemaBuilderSchemaClass;

        internal ParentChildClassBuilder(string structureName, SchemaBuilderSchemaClass schemaBuilderSchemaClass) {
            _structureName = structureName;
            _schemaBuilderSchemaClass = schemaBuilderSchemaClass;
        }

        /// <summary>
        /// Returns the registered class, with fresh sequential Guids for the class, its attributes
        /// and its indexes on every call; for example, structure 'Org' gives class 'Schema-PC-Org',
        /// and the index names are built from dataClass.Name.
        /// </summary>
        internal SPSClass CreateClass() {
            // Create Structure Class
            var dataClass = new SPSClass(SequentialGuid.NewSqlGuid(), "Schema-PC-" + _structureName, InternalType.Internal, ObjectClassType.StructureClass);
            dataClass.InternalProtectionLevel = ProtectionLevel.Internal;
            // All three link columns are non-null Guids of length 0, so every row must carry a
            // parent, a child and the child's object id.
            var attributeParent = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Parent", AttributeAllowNull.NotAllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            var attributeChild = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Child", AttributeAllowNull.NotAllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            var attributeChildObjectId = new SPSAttribute(SequentialGuid.NewSqlGuid(), "ChildObjectId", AttributeAllowNull.NotAllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeParent);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeChild);
            dataClass.AttributeCollection.AddOnlyToCollection(attributeChildObjectId);
            dataClass.DisableHistory = true;
            // The class is registered with NoPrimaryKey and with history disabled, so no primary
            // key is defined for its rows.
            _schemaBuilderSchemaClass.SchemaBuilderObjectClass.AddSPSClass(dataClass, PrimaryKeyIndex.NoPrimaryKey, true);
            _schemaBuilderSchemaClass.SchemaBuilder.Classes.AddOnlyToCollection(dataClass);

            // Create DatenIndex Class IdParentChildIndex
            var indexIdParentChild = new SPSIndex(SequentialGuid.NewSqlGuid(), "IdParentChildIndex_" + dataClass.Name, InternalType.Internal, AttributeIndexType.UniqueIndex);
            // The index is unique over the pair, so the same Parent/Child link cannot be stored
            // twice, while the non-unique Child index below still lets one child appear under
            // several parents.
            indexIdParentChild.Attributes = new SPSAttribute[] { attributeParent, attributeChild };

            // Create DatenIndex Class IdChildIndex
            var indexIdChild = new SPSIndex(SequentialGuid.NewSqlGuid(), "IdChildIndex_" + dataClass.Name, InternalType.Internal, AttributeIndexType.Index);
            indexIdChild.Attributes = new SPSAttribute[] { attributeChild };
            // Parent is carried as an included attribute here and in the ChildObjectId index, so a
            // lookup by either key also has the parent at hand.
            indexIdChild.IncludeAttributes.Add(attributeParent);

            // Create DatenIndex Class IdChildObjectId
            var indexIdChildObjectId = new SPSIndex(SequentialGuid.NewSqlGuid(), "IdChildObjectIdIndex_" + dataClass.Name, InternalType.Internal, AttributeIndexType.Index);
            indexIdChildObjectId.Attributes = new SPSAttribute[] { attributeChildObjectId };
            indexIdChildObjectId.IncludeAttributes.Add(attributeParent);
            
            // Each index is registered twice, with the data-index builder and in the schema
            // builder's index list, in the order they were created.
            _schemaBuilderSchemaClass.SchemaBuilderDataIndex.AddSPSIndex(indexIdParentChild, false);
            _schemaBuilderSchemaClass.SchemaBuilderDataIndex.AddSPSIndex(indexIdChild, false);
            _schemaBuilderSchemaClass.SchemaBuilderDataIndex.AddSPSIndex(indexIdChildObjectId, false);

            _schemaBuilderSchemaClass.SchemaBuilder.Index.AddOnlyToCollection(indexIdParentChild);
            _schemaBuilderSchemaClass.SchemaBuilder.Index.AddOnlyToCollection(indexIdChild);
            _schemaBuilderSchemaClass.SchemaBuilder.Index.AddOnlyToCollection(indexIdChildObjectId);
            
            return dataClass;
        }
    }
}
