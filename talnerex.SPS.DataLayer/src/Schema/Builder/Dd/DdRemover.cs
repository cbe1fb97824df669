/*
 * Deletes a class from the schema, its database tables and the in-memory registries. Remove runs
 * in a fixed order: checks, disabling history, removing the language class, removing relations, a
 * subclass hook, removing result-set classes, detaching the class from object types, dropping
 * tables, deleting indexes and attributes, and finally deleting the class record. Subclasses
 * change behaviour through CheckDeleteAllowedConditions, AdditionalSchemaChanges and DbDrop.
 * Dependent classes are removed through removers obtained from DdCommandFactory by class type, so
 * removal recurses into language and result-set classes.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdRemover : SchemaCommand
    {
        protected readonly SchemaBuilderObjectRelation SchemaBuilderObjectRelation;
        protected readonly SchemaBuilderObjectType SchemaBuilderObjectType;
        protected readonly DdCommandFactory DdCommandFactory;
        protected readonly SchemaBuilderHistory SchemaBuilderHistory;
        protected readonly SchemaBuilderObjectGroup SchemaBuilderObjectGroup;

        public DdRemover(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
            DdCommandFactory = new DdCommandFactory(SchemaBuilderSchemaClass);
            SchemaBuilderHistory = schemaBuilderSchemaClass.SchemaBuilderHistory;
            SchemaBuilderObjectRelation = schemaBuilderSchemaClass.SchemaBuilderObjectRelation;
            SchemaBuilderObjectType = schemaBuilderSchemaClass.SchemaBuilderObjectType;
            SchemaBuilderObjectGroup = schemaBuilderSchemaClass.SchemaBuilderObjectGroup;
        }

        internal void Remove(SPSClass deleteSPSClass)
        {
            Remove(deleteSPSClass.SchemaObjectClass);
            // The wrapper's link is cleared once the schema object is gone.
            deleteSPSClass.InternalObject = null;
        }

        
        internal void Remove(ObjectClass deleteSPSClass)
        {
            // Validation runs before any change, so a refused delete leaves everything intact.
            CheckDeleteAllowedConditions(deleteSPSClass);
            var spsClass = Manager.GetClass(deleteSPSClass.ID);

            SchemaBuilderHistory.DisableHistoryForClass(spsClass);
            RemoveLanguageClass(spsClass);

            var removeRelationList = new List<ObjectRelation>();
            // This gathers the distinct relations that the class's attributes implement, skipping
            // non-relation attributes and those used in type attributes.
            foreach (var attribute in deleteSPSClass.AttributeTable)
            {
                if (attribute.RoleInRelation == AttributeRelationRole.NoRelation || attribute.IsUsedInTypeAttribute)
                {
                    continue;
                }

                // Deduplication matters because both ends of a relation may belong to this class,
                // and the relation must be removed only once.
                if (!removeRelationList.Contains(attribute.ImplementedRelation))
                    removeRelationList.Add(attribute.ImplementedRelation);
            }

            foreach (var removeRelation in removeRelationList)
            {
                // The end attributes are captured before RemoveRelation so they can still be
                // looked up afterwards.
                var leftAttribute = removeRelation.LeftAttribute;
                var rightAttribute = removeRelation.RightAttribute;

                SchemaBuilderObjectRelation.RemoveRelation(removeRelation);
                // Without a SchemaBuilder there are no cached collections to clean, so only the
                // relation removal itself happens.
                if (SchemaBuilder == null)
                {
                    continue;
                }

                // The builder's cached attribute is dropped only once the manager no longer knows
                // the attribute and the owning class's collection still holds it.
                if (!Manager.ObjectAttributes.Contains(leftAttribute.ID) &&
                    SchemaBuilder.Classes.Contains(leftAttribute.BelongsToSchemaObjectClass.ID) &&
                    SchemaBuilder.Classes[leftAttribute.BelongsToSchemaObjectClass.ID].AttributeCollection.ContainsKey(
                        leftAttribute.ID))
                {
                    SchemaBuilder.Classes[leftAttribute.BelongsToSchemaObjectClass.ID].AttributeCollection
                        .RemoveOnlyFromCollection(leftAttribute.ID);
                }

                if (!Manager.ObjectAttributes.Contains(rightAttribute.ID) &&
                    SchemaBuilder.Classes.Contains(rightAttribute.BelongsToSchemaObjectClass.ID) &&
                    SchemaBuilder.Classes[rightAttribute.BelongsToSchemaObjectClass.ID].AttributeCollection.ContainsKey(
                        rightAttribute.ID))
                {
                    SchemaBuilder.Classes[rightAttribute.BelongsToSchemaObjectClass.ID].AttributeCollection
                        .RemoveOnlyFromCollection(rightAttribute.ID);
                }

                if (SchemaBuilder.Relations.Contains(removeRelation.ID))
                {
                    SchemaBuilder.Relations.RemoveOnlyFromCollection(removeRelation.ID);
                }
            }

            AdditionalSchemaChanges(spsClass);

            // The list is iterated over a copy because removing a query-result class removes it
            // from this class's ResultSetClasses in DdRemoverQueryResultClass. Changes are saved
            // after each removal.
            var resultSetClassesClone = new List<ObjectClass>(spsClass.ResultSetClasses);
            foreach (var resultClass in resultSetClassesClone)
            {
                DdCommandFactory.GetRemover(resultClass.ClassType).Remove(resultClass);
                SchemaBuilderSchemaClass.SaveChanges();
            }

            // Delete Class out of Object Type Classes
            foreach (var objectType in Manager.ObjectTypes)
            {
                if (objectType.RelatedClasses.Contains(spsClass.ID))
                {
                    SchemaBuilderObjectType.RemoveClassFromTypeSchemaForDeletion(objectType, spsClass);
                }
            }

            var attributeTableClone = new List<ObjectAttribute>(spsClass.AttributeTable);
            // A table is dropped when the table name differs from the previous attribute's, so
            // consecutive attributes stored in the same table trigger one drop.
            string oldTableNameName = "";
            foreach (var attribute in attributeTableClone)
            {
                var sDa = attribute.StoredInSchemaDataAttribute;

                // Virtual attributes and attributes without a stored data attribute have no table
                // or column to remove.
                if (attribute.IsVirtual || sDa == null)
                {
                    continue;
                }

                var sDt = sDa.StoredInSchemaDataTable;
                var sDc = sDt.StoredIn;

                if (oldTableNameName != sDt.Name)
                {
                    oldTableNameName = sDt.Name;

                    DbDrop(spsClass, oldTableNameName, sDc);

                    if (sDc.DataTables.Contains(oldTableNameName))
                    {
                        sDc.DataTables.Remove(oldTableNameName);
                    }

                    if (Manager.DataTableTable.Contains(oldTableNameName))
                    {
                        Manager.DataTableTable.Remove(oldTableNameName);
                    }

                    sDt.DeleteSelf(Manager.WriteContext);
                }


                // Every stored attribute has its data attribute detached from its table and
                // deleted, whether or not the table was dropped in this pass.
                sDt.RemoveDataAttribute(sDa.ID);
                sDa.DeleteSelf(Manager.WriteContext);
            }

            // remove indexes
            foreach (var attribute in attributeTableClone)
            {
                // Indexes are removed from the manager and, when present, from the builder's
                // cache.
                foreach (var index in attribute.BelongsToIndex)
                {
                    if (Manager.DataIndexTable.Contains(index.ID)) Manager.DataIndexTable.Remove(index.ID);

                    if (SchemaBuilder != null && SchemaBuilder.Index.ContainsKey(index.ID))
                        SchemaBuilder.Index.RemoveOnlyFromCollection(index.ID);
                }

                if (Manager.ObjectAttributes.Contains(attribute.ID)) Manager.ObjectAttributes.Remove(attribute.ID);

                attribute.DeleteSelf(Manager.WriteContext);
            }

            // The class is taken out of every registry before its own record is deleted.
            Manager.RemoveClass(spsClass.ID);
            if (SchemaBuilder != null && SchemaBuilder.Classes.Contains(spsClass.ID))
            {
                SchemaBuilder.Classes.RemoveOnlyFromCollection(spsClass.ID);
            }

            if (Manager.PickupObjectClasses.Contains(spsClass.ID)) Manager.PickupObjectClasses.Remove(spsClass.ID);

            SchemaBuilderObjectGroup.RemoveFromEachGroup(spsClass.ID);

            spsClass.DeleteSelf(Manager.WriteContext);
        }

        /// <summary>
        /// Override point for classes whose storage is dropped differently.
        /// </summary>
        protected virtual void DbDrop(ObjectClass objectClass, string tableName, SchemaDataConnector dataConnector)
        {
            SchemaBuilderDb.DropTable(objectClass, tableName, dataConnector);
        }

        /// <summary>
        /// Hook that runs after relations are removed and before result-set classes are deleted. It
        /// does nothing here.
        /// </summary>
        protected virtual void AdditionalSchemaChanges(ObjectClass objectClass)
        {
        }

        protected virtual void CheckDeleteAllowedConditions(ObjectClass checkClass)
        {
                       
            if (!Manager.ContainsClass(checkClass.ID))
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ClassNotFoundInInternalSchema",
                    checkClass.ID);
            }
                                                                         
            // A class with any auto-numbering attribute cannot be deleted.
            if (checkClass.AttributeTable.Exists( attribute => attribute.AutoNumbering))
            {
                 throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ClassContainsAutoNumberAttribute",
                    checkClass.Name);
            }
        }


        /// <summary>
        /// The base class's link is cleared and saved before the language class is removed, so the
        /// base class no longer points at it. A class without a language class is left unchanged.
        /// </summary>
        private void RemoveLanguageClass(ObjectClass baseClass)
        {
            if (Manager.ObjectClasses.TryGetValue(baseClass.LanguageClassID, out ObjectClass languageClass) == false)
            {
                return;
            }

            baseClass.LanguageClassID = Guid.Empty;
            baseClass.UpdateSelf(Manager.WriteContext);
            SchemaBuilderSchemaClass.SaveChanges();
                
            DdCommandFactory.GetRemover(languageClass.ClassType).Remove(languageClass);
        }
    }
}
