/*
 * Holds two creators. DdCreatorPickupClass is for pickup-value classes and DdCreatorReferenceClass
 * is for query-result classes; each overrides some of DdCreator's creation steps. The pickup
 * creator puts a Hidden flag ahead of the standard attributes and also lists the class among the
 * manager's pickup classes. The reference creator adds three Query_* attributes after the standard
 * ones. Once the base relations exist, it links the class to its reference class with an internal
 * relation. That relation is checked for a missing or self-referencing reference class.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdCreatorPickupClass : DdCreator
    {
        public DdCreatorPickupClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        /// <summary>
        /// Base registration runs first, so the class is in the manager's main class list before it
        /// is added to PickupObjectClasses.
        /// </summary>
        protected override void RegisterInSchemaManager(ObjectClass newClass)
        {
            base.RegisterInSchemaManager(newClass);
            Manager.PickupObjectClasses.Add(newClass);
        }

        protected override void AddAttributes(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            //attribute Hidden
            SPSAttribute oldHiddenAt = newSpsClass.AttributeCollection.FromName("Hidden");
            // Any existing "Hidden" entry is dropped from the collection only, so a user-defined
            // Hidden attribute is replaced by the internal one built below.
            if (oldHiddenAt != null) newSpsClass.AttributeCollection.RemoveOnlyFromCollection(oldHiddenAt.ID);

            var schemaObjectClass = newSpsClass.SchemaObjectClass;
            // Hidden is a non-nullable bool with default 0, added before ID and TimeStamp because
            // base.AddAttributes runs afterwards.
            ObjectAttribute oA = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "Hidden", schemaObjectClass,
                AttributeType.BoolType, AttributeProxyRole.ForProxy, AttributeAllowNull.NotAllowNull, Manager);
            oA.IsSchemaObject = InternalType.Internal;
            oA.DefaultValue = 0;
            oA.InsertSelf(Manager.WriteContext);

            base.AddAttributes(newSpsClass, primaryKeyIndex, hasTimeStamp);
        }
    }

    internal class DdCreatorReferenceClass : DdCreator
    {
        public DdCreatorReferenceClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        protected override void InitSpecialAttributeRelations(SPSClass newSpsClass, ObjectClass newClass)
        {
            // The base step runs first, so pickup and language relations exist before the
            // reference relation is added.
            base.InitSpecialAttributeRelations(newSpsClass, newClass);
            AddReferenceClassRelation(newSpsClass);
        }

        protected override void AddAttributes(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            // Query attributes come after ID, TimeStamp and the user attributes.
            base.AddAttributes(newSpsClass, primaryKeyIndex, hasTimeStamp);
            AddQueryResultAttributes(newSpsClass);
        }

        private void AddReferenceClassRelation(SPSClass newSpsClass)
        {
            // The reference class must already be known to the manager; otherwise creation fails
            // with ReferenceClassNotExists.
            if(!Manager.ContainsClass(newSpsClass.ReferenceClassID))
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ReferenceClassNotExists",
                                          newSpsClass.ReferenceClassID);
            }
            // A class cannot reference itself.
            if (newSpsClass.ReferenceClassID == newSpsClass.ID)
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "CircularRelation");
            }
            var referenceClass = SchemaBuilder.Classes[newSpsClass.ReferenceClassID];
            // Despite its name, this new GUID becomes the ID of the relation, not of the class.
            var newSpsClassID = SequentialGuid.NewSqlGuid();
            // Names come from both classes. With reference class "Orders" and new class
            // "OpenOrders", the relation is "ReferenceRelation-Orders_OpenOrders" with role
            // "ResultSet_OpenOrders", linked through Query_ReferenceClassID as
            // zero-or-one-to-many.
            SPSRelation oR = new SPSRelation(newSpsClassID,string.Format("ReferenceRelation-{0}_{1}", referenceClass.Name, newSpsClass.Name), "ResultSet_" + newSpsClass.Name,
                referenceClass, "Query_ReferenceClassID", newSpsClass, ObjectRelationType.ZeroOrOneToMany, InternalType.Internal);
            oR.InternalProtectionLevel = ProtectionLevel.Internal;
            // NoRelation is set for the relation's InternalDBRelation, and it is marked internal.
            oR.InternalDBRelation = DBRelation.NoRelation;
            var objectRelation = new SchemaBuilderObjectRelation(SchemaBuilderSchemaClass);
            objectRelation.AddSPSRelation(oR);

            // AddSPSRelation has already written the relation to the schema, so here it is only
            // added to the builder's collection.
            SchemaBuilder.Relations.AddOnlyToCollection(oR);
        }

        private void AddQueryResultAttributes(SPSClass newSPSClass)
        {
            // Only classes whose ClassType is QueryResultClass get these attributes, even if this
            // creator is used for another type.
            if (newSPSClass.ClassType == ObjectClassType.QueryResultClass)
            {
                // All three Query_* attributes are nullable, unindexed and internal: Query_State
                // holds an int, and Query_NewDate and Query_RemoveDate hold dates.
                ObjectAttribute.CreateNewObjectAttribute(SequentialGuid.NewSqlGuid(), "Query_State", "",
                                                           AttributePrimaryKey.NotPrimaryKey,
                                                           AttributeProxyRole.ForProxy,
                                                           AttributeType.IntType, 0, 0, 0,
                                                           AttributeAllowNull.AllowNull,
                                                           AttributeTimeStamp.NotTimeStamp,
                                                           AttributeIndexType.NoIndex, InternalType.Internal,
                                                           null, LanguageDependent.NotSupported, Manager.WriteContext,
                                                           newSPSClass.SchemaObjectClass, Manager);
                ObjectAttribute.CreateNewObjectAttribute(SequentialGuid.NewSqlGuid(), "Query_NewDate", "",
                                                           AttributePrimaryKey.NotPrimaryKey,
                                                           AttributeProxyRole.ForProxy,
                                                           AttributeType.DateType, 0, 0, 0,
                                                           AttributeAllowNull.AllowNull,
                                                           AttributeTimeStamp.NotTimeStamp,
                                                           AttributeIndexType.NoIndex, InternalType.Internal,
                                                           null, LanguageDependent.NotSupported, Manager.WriteContext,
                                                           newSPSClass.SchemaObjectClass, Manager);
                ObjectAttribute.CreateNewObjectAttribute(SequentialGuid.NewSqlGuid(), "Query_RemoveDate", "",
                                                           AttributePrimaryKey.NotPrimaryKey,
                                                           AttributeProxyRole.ForProxy,
                                                           AttributeType.DateType, 0, 0, 0,
                                                           AttributeAllowNull.AllowNull,
                                                           AttributeTimeStamp.NotTimeStamp,
                                                           AttributeIndexType.NoIndex, InternalType.Internal,
                                                           null, LanguageDependent.NotSupported, Manager.WriteContext,
                                                           newSPSClass.SchemaObjectClass, Manager);
            }
        }
    }
}
