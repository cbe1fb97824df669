/*
 * Builds the schema for a new SPS class and its system attributes, then hooks the class into the
 * schema manager, the database and the builder's collections. Create runs fixed steps in order. It
 * makes the object class, adds attributes, registers the class, writes the class schema to the
 * database, copies the public info, initializes the SPS class, registers again, adds default
 * indices and then sets up special relations. Subclasses change one step by overriding one of the
 * protected virtual steps. Attribute creation goes through an AttributeCommandFactory, and the
 * relation step uses the changer that DdCommandFactory picks for the class type.
 */
using System;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Builder.Attribute;

using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    /// <summary>
    /// Base creator, which DdCommandFactory returns for any class type without its own creator.
    /// </summary>
    internal class DdCreator : SchemaCommand
    {
        /// <summary>
        /// Built once per creator from the same schema context, and used for custom attributes and
        /// by subclasses for extra attributes.
        /// </summary>
        protected readonly AttributeCommandFactory AttributeCommandFactory;
        public DdCreator(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
            AttributeCommandFactory = new AttributeCommandFactory(SchemaBuilderSchemaClass);
        }

        public void Create(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            // The object class is attached to newSpsClass before attributes are added, because the
            // attribute steps build on newSpsClass.SchemaObjectClass.
            ObjectClass schemaObjectClass = ObjectClass.CreateNewObjectClass(newSpsClass, Manager.WriteContext, Manager);
            newSpsClass.InternalObject = schemaObjectClass;
            AddAttributes(newSpsClass, primaryKeyIndex, hasTimeStamp);
            RegisterInSchemaManager(schemaObjectClass);
            AddClassSchemaToDb(newSpsClass, schemaObjectClass);
            SchemaBuilderPublicSchemaClass.SetInfosToSchemaClass(newSpsClass, schemaObjectClass);
            newSpsClass.Initialize(schemaObjectClass, SchemaBuilder, Manager);
            // Registers a second time so attributes added since the first call get into the
            // manager; the Contains checks skip anything already there.
            RegisterInSchemaManager(schemaObjectClass);
            AddDefaultIndicesToNewClass(newSpsClass);
            InitSpecialAttributeRelations(newSpsClass, schemaObjectClass);
        }

        protected virtual void InitSpecialAttributeRelations(SPSClass newSpsClass, ObjectClass newClass)
        {
            // The changer comes from the class's own ClassType, so common and custom-type classes
            // get their special changers here.
            DdChanger newDdChanger = new DdCommandFactory(SchemaBuilderSchemaClass).GetChanger(newClass.ClassType);
            newDdChanger.AddPickupRelations(newSpsClass, newClass);

            foreach (
                var spsAttribute in
                    newSpsClass.AttributeCollection.Values.Cast<SPSAttribute>()
                               .Where(a => a.LanguageDependent == LanguageDependent.Supported).ToList())
            {
                newDdChanger.SetLanguageDependencySPSAttribute(spsAttribute);
            }
        }

        protected virtual void AddClassSchemaToDb(SPSClass newSpsClass, ObjectClass newClass)
        {            
            SchemaBuilderDb.AddClassToDb(newClass);            
        }

        protected virtual void RegisterInSchemaManager(ObjectClass newClass)
        {
            // The class is added only if the manager does not already hold its ID, so a repeat
            // call does not add it twice.
            if (!Manager.ObjectClasses.DontLoad(c => c.Contains(newClass.ID)))
            {
                Manager.AddClass(newClass);
            }

            foreach (var objectAttribute in newClass.AttributeTable)
            {
                if (!Manager.ObjectAttributes.Contains(objectAttribute.ID))
                {
                    Manager.ObjectAttributes.Add(objectAttribute);
                }
            }
        }

        protected virtual void AddAttributes(SPSClass newSpsClass, PrimaryKeyIndex primaryKeyIndex, bool hasTimeStamp)
        {
            // The order is ID first, then TimeStamp, then user attributes. Subclasses add their
            // own attributes before or after this sequence.
            AddIdAttribute(newSpsClass, primaryKeyIndex);
            AddTimestampAttribute(newSpsClass, hasTimeStamp);
            AddCustomAttributes(newSpsClass);
        }

        private void AddCustomAttributes(SPSClass newSPSClass)
        {
            foreach (SPSAttribute spsAttribute in newSPSClass.AttributeCollection.Values)
            {
                // The check ignores case, so user attributes named "Id" or "timestamp" are never
                // created here; the two dedicated steps handle those names.
                if (spsAttribute.Name.ToUpper() != "TIMESTAMP" && spsAttribute.Name.ToUpper() != "ID")
                {                    
                    AddCustomAttribute(newSPSClass, spsAttribute);
                }
            }
        }

        public ObjectAttribute AddCustomAttribute(SPSClass newClass, SPSAttribute spsAttribute)
        {
            // The attribute's value type picks the creator, so each value type is built by its own
            // command.
            var creator = AttributeCommandFactory.GetCreator(spsAttribute.AttributeValueType);
            return creator.CreateInSchema(newClass, spsAttribute);
            
        }

        protected virtual void AddTimestampAttribute(SPSClass newSPSClass, bool hasTimeStamp)
        {
            ObjectAttribute oA = null;
            // No TimeStamp is added if the class already has an attribute with that name, or if
            // hasTimeStamp is false.
            if (hasTimeStamp && newSPSClass.AttributeCollection.FromName("TimeStamp") == null)
            {
                oA = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "TimeStamp",
                    newSPSClass.SchemaObjectClass, AttributeType.BlobType, AttributeProxyRole.ForProxy,
                    AttributeAllowNull.AllowNull, Manager);
                oA.IsSchemaObject = InternalType.Internal;
                // The TimeStamp attribute is marked staging only when the class itself is a
                // staging class.
                oA.Staging = newSPSClass.IsInternalType == InternalType.Staging;
                oA.IsTimeStamp = AttributeTimeStamp.TimeStamp;
                oA.ReadOnly = AttributeReadOnly.ReadOnly;
                oA.InsertSelf(Manager.WriteContext);
            }
        }

        private void AddIdAttribute(SPSClass newClass, PrimaryKeyIndex primaryKeyIndex)
        {
            // PrimaryKeyIndex.NoPrimaryKey creates no ID attribute at all.
            if (primaryKeyIndex != PrimaryKeyIndex.NoPrimaryKey)
            {
                AttributePrimaryKey aPK = AttributePrimaryKey.PrimaryKey;
                // The three NotClustered variants give a non-clustered key. Any other key kind
                // keeps PrimaryKey.
                if (primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyNotClustered || primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyNotClusteredInt || primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyNotClusteredLong)
                {
                    aPK = AttributePrimaryKey.PrimaryKeyNotClustered;
                }

                AttributeType guidType = AttributeType.GuidType;
                // The key type defaults to Guid, and only the Int and Long variants change it. For
                // example, PrimaryKeyNotClusteredInt gives PrimaryKeyNotClustered with IntType.
                if (primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyClusteredInt || primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyNotClusteredInt)
                {
                    guidType = AttributeType.IntType;
                } else if (primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyClusteredLong || primaryKeyIndex == PrimaryKeyIndex.PrimaryKeyNotClusteredLong)
                {
                    guidType = AttributeType.LongType;
                }

                // The ID is always non-nullable and gets a new sequential GUID as its own schema
                // ID, whatever the key's value type.
                ObjectAttribute oA = new ObjectAttribute(SequentialGuid.NewSqlGuid(), "ID", newClass.SchemaObjectClass, guidType, AttributeProxyRole.ForProxy, AttributeAllowNull.NotAllowNull, Manager)
                {
                    PrimaryKey = aPK,
                    IsSchemaObject = InternalType.Internal,
                    Staging = newClass.IsInternalType == InternalType.Staging
                };

                oA.InsertSelf(Manager.WriteContext);
            }
        }

        protected InternalType GetInternalType(SPSClass newSpsClass)
        {
            // Staging stays Staging, and every other value maps to Internal.
            return (newSpsClass.IsInternalType == InternalType.Staging) ? InternalType.Staging : InternalType.Internal;
        }
        

        /// <summary>
        /// Adds no indices by default; DdCreatorSimpleCommonClass overrides this step.
        /// </summary>
        protected virtual void AddDefaultIndicesToNewClass(SPSClass newSPSClass)
        {
        }

        /// <summary>
        /// Scans the index memberships of every attribute and removes the first index whose name
        /// matches, both from the schema and from the builder's Index collection. It then returns,
        /// so a shared index is removed only once. If no name matches, nothing happens.
        /// </summary>
        protected void RemoveIndexFromClass(SPSClass newSPSClass, string indexName)
        {
            foreach (ObjectAttribute oA in newSPSClass.SchemaObjectClass.AttributeTable)
            {
                foreach (SchemaDataIndex sDI in oA.BelongsToIndex)
                {
                    if (sDI.Name == indexName)
                    {
                        SPSIndex index = SchemaBuilder.Index[sDI.ID];
                        var spsDataIndex = new SchemaBuilderDataIndex(SchemaBuilderSchemaClass);                        
                        spsDataIndex.RemoveSPSIndex(index);
                       
                        var indexID = sDI.ID;
                        SchemaBuilder.Index.RemoveOnlyFromCollection(indexID);
                        return;
                    }
                }
            }
        }
}
}
