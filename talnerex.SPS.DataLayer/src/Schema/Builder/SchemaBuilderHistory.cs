/*
 * Keeps history tables, their triggers and two transaction stored procedures in step with the
 * object-class schema, so changes to data rows can be recorded per transaction. Static entry
 * points open a builder inside a given SPSTransaction to install history across all classes, to
 * remove it again, or to register the connector that points at the history database. The instance
 * methods repeat single schema operations (adding, renaming, resizing or dropping attributes and
 * classes) on the matching history table. They also record each class whose column set changed and
 * leave the trigger rebuild to UpdateTriggerForChangedClasses. Most table operations pick their
 * target through UseNewSchema: either a History schema in the default database, or the dbo schema
 * of a separate history database, and MigrateToNewSchema moves data from the second layout to the
 * first. History counts as enabled only while a history connector is registered, and
 * ChangeInhibitor suspends the DDL-repeating methods for a scope.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;
using SequentialGuid;

#endregion

namespace talnerex.SPS.DataLayer.Schema.Builder
{             
    /// <summary>
    /// Extends the schema builder base, so history DDL goes through the same connector helpers
    /// (_schemaBuilderDB, _commandBuilder) and the same transaction the base was built with.
    /// </summary>
    internal class SchemaBuilderHistory : SchemaBuilderSchemaClass, ISchemaBuilderDbCoreChange
    {
        #region fields

        /// <summary>
        /// Schema name for history tables in the default database when UseNewSchema holds.
        /// MigrateToNewSchema writes the same name literally into its SQL, so the two must change
        /// together.
        /// </summary>
        public const string HistoryDbSchema = "History";
        internal static readonly string DefaultTransactionTypeDescription = @"Default";

        /// <summary>
        /// The default GUID for unknown transactions 
        /// </summary>
        public static readonly Guid UnknownTransactionID = new Guid(@"{fa4b7d06-6809-42ba-b11e-a6dbb333ce10}");
        /// <summary>
        /// The default GUID for default transactions
        /// </summary>
        public static readonly Guid DefaultTransactionTypeID = new Guid(@"{0002ec8f-fdb7-4959-a9a5-f1b0217f80cc}");

        /// <summary>
        /// The GUID for the disabled Transaction (Disabled history)
        /// </summary>
        public static readonly Guid DisabledTransactionTypeID = new Guid(@"{43becd5a-2c35-4b34-a8ae-1fd6eb006eef}");               

        /// <summary>
        /// Name of the Stored Procedure to create history transactions
        /// </summary>
        internal static readonly string SetTransactionContextProcedure = "usp_SetTransactionContext";

        /// <summary>
        /// Name of the proceore for closing the open history transaction from the current connection
        /// </summary>
        internal static readonly string CloseTransactionContextProcedure = "usp_CloseTransactionContext";

        /// <summary>
        /// Classes whose history columns were added, removed or renamed, or whose table was
        /// renamed. AddChangedClasses keeps it free of duplicates, and
        /// UpdateTriggerForChangedClasses reads it without clearing it.
        /// </summary>
        private readonly ArrayList _historyChangedClasses;

        /// <summary>
        /// Starts false for each builder instance. The methods that change history table structure
        /// set it, and UpdateHistoryVersion reads it.
        /// </summary>
        private bool _schemaHasChanged;

        /// <summary>
        /// Creates and deletes the history triggers. Each constructor binds it to the builder it
        /// should work against.
        /// </summary>
        private readonly SchemaBuilderDbRules _schemaBuilderDbRules;

        #endregion

        #region Initialization

        /// <summary>
        /// Installs history for the whole schema in one pass. It fails fast if the history database
        /// is missing, marks the session as disabled-history and recreates the transaction
        /// procedures. It then makes sure each eligible class has a history table and trigger
        /// before saving. progressCallback may be null; when given, it is called with 100 at
        /// intervals, never with a running percentage.
        /// </summary>
        internal static void InitializeHistory(SchemaManager schemaManager, string historyDatabaseName, SPSTransaction spsTransaction, Action<int> progressCallback)
        {
            using (var schemaBuilderHistory = new SchemaBuilderHistory(schemaManager, spsTransaction))
            {
                // Checked by database name through the default connector. A missing database
                // aborts before any context change or DDL happens.
                if (!schemaBuilderHistory._schemaBuilderDB.ConnectorFunction(schemaManager.DefaultDataConnector, c => c.DataBaseExist(historyDatabaseName)))
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderHistory), @"DatabaseNotExist", historyDatabaseName);
                }

                // CONTEXT_INFO is written before the procedures and tables are created, so the
                // statements that follow on this session carry DisabledTransactionTypeID in the
                // transaction slot instead of a real transaction ID.
                schemaBuilderHistory.SetDisabledContext();
                // Which procedure pair gets installed depends on IsHistoryEnable at this moment,
                // that is, on whether a history connector is already registered in the schema
                // manager.
                schemaBuilderHistory.CreateTransactionProcedures();

                // Progress step, computed as integer division of the class count by 100. Example:
                // 250 classes give 2, so the test below fires at the 4th processed class and then
                // at every 3rd. Under 100 classes the step is 0 and it fires on every processed
                // class after the first. Classes that go to the two DisableHistory branches are
                // not counted.
                int increment = schemaManager.CountClass / 100;
                int incrementCount = 0;

                foreach (var schemaManagerClass in schemaManager.Classes)
                {
                    // if the class is a language class of the main class, history has to be disabled
                    if (schemaManagerClass.ClassType == ObjectClassType.LanguageClass && schemaManagerClass.OwnerOfLanguageClass.DisableHistory)
                    {
                        // The language class takes over its owner's disabled flag, and UpdateSelf
                        // stores it through the write context. No history table is checked or
                        // created for it.
                        schemaManagerClass.DisableHistory = true;
                        schemaManagerClass.UpdateSelf(schemaManager.WriteContext);
                    }
                    // classes with RelationAutoIDGenerator cause a bug if the history was not disabled on the class
                    else if (schemaManagerClass.ClassType == ObjectClassType.BasicSchemaRelationHelperClass 
                        && !schemaManagerClass.AttributeTable.Any(a =>
                        {
                            // Attributes without an other side are ignored. A single other side
                            // that keeps history is enough to keep history on the helper class.
                            var relationOtherSide = a.RelationOtherSide;
                            return relationOtherSide != null && !relationOtherSide.DisableHistory;
                        }))
                    {
                        // Reached when no attribute of the relation helper class points to a
                        // history-enabled other side, which includes a class with no relation
                        // attributes at all. The class is then excluded from history instead of
                        // getting a table.
                        schemaManagerClass.DisableHistory = true;
                        schemaManagerClass.UpdateSelf(schemaManager.WriteContext);
                    }
                    else
                    {
                        // Creates the table and trigger only when the history table is absent. An
                        // existing table is left as it is, even if its columns no longer match the
                        // class.
                        schemaBuilderHistory.CheckHistoryTableForClass(schemaManagerClass);                        
                        if (progressCallback != null)
                        {                            
                            if (incrementCount > increment)
                            {
                                progressCallback(100);
                                incrementCount = 0;
                            }
                            incrementCount++;
                        }
                    }
                }
                // Called once after the loop, so the DisableHistory updates above are saved
                // together. An exception inside the loop skips it.
                schemaBuilderHistory.SaveChanges();
            }
            // Reached only after the builder was disposed without an exception, so the transaction
            // is flagged consistent only when every step succeeded.
            spsTransaction.Consistent = true;
        }

        /// <summary>
        /// Does nothing when no history connector is registered. Order matters: the tables are
        /// dropped while the connector still exists, because DropTable returns early once
        /// IsHistoryEnable is false.
        /// </summary>
        internal static void RemoveHistory(SchemaManager schemaManager, SPSTransaction myTransaction)
        {           
            var historyConnector = schemaManager.GetHistoryConnector();
            if (historyConnector != null)
            {

                using (var schemaBuilderHistory = new SchemaBuilderHistory(schemaManager, myTransaction))
                {
                    // The history-writing procedures are dropped first. Their plain replacements
                    // are created only at the end, after the connector has been unregistered.
                    schemaBuilderHistory.DropTransactionProcedures();
                    schemaBuilderHistory.SetDisabledContext();
                    
                    foreach (var schemaManagerClass in schemaManager.Classes)
                    {
                        // Triggers are removed before their tables for every class, including
                        // classes with history disabled. DropTable skips tables that do not exist.
                        schemaBuilderHistory.RemoveHistoryTrigger(schemaManagerClass);                        
                        schemaBuilderHistory.DropTable(schemaManagerClass, schemaManagerClass.Name);
                    }

                    // Unregistered in two places: in the in-memory connector table, and in storage
                    // through DeleteSelf with the write context.
                    schemaManager.DataConnectorTable.Remove(historyConnector.Name);
                    historyConnector.DeleteSelf(schemaManager.WriteContext);
                    // The plain procedures keep the same names and parameters, so callers of
                    // usp_SetTransactionContext and usp_CloseTransactionContext keep working; the
                    // procedures now only set and clear CONTEXT_INFO.
                    schemaBuilderHistory.CreateTransactionContextProcedure();
                    schemaBuilderHistory.CreateTransactionCloseProcedure();

                    schemaBuilderHistory.SaveChanges();
                }
            }            
        }

        /// <summary>
        /// Static wrapper that runs the instance method in a short-lived builder bound to the given
        /// transaction.
        /// </summary>
        internal static void CreateHistoryDataConnector(SchemaManager schemaManager, string historyDatabaseName, SPSTransaction myTransaction)
        {
            using (var schemaBuilderHistory = new SchemaBuilderHistory(schemaManager, myTransaction))
            {
                schemaBuilderHistory.CreateHistoryDataConnector(historyDatabaseName);
            }
        }

        /// <summary>
        /// Registers the history connector, or points an existing one at a new database. Nothing is
        /// written when the connector already points at historyDatabaseName. Both branches that
        /// change something end in one SaveChanges(false).
        /// </summary>
        internal void CreateHistoryDataConnector(string historyDatabaseName)
        {
            var connector = _schemaManager.GetHistoryConnector();
            // das datenlager muss geändert werden
            if (connector == null || connector.DatabaseName != historyDatabaseName)
            {
                if (connector != null)
                {
                    connector.DatabaseName = historyDatabaseName;
                    connector.UpdateSelf(_schemaManager.WriteContext);
                }
                else
                {
                    // A new connector copies the connector type and connection string from the
                    // engine's default connector, so it differs from it only in the database name
                    // passed here.
                    var defaultConnector = SPSDataEngine.Instance().GetDefaultConnector();
                    connector = SchemaDataConnector.CreateNewDataConnector(
                        SequentialGuid.NewSqlGuid(),
                        defaultConnector.ConnectorType,
                        defaultConnector.ConnectString,
                        @"HistoryConnector",
                        historyDatabaseName,
                        InternalType.Internal,
                        _schemaManager.WriteContext,
                        _schemaManager);

                    _schemaManager.DataConnectorTable.Add(connector);
                }
                SaveChanges(false);
            }            
        }

        /// <summary>
        /// Sets itself as the base's history builder and starts with an empty change list. The
        /// rules helper is bound to this instance.
        /// </summary>
        internal SchemaBuilderHistory(SchemaManager schemaManager, SPSTransaction spsTransaction)
            : base(schemaManager, spsTransaction, null)
        {
            _historyChangedClasses = new ArrayList();

            _schemaBuilderHistory = this;
            _schemaHasChanged = false;            
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }

        /// <summary>
        /// Builds on an existing builder. Unlike the other constructor, the rules helper is bound
        /// to that builder instead of to this instance.
        /// </summary>
        internal SchemaBuilderHistory(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
            _historyChangedClasses = new ArrayList();

            _schemaBuilderHistory = this;
            _schemaHasChanged = false;
            _schemaBuilderDbRules = new SchemaBuilderDbRules(schemaBuilderSchemaClass);
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Schema part of every history table name: HistoryDbSchema under UseNewSchema, otherwise
        /// dbo inside the separate history database.
        /// </summary>
        private string ProcessingHistoryDbSchema
        {
            get { return UseNewSchema ? HistoryDbSchema : "dbo"; }
        }

        /// <summary>
        /// this ist for the schema migration... because of that it is temporary... i dont want to write it down that often
        /// </summary>
        private bool UseNewSchema
        {
            // True when ForceInternalSchema is set, or for main version 1 with a minor version
            // above 62, or for any main version above 1. Examples: 1.62 gives false (old layout);
            // 1.63 and 2.0 give true; 0.x gives false unless forced.
            get {
                return !(!ForceInternalSchema && (_schemaManager.VersionMinor <= 62 || _schemaManager.VersionMain != 1)) 
                    || _schemaManager.VersionMain > 1; 
            }
        }

        /// <summary>
        /// Connector that history-table DDL runs through. It pairs with ProcessingHistoryDbSchema:
        /// new-layout tables live in the default database, old-layout ones in the history database.
        /// </summary>
        private SchemaDataConnector ProcessingConnector
        {
            get { return UseNewSchema ? _schemaManager.DefaultDataConnector : HistoryConnector; }
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Rebuilds the trigger of each recorded class. Classes that have since got DisableHistory
        /// or become obsolete are skipped inside CreateHistoryTriggerForClass. The list is not
        /// cleared, so a second call rebuilds the same triggers again.
        /// </summary>
        internal void UpdateTriggerForChangedClasses()
        {
            foreach (ObjectClass changedClass in _historyChangedClasses)
            {
                CreateHistoryTriggerForClass(changedClass);
            }
        }        

        /// <summary>
        /// Returns without action while history is disabled. A null result from GetTableInformation
        /// is taken to mean the history table is missing.
        /// </summary>
        internal void CheckHistoryTableForClass(ObjectClass objectClass)
        {

            if (!IsHistoryEnable)
                return;

            DbDefinitionColumn[] dbDefinitionTable =
                _schemaBuilderDB.ConnectorFunction(ProcessingConnector, c => c.GetTableInformation(ProcessingHistoryDbSchema, objectClass.Name));

            if (dbDefinitionTable == null)
            {
                AddClass(objectClass);
            }
        }

        /// <summary>
        /// Adds the value column and its Mirror-SetNull bit column to the class's history table.
        /// The value column is always nullable, whatever the attribute allows. Example: attribute
        /// Price gives columns Price and Mirror-SetNullPrice. The trigger is not rebuilt here; the
        /// class is only recorded for UpdateTriggerForChangedClasses.
        /// </summary>
        public void AddAttribute(ObjectAttribute objectAttribute)
        {
            if (!IsHistoryEnable || objectAttribute.BelongsToSchemaObjectClass.DisableHistory || !objectAttribute.IsHistoryAttribute ||
                InhibitSchemaChanges)
                return;

            string tableName = objectAttribute.BelongsToSchemaObjectClass.Name;


            SchemaDefinitionColumn baseColumnDefinition = new SchemaDefinitionColumn(objectAttribute.Name,
                                                                                     objectAttribute.AttributeValueType,
                                                                                     objectAttribute.AttributeLength,
                                                                                     objectAttribute.Scale,
                                                                                     objectAttribute.Precision,
                                                                                     AttributeAllowNull.AllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     objectAttribute.IsTimeStamp,
                                                                                     null
                );
                                                                 
            _schemaBuilderDB.ConnectorFunction(ProcessingConnector, c => c.AddColumnToTable(ProcessingHistoryDbSchema, tableName, baseColumnDefinition));



            SchemaDefinitionColumn baseColumnDefinitionMirror = new SchemaDefinitionColumn("Mirror-SetNull" + objectAttribute.Name,
                                                                 AttributeType.BitType,
                                                                 0,
                                                                 0,
                                                                 0,
                                                                 AttributeAllowNull.NotAllowNull,
                                                                 AttributePrimaryKey.NotPrimaryKey,
                                                                 AttributeTimeStamp.NotTimeStamp,
                                                                 0);

            _schemaBuilderDB.ConnectorFunction(ProcessingConnector, c => c.AddColumnToTable(ProcessingHistoryDbSchema, tableName, baseColumnDefinitionMirror));



            AddChangedClasses(objectAttribute.BelongsToSchemaObjectClass);

            _schemaHasChanged = true;
        }

        /// <summary>
        /// This method has to be called before performing the actual DDL actions on the attribute
        /// </summary>
        /// <param name="objectAttribute"></param> 
        public void RemoveAttribute(ObjectAttribute objectAttribute)
        {
            // Virtual attributes are skipped. Unlike AddAttribute, this method does not test
            // DisableHistory or IsHistoryAttribute; the presence of the Mirror-SetNull column
            // alone decides whether there is anything to drop.
            if (!IsHistoryEnable || objectAttribute.IsVirtual || InhibitSchemaChanges)
                return;

            // The mirror column is looked up in the class-named table. The drops below name the
            // stored data attribute's table, and drop the value column before its mirror column.
            if (!_schemaBuilderDB.ConnectorFunction(ProcessingConnector, c => c.TableHasAttribute(ProcessingHistoryDbSchema, objectAttribute.BelongsToSchemaObjectClass.Name, "Mirror-SetNull" + objectAttribute.Name)))
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, c => c.DropColumn(ProcessingHistoryDbSchema, objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name, objectAttribute.StoredInSchemaDataAttribute.Name));
            _schemaBuilderDB.ConnectorAction(ProcessingConnector, c => c.DropColumn(ProcessingHistoryDbSchema, objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name, "Mirror-SetNull" + objectAttribute.Name));

            AddChangedClasses(objectAttribute.BelongsToSchemaObjectClass);
            _schemaHasChanged = true;
        }

        /// <summary>
        /// Collects the column lists for the trigger and hands them to the rules helper, together
        /// with the history schema and connector. It returns early for disabled history, obsolete
        /// classes, and classes the schema manager no longer contains.
        /// </summary>
        internal void CreateHistoryTriggerForClass(ObjectClass objectClass)
        {

            if (!IsHistoryEnable || objectClass.DisableHistory || objectClass.Obsolete ||
                !_schemaManager.ContainsClass(objectClass.ID))
                return;

            var historyAttributesStatefull = new List<string>();
            var historyAttributesStateless = new List<string>();
            var mirrorAttributes = new List<string>();
            var historyDisabled = false;

            foreach (var objectAttribute in objectClass.AttributeTable)
            {
                if (objectAttribute.Obsolete)
                    continue;

                // Mandatory history attributes go to the stateless list and, except
                // Expression-ObjectID, to the mirror list. The continue also keeps them out of the
                // disabled-history test below.
                if (objectAttribute.IsMandatoryHistoryAttribute)
                {
                    historyAttributesStateless.Add(objectAttribute.Name);
                    // ObjectID should never be restored, because causes bugs that can not be caught for the most part.
                    if (objectAttribute.Name != "Expression-ObjectID")
                    {
                        mirrorAttributes.Add(objectAttribute.Name);                        
                    }
                    continue;
                }

                if (objectAttribute.IsHistoryAttribute)
                {
                    historyAttributesStatefull.Add(objectAttribute.Name);
                    mirrorAttributes.Add(objectAttribute.Name);
                }
                // One non-obsolete, non-mandatory attribute with disabled history is enough to
                // keep the mirror list.
                historyDisabled = historyDisabled || objectAttribute.IsDisabledHistoryAttribute;
            }

            // Example: Expression-ObjectID (mandatory), Name (history attribute) and Note
            // (disabled history) give stateless [Expression-ObjectID], stateful [Name] and mirror
            // [Name]. Without Note, the mirror list is emptied here.
            if(!historyDisabled)
                mirrorAttributes.Clear();

            _schemaBuilderDbRules.AddHistoryTriggerToDb(ProcessingHistoryDbSchema, objectClass.Name, objectClass, historyAttributesStatefull,
                                                      historyAttributesStateless, mirrorAttributes, ProcessingConnector);
        }

        internal void DisableHistoryForAttribute(ObjectAttribute objectAttribute)
        {
            // Mandatory history attributes keep their columns, and attributes that are not history
            // attributes have no columns to drop.
            if (objectAttribute.IsMandatoryHistoryAttribute || !objectAttribute.IsHistoryAttribute)
                return;

            RemoveAttribute(objectAttribute);
        }

        /// <summary>
        /// AddAttribute requires IsHistoryAttribute itself, so the attribute must already be
        /// flagged as a history attribute when this is called.
        /// </summary>
        internal void EnableHistoryForAttribute(ObjectAttribute objectAttribute)
        {
            AddAttribute(objectAttribute);
        }

        /// <summary>
        /// Returns silently when the table is absent, so callers can drop every class's table
        /// without checking first. The class is not recorded for a trigger rebuild.
        /// </summary>
        public void DropTable(ObjectClass objectClass, string tableName)
        {
            if (!IsHistoryEnable || InhibitSchemaChanges)
                return;

            if (!_schemaBuilderDB.ConnectorFunction(ProcessingConnector, c => c.TableExist(ProcessingHistoryDbSchema, tableName)))
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, c => c.DropTable(ProcessingHistoryDbSchema, tableName));

            _schemaHasChanged = true;
        }

        /// <summary>
        /// Removes the class's trigger and table. It does the same for the language class when that
        /// class is found and at least one language-dependent attribute of the main class still
        /// keeps history. The language class's table is named by MainTableName, not by the class
        /// name.
        /// </summary>
        internal void DisableHistoryForClass(ObjectClass objectClass)
        {
            RemoveHistoryTrigger(objectClass);
            DropTable(objectClass, objectClass.Name);

            ObjectClass languageClass;

            if (objectClass.AttributeTable.Any(a => a.LanguageDependent == LanguageDependent.Supported && !a.DisableHistory) &&
                _schemaManager.ObjectClasses.TryGetValue(objectClass.LanguageClassID, out languageClass))
            {
                RemoveHistoryTrigger(languageClass);
                DropTable(languageClass, languageClass.MainTableName); 
            }                     
        }

        /// <summary>
        /// Renames the value column and its Mirror-SetNull partner in the class-named table,
        /// keeping the pair aligned. Example: renaming Price to Cost also turns Mirror-SetNullPrice
        /// into Mirror-SetNullCost. The class is recorded so its trigger picks up the new names.
        /// </summary>
        public void RenameAttribute(ObjectAttribute objectAttribute, string newName)
        {
            if (!IsHistoryEnable || objectAttribute.BelongsToSchemaObjectClass.DisableHistory || !objectAttribute.IsHistoryAttribute ||
                InhibitSchemaChanges)
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, 
                                                  c => c.RenameColumn(ProcessingHistoryDbSchema, objectAttribute.BelongsToSchemaObjectClass.Name,
                                                                              objectAttribute.Name, newName));

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, 
                                                  c => c.RenameColumn(ProcessingHistoryDbSchema, objectAttribute.BelongsToSchemaObjectClass.Name,
                                                                              "Mirror-SetNull" + objectAttribute.Name, "Mirror-SetNull" + newName));

            AddChangedClasses(objectAttribute.BelongsToSchemaObjectClass);

            _schemaHasChanged = true;
        }

        /// <summary>
        /// Changes scale and precision of the history copy of a decimal column. The column set
        /// stays the same, so no trigger rebuild is recorded.
        /// </summary>
        public void ResizeDecimalAttribute(ObjectAttribute attribute, int newScale, int newPrecision)
        {
            if (!IsHistoryEnable || attribute.BelongsToSchemaObjectClass.DisableHistory || !attribute.IsHistoryAttribute
                || InhibitSchemaChanges)
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector,
                c => c.ResizeDecimalColumn(ProcessingHistoryDbSchema, attribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                                                                              attribute.StoredInSchemaDataAttribute.Name, newScale, newPrecision));            

            _schemaHasChanged = true;
        }

        /// <summary>
        /// Resizes the history copy of an NVARCHAR column, found by the stored attribute name in
        /// the class-named table. No trigger rebuild is recorded.
        /// </summary>
        public void ResizeAttribute(ObjectAttribute attribute, int newSize)
        {

            if (!IsHistoryEnable || attribute.BelongsToSchemaObjectClass.DisableHistory || !attribute.IsHistoryAttribute ||
                InhibitSchemaChanges)
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, 
                                                  c => c.ResizeNVarCharColumn(ProcessingHistoryDbSchema, attribute.BelongsToSchemaObjectClass.Name,
                                                                              attribute.StoredInSchemaDataAttribute.Name, newSize));

            _schemaHasChanged = true;
        }

        /// <summary>
        /// Converts the history copy of a string column to text, addressed through the stored data
        /// table name and the stored attribute name.
        /// </summary>
        public void ChangeStringAttributeToTextInDb(ObjectAttribute objectAttribute)
        {
            if (!IsHistoryEnable || objectAttribute.BelongsToSchemaObjectClass.DisableHistory ||
                !objectAttribute.IsHistoryAttribute || InhibitSchemaChanges)
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, c => c.ChangeStringAttributeToTextInDb(ProcessingHistoryDbSchema, objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                                                                              objectAttribute.StoredInSchemaDataAttribute.Name));

            _schemaHasChanged = true;
        }

        /// <summary>
        /// Renames the history table from the class's FirstTable name to newName, and records the
        /// class for a trigger rebuild.
        /// </summary>
        public void RenameClass(ObjectClass objectClass, string newName)
        {
            if (!IsHistoryEnable || objectClass.DisableHistory || InhibitSchemaChanges)
                return;

            _schemaBuilderDB.ConnectorAction(ProcessingConnector,
                                              c => c.RenameTable(ProcessingHistoryDbSchema, objectClass.FirstTable.Name, newName));

            AddChangedClasses(objectClass);

            _schemaHasChanged = true;
        }

        /// <summary>
        /// Creates the full history table and its trigger at once, unlike the attribute methods,
        /// which leave the trigger for later. InhibitSchemaChanges is not checked here.
        /// </summary>
        public void AddClass(ObjectClass objectClass)
        {
            if (!IsHistoryEnable || objectClass.DisableHistory)
                return;

            List<SchemaDefinitionColumn> columnDefinition = SchemaDefinitionColumns(objectClass);

            var dbTableSchema = new DbDefinitionTable(columnDefinition, objectClass.Name, ProcessingHistoryDbSchema);

            _schemaBuilderDB.ConnectorAction(ProcessingConnector, c => c.CreateTable(dbTableSchema));
            CreateHistoryTriggerForClass(objectClass);
            _schemaHasChanged = true;
        }

        /// <summary>
        /// Builds two columns for each history attribute, in attribute order, then six fixed
        /// Mirror- columns; obsolete attributes are included here, unlike in the trigger lists.
        /// Example: history attribute A and non-history attribute B give A, Mirror-SetNullA,
        /// Mirror-ID, Mirror-TransactionID, Mirror-Created, Mirror-Updated, Mirror-Deleted,
        /// Mirror-OldRelations.
        /// </summary>
        private static List<SchemaDefinitionColumn> SchemaDefinitionColumns(ObjectClass objectClass)
        {
            List<SchemaDefinitionColumn> columnDefinition = new List<SchemaDefinitionColumn>();

            foreach (ObjectAttribute objectAttribute in objectClass.AttributeTable)
            {
                if (!objectAttribute.IsHistoryAttribute)
                {
                    continue;
                }

                SchemaDefinitionColumn baseColumnDefinition = new SchemaDefinitionColumn(objectAttribute.Name,
                                                                                         objectAttribute.AttributeValueType,
                                                                                         objectAttribute.AttributeLength,
                                                                                         objectAttribute.Scale,
                                                                                         objectAttribute.Precision,
                                                                                         AttributeAllowNull.AllowNull,
                                                                                         AttributePrimaryKey.NotPrimaryKey,
                                                                                         objectAttribute.IsTimeStamp,
                                                                                         null

                                                                     );

                SchemaDefinitionColumn mirrorColumnSetNull = new SchemaDefinitionColumn("Mirror-SetNull" + objectAttribute.Name,
                                                                                     AttributeType.BitType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     0);

                columnDefinition.Add(baseColumnDefinition);
                columnDefinition.Add(mirrorColumnSetNull);
            }

            // The only primary-key column. MigrateToNewSchema leaves it out when copying rows
            // between tables.
            SchemaDefinitionColumn mirrorcolumnMirrorID = new SchemaDefinitionColumn("Mirror-ID",
                                                                                     AttributeType.LongType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.PrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     null
                                                                                     
                                                                                    );

            SchemaDefinitionColumn mirrorcolumnMirrorTransactionID = new SchemaDefinitionColumn("Mirror-TransactionID",
                                                                                     AttributeType.GuidType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     null
                                                                                     
                                                                                     );

            SchemaDefinitionColumn mirrorcolumnMirrorCreated = new SchemaDefinitionColumn("Mirror-Created",
                                                                                     AttributeType.BitType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     null
                                                                                     

                                                                                    );

            SchemaDefinitionColumn mirrorcolumnMirrorUpdated = new SchemaDefinitionColumn("Mirror-Updated",
                                                                                     AttributeType.BitType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     null
                                                                                     
                                                                                    );

            SchemaDefinitionColumn mirrorcolumnMirrorDeleted = new SchemaDefinitionColumn("Mirror-Deleted",
                                                                                     AttributeType.BitType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     null
                                                                                     
                                                                                    );

            SchemaDefinitionColumn mirrorcolumnMirrorOldRelations = new SchemaDefinitionColumn("Mirror-OldRelations",
                                                                                     AttributeType.BitType,
                                                                                     0,
                                                                                     0,
                                                                                     0,
                                                                                     AttributeAllowNull.NotAllowNull,
                                                                                     AttributePrimaryKey.NotPrimaryKey,
                                                                                     AttributeTimeStamp.NotTimeStamp,
                                                                                     null
                                                                                     
                                                                                );

            columnDefinition.Add(mirrorcolumnMirrorID);
            columnDefinition.Add(mirrorcolumnMirrorTransactionID);
            columnDefinition.Add(mirrorcolumnMirrorCreated);
            columnDefinition.Add(mirrorcolumnMirrorUpdated);
            columnDefinition.Add(mirrorcolumnMirrorDeleted);
            columnDefinition.Add(mirrorcolumnMirrorOldRelations);
            return columnDefinition;
        }

        /// <summary>
        /// ArrayList.Contains compares with Equals, so a class is recorded once however many
        /// changes touch it.
        /// </summary>
        private void AddChangedClasses(ObjectClass objectClass)
        {
            if (!_historyChangedClasses.Contains(objectClass))
            {
                _historyChangedClasses.Add(objectClass);
            }
        }

        
        internal void UpdateHistoryVersion()
        {
            if (!_schemaHasChanged || !IsHistoryEnable)
                return;
        }


        /// <summary>
        /// Each drop is guarded by an existence test, so this also succeeds when the procedures are
        /// absent.
        /// </summary>
        private void DropTransactionProcedures()
        {
            DropTransactionContextProcedure();
            DropTransactionCloseProcedure();
        }

        /// <summary>
        /// Drops first, because CREATE PROCEDURE fails on a name that already exists. The plain
        /// pair is installed when history is disabled, the history-writing pair otherwise. Both
        /// pairs share names and parameter lists.
        /// </summary>
        internal void CreateTransactionProcedures()
        {
            DropTransactionProcedures();

            if (!IsHistoryEnable)
            {
                CreateTransactionContextProcedure();
                CreateTransactionCloseProcedure();
            }
            else
            {
                CreateTransactionHistoryContextProcedure();
                CreateTransactionHistoryCloseProcedure();
            }            
        }

        /// <summary>
        /// Delegates to the rules helper without checking IsHistoryEnable, so RemoveHistory can
        /// call it for every class.
        /// </summary>
        public void RemoveHistoryTrigger(ObjectClass objectClass)
        {
            _schemaBuilderDbRules.DeleteHistoryTriggerFromDb(objectClass);
        }

        /// <summary>
        /// Writes two 36-character GUID strings into CONTEXT_INFO. DisabledTransactionTypeID goes
        /// where the context procedures put the transaction ID, followed by the placeholder GUID
        /// those procedures use for a missing user class. CONTEXT_INFO belongs to the session the
        /// command runs on.
        /// </summary>
        private void SetDisabledContext()
        {
            var dataConnector = _schemaManager.DefaultDataConnector;
            _commandBuilder.ExecuteNonQuery(dataConnector,
                                            @"
	DECLARE @context_bin VARBINARY(128)

	SET @context_bin = CAST('" + DisabledTransactionTypeID.ToString() + @"00000000-0000-0000-0000-000000000000' AS VARBINARY(128))

	SET CONTEXT_INFO @context_bin");
        }

        /// <summary>
        /// Tests for the procedure in dbo.sysobjects before dropping it, so the drop never fails on
        /// a missing procedure.
        /// </summary>
        private void DropTransactionContextProcedure()
        {
            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector,
                                           string.Format(@"
if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[{0}]') and OBJECTPROPERTY(id, N'IsProcedure') = 1)
	drop procedure [dbo].[{0}]", SetTransactionContextProcedure));
        }

        private void CreateTransactionContextProcedure()
        {
            string command = string.Format(@"
CREATE PROCEDURE dbo.[{0}]
@TransactionID uniqueidentifier,
@TransactionTypeID uniqueidentifier,
@TransactionTypeDescription nvarchar(255),
@UserName nvarchar(50),
@UserID uniqueidentifier,
@UserClassID uniqueidentifier = NULL,
@CoRuContextID uniqueidentifier = NULL
 AS
BEGIN
	IF (@TransactionID IS NULL)
	BEGIN
		RAISERROR('@TransactionID must not be null!', 18,1)
		RETURN
	END
	DECLARE @context_bin VARBINARY(128)

	SET @context_bin = CAST(CAST(@TransactionID AS VARCHAR(36))
+ CAST(ISNULL(@UserClassID,'00000000-0000-0000-0000-000000000000') AS VARCHAR(36))
+ CAST(ISNULL(@CoRuContextID,'00000000-0000-0000-0000-000000000000') AS VARCHAR(36)) AS VARBINARY(128))

	SET CONTEXT_INFO @context_bin
END
", SetTransactionContextProcedure);
             
            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector, command);
        }

        /// <summary>
        /// History variant. {0} is the history schema, {1} the procedure name, and {2} an optional
        /// database prefix: empty under the new layout, otherwise for example [HistDb]., so that
        /// {2}[{0}].[TransactionCurrent] becomes [HistDb].[dbo].[TransactionCurrent].
        /// </summary>
        private void CreateTransactionHistoryContextProcedure()
        {
            var historySchema = UseNewSchema ? "" : "[" + EscapeSqlIdentifier(HistoryConnector.DatabaseName) + "].";
            // First it returns quietly when TransactionCurrent is missing. A transaction ID that
            // already has a row (read under UPDLOCK) only sets the context. Otherwise the user
            // name and type ID are required, and the type resolves to the known ID, then to an
            // existing row with the same description, then to a newly inserted type. Last, an open
            // row (ConsolidationState 0, UTC time, APP_NAME()) is inserted and the context set.
            string command = string.Format(@"
CREATE PROCEDURE dbo.[{1}]
@TransactionID uniqueidentifier,
@TransactionTypeID uniqueidentifier,
@TransactionTypeDescription nvarchar(255),
@UserName nvarchar(50),
@UserID uniqueidentifier,
@UserClassID uniqueidentifier = NULL,
@CoRuContextID uniqueidentifier = NULL
 AS
BEGIN

	DECLARE @InnerTransactionTypeID uniqueidentifier

	IF NOT(EXISTS(SELECT * FROM {2}[dbo].sysobjects WHERE id = OBJECT_ID(N'{2}[{0}].[TransactionCurrent]') and type='U'))
		RETURN

	IF (@TransactionID IS NULL)
	BEGIN
		RAISERROR('@TransactionID must not be null!', 18,1)
		RETURN
	END

	DECLARE @context_bin VARBINARY(128)

		
	IF (EXISTS(SELECT * FROM {2}[{0}].[TransactionCurrent] with(updlock) WHERE ID=@TransactionID))
	BEGIN
		SET @context_bin = CAST(CAST(@TransactionID AS VARCHAR(36))
+ CAST(ISNULL(@UserClassID,'00000000-0000-0000-0000-000000000000') AS VARCHAR(36))
+ CAST(ISNULL(@CoRuContextID,'00000000-0000-0000-0000-000000000000') AS VARCHAR(36)) AS VARBINARY(128))
		SET CONTEXT_INFO @context_bin
		RETURN
	END

	IF (@UserName IS NULL)
	BEGIN
		RAISERROR('@UserName must not be null!', 18,1)
		RETURN
	END
		
	IF (@TransactionTypeID IS NULL)
	BEGIN
		RAISERROR('@TransactionTypeID must not be null!', 18,1)
		RETURN
	END
		
	IF (NOT EXISTS(SELECT * FROM {2}[{0}].[TransactionType] WHERE ID=@TransactionTypeID))
	BEGIN
		IF (@TransactionTypeDescription IS NULL)
		BEGIN
			RAISERROR('@TransactionTypeDescription must not be null!', 18,1)
			RETURN
		END	
		SELECT TOP 1 @InnerTransactionTypeID = ID FROM  {2}[{0}].[TransactionType] WHERE Description = @TransactionTypeDescription
		IF (@InnerTransactionTypeID IS NULL)
		BEGIN
			INSERT INTO  {2}[{0}].[TransactionType] (ID, Description) VALUES (@TransactionTypeID,@TransactionTypeDescription )
			SET @InnerTransactionTypeID = @TransactionTypeID
		END
	END
	ELSE
	BEGIN
		SET @InnerTransactionTypeID = @TransactionTypeID
	END

	INSERT INTO  {2}[{0}].[TransactionCurrent] (ID, UserID, UserName, LogDate, ConsolidationState, TransactionTypeID, ApplicationName)
	VALUES (@TransactionID, @UserID, @UserName, GETUTCDATE(), 0, @InnerTransactionTypeID, APP_NAME())

	SET @context_bin = CAST(CAST(@TransactionID AS VARCHAR(36))
+ CAST(ISNULL(@UserClassID,'00000000-0000-0000-0000-000000000000') AS VARCHAR(36))
+ CAST(ISNULL(@CoRuContextID,'00000000-0000-0000-0000-000000000000') AS VARCHAR(36)) AS VARBINARY(128))
	SET CONTEXT_INFO @context_bin
	
END
", ProcessingHistoryDbSchema, SetTransactionContextProcedure, historySchema);

            // Created on the default connector like every procedure here, even when the tables it
            // writes live in the separate history database.
            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector, command);
        }

        private void DropTransactionCloseProcedure()
        {
            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector,
                                           string.Format(@"
if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[{0}]') and OBJECTPROPERTY(id, N'IsProcedure') = 1)
	drop procedure [dbo].[{0}]", CloseTransactionContextProcedure));
        }

        private void CreateTransactionCloseProcedure()
        {
            string command = string.Format(@"
CREATE PROCEDURE dbo.[{0}]
@TransactionID uniqueidentifier = NULL
 AS
BEGIN
	SET CONTEXT_INFO 0
END
", CloseTransactionContextProcedure);

            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector, command);
        }

        private void CreateTransactionHistoryCloseProcedure()
        {
            // Same database prefix rule as the context procedure. When TransactionCurrent is
            // missing, the procedure returns before SET CONTEXT_INFO 0, leaving the session
            // context as it was.
            var historySchema = UseNewSchema ? "" : "[" + EscapeSqlIdentifier(HistoryConnector.DatabaseName) + "].";
            // If no transaction ID is passed, it is read back from the first 36 characters of
            // CONTEXT_INFO, where the context procedure stores it as text. Only open
            // transactions (state 0) are marked closed (state 1).
            string command = string.Format(@"
CREATE PROCEDURE dbo.[{1}]
@TransactionID uniqueidentifier = NULL
 AS
BEGIN

	DECLARE @InnerTransactionID uniqueidentifier

	IF NOT(EXISTS(SELECT * FROM {2}dbo.sysobjects WHERE id = OBJECT_ID(N'{2}[{0}].[TransactionCurrent]') and type='U'))
		RETURN

	IF (@TransactionID IS NULL AND context_info() <> 0x0)
	BEGIN
		SELECT @TransactionID=CONVERT(UNIQUEIDENTIFIER,SUBSTRING(CAST(context_info() AS VARCHAR(127)), 1, 36))
	END
		
	UPDATE {2}[{0}].[TransactionCurrent] SET ConsolidationState = 1 WHERE ID=@TransactionID AND ConsolidationState = 0
	SET CONTEXT_INFO 0
	
END
", ProcessingHistoryDbSchema, CloseTransactionContextProcedure, historySchema);

            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector, command);
        }

        /// <summary>
        /// Doubles closing brackets so a name can sit inside [ ]; for example, a]b becomes a]]b.
        /// Null passes through unchanged. Opening brackets need no escaping inside brackets.
        /// </summary>
        private static string EscapeSqlIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Resolved through the schema manager on each access; nothing is cached in this builder.
        /// </summary>
        private SchemaDataConnector HistoryConnector
        {
            get { return _schemaManager.GetHistoryConnector(); }
        }

        /// <summary>
        /// History counts as enabled whenever a history connector is registered. Whether its
        /// database exists is not checked.
        /// </summary>
        private bool IsHistoryEnable
        {                        
            get { return HistoryConnector != null; }
        }

        /// <summary>
        /// Checked by the attribute, rename, resize and DropTable methods, but not by AddClass,
        /// CheckHistoryTableForClass or trigger creation. ChangeInhibitor sets and clears it for a
        /// scope.
        /// </summary>
        public bool InhibitSchemaChanges { get; set; }

        /// <summary>
        /// Forces UseNewSchema to true, whatever the schema version.
        /// </summary>
        public bool ForceInternalSchema { get; set; }

        /// <summary>
        /// Moves history from the dbo tables of the separate history database into the History
        /// schema of the default database, then drops the old objects. It needs a registered
        /// history connector and History target tables that already exist. It runs as separate
        /// commands: transactions first, then the rows of each class, then the cleanup.
        /// </summary>
        public void MigrateToNewSchema()
        {
            var historyName = EscapeSqlIdentifier(HistoryConnector.DatabaseName);
            // Transaction types are copied only when their ID is absent from the target.
            // TransactionCurrent rows get new InternalID values, stored with their GUID in #tr_ids
            // so that the child rows can be pointed at them.
            var enhancement = @"
insert into [History].TransactionType (ID, Description)
select h.ID, h.Description from [" + historyName + @"].dbo.TransactionType h where not exists(SELECT * FROM [History].TransactionType WHERE ID=h.ID)

CREATE TABLE #tr_ids
(
InternalID bigint,
ID uniqueidentifier
)
CREATE TABLE #tro_ids
(
ID_NEW bigint,
ID_OLD bigint,
TR_ID bigint
)

insert into [History].TransactionCurrent (ID, UserID, UserName,ApplicationName,LogDate, AffectedObjectsDescription, AffectedObjectsCount,ConsolidationState, TransactionTypeID)
output inserted.InternalID, inserted.ID into #tr_ids
select ID, UserID, UserName,ApplicationName,LogDate, AffectedObjectsDescription, AffectedObjectsCount,ConsolidationState, TransactionTypeID from [" + historyName + @"].dbo.TransactionCurrent

;
with source (id, TransactionId, TypeId, ObjectID, ObjectName, ChangeType)
AS
(select o.ID, t.InternalID, o.TypeId, o.ObjectID, o.ObjectName, o.ChangeType from [" + historyName + @"].dbo.TransactionCurrentDataObject o
INNER JOIN [" + historyName + @"].dbo.TransactionCurrent tc on o.TransactionID=tc.InternalID
INNER JOIN #tr_ids t on tc.ID = t.ID)
MERGE into [History].TransactionCurrentDataObject
USING source ON 1=0
WHEN NOT MATCHED BY TARGET THEN
INSERT (TransactionId, TypeId, ObjectID, ObjectName, ChangeType)
VALUES (TransactionId, TypeId, ObjectID, ObjectName, ChangeType)
OUTPUT inserted.ID, source.ID, inserted.TransactionId INTO #tro_ids (ID_NEW, ID_OLD, TR_ID);

insert into [History].TransactionCurrentDataAttribute
(TransactionID, AttributeID, FragmentID, NewValueString, NewValueID, TransactionDataObjectID, RelationChangeType, OldValueString, OldValueID )
select o.TR_ID, ca.AttributeID, ca.FragmentID, ca.NewValueString, ca.NewValueID, o.ID_NEW, ca.RelationChangeType, ca.OldValueString, ca.OldValueID
from [" + historyName + @"].dbo.TransactionCurrentDataAttribute ca
INNER JOIN #tro_ids o on o.ID_OLD=ca.TransactionDataObjectID

";

            // The MERGE with ON 1=0 inserts every source row. It is used instead of INSERT because
            // only MERGE's OUTPUT can reference source columns, which gives the map from old to
            // new object ID in #tro_ids that the attribute rows are joined on.
            _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector, enhancement);
            // Only classes with history enabled are copied. Mirror-ID is left out of both column
            // lists, and column names are bracket-escaped the same way as the table name.
            foreach(var schemaManagerClass in SchemaManager.Classes.Where(c => !c.DisableHistory))
            {
                var columns = SchemaDefinitionColumns(schemaManagerClass)
                    .Where(a => a.ColumnName != "Mirror-ID");
                var className = EscapeSqlIdentifier(schemaManagerClass.Name);
                var sqlCommand = "INSERT INTO [History].[" + className + "] (" + string.Join(", ", columns.Select(a => "[" + EscapeSqlIdentifier(a.ColumnName) + "]"))
                    + ")SELECT "
                    + string.Join(", ", columns.Select(a => "[" + EscapeSqlIdentifier(a.ColumnName) + "]"))
                    + " FROM [" + historyName + "].dbo.[" + className + "]";
                _commandBuilder.ExecuteNonQuery(_schemaManager.DefaultDataConnector, sqlCommand);
                // The old table is dropped through HistoryConnector with dbo spelled out. Once
                // UseNewSchema holds, ProcessingConnector and ProcessingHistoryDbSchema would
                // point at the new History table instead.
                _schemaBuilderDB.ConnectorAction(HistoryConnector, c => c.DropTable("dbo", schemaManagerClass.Name));
            }


            // USE switches the command to the history database, so the sys.objects checks look
            // there; the command runs through HistoryConnector.
            var cleanupSql = @"
USE [" + historyName + @"]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[TransactionCurrent]') and OBJECTPROPERTY(object_id, N'IsUserTable') = 1)
drop table [" + historyName + @"].[dbo].[TransactionCurrent]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[TransactionCurrentDataAttribute]') and OBJECTPROPERTY(object_id, N'IsUserTable') = 1)
drop table [" + historyName + @"].[dbo].[TransactionCurrentDataAttribute]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[TransactionCurrentDataFragment]') and OBJECTPROPERTY(object_id, N'IsUserTable') = 1)
drop table [" + historyName + @"].[dbo].[TransactionCurrentDataFragment]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[TransactionCurrentDataObject]') and OBJECTPROPERTY(object_id, N'IsUserTable') = 1)
drop table [" + historyName + @"].[dbo].[TransactionCurrentDataObject]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[usp_RollbackProcessingTransactions]') AND OBJECTPROPERTY(object_id, 'IsProcedure') = 1)
DROP PROCEDURE [dbo].[usp_RollbackProcessingTransactions]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[usp_PadTransactionDataObject]') and OBJECTPROPERTY(object_id, N'IsProcedure') = 1)
drop procedure [dbo].[usp_PadTransactionDataObject]

if exists (select * from sys.objects where object_id = object_id(N'[dbo].[ufn_ConcatAffectedObjectDescription]') AND [type] IN (N'FN', N'IF', N'TF'))
DROP FUNCTION [dbo].[ufn_ConcatAffectedObjectDescription]";

            _commandBuilder.ExecuteNonQuery(HistoryConnector, cleanupSql);
        }
#endregion
        /// <summary>
        /// Scope guard: construction sets InhibitSchemaChanges and Dispose clears it. Dispose
        /// writes false instead of the earlier value, so ending a nested inhibitor also lifts an
        /// outer one.
        /// </summary>
        internal class ChangeInhibitor : IDisposable
        {
            readonly SchemaBuilderHistory _builder;
            public ChangeInhibitor(SchemaBuilderHistory builder)
            {
                _builder = builder;
                _builder.InhibitSchemaChanges = true;
            }

            public void Dispose()
            {
                _builder.InhibitSchemaChanges = false;
            }
        }
    }
}
