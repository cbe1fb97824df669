using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Valnonex.Common;

using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// FragmentRequestList
    /// </summary>
    public class FragmentRequestList : DictionaryBase
    {
        /// <summary>
        /// Fragments that were actually built in the last BuildCommand; FinalizeLoad, AddRelations
        /// and AddExtendedProperties go only over these. It stays null until BuildCommand runs.
        /// </summary>
        private ArrayList _buildFragments;

        private readonly SchemaManager _schemaManager;
        private IFragmentRequestListObserver _listContainer;
        
        private IsSecured _isSecured;

        private readonly List<KeyValuePair<ObjectType, BaseExpression>> _securityPrecheckList;
        private bool _onlyBuildSchema;

        private SelectCommandBuilder _selectCommandBuilder;

        /// <summary>
        /// Gets or sets the materializer. If <c>null</c> the DataSet member is used.
        /// </summary>
        /// <value>
        /// The materializer.
        /// </value>
        public DataSetMaterializer Materializer { get; set; }


        #region constructor/init

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestList"/> class.
        /// </summary>
        public FragmentRequestList()
            : this(SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestList"/> class.
        /// </summary>
        /// <param name="schemaManager">The schema manager.</param>
        internal FragmentRequestList(SchemaManager schemaManager)
        {
            this._schemaManager = schemaManager;

            this._isSecured = IsSecured.Secured;
            this._securityPrecheckList = new List<KeyValuePair<ObjectType, BaseExpression>>();
            this._onlyBuildSchema = false;
        }

        #endregion constructor/init

        #region accesors, overloaded indexer

        internal IFragmentRequestListObserver ListContainer
        {
            set { this._listContainer = value; }
        }

        internal List<KeyValuePair<ObjectType, BaseExpression>> SecurityPrecheckList
        {
            get { return this._securityPrecheckList; }
        }

        /// <summary>
        /// Gets the <see cref="FragmentRequestBase"/> with the specified class name.
        /// </summary>
        /// <value></value>
        public FragmentRequestBase this[string className]
        {
            get
            {
                // Returns null for a key that is not present, because the non-generic dictionary
                // indexer returns null and "as" keeps it null.
                return this.Dictionary[className] as FragmentRequestBase;
            }
        }

        /// <summary>
        /// Gets the <see cref="FragmentRequestBase"/> with the specified class ID.
        /// </summary>
        /// <value>Returns null if the class id is unknown.</value>
        public FragmentRequestBase this[Guid classId]
        {
            get
            {
                if (this._schemaManager.ContainsClass(classId))
                {
                    return this.Dictionary[this._schemaManager.GetClass(classId).Name] as FragmentRequestBase;
                }

                return null;
            }
        }

        #endregion accesors, overloaded indexer

        #region public

        /// <summary>
        /// Adds the specified class name.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns></returns>
        public FragmentRequestBase Add(string className)
        {
            FragmentRequestBase fragmentRequest = new FragmentRequestBase(className, ColumnSelectOption.All, string.Empty);
            this.Dictionary.Add(fragmentRequest.ClassName, fragmentRequest);

            return fragmentRequest;
        }

        /// <summary>
        /// Adds the specified class id.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <returns></returns>
        public FragmentRequestBase Add(Guid classId)
        {
            FragmentRequestBase fragmentRequest = new FragmentRequestBase(classId, ColumnSelectOption.All, string.Empty);
            this.Dictionary.Add(fragmentRequest.ClassName, fragmentRequest);
            return fragmentRequest;
        }

        /// <summary>
        /// Adds the FragmentRequest.
        /// </summary>
        /// <param name="fragmentRequest">The FragmentRequest.</param>
        public void Add(FragmentRequestBase fragmentRequest)
        {
            // Keyed by SelectTableName rather than ClassName, so several requests for one class
            // can live side by side when their table names differ.
            this.Dictionary.Add(fragmentRequest.SelectTableName, fragmentRequest);
        }

        /// <summary>
        /// Removes the specified class name.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        public void Remove(string className)
        {
            this.Dictionary.Remove(className);
        }

        /// <summary>
        /// Removes the specified class id.
        /// </summary>
        /// <param name="classId">The class id.</param>
        public void Remove(Guid classId)
        {
            if (this._schemaManager.ContainsClass(classId))
            {
                this.Dictionary.Remove(this._schemaManager.GetClass(classId).Name);
            }
        }

        /// <summary>
        /// Contains the specified class name.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns></returns>
        public bool Contains(string className)
        {
            return this.Dictionary.Contains(className);
        }

        /// <summary>
        /// Contains the specified class id.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <returns></returns>
        public bool Contains(Guid classId)
        {
            if (this._schemaManager.ContainsClass(classId))
            {
                return this.Dictionary.Contains(this._schemaManager.GetClass(classId).Name);
            }

            return false;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public new IEnumerator GetEnumerator()
        {
            return this.Dictionary.Values.GetEnumerator();
        }

        /// <summary>
        /// Implements the OnInsert method.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected override void OnInsert(object key, object value)
        {
            FragmentRequestBase fragmentRequest = value as FragmentRequestBase;
            if (this._listContainer != null) this._listContainer.OnInsert(fragmentRequest);
        }

        /// <summary>
        /// Gets or sets the <see cref="DataSet"/> which will hold the relevant data.
        /// </summary>
        /// <value>
        /// The data set.
        /// </value>
        public DataSet ListDataSet
        {
            get
            {
                // Null while no materializer has been set.
                return this.Materializer?.DataSet;
            }

            set
            {
                if (this.Materializer == null)
                {
                    this.Materializer = new DataSetMaterializer();
                }

                // Setting null creates a materializer but keeps its current DataSet.
                if (value != null)
                {
                    this.Materializer.DataSet = value;
                }
            }
        }

        /// <summary>
        /// Loads data into the contained <c>Dataset</c> within a new <c>SPSTransactionScope</c>.
        /// </summary>
        public void Load()
        {
            // Each retry attempt opens a fresh transaction scope, so a failed attempt leaves no
            // partial work inside an outer transaction.
            TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (SPSTransactionScope scope = new SPSTransactionScope())
                {
                    this.Load(SPSTransaction.Current);
                    scope.Complete();
                }
            });
        }

        /// <summary>
        /// Loads data into the contained <c>Dataset</c> using the specified <c>SPSTransaction</c>.
        /// This transaction MUST be created before calling this method 
        /// and completed after calling this method.
        /// </summary>
        /// <param name="spsTransaction">The <c>SPSTransaction</c> in which to load the data.</param>
        public void Load(SPSTransaction spsTransaction)
        {
            long requestStart = DateTime.Now.Ticks;
            Profiler.LogListRequestStart(this);

            // A copy of the DataSet is taken before loading so it can be restored if the load
            // fails. This costs a full copy on every load.
            DataSet originalListDataSet = this.ListDataSet?.Copy();
            try
            {
                if (spsTransaction == null)
                    throw new ArgumentNullException("spsTransaction");

                if (this._listContainer != null)
                    this._listContainer.PrepareLoad();

                if (this.Materializer == null)
                {
                    this.Materializer = new DataSetMaterializer();
                }

                ISelectQueryBuilder selectCommandBuilder = this.BuildCommand(CreateSqlQueryParameters.Enable);

                // Only get data if there is any fragment
                if (this._buildFragments.Count > 0)
                {
                    foreach (KeyValuePair<ObjectType, BaseExpression> item in this._securityPrecheckList)
                    {
                        selectCommandBuilder.AddSecurityPrecheck(item.Key, item.Value);
                    }

                    this._selectCommandBuilder = new SelectCommandBuilder(
                        this.Materializer, 
                        this._schemaManager, 
                        spsTransaction);

                    using (this._selectCommandBuilder)
                    {
                        try
                        {
                            if (this._onlyBuildSchema == false)
                            {
                                this._selectCommandBuilder.FillDataSet(selectCommandBuilder, this._requestType);
                            }
                        }
                        catch
                        {
                            // n.b schema errors may cause Inconsistent state, when DataSet does not contain all it should.
                            spsTransaction.Consistent = false;
                            throw;
                        }
                    }
                }

                // The order matters: fragments finalize first, which merges side tables and
                // resolves languages, before relations and extended properties are added to the
                // tables that result.
                this.FinalizeLoad();

                this.AddRelations();

                this.AddExtendedProperties();

                if (this._listContainer != null) this._listContainer.FinalizeLoad();
            }
            catch
            {
                // The DataSet is put back to its state before the load. Because a null value is
                // ignored by the setter, a set that had no DataSet keeps whatever was partly
                // loaded.
                this.ListDataSet = originalListDataSet; // rollback
                throw;
            }

            // Statistics
            long requestStop = DateTime.Now.Ticks;
            long requestDuration = requestStop - requestStart;
            Profiler.LogListRequest(this, requestDuration);
        }

        #region public get sql

        /// <summary>
        /// Gets the request SQL.
        /// </summary>
        /// <param name="createParameters">if set to <c>true</c> [create parameters].</param>
        /// <returns></returns>
        public RequestSql GetRequestSql(CreateSqlQueryParameters createParameters)
        {
            if (this._listContainer != null) 
                this._listContainer.PrepareLoad();

            if (this.ListDataSet == null)
            {
                // Gives the builder a DataSet even when nothing will be loaded.
                this.ListDataSet = new DataSet();
                this.ListDataSet.Locale = CultureInfo.InvariantCulture;
            }

            ISelectQueryBuilder selectCommandBuilder = this.BuildCommand(createParameters);
            return new RequestSql(string.Empty, selectCommandBuilder?.GetSql() ?? string.Empty, selectCommandBuilder?.SpsParameters ?? new Persistence.Connector.Sql.SPSParameterCollection());
        }

        #endregion public get sql

        /// <summary>
        /// Gets or sets the security mode applied to the contained requests.
        /// </summary>
        /// <value>
        /// The security mode.
        /// </value>
        public IsSecured IsSecured
        {
            get { return this._isSecured; }
            set { this._isSecured = value; }
        }

        #endregion public

        #region internal

        internal void FinalizeLoad()
        {
            foreach (FragmentRequestBase fragmentRequest in this._buildFragments)
            {
                fragmentRequest.FinalizeLoad();
            }
        }

        private RequestType _requestType = RequestType.External;
        internal RequestType RequestType
        {
            get { return this._requestType; }
            set { this._requestType = value; }
        }

        internal bool OnlyBuildSchema
        {
            get { return this._onlyBuildSchema; }
            set { this._onlyBuildSchema = value; }
        }

        internal ISelectQueryBuilder BuildCommand(CreateSqlQueryParameters createQueryParameters)
        {
            ISelectQueryBuilder selectCommandBuilder = null;

            // Rebuilt on every call; fragments whose PrepareBuildCommand set SuppressMainBuild are
            // left out.
            this._buildFragments = new ArrayList();
            foreach (FragmentRequestBase fragmentRequest in this.Dictionary.Values)
            {
                fragmentRequest.IsSecured = this._isSecured;
                fragmentRequest.Materializer = this.Materializer;

                fragmentRequest.SetColumnExpressionTable();
                fragmentRequest.PrepareBuildCommand();

                if (!fragmentRequest.SuppressMainBuild)
                {
                    // The builder is passed by reference, so the first fragment creates it and
                    // later fragments add to the same query.
                    fragmentRequest.PrepareSelectCommand(ref selectCommandBuilder, createQueryParameters);
                    this._buildFragments.Add(fragmentRequest);
                }
            }

            return selectCommandBuilder;
        }

        /// <summary>
        /// Adds the relations to the contained DataSet.
        /// </summary>
        internal virtual void AddRelations()
        {
            foreach (FragmentRequestBase fragmentRequest in this._buildFragments)
            {
                fragmentRequest.AddRelations();
            }
        }

        /// <summary>
        /// Adds the extended properties.
        /// </summary>
        internal void AddExtendedProperties()
        {
            foreach (FragmentRequestBase fragmentRequest in this._buildFragments)
            {
                fragmentRequest.AddTableExtendedProperties();
            }
        }

        #endregion internal
    }
}
