using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Data;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using Valnonex.Common;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Base class for requests that load data based on the value and structure of a SchemaObject
    /// </summary>
    public class FragmentRequestBase
	{
		#region private fields	

		private ExpressionTable _columnExpressionTable = new ExpressionTable();
		private string _className;
		private Guid _classId;
		private string _schemaContext;
		private IsSecured _isSecured = IsSecured.Secured;
		private bool _suppressMainBuild;
		private readonly ObjectClass _objectClass;

		private int _topClause = -1;
		private string _selectTableName;
		private ObjectType _restrictToObjectType;
		private Guid[] _restrictToTypeIds;
		private BaseExpression _whereExpressionFinal;
		private string _tableDepthForFragmentTable = "0";
		private string _where;
		private BaseExpression _whereExpression;
		private IExpressionTableObserver _expressionTableObserver;

		private bool _allowDistinct = false;

		private RequestType _requestType = RequestType.External;
		private FragmentRequestExtension _extension;

		private SelectCommandBuilder _selectCommandBuilder;
		private ExpressionQuery _expressionQuery;

		#endregion

		#region Special Loader CTor

		/// <summary>
		/// standard BasicLoad()
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columns">columns</param>
		/// <param name="where">where expression (exchangeable to restrictToTypeIDs param)</param>
		/// <param name="count">count for paging</param>
		/// <param name="start">start for paging</param>
		/// <param name="orderBy">sort bei columns</param>
		/// <returns>DataTable with data from the DB</returns>
		public static DataTable BasicLoad(Guid classId, string columns, string where, int count, int start, string[] orderBy, Guid[] restrictToTypeIds)
		{
			// The retry policy runs only when no transaction is active, so each attempt opens and
			// completes its own scope; a failed attempt leaves nothing half-committed to repeat.
			return TransientRetry.Get()
				.Retry()
				.Execute(SPSTransactionScope.NoActiveTransaction, () =>
				{
                    using (SPSTransactionScope scope = new SPSTransactionScope())
				    {
                        DataTable dataTable = BasicLoad(classId, columns, where, count, start, orderBy, restrictToTypeIds,
                            SPSTransaction.Current);
                        // Complete must come before the scope is disposed, otherwise the scope
                        // ends without committing even though the table was read.
                        scope.Complete();
				        return dataTable;
				    }
				});
		}

        /// <summary>
		/// standard BasicLoad()
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columns">columns</param>
		/// <param name="where">where expression (exchangeable to restrictToTypeIDs param)</param>
		/// <param name="count">count for paging</param>
		/// <param name="start">start for paging</param>
		/// <param name="orderBy">sort bei columns</param>
		/// <returns>DataTable with data from the DB</returns>
		public static DataTable BasicLoad(Guid classId, string columns, string where, int count, int start, string[] orderBy, Guid[] restrictToTypeIds, SPSTransaction transaction)
		{
            // Basic and List are combined so the basic schema attributes come first and the
            // caller's extra columns are appended after them.
            return BasicLoad(new FragmentRequestBase(classId, ColumnSelectOption.Basic | ColumnSelectOption.List, columns, count, start, orderBy), where, restrictToTypeIds, transaction);
		}

	    /// <param name="request"></param>
	    /// <param name="transaction"></param>
	    /// <param name="where">where expression (exchangeable to restrictToTypeIDs param)</param>
        /// <param name="restrictToTypeIds"></param>
	    /// <returns>DataTable with data from the DB</returns>
		protected static DataTable BasicLoad(FragmentRequestBase request, string where, Guid[] restrictToTypeIds, SPSTransaction transaction)
		{
            // Where is set before RestrictToTypeIds; both feed the final where condition built in
            // CreateFragmentExpressionQuery, which only runs inside Load.
            request.Where = where;
			request.RestrictToTypeIds = restrictToTypeIds;
			request.Load(transaction);
			// A result with no tables or with more than one table returns null rather than an
			// arbitrary first table.
			if (request.DataSet != null && request.DataSet.Tables.Count == 1)
				return request.DataSet.Tables[0];
			return null;
		}

		/// <summary>
		/// standard simple Load()
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columns">columns</param>
		/// <param name="where">where expression (exchangeable to restrictToTypeIDs param)</param>
		/// <returns>DataTable with data from the DB</returns>
		public static DataTable SimpleLoad(Guid classId, string columns, string where)
		{
            // Same pattern as BasicLoad: retry only without an ambient transaction, one scope per
            // attempt.
            return TransientRetry.Get()
                .Retry()
                .Execute(SPSTransactionScope.NoActiveTransaction, () =>
                {
                    using (SPSTransactionScope scope = new SPSTransactionScope())
                    {
                        var dataTable = SimpleLoad(classId, columns, where, SPSTransaction.Current);
                        scope.Complete();
                        return dataTable;
                    }
                });
		}

		/// <summary>
		/// simple Load() with secured-mode
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columns">columns</param>
		/// <param name="where">where expression</param>
		/// <param name="transaction">current transaction</param>
		/// <returns>DataTable with data from the DB</returns>
		public static DataTable SimpleLoad(Guid classId, string columns, string where, SPSTransaction transaction)
		{
			return SimpleLoad(classId, columns, where, transaction, IsSecured.Secured);
		}

		/// <summary>
		/// simple Load() with secured-mode
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columns">columns</param>
		/// <param name="where">where expression</param>
		/// <param name="transaction">current transaction</param>
		/// <param name="secured">secured mode</param>
		/// <returns>DataTable with data from the DB</returns>
		internal static DataTable SimpleLoad(Guid classId, string columns, string where, SPSTransaction transaction, IsSecured secured)
		{
			// Only List is set, so no schema attributes are selected automatically; the result
			// holds just the columns named in the columns string.
			var request = new FragmentRequestBase(classId, ColumnSelectOption.List, columns);
			return SimpleLoad(request, @where, transaction, secured);
		}

		/// <summary>
		/// simple Load() with secured-mode
		/// </summary>
		/// <param name="request"></param>
		/// <param name="transaction">current transaction</param>
		/// <param name="where">where expression</param>
		/// <param name="secured">secured mode</param>
		/// <returns>DataTable with data from the DB</returns>
		protected static DataTable SimpleLoad(FragmentRequestBase request, string where, SPSTransaction transaction, IsSecured secured)
		{
			// Security and type-id helper columns are suppressed so the returned table contains
			// only the requested columns; IsSecured still governs row restriction.
			request.IsSecured = secured;
			request.SuppressSecurityColumns = true;
			request.SuppressTypeIDHelperColumn = true;
			request.Where = @where;
			request.Load(transaction);
			if (request.DataSet != null && request.DataSet.Tables.Count == 1)
				return request.DataSet.Tables[0];
			return null;
		}
        
		/// <summary>
		/// simple Load() with secured-mode and requestType
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columns">columns</param>
		/// <param name="where">where expression</param>
		/// <param name="transaction">current transaction</param>
		/// <param name="secured">secured mode</param>
		/// <param name="requestType">request type</param>
		/// <returns>DataTable with data from the DB</returns>
		internal static DataTable SimpleLoad(Guid classId, string columns, string where, SPSTransaction transaction, IsSecured secured, RequestType requestType)
		{
			// Mirrors the protected SimpleLoad but also sets RequestType, which is handed to
			// FillDataSet during Load.
			var request = new FragmentRequestBase(classId, ColumnSelectOption.List, columns);
			request.RequestType = requestType;
			request.IsSecured = secured;
			request.SuppressSecurityColumns = true;
			request.SuppressTypeIDHelperColumn = true;
			request.Where = @where;
			request.Load(transaction);
			if (request.DataSet != null && request.DataSet.Tables.Count == 1)
				return request.DataSet.Tables[0];
			return null;
		}

		#endregion
        
		#region CTor

		/// <summary>
		/// This CTor is used in internal special load situations
		/// </summary>
		internal FragmentRequestBase(ObjectClass objectClass, ColumnSelectOption columnSelectOption, string additionalColumns)
		{
			// These defaults are set before Init; Init does not touch them, so a caller must opt
			// in to security and protection-state columns afterwards.
			ShowDataProtectionStateColumn = false;
			SuppressSecurityColumns = true;
			IsBaseRequest = true;
			_objectClass = objectClass;
			Init(columnSelectOption, additionalColumns);
		}

		/// <summary>
		/// standard ctor including paging and sorting
		/// </summary>
		/// <param name="classId">class Id</param>
		/// <param name="columnSelectOption">definition of loaded schema properties</param>
		/// <param name="additionalColumns">additional sql columns</param>
		/// <param name="count">count for paging</param>
		/// <param name="start">start for paging</param>
		/// <param name="orderBy">sort bei columns</param>
		public FragmentRequestBase(Guid classId, ColumnSelectOption columnSelectOption, string additionalColumns, int count, int start, string[] orderBy)
			: this(classId, columnSelectOption, additionalColumns)
		{
			// The ordering extension is added after the chained constructor has run Init, so it
			// becomes the first extension in the chain unless others were added earlier.
			AddExtension(new FragmentRequestExtensionOrdered(count, start, orderBy));
		}

		/// <summary>
		/// ctor including paging and sorting
		/// </summary>
		/// <param name="className">class name</param>
		/// <param name="columnSelectOption">definition of loaded schema properties</param>
		/// <param name="additionalColumns">additional sql columns</param>
		/// <param name="count">count for paging</param>
		/// <param name="start">start for paging</param>
		/// <param name="orderBy">sort bei columns</param>
		public FragmentRequestBase(string className, ColumnSelectOption columnSelectOption, string additionalColumns, int count, int start, string[] orderBy)
			: this(className, columnSelectOption, additionalColumns)
		{
			AddExtension(new FragmentRequestExtensionOrdered(count, start, orderBy));
		}

		/// <summary>
		/// CTor specifying the ObjectClass Guid to be loaded.
		/// </summary>
		/// <param name="classId"></param>
		/// <param name="columnSelectOption">definition of loaded schema properties</param>
		/// <param name="additionalColumns">additional sql columns</param>
		public FragmentRequestBase(Guid classId, ColumnSelectOption columnSelectOption, string additionalColumns)
		{
			ShowDataProtectionStateColumn = false;
			SuppressSecurityColumns = true;
			IsBaseRequest = true;

			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

			// Fails early with ClassIDNotFound instead of letting GetClass return or throw
			// something less specific.
			if (!schemaManager.ContainsClass(classId))
			{
				throw new SPSDataEngineException(typeof(FragmentRequestBase), "ClassIDNotFound", new object[] { classId });
			}
			_objectClass = schemaManager.GetClass(classId);
			Init(columnSelectOption, additionalColumns);
		}

		/// <summary>
		/// CTor specifying the ObjectClass name to be loaded, without additional columns.
		/// </summary>
		public FragmentRequestBase(string className, ColumnSelectOption columnSelectOption)
			: this(className, columnSelectOption, null)
		{
		}

		/// <summary>
		/// CTor specifying the ObjectClass name to be loaded.
		/// </summary>
		/// <param name="className"></param>
		/// <param name="columnSelectOption">definition of loaded schema properties</param>
		/// <param name="additionalColumns">additional sql columns</param>
		/// <remarks>You should use the CTor with the Guid, because some classes have the same name.</remarks>
		public FragmentRequestBase(string className, ColumnSelectOption columnSelectOption, string additionalColumns)
		{
			ShowDataProtectionStateColumn = false;
			SuppressSecurityColumns = true;
			IsBaseRequest = true;

			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

			// Class names are not unique across the schema, so a name may resolve to a different
			// class than a Guid would.
			if (!schemaManager.ContainsClass(className))
				throw new SPSDataEngineException(typeof(FragmentRequestBase), "ClassNameNotFound", new object[] { className });

			_objectClass = schemaManager.GetClass(className);
			Init(columnSelectOption, additionalColumns);
		}

		/// <summary>
		/// Deserialize CTor
		/// </summary>
		/// <param name="value"></param>
		/// <param name="pos"></param>
		internal FragmentRequestBase(string value, ref int pos)
		{
			// Unlike the other constructors, IsBaseRequest is not set here, so UseArchiveSchema is
			// false for a deserialized request.
			ShowDataProtectionStateColumn = false;
			SuppressSecurityColumns = true;
			PrimitiveSerializer pSer = new PrimitiveSerializer();
			// Fields are read in exactly the order SerializeToString writes them: name, class id,
			// additional columns, select option, schema context, then parameters.
			_className = pSer.DeSerializeString(value, ref pos);
			string sclassID = pSer.DeSerializeString(value, ref pos);
			_classId = new Guid(sclassID);
			AdditionalColumns = pSer.DeSerializeString(value, ref pos);
			ColumnSelectOption = (ColumnSelectOption)pSer.DeSerializeInt(value, ref pos);
			_schemaContext = pSer.DeSerializeString(value, ref pos);
			// The class is resolved in the serialized schema context, not the current one, so the
			// request targets the same schema it was created in.
			SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForContext(_schemaContext);
			_objectClass = sm.GetClass(_className);
			_isSecured = IsSecured.Secured;
			AsqlParameters = new AsqlParameterCollection(value, ref pos);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Writes the request into the given StringBuilder
		/// </summary>
		/// <param name="sb"></param>
		internal virtual void SerializeToString(StringBuilder sb)
		{
			PrimitiveSerializer pSer = new PrimitiveSerializer();
			// Any change to this order must be matched in the deserializing constructor, which
			// reads positionally.
			pSer.Serialize(sb, _className, _classId.ToString(), AdditionalColumns);
			pSer.Serialize(sb, (int)ColumnSelectOption);
			pSer.Serialize(sb, _schemaContext);
			AsqlParameters.SerializeToString(sb);
		}

		#endregion

		#region add extensions

		/// <summary>
		/// Add an Extension
		/// </summary>
		/// <param name="extension">the extension</param>
		/// <returns>the added extension</returns>
		public FragmentRequestExtension AddExtension(FragmentRequestExtension extension)
		{
			// Extensions form a singly linked chain; a new one is appended at the end, so the
			// first extension added stays the head.
			extension.Container = this;
			if (_extension == null)
				_extension = extension;
			else
				_extension.AddSubExtension(extension);
			return extension;
		}
		#endregion

		/// <summary>
		/// Load all Data into the DataSet, using the desired LockType
		/// </summary>
		public void Load()
		{
		    TransientRetry.Get()
		        .Retry()
		        .Execute(SPSTransactionScope.NoActiveTransaction, () =>
		        {
		            // The DataSet is copied before the attempt so a failed or retried load
		            // restores the previous data instead of leaving a partly filled set.
		            DataSet oldDataSet = this.DataSet == null ? null : this.DataSet.Copy();
		            try
		            {
		                using (SPSTransactionScope scope = new SPSTransactionScope())
		                {
		                    Load(SPSTransaction.Current);
		                    scope.Complete();
		                }
		            }
		            catch
		            {
		                // Assigning null is ignored by the DataSet setter, so when there was no
		                // earlier DataSet the partly filled one remains.
		                DataSet = oldDataSet;
		                throw;
		            }
		        });
		}
        
		/// <summary>
		/// Load all Data into the DataSet, using the desired LockType and the desired SPSTransaction
		/// </summary>
		public void Load(SPSTransaction spsTransaction)
		{
			long timeStart = DateTime.Now.Ticks; // profiling-start-time
			Profiler.LogRequestStart(this);

			ISelectQueryBuilder selectQueryBuilder = StartLoad();

			// The builder is created after StartLoad because StartLoad replaces the Materializer
			// the builder must use.
			_selectCommandBuilder = new SelectCommandBuilder(Materializer, _objectClass.SchemaManager, spsTransaction);
			using (_selectCommandBuilder)
			{
				try
				{
					// With OnlyBuildSchema the query is still prepared and FinalizeLoad still
					// runs, but no rows are fetched.
					if (!OnlyBuildSchema)
					{
						_selectCommandBuilder.FillDataSet(selectQueryBuilder, _requestType);
					}

				}
				catch
				{
					LoadCatchHandler();
					// Marking the transaction inconsistent prevents the surrounding scope from
					// committing after a failed read.
					spsTransaction.Consistent = false;
					throw;
				}
			}

			FinalizeLoad();

			long timeElapsed = DateTime.Now.Ticks - timeStart; //profiling-elapsed-ticks
			Profiler.LogRequest(this, timeElapsed);
		}

		private ISelectQueryBuilder StartLoad()
		{
            // keep the DataSet of an existing Materializer, needed for multiple running loads
            Materializer = Materializer == null ? new DataSetMaterializer() : new DataSetMaterializer(DataSet);


		    // Order matters: the column table is rebuilt first, then security and protection
		    // columns are appended to it, then the query is built from the complete table.
		    SetColumnExpressionTable();
            PrepareBuildCommand();

		    ISelectQueryBuilder selectQueryBuilder = null;
            PrepareSelectCommand(ref selectQueryBuilder, CreateSqlQueryParameters.Enable);
            return selectQueryBuilder;
		}

		/// <summary>
		/// the ClassID
		/// </summary>
		public Guid ClassID => _classId;

		/// <summary>
		/// Which Column will be selected
		/// </summary>
		public ColumnSelectOption ColumnSelectOption { get; set; }

		/// <summary>
		/// will be inserted in select after SELECT statement
		/// </summary>
		public string AdditionalColumns { get; set; }
        public string ClassName => _className;

		/// <summary>
		/// where Expression to restrict the selected Data ( based on getObjects() WhereExpression!! )
		/// </summary>
		public string Where
		{
			get {return _where;}
			set {
                _where = value;
			    // An empty or null string leaves the previous WhereExpression in place; only the
			    // raw string is cleared.
			    if (!string.IsNullOrEmpty(value))
			    {
			        // Parse the Expression
			        var whereParser = new WhereExpressionParser();
			        BaseExpression whereExpression = whereParser.Parse(value);
                    WhereExpression = whereExpression;
                }
			}
		}
		/// <summary>
		/// Alternative to Where configuration by string (create Expression by Expression tree )
		/// Overrides setting of the string Where
		/// </summary>
		public BaseExpression WhereExpression
		{
			get
			{
				return _whereExpression;
			}
            set
			{
				_whereExpression = value; // this is the base abstract Expression tree, and will not be changed
                // The final expression starts as the same tree but may be extended later by type
                // restrictions without altering WhereExpression.
                WhereExpressionFinal = value; // this copy may grow because of restrictToTypes etc.
			}
		}

		/// <summary>
		/// restrict results to the given TypeIDs. (The ID of the ObjectType) instead of where
		/// </summary>
		public Guid[] RestrictToTypeIds
		{
			get {return _restrictToTypeIds;}
			set {_restrictToTypeIds = value;}
		}
        /// <summary>
        /// The loaded data
        /// </summary>
        public DataSet DataSet 
        { 
			get {return Materializer?.DataSet;}
            set
            {
                // A null value never replaces the existing DataSet; the setter can only create a
                // materializer or swap in a non-null set.
                if (Materializer == null) Materializer = new DataSetMaterializer();
                if (value != null)
                {
                    Materializer.DataSet = value;
                }
			}
        }

		public RequestSql GetRequestSql(CreateSqlQueryParameters createParameters)
		{
			// A fresh materializer is used so building SQL text does not touch data already loaded
			// by this request.
			Materializer = new DataSetMaterializer();

            SetColumnExpressionTable();
			PrepareBuildCommand();

			ISelectQueryBuilder sql = null;
			PrepareSelectCommand(ref sql, createParameters);

			return new RequestSql(sql.GetQuerySql(0), sql.GetSql(), sql.SpsParameters);
		}

		internal bool SuppressMainBuild
		{
			get {return _suppressMainBuild;}
			set {_suppressMainBuild = value;}
		}

		/// <summary>
		/// defines if restriction should be applied if request is not secured
		/// </summary>
		public IsSecured IsSecured
		{
			get
			{
				return _isSecured;
			}
			set
			{
				_isSecured = value;
			}
		}
        
		/// <summary>
		/// SchemaContext in which the request is created (retrieved from SchemaContextData stack
		/// at time of creation of the request).
		/// </summary>
		internal string SchemaContext
		{
			get
			{
				return _schemaContext;
			}
			set
			{
				_schemaContext = value;
			}
		}

		/// <summary>
		/// true, if Archive-Schema shall be used
		/// </summary>
		internal bool UseArchiveSchema
		{
			get
			{
				// True only for requests created through the public or internal class
				// constructors, in an archive context, for classes that have an archive schema.
				return IsBaseRequest && SchemaContextData.CurrentData.ArchiveContext == ArchiveContext.Archive &&
					_objectClass.HasArchiveSchema;
			}
		}

		public bool UseMixedArchiveDbo { get; set;  }

		private void AddDataProtectionStateColumn()
		{
			// The column is added at most once, so repeated loads on the same request do not
			// duplicate it.
			if (!ShowDataProtectionStateColumn ||
				ColumnExpressionTable.Contains("Base-ProtectionState"))
				return;

		    string expressionColumnId;
		    string protectionStateTableColumnId;
			// Classes exposing Expression-ObjectID and custom type classes join the protection
			// table on its CI id column; all others join on the DD id column with base ID.
			if (_objectClass.AttributeTable.Contains("Expression-ObjectID"))
			{
				expressionColumnId = "Expression-ObjectID";
				protectionStateTableColumnId = DataProtectionLoader.CiIdColumnName;
			}
			else if (_objectClass.ClassType == ObjectClassType.CustomTypeClass)
			{
				expressionColumnId = "ID";
				protectionStateTableColumnId = DataProtectionLoader.CiIdColumnName;
			}
			else
			{
				expressionColumnId = "ID";
				protectionStateTableColumnId = DataProtectionLoader.DdIdColumnName;
			}

			// A record with no protection-state row yields 0 through ISNULL.
			var subQueryText = string.Format(
				"ISNULL(SUBQUERY([{0}] AS PS, PS.[{1}], PS.[{2}] = base.[{3}]), 0) " +
				"AS [ProtectionState]",
				DataProtectionLoader.ClassName,
				DataProtectionLoader.ProtectionStateColumnName,
				protectionStateTableColumnId,
				expressionColumnId);

			var parser = new ColumnExpressionParser();
			var expressionTable = parser.Parse(subQueryText);
			var expression = expressionTable[0];
			var visitor = new VisitorAddSchemaInfo(_objectClass);
			expression = visitor.AddSchemaInfo(expression);
			expression.DataSetColumnName = "Base-ProtectionState";
			expression.HasSchemaInfo = true;
			ColumnExpressionTable.Add(expression);
		}

		private void AddClassSecurityInfoColumns()
		{
		    if (SuppressSecurityColumns ||
		        IsSecured == IsSecured.Unsecured ||
		        !_objectClass.SchemaManager.IsSecurityInitialized ||
		        !SecurityHelper.IsSecurable(_objectClass))
				return;

		    if (ColumnExpressionTable.Contains("Base-ClassAccessControl"))
                return;

			BaseExpression securityExpression;

			// Archive data carries no live security; a constant 0 keeps the column shape identical
			// to the non-archive query.
			if (UseArchiveSchema)
			{
				securityExpression = new LiteralExpression(0, Query.AttributeType.IntType);
				securityExpression.DataSetColumnName = "Base-ClassAccessControl";
				securityExpression.HasSchemaInfo = true;
			}
			else
			{
				securityExpression = new SecurityFunctionOperatorExpression();
			    var exp = (SecurityFunctionOperatorExpression) securityExpression;
                exp.CurrentSecuritySubType = CurrentSecuritySubType.Write;
                exp.RequestedObjectName = "*";
			    securityExpression.DataSetColumnName = "Base-ClassAccessControl";
				securityExpression.HasSchemaInfo = true;
				exp.ForObjectClass = _objectClass;
			}
			ColumnExpressionTable.Add(securityExpression);
		}

		private ExpressionQuery CreateFragmentExpressionQuery()
		{
			ExpressionQuery fragmentExpressionQuery = new ExpressionQuery(_objectClass, Materializer, _isSecured);
			fragmentExpressionQuery.UseArchiveSchema = UseArchiveSchema;
			fragmentExpressionQuery.AsqlParameters = AsqlParameters;
			fragmentExpressionQuery.ForceMixedArchiveDbo = UseMixedArchiveDbo;

			fragmentExpressionQuery.ColumnExpressions.Add(ColumnExpressionTable);

			// Type restriction and where are handed over separately; PrepareWhereCondition below
			// combines them, so it must run after all properties and extensions are applied.
			fragmentExpressionQuery.SetRestrictToTypeIds(_restrictToTypeIds);
			fragmentExpressionQuery.WhereExpression = _whereExpressionFinal;
            
			fragmentExpressionQuery.SelectTableName = SelectTableName;
			fragmentExpressionQuery.AllowDistinct = AllowDistinct;
			fragmentExpressionQuery.ReportOnlyQuery = ReportOnlyQuery;
			fragmentExpressionQuery.IsTrivial = IsTrivial;
			fragmentExpressionQuery.UseTempIdTable = UseTempIdTable;
			fragmentExpressionQuery.TopClause = _topClause;
			fragmentExpressionQuery.SuppressRecompile = SuppressRecompile;
			fragmentExpressionQuery.LockForUpdate = LockForUpdate;

			if (!SuppressTypeIDHelperColumn && !ReportOnlyQuery)
			{
				fragmentExpressionQuery.AddTypeCaseColumn(_restrictToObjectType);
			}

			if (_extension != null)
				_extension.AddAdditionalPropertiesToExpressionQuery(fragmentExpressionQuery);

			// Where is prepared before column schema; extensions must have added their properties
			// before either call.
			fragmentExpressionQuery.PrepareWhereCondition();
			fragmentExpressionQuery.PrepareColumnSchema();

			return fragmentExpressionQuery;
		}

		internal virtual void PrepareSelectCommand(ref ISelectQueryBuilder selectQueryBuilder, CreateSqlQueryParameters createQueryParameters)
		{
			if (selectQueryBuilder == null)
			{
				selectQueryBuilder = _objectClass.FirstTable.StoredIn.GetSelectQueryBuilder();
			}
            
			_expressionQuery = CreateFragmentExpressionQuery();
            
			// Keeps an existing DataSet so several loads can fill the same set; otherwise the
			// materializer's new set is adopted.
			if (DataSet != null)
			{
				Materializer.DataSet = DataSet;
			}
			else
			{
				DataSet = Materializer.DataSet;
			}
            
			_expressionQuery.PrepareMaterialize();

			selectQueryBuilder.ProcessExpressionQuery(_expressionQuery, createQueryParameters);
			BuildAdditionalFragments(selectQueryBuilder, createQueryParameters);
		}

		internal virtual void BuildAdditionalFragments(ISelectQueryBuilder selectCommandBuilder, CreateSqlQueryParameters createQueryParameters)
		{
			if (!_suppressMainBuild)
			{
				if (_extension != null)
				{
					_extension.BuildAdditionalFragments(selectCommandBuilder, createQueryParameters);
				}
			}
		}

		internal virtual void FinalizeLoad()
		{
			AddRelations();
			AddTableExtendedProperties();
			AddDataSetExtendedProperties();

			if (_extension != null)
				_extension.FinalizeLoad();
		}

		internal virtual void LoadCatchHandler()
		{
			
		}

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
	    internal virtual bool OnlyBuildSchema { get; set; }

		internal ObjectType RestrictToObjectType
		{
			set
			{
				_restrictToObjectType = value;
				if (_restrictToObjectType != null)
				{
					_restrictToTypeIds = new Guid[] { _restrictToObjectType.ID };
				}
			}
		}

		internal virtual void PrepareBuildCommand()
		{
			AddClassSecurityInfoColumns();
			AddDataProtectionStateColumn();

			if (_extension != null) 
				_extension.PrepareBuildCommand();
		}

		internal virtual void SetColumnExpressionTable()
		{
			FillColumnExpressionTable();
		}

		internal virtual void AddRelations()
		{			
		}

		internal virtual void AddTableExtendedProperties()
		{
			DataTable dataTable = DataSet.Tables[SelectTableName];
			if (dataTable == null)
				return;

			// Single quotes in the display name are doubled so the DataTable expression stays a
			// valid string literal.
			dataTable.DisplayExpression = "'" + ObjectClass.CurrentCultureDisplayName.Replace("'", "''") + "'";

			dataTable.ExtendedProperties["TableDepth"] = _tableDepthForFragmentTable;
			dataTable.ExtendedProperties["TableClassGuid"] = _classId.ToString();
			dataTable.ExtendedProperties["TableClassName"] = _className;
			dataTable.ExtendedProperties["TableAccessType"] = DataItemPropertyHelper.TableType.Update.ToString();
		}

		internal virtual void AddDataSetExtendedProperties()
		{
		}

		private void RegisterExpressionTableObservers(FragmentRequestExtension extension)
		{
			if (extension == null)
				return;
			IExpressionTableObserver observer = extension as IExpressionTableObserver;
			if (observer != null && observer != _expressionTableObserver)
			{
				_columnExpressionTable.AddObserver(observer);
			}
			RegisterExpressionTableObservers(extension.SubExtension);
		}

		/// <summary>
		/// Fill the Expression Context - Columns to be selected
		/// </summary>
		private void FillColumnExpressionTable()
		{
			_columnExpressionTable.Clear();

			// The explicit observer is registered first; extensions that are the same object are
			// skipped below so they are not registered twice.
			_columnExpressionTable.AddObserver(_expressionTableObserver);

			RegisterExpressionTableObservers(_extension);

			// All takes precedence over Basic; List is independent and may be combined with
			// either. With no schema attributes selected the column list is the selection.
			if ((ColumnSelectOption & ColumnSelectOption.All) == ColumnSelectOption.All)
			{
				FillAllAttributesColumnExpressionTable(_objectClass);
			}
			else if ((ColumnSelectOption & ColumnSelectOption.Basic) == ColumnSelectOption.Basic)
			{
				FillBasicAttributesColumnExpressionTable(_objectClass);
			}

			if ((ColumnSelectOption & ColumnSelectOption.List) == ColumnSelectOption.List ||
				(ColumnSelectOption & (ColumnSelectOption.All | ColumnSelectOption.Basic)) == 0)
			{
				FillColumnsIntoColumnExpressionTable(AdditionalColumns);
			}
		}

		private void FillBasicAttributesColumnExpressionTable(ObjectClass objectClass)
		{
			foreach (ObjectAttribute attribute in objectClass.AttributeTable)
			{
				if (attribute.IsVirtual || !attribute.IsBasicAttribute)
					continue;

				_columnExpressionTable.Add(AttributeExpression.BuildFromSchemaObjectAttribute(attribute));
			}
		}

		private void FillAllAttributesColumnExpressionTable(ObjectClass objectClass)
		{
			bool includeBlobs = ((ColumnSelectOption & ColumnSelectOption.WithoutBlobColumns) != ColumnSelectOption.WithoutBlobColumns);

			foreach (ObjectAttribute attribute in objectClass.AttributeTable)
			{
				if (attribute.IsVirtual)
					continue;

				// Only timestamp attributes of text or blob type are dropped when
				// WithoutBlobColumns is set; other blob columns are still loaded.
				if (!includeBlobs && attribute.IsTimeStamp == Schema.AttributeTimeStamp.TimeStamp &&
					 (attribute.AttributeValueType == Schema.AttributeType.TextType ||
					  attribute.AttributeValueType == Schema.AttributeType.BlobType))
				{
					continue;
				}

				_columnExpressionTable.Add(AttributeExpression.BuildFromSchemaObjectAttribute(attribute));
			}
		}

		/// <summary>
		/// Column Parser
		/// use objectClass as context
		/// </summary>
		/// <param name="columns"></param>
		private void FillColumnsIntoColumnExpressionTable(string columns)
		{
			if (!string.IsNullOrEmpty(columns))
			{
				VisitorAddSchemaInfo vasi = new VisitorAddSchemaInfo(_objectClass);
				vasi.IgnoreSchemaError = IgnoreSchemaError.None;
			    vasi.Parameters.Merge(AsqlParameters);

			    ColumnExpressionParser cep = new ColumnExpressionParser();
				ExpressionTable et = cep.Parse(columns);

				foreach (BaseExpression be in et)
				{
					// A duplicate column name, including one already added from schema attributes,
					// throws instead of silently overwriting.
					if (_columnExpressionTable.Contains(be.DataSetColumnName))
					{
						throw new SPSDataEngineException(typeof(FragmentRequestBase),
							"ExpressionAddAlreadyInList", new object[] { be.DataSetColumnName, _className });
					}
					_columnExpressionTable.Add(vasi.AddSchemaInfo(be));
				}
			}
		}

		/// <summary>
		/// indicates that all results shall be DISTINCT
		/// </summary>
		/// <remarks>
		/// Use this with caution! A distinct statement reduces the 
		/// overall requests performance because DISTINCTs are 
		/// very expensive.
		/// </remarks>
		public bool AllowDistinct
		{
			get
			{
				return _allowDistinct;
			}
			set
			{
				_allowDistinct = value;
			}
		}

		internal virtual bool ReportOnlyQuery
		{
			get
			{
				return false;
			}
		}

		internal RequestType RequestType
		{
			get {return _requestType;}
			set {_requestType = value;}
		}

		public int TopClause
		{
			get { return _topClause; }
			set { _topClause = value; }
		}

		public bool SuppressRecompile { get; set; }

	    public bool LockForUpdate { get; set; }

	    public bool SuppressTypeIDHelperColumn { get; set; }

	    public bool SuppressSecurityColumns { get; set; }

	    public bool UseTempIdTable { get; set; }


        public FragmentRequestExtension Extension => _extension;

	    internal FragmentRequestExtension ExtensionInternal
		{
			set { _extension = value; }
		}

        /// <summary>
        /// Name of the Table which will contain the main SELECT data
        /// </summary>
        public virtual string SelectTableName 
        {
            get
            {
                // Defaults to the class name when no explicit table name is set, so the result
                // table is named after the class.
                if (string.IsNullOrEmpty(_selectTableName))
                    return _className;
                else
                    return _selectTableName;
            }
            set
            {
                _selectTableName = value;
            }
        }

        public AsqlParameterCollection AsqlParameters { get; private set; }

		internal bool IsTrivial { get; set; }

	    internal ObjectClass ObjectClass => _objectClass;

	    internal IExpressionTableObserver ExpressionTableObserver
		{
			set
			{
				_expressionTableObserver = value;
			}
		}

	    internal ExpressionTable ColumnExpressionTable
	    {
	        get { return _columnExpressionTable; }
	        set { _columnExpressionTable = value; }
	    }

	    internal BaseExpression WhereExpressionFinal
		{
			get
			{
				return _whereExpressionFinal;
			}
			set
			{
				_whereExpressionFinal = value;
			}
		}

		internal int TableDepthForFragmentTable
		{
			set
			{
				// Stored as invariant text so the extended property reads the same in every
				// culture.
				_tableDepthForFragmentTable = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal bool IsBaseRequest { get; set; }

		public DataSetMaterializer Materializer { get; set; }

        public bool ShowDataProtectionStateColumn { get; set; }

		private void Init(ColumnSelectOption columnSelectOption, string additionalColumns)
		{
			_classId = _objectClass.ID;
			_className = _objectClass.Name;
			ColumnSelectOption = columnSelectOption;
			if ((columnSelectOption & ColumnSelectOption.SecurityColumns) == ColumnSelectOption.SecurityColumns)
				SuppressSecurityColumns = false;
			AdditionalColumns = additionalColumns;
			_isSecured = IsSecured.Secured;
			SuppressTypeIDHelperColumn = false;
			_allowDistinct = false;
			_suppressMainBuild = false;
			AsqlParameters = new AsqlParameterCollection();
			_schemaContext = SchemaContextData.CurrentData.SchemaContext;
		}
	}
}
