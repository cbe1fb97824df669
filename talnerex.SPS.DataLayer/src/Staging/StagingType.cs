/*
 * Validates and imports one staging object type into its production type. The constructor resolves
 * the staging and production schema types, then builds class, relation and cross-reference
 * collections from the staging type's related classes. ValidateImport and ImportToDB share one
 * order: apply import flags, reset cross references, then run a chained set of schema checks whose
 * count queries set _hasSchemaErrors through an event handler. ImportToDB also prepares new IDs
 * and cross-reference rows, stops if checks failed, and then runs insert, update and delete
 * commands page by page over ranges of staging GUIDs. The collection classes below key their
 * entries by name without regard to case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnonex.Common;

using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Staging.Collections;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Staging
{
    public class StagingType: StagingBase
    {
        /// <summary>
        /// ID of the schema object class behind the type registered under Name, set once in the
        /// constructor.
        /// </summary>
        public Guid TypeClassID { get; }

        private StagingClassCollection _classes;
        private StagingRelationCollection _relations;
        private CrossReferenceCollection _classCrossReferences;
        private CrossReferenceCollection _relationCrossReferences;
        /// <summary>
        /// ID of the type cross-reference class (Prefix-CR-ProductionName); GetPageGuids reads its
        /// main table to split import work into pages.
        /// </summary>
        private readonly Guid _typeCrossReferenceID;

        public StagingClassCollection Classes => _classes;
        public StagingRelationCollection Relations => _relations;
        public CrossReferenceCollection ClassCrossReferences => _classCrossReferences;
        public CrossReferenceCollection RelationCrossReferences => _relationCrossReferences;

        /// <summary>
        /// The as-cast yields null rather than throwing when the schema class is of another kind.
        /// </summary>
        internal Schema.Internal.ObjectType StagingObjectType => StagingSchemaPublicClass as Schema.Internal.ObjectType;
        internal Schema.Internal.ObjectType ProductionObjectType => ProductionSchemaPublicClass as Schema.Internal.ObjectType;
        public TypeCrossReference TypeCrossReference { get; private set; }
        /// <summary>
        /// Rows per page when ImportToDB gets no positive page size.
        /// </summary>
        public const Int32 DefaultPageSize = 1000;

        /// <summary>
        /// The Context Id of the Staging component <see cref="StagingContextName"/>.
        /// </summary>
        private static readonly Guid StagingContextId = new Guid("{e066e3e2-75d2-494d-94c4-8719d6fafb6d}");

        /// <summary>
        /// The Context matching the <see cref="StagingContextId"/>, which should be used to make database changes caused by importing the staging area.
        /// </summary>
        private const string StagingContextName = "GDIE Import";

        /// <summary>
        /// Copied into every HistoryContext that RunCommand opens for import commands.
        /// </summary>
        public Guid ComplianceRuleContextId { get; set;}

        /// <summary>
        /// Read from configuration on each access. A missing, empty, zero or negative value, or any
        /// exception while reading or parsing (such as the text "abc"), falls back to 600; e.g.
        /// "120" gives 120 and "0" gives 600.
        /// </summary>
        public static Int32 CommandTimeOut
        {
            get
            {
                try
                {
                    IConfigurationProvider config = Valnonex.Common.Configuration.ConfigurationProviderResolver.ConfigurationProvider;
                    String ctoString = config["talnerex.SPS.DataLayer-commandTimeOutGDIE"];
                    if (!string.IsNullOrEmpty(ctoString))
                    {
                        Int32 cto = Int32.Parse(ctoString);
                        if (cto > 0)
                            return cto;
                    }
                    return 600;
                }
                catch
                {
                    return 600;
                }
            }
        }


        /// <summary>
        /// With prefix P and name N, the staging type P-N and the production type N must both exist
        /// in the schema, or an SPSSchemaBuilderException is thrown before any collection is built.
        /// </summary>
        public StagingType(String productionName, String prefix) : base(prefix, null)
        {
            if(!SchemaManager.ObjectTypes.Contains(prefix+"-"+productionName))
                throw new Schema.SPSSchemaBuilderException( typeof(StagingType),"StagingTypePrefixNameNotFound", prefix, productionName);
            
            
            StagingSchemaPublicClass = SchemaManager.ObjectTypes[ prefix+"-"+productionName];
         


            if( !SchemaManager.ObjectTypes.Contains(productionName))
                throw new Schema.SPSSchemaBuilderException( typeof(StagingType),"TypeNameNotFound",productionName);
           
            ProductionSchemaPublicClass = SchemaManager.ObjectTypes[ productionName ];

            
            // Name comes from the base class; the type it names must already be resolvable here.
            TypeClassID = SchemaManager.ObjectTypes[Name].SchemaObjectClass.ID;

            // Must run before the lookup below, since FillCollections is what adds the type cross
            // reference to _classCrossReferences.
            FillCollections();

            String typeCrossReferenceIDName = Prefix + "-CR-" + ProductionName;
            // TypeCrossReference names itself Prefix-CR-ProductionName, so this finds the entry
            // just added; the indexer returns null for an unknown name, which would make .ID
            // throw.
            this._typeCrossReferenceID = _classCrossReferences[typeCrossReferenceIDName].ID;

        }

        /// <summary>
        /// Puts the type cross reference into ClassCrossReferences first, then adds each related
        /// class of the staging type together with its relations and relation cross references.
        /// </summary>
        private void FillCollections()
        {
            //Container
            
            _classes = new StagingClassCollection(this);
            _relations = new StagingRelationCollection(this);
            _classCrossReferences = new CrossReferenceCollection(this);
            _relationCrossReferences = new CrossReferenceCollection(this);

            //Type
            TypeCrossReference = new TypeCrossReference(Prefix, ProductionName, ProductionObjectType.SchemaObjectClass.Name, this);
            ClassCrossReferences.Add(TypeCrossReference);

            //Related Classes
            foreach (Schema.Internal.ObjectClass relatedClass in StagingObjectType.RelatedClasses)
            {
                // The production class name is the meta-info Value, or its CustomValue when Value
                // is null.
                StagingClass sc = new StagingClass(Prefix, relatedClass.Name, relatedClass.MetaInfo[StagingSchemaClass.ProductionClassName].Value ?? relatedClass.MetaInfo[StagingSchemaClass.ProductionClassName].CustomValue, this);

                Classes.Add(sc);

                // Relations whose name is already present are skipped, so classes sharing a
                // relation add it once.
                Relations.Add(sc.Relations);


                if (ProductionSchemaPublicClass is Schema.Internal.ObjectType productionObject)
                {
                    // Classes the production type lists as single mandatory get no class cross
                    // reference here. A duplicate name would make the Hashtable throw, unlike the
                    // relation merges, which skip duplicates.
                    if (sc.ClassCrossReference != null && !productionObject.RelatedClassesSingleMandatory.Contains(sc.ProductionID))
                        ClassCrossReferences.Add(sc.ClassCrossReference);
                }
                RelationCrossReferences.Add(sc.RelationCrossReferences);
            }


        }


        /// <summary>
        /// Runs the schema checks without importing. stopOnError is handed to BreakExecution of any
        /// count query that finds errors; the result is true when no count query reported a row
        /// with a nonzero Import-Check.
        /// </summary>
        public Boolean ValidateImport(Boolean stopOnError)
        {
            this._breakExecution = stopOnError;
            this._hasSchemaErrors = false;

            // Ignore flags must be set first: the checks built below read IgnoreOnInsert of the
            // type and its classes.
            SetSchemaIgnoreInfo();

            // Resets run and commit in their own transaction before any check is built or
            // executed.
            ResetCrossReferences();

            // Null when no cross reference queued a check; then nothing runs and the result is
            // true.
            CommandBase check = GetImportDataCheckCommand();
            if (check != null)
            {
                try
                {
                    check.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, null, CommandTimeOut, true);
                    check.Execute();
                    check.CommitTransaction();
                }
                catch
                {
                    check.RollBackTransaction();
                    throw;
                }
            }
            return !_hasSchemaErrors;
        }

        public void ImportToDB()
        {
            ImportToDB(DefaultPageSize);
        }

        /// <summary>
        /// Full import. Break-on-error is always set, so a failing count query gets BreakExecution
        /// true. Example: pageSize 0 or -5 becomes 1000.
        /// </summary>
        public void ImportToDB( Int32 pageSize)
        {
            if (pageSize <= 0)
                pageSize = DefaultPageSize;

            this._breakExecution = true;
            SetSchemaIgnoreInfo();

            this._hasSchemaErrors = false;

            ResetCrossReferences();

            CommandBase check = GetImportDataCheckCommand();
            // Appends new-ID updates and cross-reference inserts to the check chain, so checks and
            // preparation commit together in one transaction.
            PrepareImport(ref check);

            RunCommand(check, true);

            // Errors were recorded by the handler during RunCommand; the import stops before any
            // insert, update or delete command is built.
            if (this._hasSchemaErrors)
                throw new SPSDataEngineException(typeof(StagingType), "SchemaErrors");

            // Actions run in this fixed order; each action finishes all its pages before the next
            // begins.
            ImportAction[] toDoList = new[] { ImportAction.Insert, ImportAction.Update, ImportAction.Delete };

            foreach (ImportAction action in toDoList)
            {
                // GetPageGuids is lazy: its query runs only when the loop below enumerates it,
                // after the command is built, so each action's pages see rows committed by earlier
                // actions, and an action with no command never queries.
                IEnumerable<Tuple<Guid, Guid>> guidPages = GetPageGuids(pageSize, action);

                CommandBase commandQueue = BuildImportCommand(action);
                if (commandQueue == null)
                    continue;
                // TypeCrossReference's import filters refer to these two parameters as the page
                // bounds.
                commandQueue.AsqlParameters.Add("@PagingStart", AttributeType.GuidType);
                commandQueue.AsqlParameters.Add("@PagingEnd", AttributeType.GuidType);

                foreach (Tuple<Guid, Guid> guidPage in guidPages)
                {
                    commandQueue.AsqlParameters["@PagingStart"].Value = guidPage.Item1;
                    commandQueue.AsqlParameters["@PagingEnd"].Value = guidPage.Item2;
                    // Each page is its own retried transaction; a failure on a later page leaves
                    // earlier pages committed.
                    RunCommand(commandQueue);
                }
            }
        }

        /// <summary>
        /// Splits the cross-reference rows of one action into pages by their Staging GUID. The
        /// query takes every pageSize-th Staging value in order plus the largest, and the loop
        /// turns them into (previous, current] pairs starting from Guid.Empty. Example with 2500
        /// rows and pageSize 1000: rows 1000, 2000 and 2500 give (Empty, g1000], (g1000, g2000],
        /// (g2000, g2500]; with exactly 2000 rows UNION drops the duplicate maximum, giving two
        /// pages; with no rows nothing is yielded.
        /// </summary>
        private IEnumerable<Tuple<Guid, Guid>> GetPageGuids(Int32 pageSize, ImportAction importAction)
        {
            String crTableName = SPSDataEngineSchemaReader.ClassGetMainTableName(this._typeCrossReferenceID);
            System.Data.DataSet resultSet = new System.Data.DataSet();

            var cmd = talnerex.SPS.DataLayer.Command.DirectDbCommand.ConnectionCreator().CreateCommand();
            // rownr%pageSize=0 picks the page ends; _maxId adds the last GUID so a final partial
            // page is closed.
            cmd.CommandText = $@"
with _ids as 
(
	select ROW_NUMBER() OVER(ORDER BY staging) rownr, staging
	from [{ crTableName }] where [Import-Action]={ (int)importAction }
),
_maxId as
(
	select top 1 0 rownr, staging
	from [{ crTableName }] where [Import-Action]={ (int)importAction } order by staging desc
)
select staging from _ids where rownr%{ pageSize }=0
UNION
select staging from _maxId
 order by staging
";

            DirectDbCommand.FillDataSet(cmd, resultSet, -1, 0);

            Guid previousGuid = Guid.Empty;
            foreach (System.Data.DataRow dr in resultSet.Tables[0].Rows)
            {
                // Null Staging values are skipped and do not move the lower bound.
                if (!dr.IsNull(0))
                {
                    yield return new Tuple<Guid, Guid>(previousGuid, (Guid)dr[0]);
                    previousGuid = (Guid)dr[0];
                }
            }
        }

        /// <summary>
        /// Runs a command chain in one transaction under a new HistoryContext. TransientRetry
        /// repeats the whole attempt, including a fresh context with a new sequential GUID; the
        /// transaction is rolled back before the exception is rethrown to the retry policy, and the
        /// context is closed after every attempt.
        /// </summary>
        private void RunCommand(CommandBase importCommand, bool disableHistory=false)
        {
            // A null chain is a no-op.
            if (importCommand != null)
            {
                TransientRetry.Get().Retry().Execute(() =>
                {
                    HistoryContext readHistoryContext = new HistoryContext(SequentialGuid.NewSqlGuid(), StagingContextId, StagingContextName) { ComplianceRuleContextId = this.ComplianceRuleContextId };
                    try
                    {
                        importCommand.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, readHistoryContext, CommandTimeOut, disableHistory);
                        importCommand.Execute();
                        importCommand.CommitTransaction();
                    }
                    catch
                    {
                        importCommand.RollBackTransaction();
                        throw;
                    }
                    finally
                    {
                        readHistoryContext.CloseContext();
                    }
                });
            }
        }

        /// <summary>
        /// Chains checks of class cross references first, then relation cross references, into one
        /// command; null if neither adds one.
        /// </summary>
        private CommandBase GetImportDataCheckCommand()
        {
            CommandBase check = null;

            CheckCrossReferences(ClassCrossReferences, ref check);
            CheckCrossReferences(RelationCrossReferences, ref check);

            return check;
        }

        /// <summary>
        /// Resets every class and relation cross reference and runs the chained commands in one
        /// retried transaction with history disabled; nothing runs when no reset command was
        /// produced.
        /// </summary>
        private void ResetCrossReferences()
        {
            CommandBase clear = null;

            clear = Reset(ClassCrossReferences, clear);

            clear = Reset(RelationCrossReferences, clear);

            if (clear != null)
            {
                TransientRetry.Get().Retry().Execute(() =>
                {
                    try
                    {
                        clear.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, null, CommandTimeOut, true);
                        clear.Execute();
                        clear.CommitTransaction();
                    }
                    catch
                    {
                        clear.RollBackTransaction();
                        throw;
                    }
                });
            }
        }

        /// <summary>
        /// Flags are looked up by this type's ID in the supplied manager.
        /// </summary>
        internal override bool HasMetaInfoFlag(ImportFlag flag, ImportFlagManager flagManager)
        {
            return flagManager.TypeHasFlag(ID, flag);
        }

        /// <summary>
        /// Recomputes ignore flags from a freshly loaded ImportFlagManager. The type ignores
        /// inserts or updates unless it carries ImportOnInsert or ImportOnUpdate; relatedInsert and
        /// relatedUpdate tell whether any related class carries those flags, and each staging class
        /// receives both aggregates and the manager.
        /// </summary>
        private void SetSchemaIgnoreInfo()
        {
            IgnoreOnInsert = true;
            ImportFlagManager flagManager = new ImportFlagManager();
            flagManager.Load();
            if (flagManager.TypeHasFlag(ID, ImportFlag.ImportOnInsert))
                IgnoreOnInsert = false;

            IgnoreOnUpdate = true;
            if (flagManager.TypeHasFlag(ID, ImportFlag.ImportOnUpdate))
                IgnoreOnUpdate = false;
             
            Boolean relatedInsert = StagingClass.ContainsFlag(ImportFlag.ImportOnInsert, StagingObjectType.RelatedClasses, flagManager);
            Boolean relatedUpdate = StagingClass.ContainsFlag(ImportFlag.ImportOnUpdate, StagingObjectType.RelatedClasses, flagManager);
            foreach (StagingClass sc in Classes)
            {
                sc.SetIgnoreInfo(relatedInsert, relatedUpdate, flagManager);
                sc.SetIgnoreInfo(flagManager);
            }
        }

        /// <summary>
        /// Each Reset receives the chain so far and returns the extended chain.
        /// </summary>
        private CommandBase Reset(CrossReferenceCollection crossReferences, CommandBase check)
        {
            foreach (CrossReference cr in crossReferences)
                check = cr.Reset(check);
            return check;
        }

        /// <summary>
        /// Chains the type cross reference's import first, then each staging class's; classes come
        /// in Hashtable order, not insertion order. Null means nothing to run for this action.
        /// </summary>
        private CommandBase BuildImportCommand(ImportAction action)
        {
            CommandBase commandQueue = null;
            if (TypeCrossReference != null)
                commandQueue = TypeCrossReference.BuildImport(null, action);
            foreach (StagingClass sc in Classes)
                commandQueue = sc.BuildImport(commandQueue, action);
            return commandQueue;
        }

        /// <summary>
        /// Order: new IDs for every class cross reference (the type's included), then the type's
        /// insert preparation unless the type ignores inserts, then preparation of each class cross
        /// reference whose staging class does not ignore inserts.
        /// </summary>
        private void PrepareImport(ref CommandBase importCommand)
        {
            foreach (CrossReference cr in ClassCrossReferences)
                importCommand = cr.UpdateNewID(importCommand);

            if (TypeCrossReference != null && !IgnoreOnInsert)
                importCommand = TypeCrossReference.PrepareInsert(importCommand);
            foreach (CrossReference cr in ClassCrossReferences)
                if (cr is ClassCrossReference classCrossReference && !classCrossReference.StagingClass.IgnoreOnInsert)
                    importCommand = classCrossReference.PrepareInsert(importCommand);
        }


        /// <summary>
        /// Queues schema checks for one collection, the type cross reference's first when it is in
        /// the collection, then one count of flagged rows per cross reference.
        /// </summary>
        private void CheckCrossReferences(CrossReferenceCollection crossReferences, ref CommandBase check)
        {
            //Benötigte Abhängigkeiten vorweg prüfen
            if (TypeCrossReference!=null && crossReferences.Contains(TypeCrossReference.Name))
                check = TypeCrossReference.CheckSchema(check);

            foreach (CrossReference cr in crossReferences)
                if (cr != TypeCrossReference)
                    check = cr.CheckSchema(check);

            foreach (CrossReference cr in crossReferences)
            {
                //ErrorCount zählen
                ScalarQueryCommand checkErrorCount = new ScalarQueryCommand(cr.ID, "COUNT(all, [" + cr.Name + "].*) AS Result", "[Import-Check] <> 0", SchemaManager);

                // Each count reports to CheckCommandExecutedHandler, which records errors on this
                // instance.
                checkErrorCount.executedHandler += CheckCommandExecutedHandler;

                // Without a check chain the count queries are not queued.
                check?.Add(checkErrorCount);
            }
        }

        /// <summary>
        /// Set per run from stopOnError (always true in ImportToDB) and copied onto failing count
        /// queries.
        /// </summary>
        Boolean _breakExecution;
        /// <summary>
        /// Cleared at the start of each run and set by CheckCommandExecutedHandler.
        /// </summary>
        Boolean _hasSchemaErrors;

        /// <summary>
        /// Any nonzero count marks schema errors; BreakExecution gets the current stop setting.
        /// </summary>
        private void CheckCommandExecutedHandler(Object source, EventArgs args)
        {
            if (source is ScalarQueryCommand cmd)
            {
                if ((int)cmd.Result != 0)
                {
                    cmd.BreakExecution = _breakExecution;
                    _hasSchemaErrors = true;
                }
            }
        }

        /// <summary>
        /// Called by StagingRelationCollection.Add for every added relation; does nothing.
        /// </summary>
        internal void OnAdd(StagingRelation stagingRelation)
        {
        }
    }
}

namespace talnerex.SPS.DataLayer.Staging.Collections
{
    /// <summary>
    /// Add throws on a name already present, the indexer returns null for an unknown one, and
    /// enumeration follows Hashtable order.
    /// </summary>
    public class CrossReferenceCollection
    {
        private readonly Hashtable hashtable;
        private StagingType container;

        internal CrossReferenceCollection(StagingType container)
        {
            this.container = container;
            hashtable = new Hashtable();
        }

        public CrossReference this[string name]
        {
            get { return hashtable[name.ToUpper()] as CrossReference; }
        }

        internal void Add(CrossReference crossReference)
        {
            hashtable.Add(crossReference.Name.ToUpper(), crossReference);
        }

        /// <summary>
        /// Merges another collection, skipping names already present instead of throwing.
        /// </summary>
        internal void Add(CrossReferenceCollection crossReferenceCollection)
        {
            foreach (CrossReference cr in crossReferenceCollection)
                if (!Contains(cr.Name))
                    Add(cr);
        }

        public bool Contains(string name)
        {
            return hashtable.Contains(name.ToUpper());
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return hashtable.Values.GetEnumerator();
        }
    }


    /// <summary>
    /// The indexer throws KeyNotFoundException on an unknown name; Add throws on a duplicate.
    /// </summary>
    public class StagingAttributeCollection : IEnumerable<StagingAttribute>
    {
        private readonly Dictionary<string, StagingAttribute> _content = new Dictionary<string, StagingAttribute>(StringComparer.InvariantCultureIgnoreCase);

        internal StagingAttributeCollection()
        {

        }

        public StagingAttribute this[string name]
        {
            get { return _content[name.ToUpper()]; }
        }

        internal void Add(StagingAttribute stagingAttribute)
        {
            _content.Add(stagingAttribute.Name, stagingAttribute);
        }

        public bool Contains(string name)
        {
            return _content.ContainsKey(name);
        }

        IEnumerator<StagingAttribute> IEnumerable<StagingAttribute>.GetEnumerator()
        {
            return _content.Values.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return _content.Values.GetEnumerator();
        }
    }


    /// <summary>
    /// Same keying and null-on-missing lookup as CrossReferenceCollection, for staging classes.
    /// </summary>
    public class StagingClassCollection
    {
        private StagingType container;
        private readonly Hashtable hashtable;

        internal StagingClassCollection( StagingType container)
        {
            this.container = container;
            hashtable = new Hashtable();
        }

        public StagingClass this[string name]
        {
            get { return hashtable[name.ToUpper()] as StagingClass; }
        }

        internal void Add(StagingClass stagingClass)
        {
            hashtable.Add(stagingClass.Name.ToUpper(), stagingClass);
        }

        public bool Contains(string name)
        {
            return hashtable.Contains(name.ToUpper());
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return hashtable.Values.GetEnumerator();
        }
    }



    /// <summary>
    /// The indexer throws on an unknown name; Add notifies the owning StagingType.
    /// </summary>
    public class StagingRelationCollection : IEnumerable<StagingRelation>
    {
        private readonly StagingType _container;
        private readonly Dictionary<string, StagingRelation> _content = new Dictionary<string, StagingRelation>( StringComparer.InvariantCultureIgnoreCase);

        internal StagingRelationCollection(StagingType container)
        {
            _container = container;
        }

        public StagingRelation this[string name]
        {
            get { return _content[name]; }
        }

        internal void Add(StagingRelation stagingRelation)
        {
            _content.Add(stagingRelation.Name, stagingRelation);
            _container?.OnAdd(stagingRelation);
        }

        /// <summary>
        /// Skips relations whose name is already present.
        /// </summary>
        internal void Add(StagingRelationCollection stagingRelationCollection)
        {
            foreach (StagingRelation sr in stagingRelationCollection)
                if (!Contains(sr.Name))
                    Add(sr);
        }

        public bool Contains(string name)
        {
            return _content.ContainsKey(name);
        }

        IEnumerator<StagingRelation> IEnumerable<StagingRelation>.GetEnumerator()
        {
            return _content.Values.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return _content.Values.GetEnumerator();
        }
    }


    /// <summary>
    /// DictionaryBase hooks tie every insert and remove to the owning StagingSchemaClass.
    /// </summary>
    public sealed class StagingSchemaAttributeCollection : DictionaryBase
    {
        private readonly StagingSchemaClass container;

        internal StagingSchemaAttributeCollection(StagingSchemaClass container)
        {
            this.container = container;
        }

        public StagingSchemaAttribute this[string name]
        {
            get
            {
                // Null or empty names give null instead of a lookup.
                if (name == null || name.Length == 0)
                    return null;

                return Dictionary[name.ToUpper()] as StagingSchemaAttribute;
            }
        }

        public StagingSchemaAttribute Add(string name)
        {
            StagingSchemaAttribute lclStagingSchemaAttribute = new StagingSchemaAttribute(name);
            Dictionary.Add(name.ToUpper(), lclStagingSchemaAttribute);
            return lclStagingSchemaAttribute;
        }


        public void Remove(string name)
        {
            Dictionary.Remove(name.ToUpper());
        }

        public bool Contains(string name)
        {
            return Dictionary.Contains(name.ToUpper());
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Dictionary.Values.GetEnumerator();
        }

        /// <summary>
        /// Any insert or remove sets the container's AttributeCreation to Basic.
        /// </summary>
        protected override void OnInsert(object key, object value)
        {
            container.AttributeCreation = AttributeCreation.Basic;
        }

        protected override void OnRemove(object key, object value)
        {
            container.AttributeCreation = AttributeCreation.Basic;
        }

        /// <summary>
        /// DictionaryBase calls this before storing an entry, so an exception from the container's
        /// OnValidate aborts the Add.
        /// </summary>
        protected override void OnValidate(object key, object value)
        {
            StagingSchemaAttribute stagingSchemaAttribute = value as StagingSchemaAttribute;
            container.OnValidate(stagingSchemaAttribute);
        }
    }
}
