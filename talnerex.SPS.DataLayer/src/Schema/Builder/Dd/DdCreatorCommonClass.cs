/*
 * Extends the base creation steps for custom common classes. AddAttributes runs inside Create,
 * before registration and the database write, and inserts two internal Guid attributes, UsedInType
 * and TypeID. AddDefaultIndicesToNewClass runs only after Initialize and builds one index for each
 * of these attributes that the class collection holds. Both overrides call helpers from DdCreator,
 * RemoveIndexFromClass and the shared schema builder, so this class depends on the order of
 * Create.
 */
using System;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Builder.Attribute;

using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    /// <summary>
    /// Creator for CustomCommonClass: adds UsedInType and TypeID after the base attributes and
    /// indexes them.
    /// </summary>
    internal class DdCreatorCommonClass : DdCreator
    {
    public DdCreatorCommonClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
        : base(schemaBuilderSchemaClass)
    {
    }

        protected override void AddAttributes(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            // The base steps come first, so ID, TimeStamp and the declared attributes exist before
            // the common-class attributes are added.
            base.AddAttributes(newSpsClass, primaryKeyIndex, hasTimeStamp);
            AddCommonClassAttributes(newSpsClass);
        }

        /// <summary>
        /// Any index with the same name is removed first, so it is rebuilt and not duplicated; the
        /// name puts the class first, e.g. class Asset gives IX_Asset_TypeID.
        /// </summary>
        protected override void AddDefaultIndicesToNewClass(SPSClass newSPSClass)
        {
            // Builds the TypeID index only when the collection holds TypeID.
            if (newSPSClass.AttributeCollection.Contains("TypeID"))
            {
                SPSAttribute typeIdAttribute = newSPSClass.AttributeCollection.FromName("TypeID");
                string indexName = string.Format("IX_{1}_{0}", "TypeID", newSPSClass.Name);                
                
                RemoveIndexFromClass(newSPSClass, indexName);
                // The index is keyed on TypeID and carries UsedInType as an included column.
                var index = new SPSIndex(SequentialGuid.NewSqlGuid(), indexName, InternalType.Internal, AttributeIndexType.Index)
                {
                    Attributes = new[] { typeIdAttribute },
                    IncludeAttributes = { newSPSClass.AttributeCollection.FromName("UsedInType") }
                };

                var spsDataIndex = new SchemaBuilderDataIndex(SchemaBuilderSchemaClass);
                // Writes the index to the schema first; the next line adds it to the builder
                // collection only, mirroring the collection-only removal in RemoveIndexFromClass.
                spsDataIndex.AddSPSIndex(index, false);
                
                SchemaBuilder.Index.AddOnlyToCollection(index);
            }
            if (newSPSClass.AttributeCollection.Contains("UsedInType"))
            {
                SPSAttribute usedInTypeAttribute = newSPSClass.AttributeCollection.FromName("UsedInType");

                // For class Asset this gives IX_Asset_UsedInType. This index is added straight to
                // the attribute and is not put into SchemaBuilder.Index.
                string indexName = string.Format("IX_{1}_{0}", "UsedInType", newSPSClass.Name);
                RemoveIndexFromClass(newSPSClass, indexName);
                var spsDataIndex = new SchemaBuilderDataIndex(SchemaBuilderSchemaClass);
                spsDataIndex.AddInternalIndexToAttribute(indexName, usedInTypeAttribute);
            }
        }

        private void AddCommonClassAttributes(SPSClass newSPSClass)
        {
            #region - UsedInType-
            //attribute UsedInType
            SPSAttribute oldUsedInTypeAttribute = newSPSClass.AttributeCollection.FromName("UsedInType");
            // A declared UsedInType is dropped from the collection only, then replaced by a
            // nullable internal Guid with a new ID whose Staging flag follows the class.
            if (oldUsedInTypeAttribute != null) newSPSClass.AttributeCollection.RemoveOnlyFromCollection(oldUsedInTypeAttribute.ID);
            ObjectAttribute uIT = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "UsedInType",
                newSPSClass.SchemaObjectClass, AttributeType.GuidType, AttributeProxyRole.ForProxy,
                AttributeAllowNull.AllowNull, Manager) {IsSchemaObject = InternalType.Internal, Staging = newSPSClass.IsInternalType == InternalType.Staging};
            uIT.InsertSelf(Manager.WriteContext);
            #endregion

            #region - TypeID -
            //attribute TypeID
            SPSAttribute oldTypeIdAttribute = newSPSClass.AttributeCollection.FromName("TypeID");
            // The same replacement is done for TypeID.
            if (oldTypeIdAttribute != null) newSPSClass.AttributeCollection.RemoveOnlyFromCollection(oldTypeIdAttribute.ID);            
            ObjectAttribute tID = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "TypeID",
                newSPSClass.SchemaObjectClass, AttributeType.GuidType, AttributeProxyRole.ForProxy,
                AttributeAllowNull.AllowNull, Manager) { IsSchemaObject = InternalType.Internal, Staging = newSPSClass.IsInternalType == InternalType.Staging };
            tID.InsertSelf(Manager.WriteContext);
            #endregion
        }
    }
}
