/*
 * Builds and holds the in-memory schema model for one schema context. This model is a set of
 * tables of classes, attributes, types, relations, indexes, groups, tree structures, data tables
 * and connectors, with a security manager and protected data items layered on top. The tables are
 * filled in one of four ways: a full two-pass load from the database, a load through a versioned
 * file cache, a caller-supplied dataset that is also written to the database, or a minimal mode
 * that loads a fixed set of classes up front and fetches other classes and types on demand through
 * PartialSchemaLoader. ResetSchema replaces every table with an empty one, and the object factory
 * then fills them. Security and data protection are read only after the objects exist, and
 * _internalVersion is restamped after each rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Valnonex.DataLayer.Common;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    internal class SchemaManager : ISchemaManager
    {
        #region Constants

        internal const string SchemaConnectorName = "SchemaConnector";
        internal const string DataConnectorName = "DataConnector";
        /// <summary>
        /// Connector name passed to every SPSTransaction that BuildSchemaFromDataSet opens.
        /// </summary>
        internal const string DefaultConnectorName = "DefaultConnector";
        /// <summary>
        /// Key looked up in the data connector table by GetHistoryDatabaseName and
        /// GetHistoryConnector.
        /// </summary>
        internal const string HistoryConnectorName = "HistoryConnector";

        /// <summary>
        /// LoadVersion reads the version row only when this class is in the class table, and
        /// BuildMinimalSchema always loads it.
        /// </summary>
        internal static readonly Guid VersionClassGuid = new Guid("{519BFEA1-4A1F-4994-9A00-7ECC78B2F7FE}");
        internal static readonly Guid MainVersionAttributeGuid = new Guid("{73D68811-DE98-4d02-83CC-65AAE5B62A87}");
        internal static readonly Guid MinorVersionAttributeGuid = new Guid("{FEC1C3FF-AB94-4f15-AA3F-CF4FC1AA4982}");
        internal static readonly Guid CustomVersionDateAttributeGuid = new Guid("{2007E512-33D2-494A-96E2-f4AEDAE24BAA}");
        internal static readonly Guid CustomPickupVersionDateAttributeGuid = new Guid("{306A2AD7-D935-4F0D-98EB-0EF125D78203}");
        internal static readonly Guid HistoryVersionDateAttributeGuid = new Guid("{460A9BF8-E1D9-40fd-8A22-7C8A0ACA47DA}");
        internal static readonly Guid HideModeDateAttributeGuid = new Guid("{0E375B98-AD6C-425F-A05E-BCFE7BCD99B0}");
        internal static readonly Guid CompatibilityLevelAttributeGuid = new Guid("{2F123F67-3B3C-418C-8B16-5B28AF00DD35}");
        internal static readonly Guid VersionClassID = new Guid("{667cbb29-852a-49b2-8030-fe6d1574b190}");
        internal static readonly Guid SchemaObjectID = new Guid("{AEE8B132-4194-4444-B91F-F6EBD6B1541E}");
        internal static readonly Guid SchemaObjectRelationGuid = new Guid("{4EC31319-5124-4945-99E2-5D45D5385CF6}");
        internal const string ExpressionObjectIDColumnName = "Expression-ObjectID";
        internal const string ExpressionTypeIDColumnName = "Expression-TypeID";
        internal const string CommonClassSchemaTypeIDColumnName = "TypeID";
        internal const string CommonClassUsedInTypeColumnName = "UsedInType";
        internal const string LanguageClassRelationColumnName = "Owner";
        internal const string AutoNumberBaseColumnName = "AutoNumber-Base";
        internal const string CustomPickupVersionDateAttributeName = "CustomPickupVersionDate";
        internal const string PickupClassHiddenColumnName = "Hidden";
        internal const string PrePhaseSchemaHidden = "PrePhaseSchemaHidden";

        internal const string Obsolete = "Obsolete";

        #endregion Constants

        /// <summary>
        /// ReadFromDataSet appends to this list the IDs of every type present in ObjectTypes at
        /// that moment.
        /// </summary>
        public List<Guid> ObjectTypeIds { get; } = new List<Guid>();

        #region Variables

        /// <summary>
        /// Counts ClearCache calls so that only every 21st call reaches AcceptChanges.
        /// </summary>
        private int _clearCacheCount = 0;

        private SchemaClassTable<ObjectClass> _objectClassTable;
        private SchemaClassTable<ObjectAttribute> _objectAttributeTable;
        private SchemaClassTable<ObjectClass> _pickupObjectClasses;
        private SchemaClassTable<ObjectType> _objectTypeTable;

        private SchemaClassTable<ObjectRelation> _objectRelationTable;
        private SchemaDataConnectorTable _dataConnectorTable;
        private SchemaDataTableTable _dataTableTable;

        private SchemaClassTable<SchemaDataIndex> _dataIndexTable;
        private SchemaClassTable<ObjectGroup> _objectGroupTable;
        private SchemaClassTable<ObjectTreeStructure> _objectTreeStructureTable;
        private DateTime _internalVersion;
        private DateTime _customVersionDate;
        private SecurityManager _securityManager;
        private SchemaDataSet _schemaDataSet;
        private SchemaDataConnector _defaultDataConnector;

        private readonly string _schemaContext;
        private readonly IM42ConnectionFabric _connectionFabric;
        /// <summary>
        /// Set by BuildMinimalSchema before ResetSchema runs. It gives the class and type tables
        /// lazy loaders, makes ContainsClass and GetClass fall back to PartialSchemaLoader, and
        /// switches WriteContext to direct SQL.
        /// </summary>
        private bool _minimalSchema;
        /// <summary>
        /// Created on first use and then shared by WriteContext (in minimal mode) and
        /// DirectWriteContext, so both hand out the same instance.
        /// </summary>
        private DirectSqlWriteContext _directSqlWriteContext;
        /// <summary>
        /// Set only by BuildSchemaReadOnly, after it has discarded the dataset and security data.
        /// </summary>
        private bool _isReadOnly = false;

        internal const string CustomizedPrefix = "Ud_";

        #endregion Variables

        internal int[] LoadCultureIds { get; set; } = Array.Empty<int>();

        /// <summary>
        /// Only stores its arguments; every schema table stays null until ResetSchema runs, and
        /// CountClass returns 0 meanwhile instead of throwing.
        /// </summary>
        internal SchemaManager(string schemaContext, IM42ConnectionFabric connectionFabric)
        {
            _schemaContext = schemaContext;
            _connectionFabric = connectionFabric;
        }

        internal const int CurrencyPrecision = 19;
        internal const int CurrencyScale = 4;
        private readonly ProtectedDataItems _protectedDataItems = new ProtectedDataItems();
        internal ProtectedDataItems ProtectedDataItems => _protectedDataItems;
        IProtectedDataItems ISchemaManager.ProtectedDataItems => ProtectedDataItems;

        /// <summary>
        /// Yields null when no security manager exists, for example after BuildSchemaReadOnly has
        /// dropped it.
        /// </summary>
        AccessTupel ISchemaManager.GetNoDimensionSecurity(Guid typeId, Guid userId) => SecurityManager?.GetNoDimensionSecurity(typeId, userId);

        /// <summary>
        /// Recreates the default connector and every schema table, then resets the protected data
        /// items, so all previously loaded objects are dropped. The class and type tables get, in
        /// minimal mode, one callback by id and one by name that load a missing entry through a
        /// single PartialSchemaLoader captured here. The id callback does nothing for a null id.
        /// </summary>
        internal void ResetSchema()
        {
            InitDefaultConnector();
            var loader = new PartialSchemaLoader(_connectionFabric);
            _objectClassTable = _minimalSchema
                ? new SchemaClassTable<ObjectClass>(this, true, (_, id, manager) => { if (id.HasValue) loader.LoadClasses(manager, new List<Guid>(1) { id.Value }); }, (_, name, manager) => loader.LoadClasses(manager, new List<string>(1) { name }))
                : new SchemaClassTable<ObjectClass>(this, true);
            _pickupObjectClasses = new SchemaClassTable<ObjectClass>(this, true);
            _objectAttributeTable = new SchemaClassTable<ObjectAttribute>(this, false);
            _dataConnectorTable = new SchemaDataConnectorTable();
            _dataTableTable = new SchemaDataTableTable();
            _objectRelationTable = new SchemaClassTable<ObjectRelation>(this, true);
            _dataIndexTable = new SchemaClassTable<SchemaDataIndex>(this, false);
            _objectGroupTable = new SchemaClassTable<ObjectGroup>(this, true);
            _objectTypeTable = _minimalSchema
                ? new SchemaClassTable<ObjectType>(this, true, (_, id, manager) => { if (id.HasValue) loader.LoadType(new List<Guid>(1) { id.Value }, manager); }, (_, name, manager) => loader.LoadType(name, manager))
                : new SchemaClassTable<ObjectType>(this, true);
            _objectTreeStructureTable = new SchemaClassTable<ObjectTreeStructure>(this, true);
            _protectedDataItems.Reset(_connectionFabric);
            // Restamped so that InternalVersion changes whenever the tables are rebuilt.
            _internalVersion = DateTime.Now;
        }

        internal string SchemaContext => _schemaContext;

        internal void SaveSchemaToFile(string fileName)
        {
            // XmlWriteMode.WriteSchema embeds the table schema in the file, so DataSet.ReadXml can
            // rebuild typed tables from it, as the cache reader in InitWithFileCache does.
            _schemaDataSet.DataSet.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// The order matters: the dataset is kept, objects are created from it, the type IDs are
        /// recorded, and only then are security and data protection loaded, because both read the
        /// schema objects just built. A null outerTransaction is accepted; InitWithFileCache passes
        /// none.
        /// </summary>
        internal void ReadFromDataSet(SchemaDataSet dateSet, SPSTransaction outerTransaction = null)
        {
            _schemaDataSet = dateSet;

            CreateSchemaObjects(_schemaDataSet);
            ObjectTypeIds.AddRange(ObjectTypes.Select(t => t.ID));
            this.ResetSecurity(outerTransaction);
            var dataProtectionLoader = new DataProtectionLoader();
            dataProtectionLoader.LoadProtectedDataItems(this, _connectionFabric, outerTransaction);
            _internalVersion = DateTime.Now;
        }

        /// <summary>
        /// Runs in two phases. First it parses newDataSet with an empty _schemaDataSet, tags each
        /// class table and column with class and attribute ids, creates the physical tables, and
        /// writes the dataset rows in one serializable transaction. Then it makes newDataSet the
        /// live dataset, parses it again so the objects refer to it, and adds the relations in a
        /// second transaction, once the tables they connect have been created.
        /// </summary>
        internal void BuildSchemaFromDataSet(SchemaDataSet newDataSet)
        {
            _schemaDataSet = new SchemaDataSet();

            var factory = new SchemaFactory();
            factory.InitFromData(newDataSet);
            factory.ReadSchemaData(this);
            foreach (var cls in _objectClassTable)
            {
                // Every class parsed from newDataSet must have a table of the same name in it;
                // otherwise the indexer returns null and this line throws.
                newDataSet.Tables[cls.Name]
                    .ExtendedProperties["TableAccessType"] =
                    DataItemPropertyHelper.TableType.Update.ToString();
                newDataSet.Tables[cls.Name].ExtendedProperties["TableClassGuid"] = cls.ID.ToString();
                newDataSet.Tables[cls.Name].ExtendedProperties["TableClassName"] = cls.Name;
                foreach (var attr in cls.AttributeTable)
                {
                    // Virtual attributes have no physical column, so they get no
                    // ColumnAttributeGuid.
                    if (!attr.IsVirtual)
                        newDataSet.Tables[cls.Name].Columns[attr.Name]
                            .ExtendedProperties["ColumnAttributeGuid"] = attr.ID.ToString();
                }
            }

            // Add tables in db
            using (
                var outterTransactionAdd = new SPSTransaction(null, IsolationLevel.Serializable, DefaultConnectorName))
            {
                using (
                    var builderAdd = new SchemaBuilderObjectClass(this, outterTransactionAdd, null))
                {
                    try
                    {
                        foreach (var dt in _dataTableTable)
                        {
                            // Column definitions are taken from the attributes each data table
                            // stores. Virtual ones are skipped, so a table whose attributes are
                            // all virtual gets an empty column list.
                            var columnDefinition = new List<SchemaDefinitionColumn>();
                            foreach (var sda in dt.DataAttributes)
                            {
                                var attribute = sda.StoresSchemaObjectAttribute;
                                if (attribute.IsVirtual)
                                    continue;
                                columnDefinition.Add(new SchemaDefinitionColumn(attribute.Name, attribute.AttributeValueType, attribute.AttributeLength, attribute.Scale, attribute.Precision, attribute.AllowNull,
                                                                                attribute.PrimaryKey, attribute.IsTimeStamp, null));
                            }
                            var dbTableSchema = new DbDefinitionTable(columnDefinition, dt.Name);
                            // Each table is created on the connector its data table is stored in,
                            // so tables may land in different databases.
                            builderAdd.SchemaBuilderDB.ConnectorAction(dt.StoredIn, c => c.CreateTable(dbTableSchema));
                        }

                        builderAdd.SchemaCommandBuilder.UpdateUnsecure(newDataSet.Tables);

                        // Consistent is set true only after every table and row write succeeded;
                        // any exception sets it false and is rethrown to the caller.
                        outterTransactionAdd.Consistent = true;
                    }
                    catch
                    {
                        outterTransactionAdd.Consistent = false;
                        throw;
                    }
                }
            }

            // We now have to treat the dataset like one directly from the database
            _schemaDataSet = newDataSet;
            // This second parse makes the schema objects refer to newDataSet, which is now treated
            // like a dataset loaded from the database.
            factory.InitFromData(newDataSet);
            factory.ReadSchemaData(this);
            // add relations and constraints in db
            using (
                var outterTransactionRelation = new SPSTransaction(null, IsolationLevel.Serializable, DefaultConnectorName)
                )
            {
                using (var schemaCommandBuilder = new QueryCommandBuilder(this, outterTransactionRelation))
                {
                    try
                    {
                        foreach (var relation in _objectRelationTable)
                        {
                            SchemaDataConnector dataConnector;
                            // For a virtual left attribute, the connector is taken from the
                            // attribute that holds its ID (IDForVirtualRelation), because the
                            // virtual attribute itself is not stored.
                            if (relation.LeftAttribute.IsVirtual)
                                dataConnector =
                                    relation.LeftAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute
                                        .StoredInSchemaDataTable.StoredIn;
                            else
                                dataConnector =
                                    relation.LeftAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable
                                        .StoredIn;
                            var builderRel = new SchemaBuilderDb(this, schemaCommandBuilder);
                            builderRel.AddRelationToDb(relation, dataConnector);
                        }
                        // As in the first transaction, the flag is true only after every relation
                        // was added.
                        outterTransactionRelation.Consistent = true;
                    }
                    catch
                    {
                        outterTransactionRelation.Consistent = false;
                        throw;
                    }
                }
            }
            _internalVersion = DateTime.Now;
        }

        /// <summary>
        /// Performs a full build and then discards the dataset, the security manager and the
        /// protected data items. Afterwards GetSqlSecurity and CurrentUserRules return null, and
        /// SchemaDataSetSchema clones an empty dataset.
        /// </summary>
        internal void BuildSchemaReadOnly()
        {
            BuildSchema(null);
            // minimize memory usage
            _schemaDataSet = new SchemaDataSet();

            // also remove all references to schema data in the SecurityManager
            _securityManager = null;
            _protectedDataItems.Reset(_connectionFabric);
            IsSecurityInitialized = false;

            _isReadOnly = true;
        }

        internal void BuildSchema(SPSTransaction outerTransaction)
        {
            ReadFromDataSet(LoadSchemaDataSet(outerTransaction), outerTransaction);
        }

        /// <summary>
        /// Loads in two passes. The first pass uses the hard-coded basic schema class for the
        /// default connector and turns that result into objects. This puts into the class table the
        /// class with the fixed id below, as defined in the database. The second pass loads the
        /// full dataset using that class, and that result is returned.
        /// </summary>
        private SchemaDataSet LoadSchemaDataSet(SPSTransaction outerTransaction)
        {
            InitDefaultConnector();
            var schemaDataSet = SchemaLoad(outerTransaction, BasicSchemaBuilder.BuildBasicSchemaClass(_defaultDataConnector, this));
            CreateSchemaObjects(schemaDataSet);
            // Drops the local reference so that the first-pass dataset is no longer held by this
            // method during the second load.
            schemaDataSet = null;

            var dataTableIdId = new Guid("{F6C6C74A-AB2A-4E47-9D0B-57242EF63BBD}");
            return SchemaLoad(outerTransaction, _objectClassTable[dataTableIdId]);
        }

        /// <summary>
        /// Loads, in order, the connectors, a fixed class list plus requestedClassIds, a few
        /// classes by name, the type table, and requestedTypeIds. It then loads security, the data
        /// protection classes and the version row. Either array may be null, and is then simply
        /// skipped.
        /// </summary>
        internal void BuildMinimalSchema(Guid[] requestedClassIds, Guid[] requestedTypeIds)
        {
            _minimalSchema = true;

            ResetSchema();

            var loader = new PartialSchemaLoader(_connectionFabric);

            // first load connector constants
            loader.LoadDataConnectors(this);

            // load class constants
            var classes = new List<Guid> { SecurityConstants.SecuritySchemaDefinitionClassId, SecurityConstants.SecuritySchemaViewClassId, SecurityConstants.SecuritySchemaRelationIdCover, DataProtectionLoader.ClassId,
                                           new Guid("B223EC7A-537D-464C-A749-D948923D4239"),
                                           new Guid("5262E764-3980-E211-0D99-005056C00008"),
                                           new Guid("3762E764-3980-E211-0D99-005056C00008"),
                                           new Guid("CFF3D25B-9067-4B9F-A457-9D267F3094EF"),
                                           new Guid("06D53CCD-F41E-46D4-9D77-A157F43C04F6"),
                                           new Guid("B494292A-61A1-4D05-AA75-06D7BB0C8722"),
                                           new Guid("33C52760-3966-4C65-AD9A-942FAD241DF4"),
                                           VersionClassGuid
                                            };
            if (requestedClassIds != null)
            {
                // Requested ids are appended unchanged, so an id already in the fixed list appears
                // twice in the request.
                classes.AddRange(requestedClassIds);
            }

            loader.LoadClasses(this,
                               classes);

            // load additional classes required for schema checkmarks in setup program
            var checkmarkClassesDependentOnSchemaChecks = new List<string> { "PLSCRuleDimensionOU", "PLSCRuleDimensionLocation",
                                                                              "SchemaRelation-SchemaSecurityDefinition2SchemaSecurityView", "SchemaRelation-SPSCostCenterClassBase2SPSSecurityClassRole"

            };
            loader.LoadClasses(this, checkmarkClassesDependentOnSchemaChecks);

            // load type table
            loader.LoadTypeIds(this);

            // load additional requested types
            if (requestedTypeIds != null)
            {
                loader.LoadType(requestedTypeIds.ToList(), this);
            }

            ResetSecurity(null);
            var dataProtectionLoader = new PartialDataProtectionLoader(_connectionFabric);
            dataProtectionLoader.LoadClasses(this);

            LoadVersion();
            _internalVersion = DateTime.Now;
        }

        /// <summary>
        /// Sets VersionMain, VersionMinor and CustomVersionDate from the single row of the version
        /// class, read unsecured. Nothing changes if the class is not loaded, or if the result is
        /// not exactly one table with exactly one row.
        /// </summary>
        private void LoadVersion()
        {
            if (!ObjectClasses.Contains(VersionClassGuid))
                return;

            var loadRequest = new FragmentRequestBase(GetClass(VersionClassGuid), ColumnSelectOption.All, null) {IsSecured = IsSecured.Unsecured, IsTrivial = true};

            loadRequest.Load();
            if (loadRequest.DataSet.Tables.Count != 1 || loadRequest.DataSet.Tables[0].Rows.Count != 1)
                return;
            // The casts require non-null values; a DBNull in Main, Minor or CustomVersionDate
            // makes this throw InvalidCastException.
            VersionMain = (int)loadRequest.DataSet.Tables[0].Rows[0]["Main"];
            VersionMinor = (int)loadRequest.DataSet.Tables[0].Rows[0]["Minor"];
            CustomVersionDate = (DateTime)loadRequest.DataSet.Tables[0].Rows[0]["CustomVersionDate"];
        }

        /// <summary>
        /// Reads the new manager fully before assigning it. If ReadSecuritySchemaReadOnly throws,
        /// the previous _securityManager and IsSecurityInitialized stay as they were.
        /// </summary>
        internal void ResetSecurity(SPSTransaction outerTransaction)
        {
            var securityManager = new SecurityManager(this);
            securityManager.ReadSecuritySchemaReadOnly(outerTransaction);
            _securityManager = securityManager;
            IsSecurityInitialized = _securityManager.IsSecurityInitialized;
        }

        private SchemaDataSet SchemaLoad(SPSTransaction outerTransaction, ObjectClass basicSchemaClass)
        {
            var loader = new SchemaDataSetLoader(this);
            // PrepareLoad must run before ResetSchema. The basic schema class passed in may belong
            // to the tables that ResetSchema is about to replace.
            var dataSetMaterializer = loader.PrepareLoad(basicSchemaClass, outerTransaction);

            ResetSchema();

            // Requests a generation-0 collection between dropping the old tables and loading the
            // new data.
            GC.Collect(0);
            loader.Load(outerTransaction, dataSetMaterializer);

            return new SchemaDataSet(dataSetMaterializer.DataSet);
        }

        private void CreateSchemaObjects(SchemaDataSet schemaDataSet)
        {
            var factory = new SchemaFactory();
            factory.InitFromData(schemaDataSet);
            factory.ReadSchemaData(this);
        }

        private void InitDefaultConnector()
        {
            // Fixed connector id, named after the schema context. A new instance is made on every
            // ResetSchema, so a connector reference kept from before is no longer
            // DefaultDataConnector.
            _defaultDataConnector = new SchemaDataConnector(new Guid("{a1316e18-1e83-42a8-979d-3a66a3c45890}"), this) { Name = SchemaContext };
        }

        /// <summary>
        /// Does nothing when updateVersionTable is false. Otherwise it stores the current time
        /// truncated to whole seconds, writes it into the first row of the dataset's SchemaVersion
        /// table when that table exists, and restamps InternalVersion.
        /// </summary>
        internal void UpdateDependencies(bool updateVersionTable)
        {
            if (updateVersionTable)
            {
                DateTime utcTime = DateTime.Now;
                // Milliseconds are dropped, so 14:03:27.845 is stored as 14:03:27.000.
                _customVersionDate = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, utcTime.Second, 0);

                if (_schemaDataSet != null && _schemaDataSet.Tables["SchemaVersion"] != null)
                {
                    // Assumes the SchemaVersion table has at least one row; an empty table makes
                    // Rows[0] throw.
                    _schemaDataSet.Tables["SchemaVersion"].Rows[0]["CustomVersionDate"] = _customVersionDate;
                }
                _internalVersion = DateTime.Now;
            }
        }

        internal void ClearCache()
        {
            // Pre-increment: calls 1 to 20 return here. The 21st call passes, accepts changes and
            // resets the counter to 0, so the cycle repeats every 21 calls.
            if (++_clearCacheCount <= 20) return;
            // AcceptChanges marks every row in the schema dataset as unchanged. It is skipped when
            // no dataset is loaded, but the counter is still reset.
            _schemaDataSet?.DataSet.AcceptChanges();
            _clearCacheCount = 0;
        }

        internal SecurityManager SecurityManager => _securityManager;

        public bool IsSecurityInitialized { get; set; }

        public ISqlReadSecurity GetSqlSecurity(Guid[] typeIds, Guid userFragmentId)
        {
            // Returns null when security is not initialized, and also when no security manager
            // exists.
            return IsSecurityInitialized ? SecurityManager?.GetSqlSecurity(typeIds, userFragmentId) : null;
        }

        public AttributeSecurityDenyRules CurrentUserRules => SecurityManager?.CurrentUserRules;

        internal bool IsReadOnly => _isReadOnly;

        internal SchemaDataTableTable DataTableTable => _dataTableTable;

        internal SchemaDataConnectorTable DataConnectorTable => _dataConnectorTable;

        /// <summary>
        /// The first lookup runs through DontLoad. Only in minimal mode is a miss followed by an
        /// explicit load by name, after which the table is checked again. In full mode a missing
        /// name just yields false.
        /// </summary>
        public bool ContainsClass(string className)
        {
            if (!_objectClassTable.DontLoad(c => c.Contains(className)) && _minimalSchema)
            {
                new PartialSchemaLoader(_connectionFabric).LoadClasses(this, new List<string> { className });
            }
            return _objectClassTable.DontLoad(c => c.Contains(className));
        }

        public bool ContainsClass(Guid classID)
        {
            // Guid.Empty never triggers a load; the result is simply whatever the table holds for
            // it.
            if (classID != Guid.Empty
                && !_objectClassTable.DontLoad(c => c.Contains(classID))
                && _minimalSchema)
            {
                new PartialSchemaLoader(_connectionFabric).LoadClasses(this, new List<Guid> { classID });
            }

            return _objectClassTable.DontLoad(c => c.Contains(classID));
        }

        /// <summary>
        /// Uses the same load-then-look-up pattern as ContainsClass, but returns null instead of
        /// throwing when the class is still absent after the load attempt.
        /// </summary>
        public ObjectClass GetClass(string className)
        {
            if (!_objectClassTable.DontLoad(c => c.Contains(className))
                && _minimalSchema)
            {
                new PartialSchemaLoader(_connectionFabric).LoadClasses(this, new List<string> { className });
            }
            return _objectClassTable.DontLoad(c => c.Contains(className) ? c[className] : null);
        }

        public ObjectClass GetClass(Guid classID)
        {
            if (!_objectClassTable.DontLoad(c => c.Contains(classID))
                && _minimalSchema)
            {
                new PartialSchemaLoader(_connectionFabric).LoadClasses(this, new List<Guid> { classID });
            }
            return _objectClassTable.DontLoad(c => c.Contains(classID) ? c[classID] : null);
        }

        /// <summary>
        /// Returns at once if the attribute is already in the attribute table. Otherwise it loads
        /// through PartialSchemaLoader, and, unlike GetClass, does so whether or not minimal mode
        /// is on.
        /// </summary>
        public void LoadClassByAttributeId(Guid attributeId)
        {
            if (_objectAttributeTable.TryGetValue(attributeId, out _))
                return;
            new PartialSchemaLoader(_connectionFabric).LoadClassByAttributeId(this, attributeId);
        }

        /// <summary>
        /// Counts as already loaded when any tree structure has this attribute as its parent.
        /// Otherwise it loads by the attribute's ID, also without checking minimal mode.
        /// </summary>
        public void LoadObjectTreeStructureByAttribute(ObjectAttribute objectAttribute)
        {
            // Be sure to have the relation loaded
            if (_objectTreeStructureTable.Any(t => t.ParentObjectAttribute == objectAttribute))
                return;

            new PartialSchemaLoader(_connectionFabric).LoadObjectTreeStructureByAttribute(this, objectAttribute.ID);
        }

        IDataDefinition ISchemaManager.GetClass(string className)
        {
            return GetClass(className);
        }

        IDataDefinition ISchemaManager.GetClass(Guid classID)
        {
            return GetClass(classID);
        }

        public void AddClass(ObjectClass newClass)
        {
            _objectClassTable.Add(newClass);
        }

        public void RemoveClass(Guid id)
        {
            _objectClassTable.Remove(id);
        }

        /// <summary>
        /// Null-safe so that it can be read before ResetSchema has created the table.
        /// </summary>
        public int CountClass => _objectClassTable?.Count ?? 0;

        public SchemaClassTable<ObjectClass> ObjectClasses => _objectClassTable;
        /// <summary>
        /// ConfigurationItems is the type table and DataDefinitions the class table, exposed
        /// through the interface types rather than as copies.
        /// </summary>
        public IDictionarySchemaBase<IConfigurationItem> ConfigurationItems => _objectTypeTable;
        public IDictionarySchemaBase<IDataDefinition> DataDefinitions => _objectClassTable;
        public IDictionarySchemaBase<IRelation> Relations => _objectRelationTable;

        /// <summary>
        /// Wraps the live class table so that callers get an enumerable only, without access to the
        /// table's own members.
        /// </summary>
        internal Enumerator<ObjectClass> Classes => new Enumerator<ObjectClass>(_objectClassTable);

        /// <summary>
        /// Unlike GetHistoryConnector, this ignores the schema version and depends only on whether
        /// the history connector is registered.
        /// </summary>
        internal string GetHistoryDatabaseName => _dataConnectorTable.Contains(HistoryConnectorName) ? _dataConnectorTable[HistoryConnectorName].DatabaseName : null;

        internal SchemaDataConnector GetHistoryConnector()
        {
            // For example, Main=1, Minor=19 returns null even when a history connector exists,
            // while Main=2, Minor=0 returns it.
            SchemaDataConnector result = null;
            // The history connector is used only from schema version 1.20; a higher main version
            // qualifies regardless of the minor part.
            if ((VersionMain > 1 || (VersionMain == 1 && VersionMinor >= 20)) && _dataConnectorTable.Contains(HistoryConnectorName))
            {
                result = _dataConnectorTable[HistoryConnectorName];
            }

            return result;
        }

        /// <summary>
        /// Makes sure a SchemaCache subfolder exists, then hands four callbacks to the versioned
        /// file cache. They read the current version through the engine, build from the database
        /// (returning version and dataset), read a cached file, and write a dataset with its
        /// schema. The dataset that comes back is then read without a transaction.
        /// </summary>
        internal void InitWithFileCache(string directory, SPSDataEngine engine)
        {
            string cacheDir = Path.Combine(directory, "SchemaCache");
            if (!Directory.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);
            }

            var stream = new VersionedFileCache<SchemaDataSet>(cacheDir, "schemacache", "talnerex.sps.schemamanager.cache", TimeSpan.FromMinutes(5));
            stream.TryLoadFromCacheOrBuildFromDb(
                () => SchemaVersionLoader.GetVersion(engine),
                () =>
                    {
                        // LoadSchemaDataSet resets and fills the schema tables as part of loading.
                        // ReadFromDataSet then rebuilds them from the returned dataset.
                        var schemaDataSet = LoadSchemaDataSet(null);
                        return (SchemaVersionLoader.GetVersion(schemaDataSet), schemaDataSet);
                    },
                (path) =>
                    {
                        try
                        {
                            var dataSet = new DataSet();
                            dataSet.ReadXml(path);
                            return new SchemaDataSet(dataSet);
                        }
                        catch
                        {
                            // Any read or parse failure yields null instead of an exception, so a
                            // damaged cache file does not raise an error here.
                            return null;
                        }
                    },
                (schemaDataSet, fileStream) =>
                    {
                        schemaDataSet.DataSet.WriteXml(fileStream, XmlWriteMode.WriteSchema);
                    },
                out var schemaDataSetResult);
            ReadFromDataSet(schemaDataSetResult);
        }

        public SchemaClassTable<SchemaDataIndex> DataIndexTable => _dataIndexTable;

        public SchemaClassTable<ObjectGroup> ObjectGroups => _objectGroupTable;

        public SchemaClassTable<ObjectTreeStructure> ObjectTreeStructures => _objectTreeStructureTable;

        public SchemaClassTable<ObjectClass> PickupObjectClasses => _pickupObjectClasses;

        public SchemaClassTable<ObjectRelation> ObjectRelations => _objectRelationTable;

        public SchemaClassTable<ObjectType> ObjectTypes => _objectTypeTable;

        public SchemaClassTable<ObjectAttribute> ObjectAttributes => _objectAttributeTable;

        /// <summary>
        /// Returns a new clone on each read. It requires a loaded dataset, since _schemaDataSet is
        /// null until one of the build methods sets it.
        /// </summary>
        public SchemaDataSet SchemaDataSetSchema => _schemaDataSet.Clone();

        internal SchemaDataConnector DefaultDataConnector => _defaultDataConnector;

        internal SchemaDataSet SchemaDataSet => _schemaDataSet;

        /// <summary>
        /// In full mode each read returns a new DataSetWriteContext over the current dataset. In
        /// minimal mode every read returns the one shared DirectSqlWriteContext, which is the same
        /// instance DirectWriteContext returns.
        /// </summary>
        internal ISchemaWriteContext WriteContext
        {
            get
            {
                ISchemaWriteContext result;
                if (!_minimalSchema)
                {
                    result = new DataSetWriteContext(_schemaDataSet);
                }
                else
                {
                    result = _directSqlWriteContext ?? (_directSqlWriteContext = new DirectSqlWriteContext());
                }

                return result;
            }
        }

        internal DirectSqlWriteContext DirectWriteContext => _directSqlWriteContext ?? (_directSqlWriteContext = new DirectSqlWriteContext());

        internal bool IsMinimalMode => _minimalSchema;

        /// <summary>
        /// Restamped by ResetSchema, the build methods and UpdateDependencies; it is also settable
        /// internally.
        /// </summary>
        public DateTime InternalVersion { get => _internalVersion; internal set => _internalVersion = value; }

        public int VersionMain { get; internal set; }

        public int VersionMinor { get; internal set; }

        /// <summary>
        /// Written by LoadVersion from the version row and by UpdateDependencies with the current
        /// time in whole seconds.
        /// </summary>
        public DateTime CustomVersionDate { get => _customVersionDate; internal set => _customVersionDate = value; }

        internal bool LoadObsolete { get; set; }

        internal bool LoadStaging { get; set; }

        internal bool SkipLocalization { get; set; }
        public bool HideMode { get; internal set; }

        /// <summary>
        /// Forwards both GetEnumerator calls to the wrapped table, so iteration runs over the live
        /// table rather than a snapshot.
        /// </summary>
        internal class Enumerator<T> : IEnumerable<T> where T : class, ISchemaClassTableMember
        {
            readonly SchemaClassTable<T> _table;

            internal Enumerator(SchemaClassTable<T> table)
            {
                _table = table;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable)_table).GetEnumerator();
            }

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return ((IEnumerable<T>)_table).GetEnumerator();
            }
        }
    }
}
