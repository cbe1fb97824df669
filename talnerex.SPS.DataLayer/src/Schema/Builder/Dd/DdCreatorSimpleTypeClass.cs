/*
 * Extends the base creator for simple custom type classes. AddAttributes runs the base steps and
 * then adds an internal TypeID Guid. AddDefaultIndicesToNewClass, which Create calls after
 * Initialize, builds a single-column index on TypeID. Unlike the common-class creators, it adds no
 * UsedInType, and its index has no included columns.
 */
using System;
using System.Linq;

using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    /// <summary>
    /// Creator for SimpleCustomTypeClass: adds a TypeID Guid after the base attributes and indexes
    /// it.
    /// </summary>
    internal class DdCreatorSimpleTypeClass : DdCreator
    {
        public DdCreatorSimpleTypeClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        protected override void AddAttributes(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            // TypeID is added after ID, TimeStamp and the declared attributes have been handled.
            base.AddAttributes(newSpsClass, primaryKeyIndex, hasTimeStamp);
            AddTypeIdAttribute(newSpsClass);
        }


        protected override void AddDefaultIndicesToNewClass(SPSClass newSPSClass)
        {
            // Builds nothing when the collection holds no TypeID.
            if (newSPSClass.AttributeCollection.Contains("TypeID"))
            {
                SPSAttribute typeIdAttribute = newSPSClass.AttributeCollection.FromName("TypeID");
                // Rebuilt under the same name; class Status gives IX_Status_TypeID.
                string indexName = string.Format("IX_{1}_{0}", "TypeID", newSPSClass.Name);

                // Removing any index of the same name first means a repeated build gives one
                // index, not two.
                RemoveIndexFromClass(newSPSClass, indexName);
                var index = new SPSIndex(SequentialGuid.NewSqlGuid(), indexName, InternalType.Internal, AttributeIndexType.Index)
                {
                    Attributes = new[] { typeIdAttribute }
                };

                var spsDataIndex = new SchemaBuilderDataIndex(SchemaBuilderSchemaClass);                
                // Writes the index to the schema; the next line then adds it to the builder
                // collection only.
                spsDataIndex.AddSPSIndex(index, false);
                
                SchemaBuilder.Index.AddOnlyToCollection(index);
            }
        }

        private void AddTypeIdAttribute(SPSClass newSPSClass)
        {
            // A declared TypeID is replaced by an internal attribute with a new ID.
            SPSAttribute oldTypeIdAttribute = newSPSClass.AttributeCollection.FromName("TypeID");
            // The old attribute leaves the collection only; its ID is not reused.
            if (oldTypeIdAttribute != null) newSPSClass.AttributeCollection.RemoveOnlyFromCollection(oldTypeIdAttribute.ID);            
            ObjectAttribute oA = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "TypeID",
                newSPSClass.SchemaObjectClass, AttributeType.GuidType, AttributeProxyRole.ForProxy,
                AttributeAllowNull.AllowNull, Manager) { IsSchemaObject = InternalType.Internal , Staging = newSPSClass.IsInternalType == InternalType.Staging };
            oA.InsertSelf(Manager.WriteContext);
        }
    }
}
