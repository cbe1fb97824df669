using System;
using System.Linq;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Schema.Internal;
using Valnonex.Resources;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Security;
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>Class with shared instances and routines for builder classes.</summary>
    internal class SchemaBuilderSchemaClass : IDisposable
    {
        /// <summary>
        /// Protected so that derived builders reach the same shared instances; the second
        /// constructor copies these references from an existing instance, so every instance made
        /// from one source shares one set of command builders and sub-builders.
        /// </summary>
        protected SchemaManager _schemaManager;
        protected SchemaBuilderDb _schemaBuilderDB;
        protected UpdateCommandBuilder _schemaCommandBuilder;
        protected QueryCommandBuilder _commandBuilder;
        protected SchemaBuilderObjectClass _schemaBuilderObjectClass;
        protected SchemaBuilderObjectRelation _schemaBuilderObjectRelation;
        protected SchemaBuilderPublicSchemaClass _schemaBuilderPublicSchemaClass;
        protected SchemaBuilderDataIndex _schemaBuilderDataIndex;
        protected SchemaBuilderObjectType _schemaBuilderObjectType;
        protected SchemaBuilderObjectGroup _schemaBuilderObjectGroup;
        protected SchemaBuilderHistory _schemaBuilderHistory;
        protected SchemaBuilderArchive _schemaBuilderArchive;
        protected SchemaBuilder _schemaBuilder;
        /// <summary>
        /// Makes Dispose run its body once; later calls find the flag set and do nothing.
        /// </summary>
        private bool _isDisposed = false;


        #region Constructor
        /// <summary>
        /// Builds the shared set: both command builders on the same transaction, the database
        /// helper on the query builder, then each sub-builder with this instance. History and
        /// archive are created before they are registered as change listeners on the database
        /// helper. Each sub-builder gets Init(this) only after all of them are constructed, so when
        /// Init runs every sibling already exists and can be reached through the properties below.
        /// </summary>
        internal SchemaBuilderSchemaClass(SchemaManager schemaManager, SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
        {
            this._schemaManager = schemaManager;
            _schemaBuilder = schemaBuilder;
            _commandBuilder = new QueryCommandBuilder(_schemaManager, spsTransaction);	// only used for reading!!
            _schemaCommandBuilder = new UpdateCommandBuilder(_schemaManager, spsTransaction);
            // The database helper reads through the same query builder that the CommandBuilder
            // property returns, so both share one instance and one transaction.
            _schemaBuilderDB = new SchemaBuilderDb(_schemaManager, _commandBuilder);
            _schemaBuilderHistory = new SchemaBuilderHistory(this);
            _schemaBuilderArchive = new SchemaBuilderArchive(this);
            // Registers archive and then history with the database helper so that both are
            // notified of its changes.
            _schemaBuilderDB.AddChangeListener(_schemaBuilderArchive);
            _schemaBuilderDB.AddChangeListener(_schemaBuilderHistory);
            // The database helper is handed to history directly, before the Init calls below run.
            _schemaBuilderHistory._schemaBuilderDB = _schemaBuilderDB;
            _schemaBuilderDataIndex = new SchemaBuilderDataIndex(this);
            _schemaBuilderObjectClass = new SchemaBuilderObjectClass(this);
            _schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(this);
            _schemaBuilderPublicSchemaClass = new SchemaBuilderPublicSchemaClass(this);
            _schemaBuilderObjectType = new SchemaBuilderObjectType(this);
            _schemaBuilderObjectGroup = new SchemaBuilderObjectGroup(this);

            // resolve circular references
            _schemaBuilderDataIndex.Init(this);
            _schemaBuilderObjectClass.Init(this);
            _schemaBuilderObjectRelation.Init(this);
            _schemaBuilderPublicSchemaClass.Init(this);
            _schemaBuilderObjectType.Init(this);
            _schemaBuilderObjectGroup.Init(this);
            _schemaBuilderHistory.Init(this);
        }
        /// <summary>
        /// Takes over the references of an existing instance instead of creating new builders, so
        /// both work on the same transaction and sub-builders. Because the query command builder is
        /// shared, disposing either instance disposes it for the other as well.
        /// </summary>
        internal SchemaBuilderSchemaClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
        {
            this._schemaManager = schemaBuilderSchemaClass._schemaManager;
            this._commandBuilder = schemaBuilderSchemaClass._commandBuilder;
            this._schemaBuilderDB = schemaBuilderSchemaClass._schemaBuilderDB;
            this._schemaBuilder = schemaBuilderSchemaClass._schemaBuilder;
            this._schemaCommandBuilder = schemaBuilderSchemaClass._schemaCommandBuilder;
            this.Init(schemaBuilderSchemaClass);
        }

        /// <summary>
        /// Copies eight sub-builder references, including the archive builder, which the
        /// constructor above does not assign itself.
        /// </summary>
        private void Init(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
        {
            this._schemaBuilderDataIndex= schemaBuilderSchemaClass._schemaBuilderDataIndex;
            this._schemaBuilderObjectClass= schemaBuilderSchemaClass._schemaBuilderObjectClass;
            this._schemaBuilderObjectRelation= schemaBuilderSchemaClass._schemaBuilderObjectRelation;
            this._schemaBuilderPublicSchemaClass= schemaBuilderSchemaClass._schemaBuilderPublicSchemaClass;
            this._schemaBuilderObjectType= schemaBuilderSchemaClass._schemaBuilderObjectType;
            this._schemaBuilderObjectGroup= schemaBuilderSchemaClass._schemaBuilderObjectGroup;
            this._schemaBuilderHistory= schemaBuilderSchemaClass._schemaBuilderHistory;
            this._schemaBuilderArchive= schemaBuilderSchemaClass._schemaBuilderArchive;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes only the query command builder and nulls three references. Afterwards
        /// CommandBuilder, SchemaBuilderDB and SchemaManager return null, while the update command
        /// builder and the sub-builders stay set.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Set before the disposal work, so a second call returns immediately even if this
                // one throws partway.
                _isDisposed = true;
                if(_commandBuilder != null) _commandBuilder.Dispose();
                _commandBuilder = null;
                _schemaBuilderDB = null;
                _schemaManager = null;
            }
        }
        #endregion

        #region properties
        /// <summary>This is the querys command builder.</summary>
        internal QueryCommandBuilder CommandBuilder
        {
            get
            {
                return _commandBuilder;
            }
        }
        internal SchemaBuilderDb SchemaBuilderDB
        {
            get
            {
                return _schemaBuilderDB;
            }
        }
        internal SchemaManager SchemaManager {
            get
            {
                return _schemaManager;
            }
        }
        /// <summary>This is the unsecured command builder for schema attributes.</summary>
        internal UpdateCommandBuilder SchemaCommandBuilder
        {
            get
            {
                return _schemaCommandBuilder;
            }
        }
        internal SchemaBuilder SchemaBuilder
        {
            get
            {
                return _schemaBuilder;
            }
        }
        internal SchemaBuilderObjectClass SchemaBuilderObjectClass
        {
            get
            {
                return _schemaBuilderObjectClass;
            }
        }
        internal SchemaBuilderObjectRelation SchemaBuilderObjectRelation
        {
            get
            {
                return _schemaBuilderObjectRelation;
            }
        }
        internal SchemaBuilderPublicSchemaClass SchemaBuilderPublicSchemaClass
        {
            get
            {
                return _schemaBuilderPublicSchemaClass;
            }
        }
        internal SchemaBuilderDataIndex SchemaBuilderDataIndex
        {
            get
            {
                return _schemaBuilderDataIndex;
            }
        }
        internal SchemaBuilderObjectType SchemaBuilderObjectType
        {
            get
            {
                return _schemaBuilderObjectType;
            }
        }
        internal SchemaBuilderObjectGroup SchemaBuilderObjectGroup
        {
            get
            {
                return _schemaBuilderObjectGroup;
            }
        }
        internal SchemaBuilderHistory SchemaBuilderHistory
        {
            get
            {
                return _schemaBuilderHistory;
            }
        }
        #endregion

        internal void Prepare()
        {

        }

        #region Save Changes
        /// <summary>
        /// The default overload also writes the schema version table.
        /// </summary>
        internal void SaveChanges()
        {
            SaveChanges(true);
        }
        /// <summary>
        /// The steps run in a fixed order: history triggers, history version, dependencies,
        /// persistence, then cache clearing. Persistence takes one of two paths. In minimal mode,
        /// the direct write context is flushed through the default data connector. Otherwise, the
        /// schema data set tables go through the unsecured update builder. The cache is cleared
        /// only after the write returns, and an exception anywhere skips the clearing.
        /// </summary>
        internal void SaveChanges(bool updateVersionTable)
        {
            // update the history triggers
            _schemaBuilderHistory.UpdateTriggerForChangedClasses();
            // we have to update the version in the schema
            _schemaBuilderHistory.UpdateHistoryVersion();
            // updateVersionTable is passed on here and, in minimal mode, also decides whether the
            // version row is written explicitly below.
            _schemaManager.UpdateDependencies(updateVersionTable);
            // save all changes and clear the cache
            if (_schemaManager.IsMinimalMode)
            {
                // tuning-direct-mode
                // dump schema data to sql
                _schemaBuilderDB.ConnectorAction(_schemaManager.DefaultDataConnector, c => _schemaManager.DirectWriteContext.Flush(c));
                // update custom schema version: since this will be done everytime schema editor saves or schema install is run, we make
                // sure, that object versioning is switched on in any case in object chunk table updater
                if (updateVersionTable)
                {
                    // Runs only in minimal mode with updateVersionTable true. It sets
                    // CustomVersionDate on the SchemaVersion row whose ID is
                    // SchemaManager.VersionClassID. Both values are passed as meta parameters, not
                    // formatted into the statement.
                    _schemaBuilderDB.ConnectorAction(_schemaManager.DefaultDataConnector, c =>
                    {
                        // explicitly write the version table
                        var parameterSchemaVersionCustomVersionDate = c.CreateMetaParameter("@CustomVersionDate", System.Data.DbType.DateTime, _schemaManager.CustomVersionDate);
                        var parameterSchemaVersionId = c.CreateMetaParameter("@ID", System.Data.DbType.Guid, SchemaManager.VersionClassID);
                        c.ExecuteMetaDml(@"UPDATE [dbo].[SchemaVersion] SET [CustomVersionDate] = @CustomVersionDate WHERE [ID] = @ID",
                            parameterSchemaVersionCustomVersionDate, parameterSchemaVersionId);
                    });
                }
            }
            else
            {
                // In this branch the whole table collection of the schema data set is handed over
                // in one call. updateVersionTable affects only UpdateDependencies here.
                _schemaCommandBuilder.UpdateUnsecure(_schemaManager.SchemaDataSet.Tables);   
            }
            _schemaManager.ClearCache();
        }
        #endregion



    }


    /// <summary>Superclass of all commands that change the schema model in databases.</summary>
    internal abstract class SchemaCommand
    {
        /// <summary>A SchemaDataManager</summary>
        protected readonly SchemaManager Manager;
        /// <summary>A SchemaBuilder</summary>
        protected readonly SchemaBuilder SchemaBuilder;
        /// <summary>A SchemaBuilderDB</summary>
        protected readonly SchemaBuilderDb SchemaBuilderDb;
        /// <summary>A schemaBuilderSchemaClass</summary>
        protected readonly SchemaBuilderSchemaClass SchemaBuilderSchemaClass;

        /// <summary>Initializes a new instance of the SchemaCommand class.</summary>
        /// <param name="schemaBuilderSchemaClass">A schemaBuilderSchemaClass</param>
        protected SchemaCommand(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
        {
            // The four references are read once at construction into readonly fields. A later
            // Dispose of the schema class nulls its own fields but leaves what a command already
            // holds.
            SchemaBuilderSchemaClass = schemaBuilderSchemaClass;
            Manager = schemaBuilderSchemaClass.SchemaManager;
            SchemaBuilder = schemaBuilderSchemaClass.SchemaBuilder;
            SchemaBuilderDb = schemaBuilderSchemaClass.SchemaBuilderDB;
        }
    }



    internal class SchemaDataUpdater
    {
        /// <summary>
        /// Seeds security data in two independent blocks, each skipped unless the object type and
        /// class it needs exist. Everything runs under a lock, in a new serializable scope with the
        /// installation timeout, and is completed only at the end. If either block throws, the
        /// scope is disposed without Complete.
        /// </summary>
        internal static void Update(SPSDataEngine engine, SchemaManager schemaManager)
        {
            // Locking on the SPSDataEngine type object keeps concurrent calls in this process from
            // seeding the same rows at the same time.
            lock (typeof(SPSDataEngine))
            {
                var options = new SPSTransactionOptions(SPSDataEngine.Instance().InstallationCommandTimeOut, System.Data.IsolationLevel.Serializable);
                // RequiresNew gives this work its own transaction, separate from any ambient one
                // the caller has open.
                using (var noTransaction = new SPSTransactionScope(SPSTransactionScopeOption.RequiresNew, options))
                {
                    using (var queryBuilder = new QueryCommandBuilder(schemaManager, SPSTransaction.Current))
                    {
                        if (schemaManager.ObjectTypes.Contains("BasicSchemaObjectType") && schemaManager.ObjectClasses.Contains("SchemaSecurityTypeGroup"))
                        {
                            var objectType = schemaManager.ObjectTypes["BasicSchemaObjectType"];
                            // The statement runs on the connector of the first table of the basic
                            // type's class. It inserts the All type group with
                            // SecurityTypeGroupAllId unless that ID already exists. It then adds
                            // one relation row for each SchemaObjectType whose ID has no relation
                            // row as SecurityGroup yet, so a rerun adds nothing for types already
                            // linked.
                            queryBuilder.ExecuteNonQuery(objectType.SchemaObjectClass.FirstTable.StoredIn, string.Format("IF (NOT EXISTS(SELECT * FROM dbo.SchemaSecurityTypeGroup WHERE ID = '{0}'))\r\nBEGIN\r\n\tINSERT INTO dbo.SchemaSecurityTypeGroup (ID, Name) VALUES ('{0}', 'All')\r\nEND\r\nINSERT INTO dbo.[SchemaRelation-BasicSchemaObjectType2SchemaSecurityTypeGroup]\r\n\t(SecurityGroup, Member)\r\n\tSELECT ot.ID SecurityGroup, '54d77d92-7939-40e4-bc6b-929fd1928049' Member from \r\n\t\tdbo.SchemaObjectType ot LEFT JOIN dbo.[SchemaRelation-BasicSchemaObjectType2SchemaSecurityTypeGroup] ot2g\r\n\t\tON ot.id=ot2g.SecurityGroup\r\n\t\tWHERE ot2g.ID IS NULL\r\n",
 											SecurityConstants.SecurityTypeGroupAllId));
                        }

                        if (schemaManager.ObjectTypes.Contains("SPSSecurityTypeRole") && schemaManager.ObjectClasses.Contains("SPSSecurityClassRole"))
                        {
                            var objectType = schemaManager.ObjectTypes["SPSSecurityTypeRole"];
                            var objectClass = schemaManager.GetClass("SPSSecurityClassRole");

                            // The where expression matches the Administrators role class ID. The
                            // visitor attaches the class schema info that ClassHasElements
                            // evaluates against. The same parser and visitor are reused for the
                            // Everyone check.
                            var parser = new Query.WhereExpressionParser();
                            var expression = parser.Parse("ID='{" + SecurityConstants.RoleClassIdAdministrators + "}'");
                            var visitor = new Query.VisitorAddSchemaInfo(objectClass);
                            expression = visitor.AddSchemaInfo(expression);
                            // The role is created only when no matching row exists, so repeated
                            // runs do not add duplicate roles.
                            if (!queryBuilder.ClassHasElements(objectClass, expression))
                            {
                                // The object is created under the role type's ID with a fixed
                                // type-level ID. Its class-level ID and name are set, and it is
                                // marked unsecured before Update writes it.
                                var administrators = (ObjectRequest.CreateObject(objectType.ID, SecurityConstants.RoleTypeIdAdministrators));
                                administrators["SPSSecurityClassRole"]["ID"] = SecurityConstants.RoleClassIdAdministrators;
                                administrators["SPSSecurityClassRole"]["Name"] = "Administrators";
                                administrators.IsSecured = IsSecured.Unsecured;
                                administrators.Update();
                            }

                            expression = parser.Parse("ID='{" + SecurityConstants.RoleClassIdEveryone + "}'");
                            expression = visitor.AddSchemaInfo(expression);
                            // Checked independently of the Administrators result, so either role
                            // can be created alone when only one is missing.
                            if (!queryBuilder.ClassHasElements(objectClass, expression))
                            {
                                var everyone = (ObjectRequest.CreateObject(objectType.ID, SecurityConstants.RoleTypeIdEveryone));
                                everyone["SPSSecurityClassRole"]["ID"] = SecurityConstants.RoleClassIdEveryone;
                                everyone["SPSSecurityClassRole"]["Name"] = "Everyone";
                                everyone.IsSecured = IsSecured.Unsecured;
                                everyone.Update();
                            }
                        }

                        // Reached even when neither condition held, in which case nothing was
                        // written.
                        noTransaction.Complete();
                    }
                }
            }
        }
    }



    internal class SchemaSqlVersionAdjuster
    {
        /// <summary>
        /// Three guards must all pass before anything changes. The engine level must be above the
        /// connector's current level, the current level must be at most Sql2005, and the engine
        /// level must be at least Sql2008. For example, a connector at Sql2005 with the engine at
        /// Sql2008 passes all three. A connector already above Sql2005 returns at the second guard.
        /// </summary>
        public static void Update(SPSDataEngine spsDataEngine, SchemaManager baseSchemaManager)
        {
            var currentCompat = baseSchemaManager.DefaultDataConnector.CompatibilityLevel;
            var newCompat = spsDataEngine.SqlCompatibilityLevel;
            if (newCompat <= currentCompat)
            {
                return;
            }

            if (currentCompat > SqlCompatibilityLevel.Sql2005)
            {
                return;
            }

            if (!(newCompat >= SqlCompatibilityLevel.Sql2008))
            {
                return;
            }

            var schemaBuilder = spsDataEngine.GetSchemaBuilder();
            // Uses its own serializable transaction with the installation timeout and with history
            // context ignored. Consistent is set only after the using block below finishes without
            // an exception.
            using (var spsTX = new SPSTransaction(System.Data.IsolationLevel.Serializable))
            {
                spsTX.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
                spsTX.IgnoreHistoryContext = true;
                using (var schemaBuilderObjectType = new SchemaBuilderObjectType(baseSchemaManager, spsTX, schemaBuilder))
                {
                    // Only object types with an autonumber attribute are converted from trigger to
                    // sequence; the others are left as they are.
                    foreach (var objectType in baseSchemaManager.ObjectTypes.Where(t => t.AutoNumberAttribute != null))
                    {
                        schemaBuilderObjectType.UpdateAutoNumberTriggerToSequence(objectType);
                    }

                    // Stores the integer value of the new level in the row for the default
                    // connector's ID. This runs in the same transaction as the trigger conversions
                    // above.
                    schemaBuilderObjectType.CommandBuilder.ExecuteNonQuery(baseSchemaManager.DefaultDataConnector, string.Format("UPDATE dbo.SchemaDataConnector SET CompatibilityLevel={0} WHERE ID = '{1}'", (int)newCompat, baseSchemaManager.DefaultDataConnector.ID));
                    // Runs after the conversions and the connector row update, still inside the
                    // transaction, so an exception here leaves Consistent unset.
                    schemaBuilderObjectType.SaveChanges();
                }

                spsTX.Consistent = true;
            }
        }
    }
}
