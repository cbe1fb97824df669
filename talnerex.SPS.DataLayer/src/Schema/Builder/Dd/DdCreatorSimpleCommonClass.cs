/*
 * Creates simple common classes. On top of the base steps it adds a nullable Guid TypeID
 * attribute, a UsedInType expression attribute tied to ID, and an index on TypeID. TypeID is
 * created during the attribute step. UsedInType can be built only after the class schema is in the
 * database, and the index is added once the class is registered and initialized.
 */
using System;
using System.Linq;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Builder.Attribute;

using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdCreatorSimpleCommonClass : DdCreator
    {
        public DdCreatorSimpleCommonClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
        }

        #region 'Overriden Protected Methods'

        protected override void AddAttributes(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            base.AddAttributes(newSpsClass, primaryKeyIndex, hasTimeStamp);
            AddCommonClassAttributes(newSpsClass);
        }

        protected override void AddClassSchemaToDb(SPSClass newSPSClass, ObjectClass schemaObjectClass)
        {
            base.AddClassSchemaToDb(newSPSClass, schemaObjectClass);
            var exp = new AttributeExpression("UsedInType");
            // The expression is bound to the class's ID attribute, so it relies on the ID that
            // AddIdAttribute created.
            exp.ObjectAttribute = schemaObjectClass.AttributeTable["ID"];
            var creator = AttributeCommandFactory.GetCreator(AttributeType.ExpressionGuidType);
            creator.Create(newSPSClass, schemaObjectClass, "UsedInType", exp);   
        }

        protected override void AddDefaultIndicesToNewClass(SPSClass newSPSClass)
        {
            if (newSPSClass.AttributeCollection.Contains("TypeID"))
            {
                SPSAttribute typeIdAttribute = newSPSClass.AttributeCollection.FromName("TypeID");
                // The placeholders are swapped, so class "Asset" gives "IX_Asset_TypeID".
                string indexName = string.Format("IX_{1}_{0}", "TypeID", newSPSClass.Name);

                // Any index with the same name is removed first, so the new index replaces it
                // instead of duplicating it.
                RemoveIndexFromClass(newSPSClass, indexName);
                var index = new SPSIndex(SequentialGuid.NewSqlGuid(), indexName, InternalType.Internal, AttributeIndexType.Index)
                {
                    Attributes = new[] { typeIdAttribute }
                };

                var spsDataIndex = new SchemaBuilderDataIndex(SchemaBuilderSchemaClass);

                spsDataIndex.AddSPSIndex(index, false);

                // AddSPSIndex has already written the index, so here it is only added to the
                // builder's collection.
                SchemaBuilder.Index.AddOnlyToCollection(index);
            }
        }

        #endregion 'Overriden Protected Methods'

        #region 'Private Methods'

        private void AddCommonClassAttributes(SPSClass newSPSClass)
        {
            #region - TypeID -
            //attribute TypeID
            SPSAttribute oldTypeIdAttribute = newSPSClass.AttributeCollection.FromName("TypeID");
            // Any user-defined TypeID is taken out of the collection and replaced by the internal
            // nullable Guid attribute below.
            if (oldTypeIdAttribute != null) newSPSClass.AttributeCollection.RemoveOnlyFromCollection(oldTypeIdAttribute.ID);            
            ObjectAttribute tID = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "TypeID",
                newSPSClass.SchemaObjectClass, AttributeType.GuidType, AttributeProxyRole.ForProxy,
                AttributeAllowNull.AllowNull, Manager);
            tID.IsSchemaObject = InternalType.Internal;
            tID.InsertSelf(Manager.WriteContext);
            #endregion
        }

        #endregion
    }
}
