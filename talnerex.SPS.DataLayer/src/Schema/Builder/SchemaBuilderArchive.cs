/*
 * Mirrors schema changes into a parallel "Archive" database schema for object classes that have
 * archiving switched on. EnableArchiveSchema creates that schema and builds archive tables for a
 * type's class, its related classes and their language classes. It then persists the
 * HasArchiveSchema flags, and rebuilds the security views when the security base class is newly
 * archived. The remaining change methods are called as attributes, classes and relations change,
 * and apply the matching DDL to the Archive tables through the connector of the class's first
 * table. Virtual relation attributes get separate relation tables, which are created, renamed and
 * dropped alongside their class.
 */
using talnerex.SPS.DataLayer.Archive;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    internal class SchemaBuilderArchive : SchemaBuilderSchemaClass, ISchemaBuilderDbCoreChange
    {
        internal SchemaBuilderArchive(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
        }

        internal void EnableArchiveSchema(ObjectType objectType)
        {
            // The Archive schema is created on the connector of the class's first table, and the
            // archive tables below are created on the same connector.
            this._schemaBuilderDB.CreateSchema("Archive", objectType.SchemaObjectClass.FirstTable.StoredIn);
            // CreateArchiveSchema already sets and persists the flag on the class; the lines after
            // it set the flag on the type as well and persist both.
            this.CreateArchiveSchema(objectType.SchemaObjectClass);

            objectType.HasArchiveSchema = true;
            objectType.SchemaObjectClass.HasArchiveSchema = true;
            objectType.UpdateSelf(this._schemaManager.WriteContext);
            objectType.SchemaObjectClass.UpdateSelf(this._schemaManager.WriteContext);

            // Bei Einschalten der Archivierung auf einem Security Type muessen auch entsprechende BaseClass bzw. AuthenticationClass Archiveringsschema eingerichtetet werden
            Guid securityBaseClassId = Guid.Empty;
            // Set to true when the security base class gets its archive table in the loop below,
            // which triggers the security view rebuild at the end.
            bool securityBaseClassNotFound = false;

            // The security base class id is read only when security is initialized.
            if (SchemaManager.IsSecurityInitialized)
            {
                securityBaseClassId = SchemaManager.SecurityManager.SecuritySchema.SecurityBaseClassId;
            }

            foreach (var objectClass in objectType.RelatedClasses)
            {
                // Classes that already have an archive schema, such as ones shared with another
                // archived type, are skipped so their tables are not created a second time.
                if (objectClass.HasArchiveSchema == false)
                {
                    this.CreateArchiveSchema(objectClass);

                    // Only checked for classes archived by this call; if the security base class
                    // was already archived, the security views are not rebuilt.
                    if (objectClass.ID == securityBaseClassId)
                    {
                        securityBaseClassNotFound = true;
                    }
                    // A class with a language class also gets an archive table for that language
                    // class, unless one already exists.
                    if (objectClass.LanguageClassID != Guid.Empty)
                    {
                        var langClass = this._schemaManager.GetClass(objectClass.LanguageClassID);
                        if (langClass.HasArchiveSchema == false)
                        {
                            this.CreateArchiveSchema(langClass);
                        }
                    }
                }
            }

            // Bei Einschalten der Archivierung auf einem Security Type muessen wir die SecurityViews um die archiveSchemas erweitern
            if (securityBaseClassNotFound)
            {
                // The security schema is read again within the current transaction, the security
                // views are recreated with this archive builder passed in, and the security schema
                // is saved.
                SchemaManager.SecurityManager.ReadSecuritySchema(this._commandBuilder.SPSTransaction);
                SecuritySchemaBuilder securityBuilder = new SecuritySchemaBuilder(SchemaManager, this._commandBuilder.SPSTransaction);
                securityBuilder.CreateSecurityViews(this);
                securityBuilder.SaveSecuritySchema();
            }
        }

        /// <summary>
        /// Builds one Archive table named after the class, with a column for each non-virtual
        /// attribute, then adds indexes and persists the class. Virtual attributes get a relation
        /// table instead of a column. Expression GUID attributes become the computed
        /// "Expression-ObjectID" column. Every other column copies type, length, scale, precision,
        /// nullability, primary key and timestamp from the attribute.
        /// </summary>
        private void CreateArchiveSchema(ObjectClass objectClass)
        {
            var schemaDefinitionColumnList = new List<SchemaDefinitionColumn>();
            foreach (var schemaObjectAttribute in objectClass.AttributeTable)
            {
                if (schemaObjectAttribute.IsVirtual)
                {
                    this.AddRelationSchemaForRelationAttribute(schemaObjectAttribute);
                    // A virtual attribute has no column of its own; only a relation table is
                    // created, and only if ArchivingSchemaConst treats it as relation-relevant.
                    continue;
                }

                if (schemaObjectAttribute.AttributeValueType == AttributeType.ExpressionGuidType)
                {
                    BaseExpression expGuid = SchemaBuilderObjectClass.ConstructExpressionObjectId(objectClass);
                    // The column name is fixed whatever the attribute is called, and
                    // AddIndexIfRequired matches on this exact name.
                    schemaDefinitionColumnList.Add(new SchemaDefinitionColumn("Expression-ObjectID", expGuid));
                    continue;
                }
                schemaDefinitionColumnList.Add(new SchemaDefinitionColumn(schemaObjectAttribute.Name, schemaObjectAttribute.AttributeValueType, schemaObjectAttribute.AttributeLength, schemaObjectAttribute.Scale, schemaObjectAttribute.Precision, schemaObjectAttribute.AllowNull, schemaObjectAttribute.PrimaryKey, schemaObjectAttribute.IsTimeStamp, null));
            }

            DbDefinitionTable dbTableSchema = new DbDefinitionTable(schemaDefinitionColumnList, objectClass.Name, "Archive");

            // The table is created before any index is added, since AddIndexIfRequired indexes
            // columns of this table.
            this._schemaBuilderDB.ConnectorAction(objectClass.FirstTable.StoredIn, c => c.CreateTable(dbTableSchema));

            objectClass.HasArchiveSchema = true;

            foreach (ObjectAttribute schemaObjectAttribute in objectClass.AttributeTable)
            {
                AddIndexIfRequired(schemaObjectAttribute);
            }
            // Persists the HasArchiveSchema flag set above.
            objectClass.UpdateSelf(this._schemaManager.WriteContext);
        }

        /// <summary>
        /// Adds a plain index named "Archive_" plus the attribute name when the attribute meets any
        /// one of four cases. These are: it is used in a type attribute; it implements a relation
        /// and is not a primary key; it is Expression-ObjectID on a custom class; or it is Owner on
        /// a language class. Because &amp;&amp; binds tighter than ||, each name test pairs with
        /// its class type. For example, "Owner" in a language class yields index "Archive_Owner",
        /// but "Owner" in a custom class gets no index.
        /// </summary>
        private void AddIndexIfRequired(ObjectAttribute attribute)
        {
            if (attribute.IsVirtual)
            {
                return;
            }

            SchemaDataConnector prop = attribute.BelongsToSchemaObjectClass.FirstTable.StoredIn;

            if (attribute.IsUsedInTypeAttribute || (attribute.ImplementedRelation != null && attribute.PrimaryKey == AttributePrimaryKey.NotPrimaryKey) 
                || attribute.Name == "Expression-ObjectID" && attribute.BelongsToSchemaObjectClass.ClassType == ObjectClassType.CustomClass 
                || attribute.Name == "Owner" && attribute.BelongsToSchemaObjectClass.ClassType == ObjectClassType.LanguageClass
                )
            {
                this._schemaBuilderDB.ConnectorFunction(prop, c => c.AddIndexToTable("Archive", attribute.BelongsToSchemaObjectClass.Name, new string[] { attribute.Name }, null, AttributeIndexType.Index, "Archive_" + attribute.Name));
            }
        }
       

        /// <summary>
        /// Adds a column to an existing Archive table, or an "Expression-ObjectID" computed column
        /// for expression GUID attributes. Nothing happens when the class is not archived.
        /// </summary>
        public void AddAttribute(ObjectAttribute objectAttribute)
        {
            if (objectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema)
            {
                SchemaDefinitionColumn dbDefinitionColumn;

                if (objectAttribute.AttributeValueType == AttributeType.ExpressionGuidType)
                {
                    BaseExpression expGuid = SchemaBuilderObjectClass.ConstructExpressionObjectId(objectAttribute.BelongsToSchemaObjectClass);
                    dbDefinitionColumn = new SchemaDefinitionColumn("Expression-ObjectID", expGuid);
                }
                else
                {
                    // Unlike CreateArchiveSchema, the added column is always nullable and never
                    // part of the primary key, whatever the attribute declares.
                    dbDefinitionColumn = new SchemaDefinitionColumn(objectAttribute.Name, objectAttribute.AttributeValueType, objectAttribute.AttributeLength, objectAttribute.Scale, objectAttribute.Precision, AttributeAllowNull.AllowNull, AttributePrimaryKey.NotPrimaryKey, objectAttribute.IsTimeStamp, null);
                }
                this._schemaBuilderDB.ConnectorFunction(objectAttribute.BelongsToSchemaObjectClass.FirstTable.StoredIn, c => c.AddColumnToTable("Archive", objectAttribute.BelongsToSchemaObjectClass.Name, dbDefinitionColumn));
                AddIndexIfRequired(objectAttribute);
            }
        }

        /// <summary>
        /// The table and column names come from the attribute's storage mapping rather than from
        /// the class and attribute names; relation tables are not dropped here.
        /// </summary>
        public void RemoveAttribute(ObjectAttribute objectAttribute)
        {
            if (objectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema)
            {
                this._schemaBuilderDB.ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn, c => c.DropColumn("Archive", objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name, objectAttribute.StoredInSchemaDataAttribute.Name));
            }
        }

        public void DropTable(ObjectClass objectClass, string tableName)
        {
            if (objectClass.HasArchiveSchema)
            {
                // Checking existence first means a class flagged as archived but without an
                // Archive table is left untouched, relation tables included.
                bool tableExist = this._schemaBuilderDB.ConnectorFunction(objectClass.FirstTable.StoredIn, c => c.TableExist("Archive", tableName));

                if (tableExist)
                {
                    this._schemaBuilderDB.ConnectorAction(objectClass.FirstTable.StoredIn, c => c.DropTable("Archive", tableName));

                    foreach (ObjectAttribute attribute in objectClass.AttributeTable)
                    {
                        if (ArchivingSchemaConst.IsRelationRelevantAttribute(attribute) == false)
                        {
                            continue;
                        }
                        // Each relation-relevant attribute's relation table is dropped, with its
                        // name built from the dropped table name and the attribute name.
                        this._schemaBuilderDB.ConnectorAction(objectClass.FirstTable.StoredIn, c => c.DropTable("Archive", ArchivingSchemaConst.RelationTableName(tableName, attribute.Name)));
                    }
                }
            }
        }

        /// <summary>
        /// Must run before the attribute takes its new name, because the old relation table name
        /// and the old column name are both read from objectAttribute. Relation-relevant attributes
        /// have their relation table renamed. Other non-virtual attributes have their column
        /// renamed, and remaining virtual attributes need no change.
        /// </summary>
        public void RenameAttribute(ObjectAttribute objectAttribute, string newName)
        {
            if (objectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema)
            {
                if (ArchivingSchemaConst.IsRelationRelevantAttribute(objectAttribute))
                {
                    var attributeClass = objectAttribute.BelongsToSchemaObjectClass;

                    this._schemaBuilderDB.ConnectorAction(attributeClass.FirstTable.StoredIn, c => c.RenameTable("Archive", ArchivingSchemaConst.RelationTableName(objectAttribute), ArchivingSchemaConst.RelationTableName(attributeClass.Name, newName)));
                }
                else if (objectAttribute.IsVirtual == false)
                {
                    this._schemaBuilderDB.ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn, c => c.RenameColumn("Archive", objectAttribute.BelongsToSchemaObjectClass.Name, objectAttribute.Name, newName));
                }
            }
        }

        /// <summary>
        /// Applies the new scale and precision only to the Archive column, addressed by class name
        /// and attribute name.
        /// </summary>
        public void ResizeDecimalAttribute(ObjectAttribute objectAttribute, int newScale, int newPrecision)
        {
            if (objectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema)
            {
                this._schemaBuilderDB.ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn, c => c.ResizeDecimalColumn("Archive", objectAttribute.BelongsToSchemaObjectClass.Name, objectAttribute.Name, newScale, newPrecision));
            }
        }

        /// <summary>
        /// Applies the new length only to the Archive column of the same name.
        /// </summary>
        public void ResizeAttribute(ObjectAttribute objectAttribute, int newSize)
        {
            if (objectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema)
            {
                this._schemaBuilderDB.ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn, c => c.ResizeNVarCharColumn("Archive", objectAttribute.BelongsToSchemaObjectClass.Name, objectAttribute.Name, newSize));
            }
        }

        public void ChangeStringAttributeToTextInDb(ObjectAttribute objectAttribute)
        {
            if (objectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema)
            {
                this._schemaBuilderDB.ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn, c => c.ChangeStringAttributeToTextInDb("Archive", objectAttribute.BelongsToSchemaObjectClass.Name, objectAttribute.Name));
            }
        }

        /// <summary>
        /// Must run before the class takes its new name, since objectClass.Name supplies the old
        /// table name and the old relation table names.
        /// </summary>
        public void RenameClass(ObjectClass objectClass, string newName)
        {
            if (objectClass.HasArchiveSchema)
            {
                this._schemaBuilderDB.ConnectorAction(objectClass.FirstTable.StoredIn, c => c.RenameTable("Archive", objectClass.Name, newName));

                foreach (ObjectAttribute attribute in objectClass.AttributeTable)
                {
                    if (ArchivingSchemaConst.IsRelationRelevantAttribute(attribute) == false)
                    {
                        continue;
                    }
                    string oldRelationTableName = ArchivingSchemaConst.RelationTableName(objectClass.Name, attribute.Name);
                    this._schemaBuilderDB.ConnectorAction(objectClass.FirstTable.StoredIn, c => c.RenameTable("Archive", oldRelationTableName, ArchivingSchemaConst.RelationTableName(newName, attribute.Name)));
                }
            }
        }

        public void AddClass(ObjectClass objectClass)
        {
            // A new class is archived when any type using it is archived, or when it is the
            // language class of an archived class.
            if (objectClass.UsedInTypeTable.Any(t => t.HasArchiveSchema) || this.IsLanguageClassOfArchiveClass(objectClass))
            {
                this.CreateArchiveSchema(objectClass);
            }
        }

        /// <summary>
        /// Only a side whose attribute is virtual and whose class is archived gets a relation
        /// table; the two sides are handled independently, so one call may create zero, one or two
        /// tables.
        /// </summary>
        internal void AddRelation(ObjectRelation newRelation)
        {
            bool leftAttributeIsArchived = newRelation.LeftAttribute.BelongsToSchemaObjectClass.HasArchiveSchema && newRelation.LeftAttribute.IsVirtual;
            bool rightAttributeIsArchived = newRelation.RightAttribute.BelongsToSchemaObjectClass.HasArchiveSchema && newRelation.RightAttribute.IsVirtual;
            if (!leftAttributeIsArchived && !rightAttributeIsArchived)
            {
                return;
            }

            if (leftAttributeIsArchived)
            {
                this.AddRelationSchemaForRelationAttribute(newRelation.LeftAttribute);
            }
            if (rightAttributeIsArchived)
            {
                this.AddRelationSchemaForRelationAttribute(newRelation.RightAttribute);
            }
          }

        /// <summary>
        /// Mirrors AddRelation: drops the relation table of each virtual side whose class is
        /// archived.
        /// </summary>
        internal void RemoveRelation(ObjectRelation removeRelation)
        {
            bool leftAttributeIsArchived = removeRelation.LeftAttribute.BelongsToSchemaObjectClass.HasArchiveSchema && removeRelation.LeftAttribute.IsVirtual;
            bool rightAttributeIsArchived = removeRelation.RightAttribute.BelongsToSchemaObjectClass.HasArchiveSchema && removeRelation.RightAttribute.IsVirtual;

            if (leftAttributeIsArchived)
            {
                this.RemoveRelationSchemaForRelationAttribute(removeRelation.LeftAttribute);
            }
            if (rightAttributeIsArchived)
            {
                this.RemoveRelationSchemaForRelationAttribute(removeRelation.RightAttribute);
            }
          }

        /// <summary>
        /// The relation table has two non-null, non-key columns, "Inner" and "Outer". Both take
        /// their type, length, scale, precision and timestamp setting from the attribute's
        /// IDForVirtualRelation.
        /// </summary>
        private void AddRelationSchemaForRelationAttribute(ObjectAttribute attribute)
        {
            if (ArchivingSchemaConst.IsRelationRelevantAttribute(attribute) == false)
                return;

            ObjectClass attributeClass = attribute.BelongsToSchemaObjectClass;
            ObjectAttribute idAttribute = attribute.IDForVirtualRelation;
            List<SchemaDefinitionColumn> schemaDefinitionColumnList = new List<SchemaDefinitionColumn>()
            {
                new SchemaDefinitionColumn("Inner", idAttribute.AttributeValueType, idAttribute.AttributeLength, idAttribute.Scale, idAttribute.Precision, AttributeAllowNull.NotAllowNull, AttributePrimaryKey.NotPrimaryKey, idAttribute.IsTimeStamp, null),
                new SchemaDefinitionColumn("Outer", idAttribute.AttributeValueType, idAttribute.AttributeLength, idAttribute.Scale, idAttribute.Precision, AttributeAllowNull.NotAllowNull, AttributePrimaryKey.NotPrimaryKey, idAttribute.IsTimeStamp, null)
            };

            DbDefinitionTable dbRelatedTableSchema = new DbDefinitionTable(schemaDefinitionColumnList, ArchivingSchemaConst.RelationTableName(attribute), "Archive");

            this._schemaBuilderDB.ConnectorAction(attributeClass.FirstTable.StoredIn, c => c.CreateTable(dbRelatedTableSchema));
        }

        private void RemoveRelationSchemaForRelationAttribute(ObjectAttribute attribute)
        {
            if (ArchivingSchemaConst.IsRelationRelevantAttribute(attribute) == false)
            {
                return;
            }

            ObjectClass attributeClass = attribute.BelongsToSchemaObjectClass;

            this._schemaBuilderDB.ConnectorAction(attributeClass.FirstTable.StoredIn, c => c.DropTable("Archive", ArchivingSchemaConst.RelationTableName(attribute)));
        }

        private bool IsLanguageClassOfArchiveClass(ObjectClass objectClass)
        {
            if (objectClass.ClassType == ObjectClassType.LanguageClass)
            {
                // The main class name is the language class name with "-CI" removed, so "Order-CI"
                // leads to "Order"; every occurrence is removed, not only a trailing one.
                string mainClassName = objectClass.Name.Replace("-CI", "");
                ObjectClass mainClass = this._schemaManager.GetClass(mainClassName);

                // If no class with that name exists, the language class is treated as not
                // belonging to an archived class.
                if(mainClass != null)
                    return mainClass.HasArchiveSchema;
            }

            return false;
        }
    }
}
