/*
 * Applies schema changes to the database through connectors and keeps the in-memory schema
 * metadata in step with them. Attributes become columns, classes become tables or registered
 * views, and relations and indexes become constraints and indexes. Each operation resolves a
 * SchemaDataConnector, usually from the attribute's or class's stored table, and passes it with a
 * lambda over the connector object to the inherited ConnectorAction, or to ConnectorFunction when
 * a result is needed. After the database change, some operations create missing SchemaDataTable or
 * SchemaDataAttribute entries through the schema manager's write context, or store generated
 * database names on an index or relation and persist them with UpdateSelf. Listeners hear of
 * attribute, class, table and text-type changes only after the connector call returns, so a
 * failing call leaves them unnotified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    internal class SchemaBuilderDb : SchemaBuilderDbCore
    {
        /// <summary>
        /// Observers registered with AddChangeListener, notified in registration order; a listener
        /// that throws stops the remaining ones from being called, and the exception reaches the
        /// caller.
        /// </summary>
        readonly List<ISchemaBuilderDbCoreChange> _schemaChangeListener = new List<ISchemaBuilderDbCoreChange>();

        /// <summary>
        /// Both collaborators go to the base class, and this class later reads them back as
        /// _schemaManager and _commandBuilder.
        /// </summary>
        internal SchemaBuilderDb(SchemaManager schemaManager, QueryCommandBuilder commandBuilder) : base(schemaManager, commandBuilder)
        {
        }

        /// <summary>
        /// Copies only the schema manager and command builder; the new builder starts with its own
        /// empty listener list, so listeners added to the source builder are not carried over.
        /// </summary>
        internal SchemaBuilderDb(SchemaBuilderDb builder) : base(builder._schemaManager, builder._commandBuilder)
        {
        }

        internal void AddChangeListener(ISchemaBuilderDbCoreChange listener)
        {
            // Duplicates are not checked, so a listener added twice is notified twice for each
            // change.
            _schemaChangeListener.Add(listener);
        }       

        /// <summary>
        /// Sets row's default value in the datastore. Works for ViewBasedAttributes as well.
        /// </summary>
        /// <param name="attribute">Attribute to set Default for</param>
        /// <param name="defaultValue">Default value</param>
        internal void SetDefaultForColumn(ObjectAttribute attribute, object defaultValue)
        {
            // Virtual attributes have no column, so nothing is sent. The call below addresses
            // schema "dbo" and the stored table and column names, which can differ from the
            // attribute's own name.
            if (attribute.IsVirtual) return;

            ConnectorAction(attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn,
                c => c.SetDefaultForColumn("dbo", attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                    attribute.StoredInSchemaDataAttribute.Name, attribute.AttributeValueType, defaultValue));

        }

        /// <summary>
        /// Add a given attribute to the corresponding table in the schema and to the database. 
        /// Throws an exception if the column of a view based attribute cannot be found.
        /// </summary>
        /// <param name="attribute">Attribute to add</param>
        /// <param name="columnExpression">Expression or null</param>
        /// <param name="dataTable">Data table to add the attribute to.</param>
        /// <param name="connector">Connector to create the table in.</param>
        internal void AddAttributeToDb(ObjectAttribute attribute, BaseExpression columnExpression, SchemaDataTable dataTable, SchemaDataConnector connector)
        {
            SchemaDefinitionColumn attributeDefinition;
            // A null expression yields a regular typed column built from the attribute's type,
            // length, scale, precision, nullability, key, timestamp, default and auto-increment
            // settings.
            if (columnExpression == null)
            {
                attributeDefinition = new SchemaDefinitionColumn(attribute.Name, attribute.AttributeValueType,
                     attribute.AttributeLength, attribute.Scale, attribute.Precision,
                     attribute.AllowNull, attribute.PrimaryKey, attribute.IsTimeStamp,
                     attribute.DefaultValue, attribute.AutoIncrement, attribute.AutoIncrementSeed);
            }
            else
            {
                // Only the name and expression are given here, so none of the attribute's type,
                // length, nullability or default settings reach the connector.
                attributeDefinition = new SchemaDefinitionColumn(attribute.Name, columnExpression);
            }

            DbDefinitionColumn dbDefinitionColumn;
            // Attributes of view-based classes are never added to the database: the column must
            // already exist in the table or view named by dataTable, and its info is read back
            // instead. A missing column throws, and no listener is notified on this path.
            if (attribute.BelongsToSchemaObjectClass.ClassType == ObjectClassType.ViewBasedClass)
            {
                dbDefinitionColumn = ConnectorFunction(connector,
                c => c.ParseColumnInfoFromTable("dbo", dataTable.Name, attributeDefinition.ColumnName));
                if (dbDefinitionColumn == null) throw new SPSSchemaBuilderException(typeof(SchemaBuilderDb), "ViewBasedAttributeNotfound", attribute.Name, dataTable.Name);
            }
            else
            {
                // For other classes the column is created and the connector returns the resulting
                // column definition, which feeds the metadata below; listeners hear of it only
                // after the create succeeds.
                dbDefinitionColumn = ConnectorFunction(connector,
                c => c.AddColumnToTable("dbo", dataTable.Name, attributeDefinition));
                _schemaChangeListener.ForEach(l => l.AddAttribute(attribute));
            }

            if (attribute.StoredInSchemaDataAttribute == null) //may happen when a schema object class is inherited from a non schema class
            {
                // The new metadata entry takes its name, data type, length, scale and precision
                // from what the database reported, not from the attribute, and is flagged with the
                // attribute's IsSchemaObject value; an attribute that already has stored metadata
                // is left untouched.
                SchemaDataAttribute.CreateNewDataAttribute(SequentialGuid.NewSqlGuid(),                     
                    dbDefinitionColumn.ColumnName, dbDefinitionColumn.DataType, dbDefinitionColumn.TypeLength,
                    dbDefinitionColumn.Scale, dbDefinitionColumn.Precision,
                    attribute.IsSchemaObject, _schemaManager.WriteContext,
                    dataTable, attribute, _schemaManager);
            }            
        }
        
        /// <summary>
        /// Deletes an attribute from the database
        /// </summary>
        /// <param name="attribute">attribute to remove</param>
        internal void DeleteAttributeFromDb(ObjectAttribute attribute)
        {
            // Virtual attributes are skipped entirely, including listener notification, unlike
            // RenameAttributeInDb, which still notifies for them.
            if (attribute.IsVirtual)
            {
                return;
            }
            // The column is addressed by its stored table and column names. Only the database
            // column is dropped; no metadata entry is removed here.
            SchemaDataConnector connector = attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            ConnectorAction(connector,
                c => c.DropColumn("dbo", attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name, attribute.StoredInSchemaDataAttribute.Name));
            _schemaChangeListener.ForEach(l => l.RemoveAttribute(attribute));
        }

        /// <summary>
        /// Drop a table from the database
        /// </summary>
        /// <param name="objectClass">Class whose table is being dropped</param>
        /// <param name="tableName">Name of the table being dropped</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void DropTable(ObjectClass objectClass, string tableName, SchemaDataConnector dataConnector)
        {
            ConnectorAction(dataConnector,
                c => c.DropTable("dbo", tableName));
            // Only the database table is dropped and listeners are told; no SchemaDataTable entry
            // is removed, and nothing checks that the table belongs to the given class.
            ObjectClass myClass = objectClass;
            _schemaChangeListener.ForEach(l => l.DropTable(myClass, tableName));
        }

        /// <summary>
        /// Creates a database schema
        /// </summary>
        /// <param name="schemaName">Schema name</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void CreateSchema(string schemaName, SchemaDataConnector dataConnector)
        {
            // Here the schema name is the argument rather than "dbo", and no listener is notified.
            ConnectorAction(dataConnector, c => c.CreateSchema(schemaName));
        }

        /// <summary>
        /// Adds a relation between 2 columns in 2 tables
        /// </summary>
        /// <param name="tableNameLeft"></param>
        /// <param name="columnNameLeft"></param>
        /// <param name="tableNameRight"></param>
        /// <param name="columnNameRight"></param>
        /// <param name="relationCascade">Relation cascade type</param>
        /// <param name="relationName">Out, name of the relation</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void AddRelationToTable(string tableNameLeft, string columnNameLeft, string tableNameRight, string columnNameRight,
            Persistence.Connector.RelationCascade relationCascade, out string relationName, 
            SchemaDataConnector dataConnector)
        {
            // The name comes back from the connector, so callers must keep it to drop the relation
            // later; no schema name is passed for relations.
            relationName = ConnectorFunction(dataConnector,
                    c => c.AddRelationToTable(tableNameLeft, columnNameLeft, tableNameRight,
                        columnNameRight, relationCascade));
        }

        /// <summary>
        /// Renames an attribute in the database
        /// </summary>
        /// <param name="attribute">Attribute to be renamed</param>
        /// <param name="newName">New name for the attribute</param>
        internal void RenameAttributeInDb(ObjectAttribute attribute, string newName)
        {
            // A virtual attribute has no column to rename, but listeners are still told so that
            // their view of the name changes as well.
            if (attribute.IsVirtual)
            {
                _schemaChangeListener.ForEach(l => l.RenameAttribute(attribute, newName));
                return;
            }
            SchemaDataConnector connector = attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            // The old name comes from the stored column metadata; the stored metadata itself is
            // not renamed here.
            ConnectorAction(connector,
                c => c.RenameColumn("dbo", attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name, attribute.StoredInSchemaDataAttribute.Name, newName));            
            _schemaChangeListener.ForEach(l => l.RenameAttribute(attribute, newName));
        }

        /// <summary>
        /// Change length of a decimal attribute
        /// </summary>
        /// <param name="attribute">Attriubte to re-size</param>
        /// <param name="newScale">New scale (point place) of the decimal</param>
        /// <param name="newPrecision">New precision (length) of the decimal</param>
        internal void ResizeDecimalAttributeInDb(ObjectAttribute attribute, int newScale, int newPrecision)
        {
            // Non-decimal attributes return silently, with no database call and no notification.
            // Scale comes before precision, e.g. scale 2 and precision 10 allow values such as
            // 12345678.90.
            if (attribute.AttributeValueType != AttributeType.DecimalType)
                return;
            SchemaDataConnector connector = attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            ConnectorAction(connector,
                c => c.ResizeDecimalColumn("dbo", attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                    attribute.StoredInSchemaDataAttribute.Name, newScale, newPrecision));
            
            _schemaChangeListener.ForEach(l => l.ResizeDecimalAttribute(attribute, newScale, newPrecision));
        }

        /// <summary>
        /// Change length of an attribute
        /// </summary>
        /// <param name="attribute">Attribute to re-size.</param>
        /// <param name="newSize">The new size</param>
        internal void ResizeAttributeInDb(ObjectAttribute attribute, int newSize)
        {           
            // Only the two string types can be resized; any other type returns silently. The
            // connector resizes an nvarchar column, so newSize 100 gives nvarchar(100).
            if (attribute.AttributeValueType != AttributeType.StringType && attribute.AttributeValueType != AttributeType.StringTypeShort)
                return;
            SchemaDataConnector connector = attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            ConnectorAction(connector, c => c.ResizeNVarCharColumn("dbo", attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name, attribute.StoredInSchemaDataAttribute.Name, newSize));
            _schemaChangeListener.ForEach(l => l.ResizeAttribute(attribute, newSize));
        }

        /// <summary>
        /// Renames a class in the database
        /// </summary>
        /// <param name="objectClass">Class whose table to rename</param>
        /// <param name="newName">New name for the table</param>
        internal void RenameClassInDb(ObjectClass objectClass, string newName)
        {
            // Only the table returned by FirstTable is renamed, using its connector and its
            // current name.
            ConnectorAction(objectClass.FirstTable.StoredIn,
                c => c.RenameTable("dbo", objectClass.FirstTable.Name, newName));
            _schemaChangeListener.ForEach(l => l.RenameClass(objectClass, newName));
        }

        /// <summary>
        /// Adds a class' table to the database and corresponding entries in the schema
        /// </summary>
        /// <param name="newClass">Class to add</param>
        internal void AddClassToDb(ObjectClass newClass)
        {
            // Picks the connector by schema context, and may create and register a new connector
            // as a side effect.
            SchemaDataConnector connector = GetDataConnectorForNewClass(newClass);

            // Virtual attributes get no column. Each column is named after its attribute, and the
            // loop below relies on that to find the attribute again.
            List<SchemaDefinitionColumn> definedColumns =
                 (from attribute in newClass.AttributeTable
                  where !attribute.IsVirtual
                  select new SchemaDefinitionColumn(attribute.Name, attribute.AttributeValueType,
                     attribute.AttributeLength, attribute.Scale, attribute.Precision,
                     attribute.AllowNull, attribute.PrimaryKey, attribute.IsTimeStamp,
                     attribute.DefaultValue, attribute.AutoIncrement, attribute.AutoIncrementSeed)).ToList();
            // The table takes the class name and schema "dbo".
            DbDefinitionTable dbTableSchema = new DbDefinitionTable(definedColumns,
                                                                    newClass.Name, "dbo");

            // The table is created before any metadata work, so a failing create leaves no new
            // SchemaDataTable or SchemaDataAttribute behind.
            ConnectorAction(connector, c =>
                c.CreateTable(dbTableSchema)
            );
            
            SchemaDataTable table;
            // An existing metadata entry with the same name is reused rather than duplicated;
            // otherwise a new one is registered as a primary table on the chosen connector.
            if (_schemaManager.DataTableTable.Contains(dbTableSchema.DbTableName))
            {
                table = _schemaManager.DataTableTable[dbTableSchema.DbTableName];
            }
            else
            {
                table = SchemaDataTable.CreateNewDataTable(SequentialGuid.NewSqlGuid(), dbTableSchema.DbTableName,
                    SchemaDataTable.TableType.PrimaryTable, newClass.IsSchemaObject,
                    _schemaManager.WriteContext, connector, _schemaManager);
                _schemaManager.DataTableTable.Add(table);
            }

            // DbColumns is read only after CreateTable and is paired by index with DefinedColumns,
            // so both lists must be in the same order. For attributes Id, Note (virtual) and
            // Price, DefinedColumns is [Id, Price], and i = 1 reads Price's definition together
            // with DbColumns[1].
            for (int i =0; i< dbTableSchema.DefinedColumns.Count;i++)
            {
                SchemaDefinitionColumn definition = dbTableSchema.DefinedColumns[i];
                ObjectAttribute attribute = newClass.AttributeTable[definition.ColumnName];
                if (attribute.StoredInSchemaDataAttribute == null) //not very likely
                {
                    // Types and sizes come from the database column rather than from the
                    // definition, and the entry is marked NotInternal, unlike AddAttributeToDb,
                    // which passes the attribute's IsSchemaObject.
                    DbDefinitionColumn dbDefinitionColumn = dbTableSchema.DbColumns[i];
                    SchemaDataAttribute.CreateNewDataAttribute(SequentialGuid.NewSqlGuid(),
                        dbDefinitionColumn.ColumnName, dbDefinitionColumn.DataType, dbDefinitionColumn.TypeLength,
                        dbDefinitionColumn.Scale, dbDefinitionColumn.Precision,
                        InternalType.NotInternal, _schemaManager.WriteContext,
                        table, attribute, _schemaManager);
                }

               
            }
            
            // Listeners are notified once for the whole class, not once per attribute.
            _schemaChangeListener.ForEach(l => l.AddClass(newClass));
        }

        /// <summary>
        /// Extract an existing view / non schema table and
        /// create necessary schema objects
        /// </summary>
        /// <param name="newClass">Class to register</param>
        internal void RegisterClassInDb(ObjectClass newClass)
        {
            // Uses the same connector lookup as AddClassToDb.
            SchemaDataConnector connector = GetDataConnectorForNewClass(newClass);

            // Nothing is created: the existing table or view named after the class is read in
            // schema "dbo", and a null result means it was not found.
            DbDefinitionColumn[] columns = ConnectorFunction(connector,
                c => c.GetTableInformation("dbo", newClass.Name));

            if (columns == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderDb), "BindErrorViewNotFound", newClass.Name);
            }

            SchemaDataTable table;
            if (_schemaManager.DataTableTable.Contains(newClass.Name))
            {
                table = _schemaManager.DataTableTable[newClass.Name];
            }
            else
            {
                // New metadata is registered as a VirtualTable, in contrast to the PrimaryTable
                // used by AddClassToDb.
                table = SchemaDataTable.CreateNewDataTable(SequentialGuid.NewSqlGuid(), newClass.Name,
                    SchemaDataTable.TableType.VirtualTable, newClass.IsSchemaObject,
                    _schemaManager.WriteContext, connector, _schemaManager);
                _schemaManager.DataTableTable.Add(table);
            }

            // Only database columns whose names match an attribute are linked. Extra columns are
            // ignored, attributes with no matching column stay without stored metadata, and no
            // listener is notified.
            foreach (DbDefinitionColumn column in columns)
            {
                if (newClass.AttributeTable.Contains(column.ColumnName))
                {                    
                    ObjectAttribute attribute = newClass.AttributeTable[column.ColumnName];
                    if (attribute.StoredInSchemaDataAttribute == null) //not very likely
                    {
                        SchemaDataAttribute.CreateNewDataAttribute(SequentialGuid.NewSqlGuid(),
                            column.ColumnName, column.DataType, column.TypeLength,
                            column.Scale, column.Precision,
                            InternalType.NotInternal, _schemaManager.WriteContext,
                            table, attribute, _schemaManager);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an index to the database
        /// </summary>
        /// <param name="newIndex">Index to add</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void AddIndexToDb(SchemaDataIndex newIndex, SchemaDataConnector dataConnector)
        {
            // tableName starts as null and is shared by reference across both calls, so the first
            // column seen fixes the table and every key and included column must lie on it; with
            // no columns at all it stays null.
            string tableName = null;
            string indexName = newIndex.Name;

            // Key columns follow the order in which the index's attribute dictionary yields its
            // Values.
            string[] keyColumnNames =
                ColumnNamesForIndex(newIndex, ref tableName, newIndex.ObjectAttributes.Values.ToList());
            // With no included attributes, null is passed to the connector for the included
            // columns.
            string[] includeColumnNames =
                ColumnNamesForIndex(newIndex, ref tableName, newIndex.IncludedObjectAttributes);

            // The connector returns the database name it used. It is stored on the index and
            // persisted through the write context, and DeleteIndexFromDb later drops the index by
            // that name.
            string dbName = ConnectorFunction(dataConnector,
                c => c.AddIndexToTable("dbo", tableName, keyColumnNames, includeColumnNames, newIndex.IndexType, indexName));
            newIndex.DBName = dbName;
            newIndex.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Returns the stored column names in input order, or null for a null or empty list, and
        /// fills or checks tableName through ref.
        /// </summary>
        private static string[] ColumnNamesForIndex(SchemaDataIndex newIndex, ref string tableName, List<ObjectAttribute> columns)
        {
            if (columns != null && columns.Count > 0)
            {
                string[] columnNames = new string[columns.Count];

                for (int i = 0; i < columns.Count; i++)
                {
                    ObjectAttribute column = columns[i];
                    // Only the listed value types may be indexed. Any other type throws, and
                    // because this runs before AddIndexToTable, no index is created.
                    if (column.AttributeValueType != AttributeType.GuidType &&
                        column.AttributeValueType != AttributeType.DateType &&
                        column.AttributeValueType != AttributeType.FloatType &&
                        column.AttributeValueType != AttributeType.IntType &&
                        column.AttributeValueType != AttributeType.LongType &&
                        column.AttributeValueType != AttributeType.StringType &&
                        column.AttributeValueType != AttributeType.StringTypeShort &&
                        column.AttributeValueType != AttributeType.BoolType &&
                        column.AttributeValueType != AttributeType.DecimalType &&
                        column.AttributeValueType != AttributeType.ExpressionGuidType)
                    {
                        throw new SPSDataEngineException(typeof(SchemaBuilderDb), "IndexColumnWrongType",
                                                         column.Name,
                                                         column.AttributeValueType);
                    }

                    // Uses the stored column name, not the attribute name.
                    columnNames[i] = column.StoredInSchemaDataAttribute.Name;
                    if (tableName == null)
                    {
                        tableName = column.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name;
                    }
                    else
                    if (tableName != column.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name)
                    {                        
                        // The exception carries the index's key attributes, even when the mismatch
                        // was found among the included columns.
                        throw new SPSDataEngineException(typeof(SchemaBuilderDb), "AttributesMultipleTables",
                            newIndex.ObjectAttributes);
                    }
                }
                return columnNames;
            }
            return null;
        }

        /// <summary>
        /// Add a relation to the database
        /// </summary>
        /// <param name="newRelation">Relation to add</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void AddRelationToDb(ObjectRelation newRelation, SchemaDataConnector dataConnector)
        {
            // Only DeleteCacade maps to the connector's DeleteCacade; every other value becomes
            // NoCascade. The connector's RelationCascade is a separate type, hence the qualified
            // name.
            Persistence.Connector.RelationCascade relationCascade = Persistence.Connector.RelationCascade.NoCascade;
            if (newRelation.RelationCascade == RelationCascade.DeleteCacade)
            {
                relationCascade = Persistence.Connector.RelationCascade.DeleteCacade;
            }
            // A many-to-many relation needs two constraints, one from each side's ID column to its
            // column in the table holding LeftNMAttribute, which also supplies the table for the
            // right link column. Both names are kept for DeleteRelationFromDb.
            if (newRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                string tableNameNm = newRelation.LeftNMAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name;
                string leftNmAttributeName = newRelation.LeftNMAttribute.StoredInSchemaDataAttribute.Name;
                string rightNmAttributeName = newRelation.RightNMAttribute.StoredInSchemaDataAttribute.Name;

                string leftAttributeName = newRelation.LeftAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.Name;
                string rightAttributeName = newRelation.RightAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.Name;

                string leftTableName = newRelation.LeftAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name;
                string rightTableName = newRelation.RightAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name;
                // The two constraints are created in separate calls; if the second fails, the
                // first already exists and only DBLeftRelationName has been set.
                string relationLeftName = ConnectorFunction(dataConnector,
                    c =>
                      c.AddRelationToTable(leftTableName, leftAttributeName, tableNameNm,
                        leftNmAttributeName, relationCascade));

                newRelation.DBLeftRelationName = relationLeftName;

                string relationRightName = ConnectorFunction(dataConnector,
                    c =>
                      c.AddRelationToTable(rightTableName, rightAttributeName, tableNameNm,
                        rightNmAttributeName, relationCascade));

                newRelation.DBRightRelationName = relationRightName;
            }
            else
            {
                ObjectAttribute rightAttribute;
                ObjectAttribute leftAttribute;
                // The connector's left pair is always taken through IDForVirtualRelation and its
                // right pair from a stored column. A virtual LeftAttribute keeps the left role;
                // otherwise the two swap, so RightAttribute supplies the ID column and
                // LeftAttribute the stored column.
                if (newRelation.LeftAttribute.IsVirtual)
                {
                    rightAttribute = newRelation.RightAttribute;
                    leftAttribute = newRelation.LeftAttribute;
                }
                else
                {
                    rightAttribute = newRelation.LeftAttribute;
                    leftAttribute = newRelation.RightAttribute;
                }
               
                newRelation.DBRelationName = ConnectorFunction(dataConnector, 
                    c => c.AddRelationToTable(leftAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                    leftAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.Name, 
                    rightAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                    rightAttribute.StoredInSchemaDataAttribute.Name, relationCascade));
            }
            
            // Persists the generated relation name or names through the write context.
            newRelation.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Delete a given index from the db
        /// </summary>
        /// <param name="dataIndex">Index to delete</param>
        /// <param name="dataTable">Data table to which the index belongs</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void DeleteIndexFromDb(SchemaDataIndex dataIndex, SchemaDataTable dataTable, SchemaDataConnector dataConnector)
        {
            // Drops by the DBName stored when the index was added, not by the index's Name; no
            // schema name is passed.
            ConnectorAction(dataConnector,
                c => c.DropIndex(dataTable.Name, dataIndex.DBName));
        }

        /// <summary>
        /// Deletes a relation from the database
        /// </summary>
        /// <param name="relation">Relation to delete</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void DeleteRelationFromDb(ObjectRelation relation, SchemaDataConnector dataConnector)
        {
            // The branch follows the relation's current RelationClass and uses names stored by an
            // earlier AddRelationToDb; the two many-to-many constraints are dropped one after the
            // other.
            if (relation.RelationClass == ObjectRelationType.ManyToMany)
            {
                ConnectorAction(dataConnector,
                    c => c.DropRelation(relation.DBLeftRelationName));
                ConnectorAction(dataConnector,
                    c => c.DropRelation(relation.DBRightRelationName));
            }
            else
            {
                ConnectorAction(dataConnector,
                c => c.DropRelation(relation.DBRelationName));
            }
        }

        /// <summary>
        /// Check if table with the given name exist in database
        /// </summary>
        /// <param name="objectClass">ObjectClass from which connector is used</param>
        /// <param name="tableName">Name of the table whose existence we want to determine</param>
        /// <returns>True if it does, false otherwise</returns>
        internal bool TableExistInDb(ObjectClass objectClass, string tableName)
        {
            // The connector is taken from the class's FirstTable, while tableName may name any
            // table in schema "dbo" on it.
            return ConnectorFunction(objectClass.FirstTable.StoredIn, c => c.TableExist("dbo", tableName));
        }

        /// <summary>
        /// Change definition of a relation in the database.
        /// It is done by deleting old relation and creating a new one.
        /// </summary>
        /// <param name="relation">Relation to update</param>
        /// <param name="dataConnector">Connector to use</param>
        internal void UpdateRelationInDb(ObjectRelation relation, SchemaDataConnector dataConnector)
        {
            // Delete must come first, using the stored names, because AddRelationToDb overwrites
            // them with the names of the new constraints.
            DeleteRelationFromDb(relation, dataConnector);
            AddRelationToDb(relation, dataConnector);
        }


        private SchemaDataConnector GetDataConnectorForNewClass(ObjectClass newClass)
        {
            // Lookup order is the class's own schema manager context, then this builder's schema
            // manager context; only when neither has a connector is a new one created and
            // registered.
            string connectorContext = newClass.SchemaManager.SchemaContext;
            SchemaDataConnector connector;
            if (_schemaManager.DataConnectorTable.Contains(connectorContext))
            {
                //if there's a context-specific connector, use it
                connector = _schemaManager.DataConnectorTable[connectorContext];
            }
            else
            {
                if (_schemaManager.DataConnectorTable.Contains(_schemaManager.SchemaContext))
                {
                    //else use workspace context connector
                    connector = _schemaManager.DataConnectorTable[_schemaManager.SchemaContext];
                }
                else
                {
                    //and if there isn't any, create one
                    connector = SchemaDataConnector.CreateNewDataConnector(SequentialGuid.NewSqlGuid(),
                        _schemaManager.DefaultDataConnector.ConnectorType, null,
                        connectorContext,
                        SPSDataEngine.Instance().DatabaseName,
                        InternalType.NotInternal, _schemaManager.WriteContext, _schemaManager);
                    // The new connector's context is the class's context, but its Name is this
                    // builder's schema context; its type comes from the default connector and its
                    // database name from the engine instance.
                    connector.Name = _schemaManager.SchemaContext;
                    _schemaManager.DataConnectorTable.Add(connector);
                }
            }
            return connector;
        }

        /// <summary>
        /// No listener is notified, and the connector receives only the table and column names,
        /// without a schema.
        /// </summary>
        internal void ChangeAllowNullForAttribute(ObjectAttribute objectAttribute, AttributeAllowNull newAllowNullValue)
        {
            ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn,
                c => c.ChangeAllowNullForColumn(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                    objectAttribute.StoredInSchemaDataAttribute.Name, newAllowNullValue));
        }


        /// <summary>
        /// Makes no type or virtual check of its own; listeners are notified after the connector
        /// call returns.
        /// </summary>
        public void ChangeStringAttributeToTextInDb(ObjectAttribute objectAttribute)
        {            
            ConnectorAction(objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn,
                c => c.ChangeStringAttributeToTextInDb("dbo", objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                    objectAttribute.StoredInSchemaDataAttribute.Name));
            _schemaChangeListener.ForEach(l => l.ChangeStringAttributeToTextInDb(objectAttribute));
        }


        public void HideObjectInDb(string objectPrimaryTable, Guid id, SchemaDataConnector dataConnector)
        {
            // Passes the table name as given and the id to the connector; no schema name is added
            // and no listener is told.
            ConnectorAction(dataConnector, c => c.SetHiddenColumn(objectPrimaryTable, id));
        }

        public void SetObsoleteObjectInDb(string objectPrimaryTable, Guid id, SchemaDataConnector dataConnector)
        {
            // Works like HideObjectInDb, but through the connector's SetObsoleteColumn.
            ConnectorAction(dataConnector, c => c.SetObsoleteColumn(objectPrimaryTable, id));
        }

        public void SetFlagObjectInDb(string objectPrimaryTable, Guid id, SchemaObjectFlag flag, SchemaDataConnector dataConnector)
        {
            // Dispatches to the same connector calls as HideObjectInDb and SetObsoleteObjectInDb;
            // any other flag value throws ArgumentOutOfRangeException without touching the
            // database.
            switch (flag)
            {
                case SchemaObjectFlag.Hidden:
                    ConnectorAction(dataConnector, c => c.SetHiddenColumn(objectPrimaryTable, id));
                    break;
                case SchemaObjectFlag.Obsolete:
                    ConnectorAction(dataConnector, c => c.SetObsoleteColumn(objectPrimaryTable, id));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flag), flag, null);
            }
        }
    }
}
