using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using System.Data;
using System.Collections;
using System.Globalization;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Localization;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Transaction;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;


using Valnonex.Resources;
using Valnonex.Common;
using Valnonex.Contracts.Platform;
using Valnonex.Hosting.Contracts;
using ObjectRelationType = talnerex.SPS.DataLayer.Schema.ObjectRelationType;
using AttributeRelationRole = talnerex.SPS.DataLayer.Schema.AttributeRelationRole;
using RelationCascade = talnerex.SPS.DataLayer.Schema.RelationCascade;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Summary description for SPSDataRelationBase.
    /// </summary>
    /// 
#pragma warning disable S1698 // == should be used instead of Equals for comparing numbers
    [Serializable()]
    public abstract class SPSDataRelationBase : SPSDataBase, ISerializable, ISPSDataRelationBase
    {
        /// <summary>
        /// DataSet containing alle base data and traits.
        /// </summary>
        /// <value></value>
        private DataSet _relationDataSet;
        /// <summary>
        /// Not serialized as a field: both serialization paths write it out as a string, and each
        /// constructor rebuilds it from that string, which lets the field stay readonly.
        /// </summary>
        [NonSerialized]
        private readonly FragmentRequestRelatedList _related;
        /// <summary>
        /// Created over BaseDataSet in each constructor and in CopyTo; the DataStructureHelper
        /// property re-binds it to the current BaseDataSet on every read, because BaseDataSet can
        /// be replaced later, for example by the backup restore in Update and Delete.
        /// </summary>
        [NonSerialized]
        private DataStructureHelper _dataStructureHelper;
        #region Abstract

        /// <summary>
        /// Members each concrete item supplies: the type and class schema it maps to, the master
        /// table whose rows stand for it, the ASQL text selecting its own rows per class, and the
        /// extra tables it adds to an update. ObjectType may be null; UpdateField and
        /// CheckInsertAllowed handle that case.
        /// </summary>
        internal abstract ObjectType ObjectType { get; }
        public abstract Guid TypeID { get; }
        internal abstract ObjectClass BaseClass { get; }
        internal abstract IList<ObjectClass> ContainedBaseClasses { get; }
        internal abstract DataTable MasterTable { get; }
        internal abstract string SchemaContext { get; }
        internal abstract ArchiveContext SchemaContextArchive { get; }
        /// <summary>
        /// Returns ASQL where-text that selects this instance's rows in the given class;
        /// GetClassIDs uses the text as it is, GetInstanceBaseExpression parses it into an
        /// expression.
        /// </summary>
        internal abstract string GetInstanceAsql(ObjectClass forClass);
        public abstract Guid ObjectID { get; }
        internal abstract void AddTablesToBuilderForChange(UpdateCommandBuilder builder);

        #endregion

        /// <summary>
        /// Gets or sets the secured.
        /// </summary>
        /// <value></value>
        public IsSecured IsSecured { get; set; }

        #region Constructing

        // constructors
        internal SPSDataRelationBase()
        {
            // The relation data set starts empty, the helper is bound to the base data set set up
            // by the base constructor, and a new item defaults to secured access.
            _relationDataSet = new DataSet();
            _related = new FragmentRequestRelatedList(this);
            _dataStructureHelper = new DataStructureHelper(BaseDataSet);
            IsSecured = IsSecured.Secured;
        }

        internal SPSDataRelationBase(string value)
            : base(value)
        {
            // Reads the relation data set from the string at SerializationPosition, which the base
            // constructor has already moved past its own part; the position is passed by ref so
            // the related list continues where the surrogate stopped. The read order must match
            // SerializeToString.
            DataSetSurrogate ds = new DataSetSurrogate(value, ref SerializationPosition);
            _relationDataSet = ds.ConvertToDataSet();
            _related = new FragmentRequestRelatedList(this, value, ref SerializationPosition);
            _dataStructureHelper = new DataStructureHelper(BaseDataSet);
            IsSecured = IsSecured.Secured;
        }

        /// <summary>
        /// Counterpart of GetObjectData: values are fetched by name, so their order in
        /// SerializationInfo does not matter here.
        /// </summary>
        internal SPSDataRelationBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _relationDataSet = (DataSet)info.GetValue("relationDataSet", typeof(DataSet));
            // The related list was stored as a string of its own, so parsing starts at position 0
            // and not at a shared serialization position.
            var realtionList = (string)info.GetValue("related", typeof(string));
            var pos = 0;
            _related = new FragmentRequestRelatedList(this, realtionList, ref pos);
            _dataStructureHelper = new DataStructureHelper(BaseDataSet);
        }

        /// <summary>
        /// Returns a copy of the Dataset with the Object's relations.
        /// </summary>
        /// <remarks>This method returns a copy of the internally stored RelationDataSet, not the internal item itself</remarks>
        /// <returns></returns>
        public DataSet GetRelationDataSet()
        {
            // Returns null when no relation data set is set; otherwise DataSet.Copy gives
            // structure and data as a separate set, so a caller's edits don't reach the internal
            // one.
            return _relationDataSet?.Copy();
        }

        /// <summary>
        /// Direct access to the live set without copying; Update and Delete assign their backup
        /// copy back through it on failure, and RemoveAllRefTables replaces it with an empty set.
        /// </summary>
        internal DataSet RelationDataSet
        {
            get { return _relationDataSet; }
            set { _relationDataSet = value; }
        }

        #endregion

        #region Serializing

        /// <summary>
        /// Appends, in this order, the base serialization, the relation data set and the related
        /// list; the string constructor reads them back in exactly this order, so the sequence must
        /// not change.
        /// </summary>
        internal override String SerializeToString(SPSTypes spsTypes)
        {
            DataSetSurrogate ds = new DataSetSurrogate(RelationDataSet);
            var format = new StringBuilder(30000);
            format.Append(base.SerializeToString(spsTypes));
            // now the relations DataSet
            ds.SerializeToString(format);

            _related.SerializeToString(format);
            return format.ToString();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // With the binary remoting format the DataSet is serialized in binary form rather than
            // XML; the setting stays on the live set after this call.
            _relationDataSet.RemotingFormat = SerializationFormat.Binary;
            info.AddValue("relationDataSet", _relationDataSet);
            // The related list travels as one string under the name "related", which the
            // SerializationInfo constructor parses back from position 0.
            var realtionList = new StringBuilder(500);
            _related.SerializeToString(realtionList);
            info.AddValue("related", realtionList.ToString());

            base.GetObjectData(info, context);
        }

        #endregion

        #region Updating
        /// <summary>
        /// Prepares the update.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        internal void PrepareUpdate(SPSTransaction transaction)
        {
            // Runs before anything is written, so a refusal here leaves data sets and database
            // untouched. One localizer fabric serves all contained classes; FinalizeUpdate later
            // finalizes localizers for the same classes after the write.
            var localizerFabric = new LocalizerFabric(BaseDataSet);
            foreach (var classObject in ContainedBaseClasses)
            {
                // Pickup-value classes are refused only while the engine is protected; view-based
                // classes on the next check are refused in every case.
                if (classObject.ClassType == ObjectClassType.PickupValueClass && SPSDataEngine.Instance().IsProtected)
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UpdateOfPickupClass");

                if (classObject.ClassType == ObjectClassType.ViewBasedClass)
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UpdateOfViewbasedClass");


                // Localizers prepare only when the data set was not loaded with all cultures (see
                // AllCulturesLoaded); otherwise this step is skipped for every class.
                if (!AllCulturesLoaded)
                {
                    // For first prepare the originals
                    var localizer = localizerFabric.GetLocalizer(classObject, transaction);
                    localizer.PrepareUpdate();
                }
            }
        }

        /// <summary>
        /// Finalizes the update.
        /// </summary>
        internal void FinalizeUpdate()
        {
            // Finalization runs only for a non-invariant UI culture on a data set not loaded with
            // all cultures; the localizers here get no transaction, unlike in PrepareUpdate.
            if (!SPSDataEngine.Instance().IsInvariantCulture(CultureInfo.CurrentUICulture) && !AllCulturesLoaded)
            {
                var localizerFabric = new LocalizerFabric(BaseDataSet);
                foreach (var classObject in ContainedBaseClasses)
                {
                    var localizer = localizerFabric.GetLocalizer(classObject, null);
                    localizer.FinalizeUpdate();
                }
            }
            // Accepting changes after the database write makes the current values the new
            // originals and clears row states, so a later Update only sends newer edits.
            BaseDataSet.AcceptChanges();

            if (this is SPSObject spsObject)
            {
                spsObject.IsNew = false;
            }
        }
        #endregion

        #region Deleting
        /// <summary>
        /// Bereitet das Löschen der zu ids gehörenden Instanzen vor, so daß sie in der gleichen Transaktion noch über Where abgefragt werden können.
        /// </summary>
        /// <param name="ids">Als Dictionary&lt;String,List&lt;Guid&gt;&gt; muss ids GetClassIDs enthalten.</param>
        /// <returns>DataCommandCollection</returns>
        internal DataCommandCollection PrepareDeletion(Dictionary<string, List<Guid>> ids)
        {
            // Three command lists indexed 0 = prepare, 1 = do, 2 = process: list 0 receives
            // relation clean-up commands from AddRelationsForDeletion, lists 1 and 2 receive the
            // deletes of the instances themselves.
            DataCommandCollection result = new DataCommandCollection()
                {new List<DataCommand>(), new List<DataCommand>(), new List<DataCommand>()}; //Prepare, Do, Process
            WhereExpressionParser parser = new WhereExpressionParser();
            // The keys of ids are compared with class names; a class without an entry has nothing
            // to delete and is passed over before any checks or commands.
            foreach (ObjectClass objectClass in ContainedBaseClasses)
            {
                // as the list of GetClassIDs contains only GetClassIDs of existing Fragments which could be deleted, 
                // the futher processing is only meaningful for Fragments in this List,
                // all other fragments may be ignored.
                if(!ids.ContainsKey(objectClass.Name))
                    continue;

                if (objectClass.ClassType == ObjectClassType.PickupValueClass && SPSDataEngine.Instance().IsProtected)
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UpdateOfPickupClass");

                if (objectClass.ClassType == ObjectClassType.ViewBasedClass)
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UpdateOfViewbasedClass");

                // Builds an ASQL IN-list from the IDs; for two IDs a and b the text is ID IN
                // ('a','b'). When ids comes from GetClassIDs each list holds at least one ID,
                // because tables without rows get no entry.
                string where = "ID IN ('" + string.Join("','", ids[objectClass.Name]) + "')";
                BaseExpression whereExpression = parser.Parse(where);
                VisitorAddSchemaInfo visitor = new VisitorAddSchemaInfo(objectClass);
                // Attaches the class's schema information to the parsed expression before it is
                // wrapped in a delete command.
                whereExpression = visitor.AddSchemaInfo(whereExpression);

                // Checks default to none and are switched on only for a secured item whose schema
                // has security initialized. Custom type classes then check pre-delete rights;
                // otherwise, only when this item is an SPSFragment, pre-write and attribute rights
                // are checked. Every other combination stays unchecked.
                DataCommand.PrePostSecurity prePostSecurity = DataCommand.PrePostSecurity.NoCheck;
                DataCommand.AttributeSecurity attributeSecurity = DataCommand.AttributeSecurity.NoCheck;
                if (IsSecured == IsSecured.Secured && objectClass.SchemaManager.IsSecurityInitialized)
                {
                    if (objectClass.ClassType == ObjectClassType.CustomTypeClass || objectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                    {
                        prePostSecurity = DataCommand.PrePostSecurity.CheckPreDelete;
                    }
                    else if (this is SPSFragment)
                    {
                        prePostSecurity = DataCommand.PrePostSecurity.CheckPreWrite;
                        attributeSecurity = DataCommand.AttributeSecurity.Check;
                    }
                }

                // Deletes for fragments and for custom type classes go to list 2, all others to
                // list 1; for example, a CustomClass of an item that is not an SPSFragment lands
                // in list 1.
                int resultCollection = 1;
                if ((this is SPSFragment) || objectClass.ClassType == ObjectClassType.CustomTypeClass || objectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                    resultCollection = 2;
                result[resultCollection].Add(new DataCommandQueryDelete(whereExpression, prePostSecurity, attributeSecurity, objectClass, TypeID));
                // Relation clean-up reuses the same parser and ID list and always goes to list 0.
                AddRelationsForDeletion(result[0], objectClass, ids[objectClass.Name], parser);
            }
            return result;
        }


        /// <summary>
        /// Liefert alle Instanzen pro Klasse
        /// </summary>
        /// <param name="spsTransaction"></param>
        /// <returns>Dictionary&lt;String,List&lt;Guid&gt;&gt;</returns>
        private Dictionary<string, List<Guid>> GetClassIDs(SPSTransaction spsTransaction)
        {
            // Builds one ID-only request per contained class, restricted by GetInstanceAsql to
            // this instance, locked for update, marked trivial and unsecured, with security and
            // type-ID helper columns suppressed; all requests are then loaded together in the
            // given transaction.
            FragmentRequestList allRequest = new FragmentRequestList();

            // OrderBy on !IsTypeClass sorts false before true, so type classes are requested first
            // and the other classes after them.
            foreach (ObjectClass objectClass in ContainedBaseClasses.OrderBy(c => !c.IsTypeClass))
            {
                // fügt jede Tabelle, die von Interesse ist (also mindestens 1 Zeile hat), zur Auswahlliste
                var fr = new FragmentRequestBase(objectClass.ID, ColumnSelectOption.List, "ID")
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    IsTrivial = true,
                    LockForUpdate = true,
                    IsSecured = IsSecured.Unsecured,
                    Where = GetInstanceAsql(objectClass)
                };
                allRequest.Add(fr);
            }
            allRequest.Load(spsTransaction);

            Dictionary<String, List<Guid>> result = new Dictionary<string, List<Guid>>();
            List<Guid> guidList;
            // Only tables holding rows become entries, keyed by table name; PrepareDeletion looks
            // entries up by class name.
            foreach (DataTable dataTable in allRequest.ListDataSet.Tables)
            {
                if (dataTable.Rows.Count > 0)
                {
                    // Collects the ID column of every row, in row order, as Guid values.
                    guidList = new List<Guid>(from DataRow r in dataTable.Rows select (Guid) r["ID"]);
                    result.Add(dataTable.TableName, guidList);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a BaseExpression-Object to use in a select from the table starting with the root class.
        /// </summary>
        /// <param name="forClass">The class, for which to create the where statement.</param>
        /// <returns>Returns a BaseExpression.</returns>
        /// <remarks></remarks>
        internal BaseExpression GetInstanceBaseExpression(ObjectClass forClass)
        {
            // Parses the ASQL from GetInstanceAsql into an expression tree and decorates it with
            // the class's schema info; Update passes this method as a delegate to AddMasterTable,
            // and UpdateField uses it to restrict its write to this instance.
            WhereExpressionParser wherePar = new WhereExpressionParser();
            string asql = GetInstanceAsql(forClass);
            BaseExpression be = wherePar.Parse(asql);
            VisitorAddSchemaInfo vAddSI = new VisitorAddSchemaInfo(forClass);
            be = vAddSI.AddSchemaInfo(be);
            return be;
        }


        #endregion

        #region Getting and Setting direct database fields (attributes)

        /// <summary>
        /// Reads one attribute of one fragment straight from the database in the given transaction
        /// after checking the arguments against the schema of the current context. It loads a
        /// single-column request filtered by ID and returns the cell only when exactly one row
        /// comes back; zero or several rows give null. A database NULL comes back as DBNull.Value,
        /// not null.
        /// </summary>
        internal object GetField(string className, string attributeName, Guid fragmentID, SPSTransaction spsTransaction)
        {
            if (spsTransaction == null)
                throw new ArgumentNullException(nameof(spsTransaction));

            if (string.IsNullOrEmpty(className))
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataRelationBase), "ArgumentNullOrEmpty", new[] { "className" }), "className");

            if (string.IsNullOrEmpty(attributeName))
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataRelationBase), "ArgumentNullOrEmpty", new[] { "attributeName" }), "attributeName");

            if (fragmentID == Guid.Empty)
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataRelationBase), "ArgumentEmptyGuid"), "fragmentID");

            // Uses the schema of the current context, while CheckRefArguments uses the schema of
            // SchemaContext.
            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

            if (!schemaManager.ContainsClass(className))
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ClassWithNameNotExists", className);

            ObjectClass objectClass = schemaManager.GetClass(className);

            if (!objectClass.AttributeTable.Contains(attributeName))
            {
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "AttributeNotBelongsToClass", new[] { attributeName, className });
            }

            // Attributes of this type are refused here, as CheckType refuses them for UpdateField.
            if (objectClass.AttributeTable[attributeName].AttributeValueType == AttributeType.VirtualRelationEnd)
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "VirtualAttributeGet", attributeName);

            // Filters by the fragment ID written as an ASQL string literal; the result table is
            // looked up below by class name.
            var request = new FragmentRequestBase(className, ColumnSelectOption.List, attributeName)
            {
                Where = "ID='" + fragmentID.ToString() + "'",
                SuppressTypeIDHelperColumn = true
            };
            request.Load(spsTransaction);
            if (request.DataSet.Tables[className].Rows.Count == 1)
                return request.DataSet.Tables[className].Rows[0][attributeName];
            return null;
        }

        /// <summary>
        /// Writes one attribute of one fragment. The fragment's row must already be in BaseDataSet;
        /// for an Added row only the in-memory value is set, adding the column when missing, and
        /// the database is left to the next Update. Otherwise a one-row update table is built whose
        /// original value is the old in-memory value and whose current value is the new one,
        /// written through an UpdateCommandBuilder with write and attribute checks, after which the
        /// TimeStamp is moved back into BaseDataSet.
        /// </summary>
        internal void UpdateField(string className, string attributeName, Guid fragmentID, object value, SPSTransaction spsTransaction)
        {
            long start = DateTime.Now.Ticks;

            if (spsTransaction == null)
                throw new ArgumentNullException(nameof(spsTransaction));

            if (string.IsNullOrEmpty(className))
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataRelationBase), "ArgumentNullOrEmpty", new[] { "className" }), "className");

            if (string.IsNullOrEmpty(attributeName))
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataRelationBase), "ArgumentNullOrEmpty", new[] { "attributeName" }), "attributeName");

            if (fragmentID == Guid.Empty)
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataRelationBase), "ArgumentEmptyGuid"), "fragmentID");

            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

            if (!schemaManager.ContainsClass(className))
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ClassWithNameNotExists", className);

            ObjectClass objectClass = schemaManager.GetClass(className);

            // View-based classes can't be written; GetField has no such check because it only
            // reads.
            if (objectClass.ClassType == ObjectClassType.ViewBasedClass)
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UpdateOfViewbasedClass");

            if (!objectClass.AttributeTable.Contains(attributeName))
            {
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "AttributeNotBelongsToClass", new[] { attributeName, className });
            }
            // Checks the CLR type of value before any data set is touched, so a wrong type leaves
            // data sets and database unchanged.
            CheckType(objectClass.AttributeTable[attributeName].AttributeValueType, value);

            object oldValue = null;
            DataRow currentDataRow = null;

            if (BaseDataSet != null)
            { // Try Find only if Fragment is retrieved by SPSTransaction.TransactionWidth strategy
                if (BaseDataSet.Tables.Contains(className))
                {
                    // Rows.Find looks up by primary key and throws when the table has none; here
                    // the key is the fragment ID.
                    currentDataRow = BaseDataSet.Tables[className].Rows.Find(fragmentID);

                    if (currentDataRow != null)
                    {
                        if (BaseDataSet.Tables[className].Columns.Contains(attributeName))
                        {
                            // Reading the current version of a deleted row throws, so the old
                            // value is taken only from rows that aren't deleted.
                            if (currentDataRow.RowState != DataRowState.Deleted)
                                oldValue = currentDataRow[attributeName];
                            // The in-memory row gets the new value before the database write, so
                            // BaseDataSet already shows it while the write is in progress.
                            currentDataRow[attributeName] = value;
                        }

                        // An Added row isn't in the database yet, so the value stays in memory
                        // only; a missing column is created with the CLR type for the schema type
                        // and tagged with the attribute GUID.
                        if (currentDataRow.RowState == DataRowState.Added)
                        {
                            if (!BaseDataSet.Tables[className].Columns.Contains(attributeName))
                            {
                                DataColumn dataColumnToAdd = BaseDataSet.Tables[className].Columns.Add(attributeName, ObjectAttribute.GetSystemTypeForSchemaType(objectClass.AttributeTable[attributeName].AttributeValueType));
                                dataColumnToAdd.ExtendedProperties.Add("ColumnAttributeGuid", objectClass.AttributeTable[attributeName].ID.ToString());
                            }
                            currentDataRow[attributeName] = value;
                            return;
                        }
                    }
                }
            }
            // Reached when the base data set, its class table or the row is missing; a direct
            // update of a fragment that isn't held in memory is refused.
            if (currentDataRow == null)
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UpdateFieldNotInDataSet");

            // Builds a stand-alone one-table data set marked as an Update table of this class at
            // depth 0, with ID as primary key and each column tagged with its attribute GUID.
            DataSet dataSet = new DataSet();
            DataTable dataTableUpdate = dataSet.Tables.Add(className);
            dataTableUpdate.ExtendedProperties.Add("TableAccessType",
                                                 DataItemPropertyHelper.TableType.Update.ToString());
            dataTableUpdate.ExtendedProperties.Add("TableClassGuid",
                                                 objectClass.ID.ToString());
            dataTableUpdate.ExtendedProperties.Add("TableDepth", "0");

            DataColumn idColumn = dataTableUpdate.Columns.Add("ID", typeof(Guid));
            idColumn.ExtendedProperties.Add("ColumnAttributeGuid", objectClass.AttributeTable["ID"].ID.ToString());
            dataTableUpdate.PrimaryKey = new DataColumn[] { idColumn };

            DataColumn updateColumn = dataTableUpdate.Columns.Add(attributeName, ObjectAttribute.GetSystemTypeForSchemaType(objectClass.AttributeTable[attributeName].AttributeValueType));
            updateColumn.ExtendedProperties.Add("ColumnAttributeGuid", objectClass.AttributeTable[attributeName].ID.ToString());

            DataRow updateDataRow = dataTableUpdate.NewRow();
            updateDataRow["ID"] = fragmentID;
            // The TimeStamp column is added only when the loaded table has one, and it carries the
            // loaded TimeStamp value.
            if (currentDataRow.Table.Columns.Contains("TimeStamp"))
            {
                DataColumn timeStampColumn = dataTableUpdate.Columns.Add("TimeStamp", typeof(byte[]));
                timeStampColumn.ExtendedProperties.Add("ColumnAttributeGuid", objectClass.AttributeTable["TimeStamp"].ID.ToString());
                updateDataRow[timeStampColumn] = currentDataRow["TimeStamp"];
            }
            updateDataRow[updateColumn] = oldValue;

            // Adding the row with the old value and accepting changes makes that value the
            // original; setting the new value afterwards leaves the row Modified with both
            // versions. Example: old 5, new 7 gives original 5, current 7, row state Modified.
            dataTableUpdate.Rows.Add(updateDataRow);
            dataTableUpdate.AcceptChanges();
            dataTableUpdate.Rows[0][attributeName] = value;


            List<Guid> typeIDs = new List<Guid>();
            if (ObjectType != null)
            {
                typeIDs.Add(ObjectType.ID);
            }
            else
            {
                typeIDs.AddRange(SPSDataEngineSchemaReader.ClassUsedInTypes(BaseClass.ID));
            }

            // A concurrency conflict marks the transaction inconsistent and is rethrown as an
            // engine concurrency exception; any other error also marks it inconsistent and is
            // rethrown unchanged.
            using (UpdateCommandBuilder builder = new UpdateCommandBuilder(schemaManager, spsTransaction))
            {
                try
                {
                    builder.AddTableInstructions(dataTableUpdate, DataCommand.AttributeSecurity.Check, TypeID,
                                       DataCommand.PrePostSecurity.CheckPreWrite, GetInstanceBaseExpression(objectClass));

                    builder.Update();
                }
                catch (DBConcurrencyException concEx)
                {
                    spsTransaction.Consistent = false;
                    throw new SPSDataEngineConcurrencyException(typeof(SPSDataRelationBase), concEx, "ObjectUpdatedByOtherProcess");
                }
                catch
                {
                    spsTransaction.Consistent = false;
                    throw;
                }
            }

            // Moves the TimeStamp column of the update table, as left by builder.Update, into the
            // in-memory class table through DataStructureHelper.
            if (currentDataRow.Table.Columns.Contains("TimeStamp"))
            {
                DataStructureHelper.MoveChangesTableToTable(BaseDataSet.Tables[className],
                                                          dataTableUpdate, new[] { "TimeStamp" });
            }
        }

        /// <summary>
        /// Maps each schema attribute type to the exact CLR type a value must have; is-checks don't
        /// convert, so an int for a LongType attribute or a double for FloatType is refused.
        /// DBNull.Value passes for every type, while a C# null fails each case that checks a type.
        /// VirtualRelationEnd, ExpressionGuidType and unknown types throw whatever the value,
        /// unless it is DBNull.Value.
        /// </summary>
        private void CheckType(AttributeType attributeType, object value)
        {
            if (value == DBNull.Value)
                return;

            switch (attributeType)
            {
                case AttributeType.StringType:
                case AttributeType.TextType:
                case AttributeType.StringTypeShort:
                    if (!(value is string))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "string");
                    break;
                case AttributeType.GuidType:
                    if (!(value is Guid))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "Guid");
                    break;
                case AttributeType.IntType:
                    if (!(value is int))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "int");
                    break;
                case AttributeType.DateType:
                    if (!(value is DateTime))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "DateTime");
                    break;
                case AttributeType.LongType:
                    if (!(value is long))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "long");
                    break;
                case AttributeType.FloatType:
                    if (!(value is float))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "Single");
                    break;
                // BoolType expects an int, whereas BitType below expects a bool; the two are not
                // interchangeable.
                case AttributeType.BoolType:
                    if (!(value is int))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueForMustBeOfType", new[] {"BoolType", "int"});
                    break;
                case AttributeType.BitType:
                    if (!(value is bool))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueForMustBeOfType", new[] {"BitType", "bool"});
                    break;
                case AttributeType.VarBinaryType:
                    if (!(value is byte[]))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueForMustBeOfType", new[] {"VarBinaryType", "byte[]"});
                    break;
                case AttributeType.DecimalType:
                    if (!(value is decimal))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "decimal");
                    break;
                case AttributeType.BlobType:
                    if (!(value is byte[]))
                        throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueMustBeOfType", "byte[]");
                    break;
                case AttributeType.VirtualRelationEnd:
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueOfTypeNotSupported", "VirtualRelationEnd");
                case AttributeType.ExpressionGuidType:
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ValueOfTypeNotSupported", "ExpressionGuidType");
                default:
                    throw new SPSDataEngineException(typeof(SPSDataRelationBase), "UnknownAttributeType");
            }
        }


        #endregion

        /// <summary>
        /// Gets a value indicating whether all cultures loaded.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [all cultures loaded]; otherwise, <c>false</c>.
        /// </value>
        public bool AllCulturesLoaded
        {
            get
            {
                // Reads the flag from the base data set's extended properties; a missing entry, a
                // value that isn't a string or text that doesn't parse all count as false, while
                // "True" or "true" gives true.
                if (bool.TryParse(BaseDataSet.ExtendedProperties["DataSetGetAllCultures"] as string, out bool allCultures))
                {
                    return allCultures;
                }
                return false;
            }
        }

        /// <summary>
        /// Hands BaseDataSet to target through its property and shares the relation data set by
        /// reference, so later edits to that set show on both items; target gets its own helper
        /// over its BaseDataSet. The related list and IsSecured are not transferred.
        /// </summary>
        public void CopyTo(SPSDataRelationBase target)
        {
            target.BaseDataSet = BaseDataSet;
            target._relationDataSet = _relationDataSet;
            target._dataStructureHelper = new DataStructureHelper(target.BaseDataSet);
        }

        /// <summary>
        /// Runs Update(SPSTransaction) inside a new SPSTransactionScope that is completed only
        /// after it returns; the whole block is executed through TransientRetry with
        /// SPSTransactionScope.NoActiveTransaction.
        /// </summary>
        public void Update()
        {
            TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (var transactionScope = new SPSTransactionScope())
                {
                    Update(SPSTransaction.Current);
                    transactionScope.Complete();
                }
            });
        }

        /// <summary>
        /// Order matters: the insert check and PrepareUpdate run before any change, so a refusal
        /// leaves everything untouched; backups are taken before constraints are relaxed and
        /// association changes are written, so a failure restores the state before the update. The
        /// scope is completed, and the profiler end logged, only on success.
        /// </summary>
        public void Update(SPSTransaction spsTransaction)
        {
            using (var scope = new SPSTransactionScope(spsTransaction))
            {
                long start = DateTime.Now.Ticks;
                Profiler.LogUpdateStart(this);
                CheckInsertAllowed();
                PrepareUpdate(spsTransaction);
                // Full copies of both data sets, assigned back in both catch blocks below if the
                // write or its follow-up steps fail.
                DataSet baseDataSetBackup = BaseDataSet.Copy();
                DataSet relationDataSet = RelationDataSet.Copy(); // used for backup, if some this-changes fail on update
                // Constraint checks on the base data set are off while relation and association
                // changes are written into it.
                BaseDataSet.EnforceConstraints = false;
                PersistAssocChangesInRelationDataSet();// Is true for every DataSet
                TransferRelationChangesToDBAssoc(spsTransaction); // Is true for every DataSet

                #region Performing DB-Update
                long elapsed;
                using (UpdateCommandBuilder builder = new UpdateCommandBuilder(SPSDataEngine.Instance().GetSchemaManagerForActualContext(), spsTransaction))
                {
                    try
                    {
                        // Tables reach the builder in this order: the item's own tables, the
                        // master table with the instance filter delegate, then each related
                        // request's tables; builder.Update then writes them all in the
                        // transaction.
                        AddTablesToBuilderForChange(builder);
                        builder.AddMasterTable(MasterTable, BaseClass, TypeID, IsSecured, GetInstanceBaseExpression);

                        foreach (FragmentRequestRelated fragmentRequestRelated in _related)
                        {
                            fragmentRequestRelated.AddTablesToBuilderForChange(builder, TypeID);
                        }

                        builder.Update();
                        // Reference tables are dropped, the relation data set reset and changes
                        // accepted only after a successful write; if one of these steps throws,
                        // the catch blocks still restore the backups.
                        RemoveAllRefTables();
                        FinalizeUpdate();
                    }
                    catch (DBConcurrencyException concEx)
                    {
                        spsTransaction.Consistent = false;
                        BaseDataSet = baseDataSetBackup;
                        RelationDataSet = relationDataSet;
                        throw new SPSDataEngineConcurrencyException(typeof(SPSDataRelationBase), concEx, "ObjectUpdatedByOtherProcess");
                    }
                    catch
                    {
                        spsTransaction.Consistent = false;
                        BaseDataSet = baseDataSetBackup;
                        RelationDataSet = relationDataSet;
                        throw;
                    }
                }
                #endregion
                // Ticks from DateTime.Now are 100-nanosecond units, so elapsed is in those units.
                elapsed = DateTime.Now.Ticks - start;
                Profiler.LogUpdateEnd(this, elapsed);
                scope.Complete();
            }
        }

        /// <summary>
        /// Refuses creating an instance of a unique-protected type while the engine is protected:
        /// it throws only when ObjectType exists, is unique in ProtectedDataItems, the master
        /// table's class is that type's schema class and the master table holds at least one Added
        /// row. Updates of rows that already exist pass.
        /// </summary>
        private void CheckInsertAllowed()
        {
            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            if (ObjectType != null && 
                schemaManager.ProtectedDataItems.IsUnique(ObjectType.ID) &&
                SPSDataEngine.Instance().IsProtected &&
                DataItemPropertyHelper.GetTableClass(MasterTable, schemaManager) == ObjectType.SchemaObjectClass &&
                MasterTable.Select(null, null, DataViewRowState.Added).Length != 0)
            {
                throw new SPSDataEngineException(typeof(SPSObject), "TypeUniqueProtectedCreateForbidden");
            }
        }

        /// <summary>
        /// Same wrapping as Update(): a new transaction scope completed after
        /// Delete(SPSTransaction) returns, run through TransientRetry with
        /// SPSTransactionScope.NoActiveTransaction.
        /// </summary>
        public void Delete()
        {
            TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (var transactionScope = new SPSTransactionScope())
                {
                    Delete(SPSTransaction.Current);
                    transactionScope.Complete();
                }
            });
        }

        /// <summary>
        /// Refuses deleting a custom-type object that has any protection state while the engine is
        /// protected; otherwise, with backups of both data sets, it loads and locks the instance
        /// IDs per class, has the builder run the prepared command lists, marks every master row
        /// deleted and accepts changes. On failure the backups are restored and the error is
        /// rethrown.
        /// </summary>
        public void Delete(SPSTransaction spsTransaction)
        {
            // Do not test the following data-structures(least for class), except in SPSSession! 
            // Comit to database could not be completed, so there is no reasonable test possible.
            // for look at: SPSDataMaintenance.BulkInsert
            long start = DateTime.Now.Ticks;
            Profiler.LogDeleteStart(this);

            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            if ( (BaseClass.ClassType == ObjectClassType.CustomTypeClass || BaseClass.ClassType == ObjectClassType.SimpleCustomTypeClass) &&
                (schemaManager.ProtectedDataItems.GetProtectionState(ObjectID, TypeID, BaseClass.ID, schemaManager) != DataProtectionState.NotSet) && 
                SPSDataEngine.Instance().IsProtected )
            {
                throw new SPSDataEngineException(typeof(SPSObject), "ProtectedObjectDeletion");
            }

            DataSet copyDataSet = BaseDataSet.Copy(); // Used for backup if delete fails
            DataSet cpyRelationDataSet = RelationDataSet.Copy(); // Used for backup if delete fails

            long elapsed;
            try
            {
                // IDs are loaded before any command is built; PrepareDeletion only handles classes
                // that have an entry here.
                Dictionary<String, List<Guid>> ids = GetClassIDs(spsTransaction);

                using (UpdateCommandBuilder builder = new UpdateCommandBuilder(schemaManager, spsTransaction))
                {
                    builder.Delete(PrepareDeletion(ids), BaseClass);

                    // ToList takes a snapshot first, because deleting an Added row removes it from
                    // the collection while it is being enumerated; rows already deleted are
                    // skipped.
                    foreach (DataRow rowPendingDelete in MasterTable.Rows.Cast<DataRow>().ToList())
                    {
                        if (rowPendingDelete.RowState != DataRowState.Deleted)
                            rowPendingDelete.Delete();
                    }

                    // AcceptChanges removes the rows marked deleted from the in-memory tables, so
                    // they match the database after the delete.
                    BaseDataSet.AcceptChanges();
                }

            }
            catch
            {
                BaseDataSet = copyDataSet;
                RelationDataSet = cpyRelationDataSet;
                throw;
            }

            elapsed = DateTime.Now.Ticks - start;
            Profiler.LogDeleteEnd(this, elapsed);
        }
        #region Relations

        /// <summary>
        /// Gets the list of all related attributes.
        /// </summary>
        /// <value>All related attributes.</value>
        public FragmentRequestRelatedList Related
        {
            get { return _related; }
        }

        /// <summary>
        /// Allows to access main table rowstate and the rowstate of all related tables with the same index.
        /// </summary>
        /// <value>The access rights.</value>
        public DataStructureHelper.AccessRightsIndexer AccessRights => DataStructureHelper.AccessRights;

        /// <summary>
        /// Gets the data structure helper.
        /// </summary>
        /// <value>The data structure helper.</value>
        /// <remarks></remarks>
        public DataStructureHelper DataStructureHelper
        {
            get
            {
                // Re-binds the helper on each access because BaseDataSet may have been replaced
                // since construction, for example by the restore in Update or Delete.
                _dataStructureHelper.DataSet = BaseDataSet;
                _dataStructureHelper.DataRelationBase = this;
                return _dataStructureHelper;
            }
        }

        public void RemoveRefTables(string objectClassName, string objectAttributeName)
        {
            // Drops only the reference tables of the request found by class and attribute name;
            // the relation data set stays as it is.
            Related[objectClassName, objectAttributeName].RemoveRefTables();
        }
        /// <summary>
        /// Called by Update before the database write so each related request writes its
        /// association changes into the relation data set.
        /// </summary>
        internal void PersistAssocChangesInRelationDataSet()
        {
            foreach (FragmentRequestRelated rel in _related)
            {
                rel.PersistAssocChangesInRelationDataSet();
            }
        }
        /// <summary>
        /// For each related request it clears reference tables and the DB association table, plus
        /// the reference tables of its sub-requests, then starts an empty relation data set; Update
        /// calls it only after a successful write.
        /// </summary>
        internal void RemoveAllRefTables()
        {
            foreach (FragmentRequestRelated rel in _related)
            {
                rel.RemoveRefTables();
                rel.RemoveAssocTableDBSet();
                foreach (FragmentRequestRelated subRequest in rel.SubRequests.Values)
                {
                    subRequest.RemoveRefTables();
                }
            }
            RelationDataSet = new DataSet();
        }
        /// <summary>
        /// Called by Update right after PersistAssocChangesInRelationDataSet and before the builder
        /// is filled, with the same transaction.
        /// </summary>
        internal void TransferRelationChangesToDBAssoc(SPSTransaction spsTransaction)
        {
            foreach (FragmentRequestRelated rel in _related)
            {
                rel.TransferRelationChangesToDBAssoc(spsTransaction);
            }
        }


        #endregion


        /// <summary>
        /// Virtual, so derived items may return another ID; here it is ObjectID.
        /// </summary>
        internal virtual Guid ProtectionId => ObjectID;


        /// <summary>
        /// In the preparation for deletion, all relations become removed, when the partner of the relation will be deleted too.
        /// But this task has to be executed for the relation itself, not for the relevant fragment.
        /// </summary>
        /// <param name="result">List of DataCommands, to updete depending classes and attributes.</param>
        /// <param name="objectClass">The object class.</param>
        /// <param name="ids">The ids of all fragments to be deleted.</param>
        /// <param name="parser">Parser from SPSDataRelationBase.PrepareDeletion.</param>
        private void AddRelationsForDeletion(List<DataCommand> result, ObjectClass objectClass, List<Guid> ids, WhereExpressionParser parser)
        {
            // For each relation attribute that refers to a custom class being deleted, adds a
            // command that removes references to the deleted IDs: many-to-many entries are
            // deleted, other relations have the referencing column set to NULL in the class owning
            // the attribute. Attributes are skipped when used in a type attribute, without an
            // implemented relation, cascade-deleting, owned by a class that isn't custom, without
            // a role, or when the other side is the right side of a relation that isn't
            // many-to-many.
            if (objectClass.ClassType != ObjectClassType.CustomClass &&
                objectClass.ClassType != ObjectClassType.CustomCommonClass &&
                objectClass.ClassType != ObjectClassType.SimpleCustomCommonClass &&
                objectClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
                return;
            foreach (ObjectAttribute attribute in objectClass.RelatedAttributesTable)
            {
                if(attribute.IsUsedInTypeAttribute)
                    continue;
                if (attribute.ImplementedRelation == null)
                    continue;
                ObjectRelation relation = attribute.ImplementedRelation;
                // Here the related class is the class the attribute belongs to, which holds the
                // referencing column.
                ObjectClass relatedClass = attribute.BelongsToSchemaObjectClass;
                if (relation.RelationCascade == RelationCascade.DeleteCacade)
                    //do not set to NULL as we are going to delete this. Also, we can not be sure of executing order now
                    continue;
                if (relatedClass == null ||
                    (relatedClass.ClassType != ObjectClassType.CustomClass &&
                     relatedClass.ClassType != ObjectClassType.CustomCommonClass &&
                     relatedClass.ClassType != ObjectClassType.SimpleCustomCommonClass &&
                     relatedClass.ClassType != ObjectClassType.SimpleCustomTypeClass))
                    continue;
                if (relation == null ||
                    attribute.RoleInRelation == AttributeRelationRole.NoRelation)
                    continue;
                ObjectAttribute relationAttributeOtherSide = attribute.RelationAttributeOtherSide;
                if (relationAttributeOtherSide.RoleInRelation == AttributeRelationRole.RightSide &&
                    relation.RelationClass != ObjectRelationType.ManyToMany)
                    continue;

                if (relation.RelationClass == ObjectRelationType.ManyToMany)
                {
                    // DELETE FROM customGPONetworkGPONNetworkToVlans WHERE leftGPONNetworkID = 'ca860774-c217-ea11-012d-434a386db36c'
                    BaseExpression where = parser.Parse($"[{relationAttributeOtherSide.Name}] in ('{string.Join("','", ids)}')");
                    // The expression is bound to the class of the relation's left N:M attribute,
                    // which is also the class the delete runs against, with no security checks and
                    // an empty type ID.
                    VisitorAddSchemaInfo visitor = new VisitorAddSchemaInfo(relation.LeftNMAttribute.BelongsToSchemaObjectClass);
                    where = visitor.AddSchemaInfo(where);
                    result.Add(new DataCommandQueryDelete(where, DataCommand.PrePostSecurity.NoCheck, DataCommand.AttributeSecurity.NoCheck,
                                                          relation.LeftNMAttribute.BelongsToSchemaObjectClass, Guid.Empty));
                }
                else
                {
                    //UPDATE objectHistory SET [ObjectHistoryDetails] = Null WHERE [OrgContainerID] IN ('50e6d010-ed23-ea11-0134-434a386db36c')
                    BaseExpression where = parser.Parse($"[{attribute.Name}] in ('{string.Join("','", ids)}')");
                    VisitorAddSchemaInfo visitor = new VisitorAddSchemaInfo(relatedClass);
                    where = visitor.AddSchemaInfo(where);
                    // Sets the stored data attribute behind the relation attribute to the NULL
                    // literal in every row of the related class whose attribute value is one of
                    // the deleted IDs.
                    result.Add(new DataCommandQueryUpdate((attribute.StoredInSchemaDataAttribute.Name, new LiteralExpression("Null", Query.AttributeType.Null)),
                                                          where, DataCommand.PrePostSecurity.NoCheck, DataCommand.AttributeSecurity.NoCheck,
                                                          relatedClass, Guid.Empty));
                }
            }
        }

        /// <summary>
        /// Checks a reference request against the schema of this item's SchemaContext: the class
        /// must exist, the attribute must belong to it and be a single relation, neither NoRelation
        /// nor MultiRelation, and when a reference class name is given it must equal the
        /// attribute's referenced class ignoring case. A null referenceClassName skips the target
        /// check.
        /// </summary>
        internal void CheckRefArguments(string className, string attributeName, string referenceClassName)
        {
            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(SchemaContext);
            if (!schemaManager.ContainsClass(className))
            {
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "ClassWithNameNotExists", className);
            }

            if (!schemaManager.GetClass(className).AttributeTable.Contains(attributeName))
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "AttributeNotBelongsToClass", new[] { attributeName, className });

            SPSReaderAttribute attribute = schemaManager.GetClass(className).AttributeTable[attributeName].ReaderAttribute;

            if ((attribute.RelationRole == AttributeRelationRole.NoRelation) || (attribute.RelationRole == AttributeRelationRole.MultiRelation))
            {
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "AttributeNoRelationAttribute",
                                             new[] { attributeName, className });
            }
            if (referenceClassName != null && string.Compare(attribute.ReferencedClassName, referenceClassName, true) != 0)
            {
                throw new SPSDataEngineException(typeof(SPSDataRelationBase), "RelationAttributeWrongTarget",
                                             new[] { attributeName, className, referenceClassName });
            }
        }
    }
}
