/*
 * Builds and prepares a query over one object class as a tree of expressions. The where-expression
 * is built from filters for hidden, obsolete and staging rows, culture IDs and type IDs, then
 * annotated with schema data and rebuilt as an AST. The select columns are checked and converted
 * the same way, with paging and sort order set by AddOrderBy. PrepareWhereCondition sets
 * IsPrepared, which HasUniqueResults requires. Archive use, security and the type-case column
 * change both the where-expression and the column list. The materializer then gets the whole query
 * through PrepareMaterialize and AddMapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence
{
    /// <summary>
    /// Holds the where-expression, column expressions, paging, ordering, security and archive flags
    /// for a query on QueryObjectClass; the prepare methods and the materializer read and change
    /// this state.
    /// </summary>
    public class ExpressionQuery
    {
        /// <summary>
        /// Filter tree that the Add*Condition and AddLocaleRestriction helpers AND onto; it stays
        /// null while no filter applies, and the later steps skip null.
        /// </summary>
        private BaseExpression _whereExpression;
        /// <summary>
        /// Lazily filled cache for PrimaryKeyAttribute; it stays null when the class has no stored
        /// primary key attribute.
        /// </summary>
        private SchemaDataAttribute _primaryKeyAttribute;

        /// <summary>
        /// A null objectClass throws at once; materializer and isSecured are stored as given, and
        /// every flag and paging value starts at false or 0.
        /// </summary>
        internal ExpressionQuery(ObjectClass objectClass, IMaterializer materializer, IsSecured isSecured)
        {
            QueryObjectClass = objectClass ?? throw new ArgumentNullException("objectClass");
            Materializer = materializer;
            ColumnExpressions = new ExpressionTable();
            _whereExpression = null;
            ReportOnlyQuery = false;
            UseTempIdTable = false;
            IsPrepared = false;
            AllowDistinct = false;
            SelectCount = 0;
            SelectStart = 0;

            // If schema security is not initialized, the requested mode is ignored and the query
            // runs as Unsecured, so neither prepare step adds security where-conditions or
            // columns.
            IsSecured = QueryObjectClass.SchemaManager.IsSecurityInitialized ? isSecured : IsSecured.Unsecured;
            ForceRecompile = false;

            SchemaMinorVersion = objectClass.SchemaManager.VersionMinor;
        }

        /// <summary>
        /// Must run before HasUniqueResults is read, since it sets IsPrepared. Steps run in order:
        /// mode and locale filters, the type filter, schema annotation, parameter optimizing, the
        /// AST build with a boolean check, archive checks, base column collection, and finally
        /// security conditions.
        /// </summary>
        internal void PrepareWhereCondition()
        {
            AddHideModeCondition();
            AddObsoleteCondition();
            AddStagingCondition();

            // An empty LoadCultureIds array adds no locale filter.
            if (QueryObjectClass.SchemaManager.LoadCultureIds.Length > 0)
            {
                AddLocaleRestriction(QueryObjectClass.SchemaManager.LoadCultureIds);
            }

            // checks if secured login is positive or unnecessary
            var localSecurityPositive = IsSecured != IsSecured.Secured || !SecurityHelper.IsSecuredUser;

            // Only a secured query for a secured user with a security manager asks for an SQL
            // restriction; an Unrestricted result lets the type-ID filter apply as it would
            // without security.
            if (IsSecured == IsSecured.Secured && SecurityHelper.IsSecuredUser && QueryObjectClass.SchemaManager.SecurityManager != null)
            {
                // if necessary, calculate security restriction of this statement
                // thus decide if needs other login and/or additional restrictions
                var restriction = QueryObjectClass.SchemaManager.SecurityManager.GetSqlSecurity(
                    SchemaHelper.GetUsedInTypeIds(QueryObjectClass),
                    SecurityHelper.GetCurrentUserFragmentId);

                if (restriction.Type == SqlSecurityType.Unrestricted)
                {
                    localSecurityPositive = true;
                }
            }

            // optionally add typeid restriction
            if (localSecurityPositive && RestrictToTypeIds != null)
            {
                // Stays null until the first matching type is ORed in; OrLogicalCombineExpressions
                // is given null for the first operand on the first pass.
                BaseExpression fullTypeRestriction = null;
                var numCoveredTypes = 0;
                // The IDs are filtered again here against the schema's object types and the
                // class's used-in types. Example: a class used in 3 types with RestrictToTypeIds
                // {A, B} gives the filter "cond(A) OR cond(B)", ANDed in because 2 != 3.
                foreach (var id in RestrictToTypeIds.Where(typeId =>
                    QueryObjectClass.SchemaManager.ObjectTypes.Contains(typeId)
                    && QueryObjectClass.UsedInTypeTable.Contains(typeId)))
                {
                    numCoveredTypes++;
                    var type = QueryObjectClass.SchemaManager.ObjectTypes[id];
                    fullTypeRestriction = BaseExpression.OrLogicalCombineExpressions(
                        fullTypeRestriction,
                        type.GetUsedInTypeCondition(QueryObjectClass));
                }
                // The type filter is ANDed in only when fewer types are covered than the class is
                // used in. When all types are requested it would be redundant. When none match,
                // the always-false comparison 1 = 0 is combined instead, so no rows are returned.
                if (numCoveredTypes != QueryObjectClass.UsedInTypeTable.Count)
                {
                    // only add the constraint if the query is restricted to less types than present in schema.
                    // this also handles the case of !QueryObjectClass.HasMultipleTypes
                    fullTypeRestriction = fullTypeRestriction ?? new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal)
                    {
                        LeftExpression = new LiteralExpression(1, AttributeType.IntType),
                        RightExpression = new LiteralExpression(0, AttributeType.IntType)
                    };
                    // An all-invalid restriction array from SetRestrictToTypeIds gives 0 covered
                    // types, so 1 = 0 is ANDed and the query returns nothing.
                    _whereExpression = BaseExpression.AndLogicalCombineExpressions(_whereExpression, fullTypeRestriction);
                }
            }

            if (_whereExpression != null)
            {
                var filler = new VisitorAddSchemaInfo(QueryObjectClass);
                // The query parameters are merged into the filler so that parameter references in
                // the tree can be resolved during annotation.
                filler.Parameters.Merge(AsqlParameters);

                // Clearing the flag makes AddSchemaInfo treat the root as not yet annotated, since
                // conditions were ANDed onto it above.
                _whereExpression.HasSchemaInfo = false;
                _whereExpression = filler.AddSchemaInfo(_whereExpression);

                // optimize the parameterization by removing unnecessary/irritating statements
                if (!SuppressRecompile)
                {
                    VisitorOptimizeParametrization paraomitter = new VisitorOptimizeParametrization();
                    _whereExpression = _whereExpression.AcceptVisitor(paraomitter);
                    // Overwrites any ForceRecompile value set earlier, such as the one from
                    // AddOrderBy, with the visitor's own decision.
                    ForceRecompile = paraomitter.ForceRecompile;
                }

                // optimize AST where possible
                _whereExpression = SqlAstCreatorVisitor.ConstructAst(_whereExpression, AsqlParameters);

                // After the AST rebuild the root must be a boolean expression; a where clause such
                // as a bare integer column fails here.
                if (_whereExpression.AttributeType != AttributeType.BoolExpression)
                {
                    throw ExpressionParserException.BuildException("WhereNoBoolean");
                }
            }

            // check baserelation attributes for archiv search
            if (_whereExpression != null
                && UseArchiveSchema)
            {
                var visitor = new VisitorArchiveSchema(QueryObjectClass);
                _whereExpression.AcceptVisitor(visitor);

                // New base relation attributes are added only if no attribute already in the list
                // has the same DbColumnName, so repeated preparation does not add duplicates.
                foreach (var expression in visitor.ArchivingBaseRelationAttributes.Where(
                    expression => ArchivingBaseRelationAttributes.All(
                        a => a.ObjectAttribute.DbColumnName != expression.ObjectAttribute.DbColumnName)))
                {
                    ArchivingBaseRelationAttributes.Add(expression);
                }
            }

            // check archivindb join
            if (_whereExpression != null
                && QueryObjectClass.HasArchiveSchema)
            {
                var visitor = new VisitorCheckArchivingJoinName();
                _whereExpression.AcceptVisitor(visitor);

                // Either a join the visitor finds in the where tree or the ForceMixedArchiveDbo
                // property turns on mixed archive/dbo reading; PrepareColumnSchema then adds the
                // Sys-Archive column.
                if (visitor.HasArchivingJoin
                    || ForceMixedArchiveDbo)
                {
                    UseMixedArchiveDbo = true;
                }
            }

            // Collects the stored column names of every non-virtual attribute; repeated calls
            // append again, because the list is never cleared.
            BaseTableColumns.AddRange(
                QueryObjectClass.AttributeTable.Where(a => !a.IsVirtual)
                    .Select(a => a.StoredInSchemaDataAttribute.Name));

            // Both Secured and any other non-Unsecured mode get the security where-conditions from
            // SecuritySelectBuilder.
            if (IsSecured != IsSecured.Unsecured)
            {
                var secureBuilder = new SecuritySelectBuilder(this);
                secureBuilder.AddQueryWhereSecurity();
            }

            IsPrepared = true;
        }

        /// <summary>
        /// Adds "Hidden &lt;&gt; 1" when the schema manager's HideMode is on; otherwise hidden rows
        /// stay visible.
        /// </summary>
        private void AddHideModeCondition()
        {
            if (QueryObjectClass.SchemaManager.HideMode == false) return;

            AddModeCondition("Hidden", 1);
        }

        /// <summary>
        /// Unless obsolete rows are loaded, filters them out with "Obsolete &lt;&gt; 1".
        /// </summary>
        private void AddObsoleteCondition()
        {
            if (QueryObjectClass.SchemaManager.LoadObsolete)
                return;

            AddModeCondition("Obsolete", 1);
        }

        /// <summary>
        /// Unless staging rows are loaded, filters them out with "Staging &lt;&gt; 1".
        /// </summary>
        private void AddStagingCondition()
        {
            if (QueryObjectClass.SchemaManager.LoadStaging)
                return;

            AddModeCondition("Staging", 1);
        }

        /// <summary>
        /// Applies only to culture classes of the base schema classes; other classes get no locale
        /// filter.
        /// </summary>
        private void AddLocaleRestriction(int[] cultureIds)
        {
            if (!IsBaseSchemaClassCiRequest)
                return;

            // A single ID of zero or less gives an always-false 1 = 0, so no culture rows load.
            // Otherwise, for example, {5, 7} gives "LCID IN (5, 7)".
            if (cultureIds.Length == 1 && cultureIds[0] <= 0)
            {
                _whereExpression = BaseExpression.AndLogicalCombineExpressions(_whereExpression,
                    new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal)
                    {
                        LeftExpression = new LiteralExpression(1, AttributeType.IntType),
                        RightExpression = new LiteralExpression(0, AttributeType.IntType)
                    });
            }
            else
            {
                var lcidCheck = new FunctionOperatorExpression(InFunctionType.In);
                lcidCheck.Parameter.Add(new AttributeExpression("LCID"));
                foreach (int cultureId in cultureIds)
                {
                    lcidCheck.Parameter.Add(new LiteralExpression(cultureId, AttributeType.IntType));
                }
                _whereExpression = BaseExpression.AndLogicalCombineExpressions(_whereExpression, lcidCheck);
            }
        }

        /// <summary>
        /// True only when the class name ends in "-ci" (case-insensitive) and its Owner attribute
        /// relates to one of the four base schema class names.
        /// </summary>
        private bool IsBaseSchemaClassCiRequest
        {
            get
            {
                if (!QueryObjectClass.Name.EndsWith("-ci", StringComparison.InvariantCultureIgnoreCase)
                    || !QueryObjectClass.AttributeTable.Contains("Owner"))
                {
                    return false;
                }

                var ownerClass = QueryObjectClass.AttributeTable["Owner"].RelationOtherSide;
                // An Owner relation with no other side counts as not a base culture request.
                return ownerClass != null && IsBaseSchemaClassName(ownerClass.Name);
            }
        }

        /// <summary>
        /// The fixed set of base schema class names that may carry Hidden, Obsolete and Staging
        /// mode attributes.
        /// </summary>
        private static bool IsBaseSchemaClassName(string name)
        {
            switch (name)
            {
                case "BasicSchemaObjectClass":
                case "BasicSchemaObjectType":
                case "BasicSchemaObjectRelation":
                case "BasicSchemaAttributeClass":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds "attributeName &lt;&gt; hideValue" only when the class, or the Owner class of a
        /// base culture class, has that attribute; otherwise nothing is added.
        /// </summary>
        private void AddModeCondition(string attributeName, int hideValue)
        {
            bool hasMainClassHideAttribute = IsBaseSchemaClassName(QueryObjectClass.Name) && QueryObjectClass.AttributeTable.Contains(attributeName);
            // The Owner indexer is reached only after IsBaseSchemaClassCiRequest has confirmed
            // that Owner exists and relates to a class.
            bool hasCiHideAttribute = IsBaseSchemaClassCiRequest && QueryObjectClass.AttributeTable["Owner"].RelationOtherSide.AttributeTable.Contains(attributeName);

            if (!hasMainClassHideAttribute && !hasCiHideAttribute)
                return;

            var condition = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.UnEqual)
            {
                LeftExpression = new AttributeExpression(attributeName),
                RightExpression = new LiteralExpression(hideValue, AttributeType.ShortType)
            };

            // For culture classes the comparison is wrapped as a child of the Owner attribute, so
            // the test reads the owner's attribute instead of a column of the culture class.
            BaseExpression container = condition;
            if (hasCiHideAttribute)
            {
                // CiHideAttribute exists, so we use the CI-strategy in combining
                container = new AttributeExpression("Owner")
                {
                    ChildExpression = condition
                };
            }

            _whereExpression = BaseExpression.AndLogicalCombineExpressions(_whereExpression, container);
        }

        /// <summary>
        /// Turns each column into an annotated AST and rejects columns that cannot be returned. It
        /// then adds security columns and the archive base relation attributes, and may append the
        /// Sys-Archive column.
        /// </summary>
        internal void PrepareColumnSchema()
        {
            // init two visitors for critical tasks:
            // 1. ColumnSchemaFiller: annotates all columns with schema data (tables, types, use in types, ...)
            // 2. ArchiveReadQualifier: checks archive schema usage (dbo table vs archive table column adjustment)
            var archiveReadQualifier = new VisitorArchiveSchema(QueryObjectClass);
            // IgnoreSchemaError.None makes the filler report schema errors for columns.
            var columnFiller = new VisitorAddSchemaInfo(QueryObjectClass)
            {
                IgnoreSchemaError = IgnoreSchemaError.None
            };
            columnFiller.Parameters.Merge(AsqlParameters);

            // parse columns column by column
            for (var columnIndex = 0; columnIndex < ColumnExpressions.Count; columnIndex++)
            {
                var baseExpression = ColumnExpressions[columnIndex];
                baseExpression = columnFiller.AddSchemaInfo(baseExpression);

                // Columns whose type is unknown, a bare expression, a boolean or "*" cannot be
                // result columns and throw IllegalReturnType with the column name and type.
                switch (baseExpression.AttributeType)
                {
                    case AttributeType.Unknown:
                    case AttributeType.VirtualRelationEnd:
                    case AttributeType.Expression:
                    case AttributeType.BoolExpression:
                    case AttributeType.Asterisk:
                        throw ExpressionParserException.BuildException("IllegalReturnType",
                            baseExpression.DataSetColumnName, baseExpression.AttributeType);
                    default:
                        // Any single aggregate column marks the whole query as aggregating.
                        if (baseExpression.OperatorType == OperatorType.AggregateFunction)
                        {
                            ContainsAggregate = true;
                        }

                        if (UseArchiveSchema)
                        {
                            baseExpression.AcceptVisitor(archiveReadQualifier);
                        }

                        // The converted AST replaces the original entry at the same index, so
                        // column positions and names stay the same.
                        ColumnExpressions[columnIndex] = SqlAstCreatorVisitor.ConstructAst(baseExpression, AsqlParameters);
                        break;
                }
            }

            if (IsSecured != IsSecured.Unsecured)
            {
                var secureBuilder = new SecuritySelectBuilder(this);
                secureBuilder.AddSelectSecurityColumns();
            }

            // check baserelation attributes for archiv search
            foreach (var expression in archiveReadQualifier.ArchivingBaseRelationAttributes.Where(
                    expression => ArchivingBaseRelationAttributes.All(
                        a => a.ObjectAttribute.DbColumnName != expression.ObjectAttribute.DbColumnName)))
            {
                ArchivingBaseRelationAttributes.Add(expression);
            }

            // The Sys-Archive flag column is added unless the only column is an aggregate
            // function. Example: a single COUNT column adds nothing, while two columns, or one
            // plain attribute, get "[Sys-Archive]" appended.
            if (UseMixedArchiveDbo
                && (ColumnExpressions.Count != 1
                || !(ColumnExpressions[0] is FunctionOperatorExpression fn && fn.AggregateFunctionType != AggregateFunctionType.NoAggregateFunctionType)))
            {
                // NoSchemaResolve keeps the bracketed name from being looked up in the schema; the
                // column appears in the result as "Sys-Archive".
                ColumnExpressions.Add(new AttributeExpression("[Sys-Archive]", AttributeType.BoolType)
                {
                    NoSchemaResolve = true,
                    DataSetColumnName = "Sys-Archive"
                });
            }
        }

        /// <summary>
        /// Passes the prepared query to the materializer, so the prepare steps should have run
        /// before this call.
        /// </summary>
        internal void PrepareMaterialize()
        {
            Materializer.Prepare(this);
        }

        public void AddMapping(int counter)
        {
            Materializer.AddTableMapping(this, counter);
        }

        /// <summary>
        /// Removes duplicate IDs and keeps only those known to the schema and used by this class. A
        /// null or empty input means no restriction, but a non-empty input with no valid ID gives
        /// an empty array, which blocks all rows.
        /// </summary>
        internal void SetRestrictToTypeIds(Guid[] ids)
        {
            RestrictToTypeIds = null;
            if (ids != null && ids.Length > 0)
            {
                var restrictedIds = new Dictionary<Guid, int>();
                foreach (var id in ids)
                {
                    if (!restrictedIds.ContainsKey(id)
                        && QueryObjectClass.SchemaManager.ObjectTypes.Contains(id)
                        && QueryObjectClass.UsedInTypeTable.Contains(id))
                    {
                        restrictedIds.Add(id, 0);
                    }
                }
                RestrictToTypeIds = new Guid[restrictedIds.Count];
                restrictedIds.Keys.CopyTo(RestrictToTypeIds, 0);
            }
        }

        internal Guid[] RestrictToTypeIds { get; private set; }

        /// <summary>
        /// orderBy holds pairs of column name and direction, for example ("Name", "ASC", "Date",
        /// "desc") giving two ColumnOrder entries. A positive count needs an order, and an odd
        /// number of elements throws.
        /// </summary>
        internal void AddOrderBy(int count, int start, params string[] orderBy)
        {
            if (count > 0
                && (orderBy == null || orderBy.Length == 0))
            {
                throw new SPSDataEngineException(typeof(ExpressionQuery), "CountWithoutOrderBy");
            }

            ColumnOrder = null;
            if (orderBy != null && orderBy.Length > 0)
            {
                if (orderBy.Length % 2 != 0)
                {
                    throw new SPSDataEngineException(typeof(ExpressionQuery), "UnevenOrderBy");
                }

                // One slot per pair; the loop advances index twice per pair, so index 0 fills slot
                // 0 and index 3 fills slot (3 - 1) / 2 = 1.
                ColumnOrder = new ColumnOrder[orderBy.Length / 2];

                for (int index = 0; index < orderBy.Length; index++)
                {
                    var colOrd = new ColumnOrder();
                    if (orderBy[index] == null)
                    {
                        throw new SPSDataEngineException(typeof(ExpressionQuery), "OrderByElementNull", index);
                    }

                    // The even length checked above makes index + 1 valid here.
                    if (orderBy[index + 1] == null)
                    {
                        throw new SPSDataEngineException(typeof(ExpressionQuery), "OrderByElementNull", index + 1);
                    }

                    if (!ColumnExpressions.Contains(orderBy[index]))
                    {
                        throw new SPSDataEngineException(typeof(ExpressionQuery), "OrderByNotInColumns", index, orderBy[index]);
                    }

                    colOrd.BaseExpression = ColumnExpressions[orderBy[index]];
                    // Sets the data set name on the shared column expression itself, not on a
                    // copy.
                    colOrd.BaseExpression.DataSetColumnName = orderBy[index];

                    // Blob columns cannot be sorted, except an attribute named TimeStamp.
                    if (colOrd.BaseExpression.AttributeType == AttributeType.BlobType
                        && (colOrd.BaseExpression as AttributeExpression)?.AttributeName != "TimeStamp")
                    {
                        throw new SPSDataEngineException(typeof(ExpressionQuery), "OrderByIsBlob", index, orderBy[index]);
                    }

                    index++;
                    // The direction is checked case-insensitively but stored as given.
                    if (orderBy[index].ToUpper() != "ASC" && orderBy[index].ToUpper() != "DESC")
                    {
                        throw new SPSDataEngineException(typeof(ExpressionQuery), "OrderByAscDesc!", index, orderBy[index]);
                    }

                    colOrd.Order = orderBy[index];
                    ColumnOrder[(index - 1) / 2] = colOrd;
                }
            }

            if (count > 0)
            {
                SelectCount = count;
                SelectStart = start;

                // we skip recompilation of high page calls since we cache pages with each order
                if (SelectCount + SelectStart > 1000)
                {
                    ForceRecompile = true;
                }
            }
        }

        /// <summary>
        /// Appends an "Expression-TypeCase" column that yields each row's type ID. A given type
        /// gives a constant, a common schema gives the TypeID attribute, one used-in type gives its
        /// ID, and several give a CASE expression. Reports get no such column.
        /// </summary>
        internal void AddTypeCaseColumn(ObjectType restrictToType)
        {
            var objectClass = QueryObjectClass;
            if (ReportOnlyQuery)
            {
                return; //do not have a typecase column in reports
            }

            BaseExpression columnExpression = null;
            if (restrictToType == null)
            {
                if (objectClass.HasCommonClassSchema)
                {
                    if (objectClass.AttributeTable.Contains("TypeID"))
                    {
                        columnExpression = AttributeExpression.BuildFromSchemaObjectAttribute(objectClass.AttributeTable["TypeID"]);
                    }
                }
                else if (objectClass.UsedInTypeTable.Count == 1) //no common schema type
                {
                    columnExpression = new LiteralExpression(objectClass.UsedInTypeTable.GetFirst().ID, AttributeType.GuidType);
                }
                else if (objectClass.UsedInTypeTable.Count > 1) //no common schema type && several types
                {
                    // Builds "CASE WHEN <type column> IS NOT NULL THEN <type id> ... ELSE null",
                    // taking the first type whose used-in column is non-null.
                    var caseExpression = new FunctionOperatorExpression(OperatorType.CaseSearch);
                    columnExpression = caseExpression;

                    foreach (var type in QueryObjectClass.UsedInTypeTable)
                    {
                        var isNotNull = new UnaryOperatorExpression(OperatorType.LogicalIsNull, UnaryOperatorSubType.IsNotNull)
                        {
                            Expression = new AttributeExpression(type.GetUsedInTypeColumnName(QueryObjectClass.Name))
                        };
                        ((AttributeExpression)isNotNull.Expression).ObjectAttribute = QueryObjectClass.AttributeTable[type.GetUsedInTypeColumnName(QueryObjectClass.Name)];
                        var then = new BinaryOperatorExpression(OperatorType.Then)
                        {
                            LeftExpression = isNotNull,
                            RightExpression = new LiteralExpression(type.ID, AttributeType.GuidType)
                        };
                        var when = new UnaryOperatorExpression(OperatorType.When)
                        {
                            Expression = then
                        };
                        caseExpression.Parameter.Add(when);
                    }

                    var @else = new UnaryOperatorExpression(OperatorType.Else)
                    {
                        Expression = new LiteralExpression("null", AttributeType.Null)
                    };
                    caseExpression.Parameter.Add(@else);
                }
            }
            else
            {
                columnExpression = new LiteralExpression(restrictToType.ID, AttributeType.GuidType);
            }

            // No column is added when a common schema class lacks TypeID, or when the class is
            // used in no types.
            if (columnExpression != null)
            {
                columnExpression.DataSetColumnName = "Expression-TypeCase";
                columnExpression.IsExpression = true;
                ColumnExpressions.Add(columnExpression);
            }
        }

        internal DataSet DataSet { get; set; }

        internal bool UseArchiveSchema { get; set; }

        public ColumnOrder[] ColumnOrder { get; internal set; }

        public int SelectCount { get; internal set; }

        public int SelectStart { get; internal set; }

        /// <summary>
        /// True only for paging that starts at row 0, including queries without paging.
        /// </summary>
        public bool IsFirstPage => SelectStart == 0;

        public IsSecured IsSecured { get; internal set; }

        public bool ContainsAggregate { get; private set; } = false;

        public bool ReportOnlyQuery { get; internal set; }

        public bool UseTempIdTable { get; internal set; }

        public int TopClause { get; set; }

        /// <summary>
        /// Scans for a clustered or non-clustered primary key that has a stored attribute. The loop
        /// does not stop, so with several matches the last one wins. If none is found, the result
        /// stays null and the scan repeats on each read.
        /// </summary>
        private SchemaDataAttribute PrimaryKeyAttribute
        {
            get
            {
                if (_primaryKeyAttribute == null)
                {
                    foreach (var attribute in QueryObjectClass.AttributeTable)
                    {
                        if ((
                            attribute.PrimaryKey == AttributePrimaryKey.PrimaryKey ||
                            attribute.PrimaryKey == AttributePrimaryKey.PrimaryKeyNotClustered
                            ) && attribute.StoredInSchemaDataAttribute != null)
                        {
                            _primaryKeyAttribute = attribute.StoredInSchemaDataAttribute;
                        }
                    }
                }
                return _primaryKeyAttribute;
            }
        }

        public string PrimaryKey => PrimaryKeyAttribute?.Name;

        public string PrimaryKeyType => PrimaryKeyAttribute?.DataValueType;

        public string SelectTableName { get; internal set; }

        public string BaseTableName => QueryObjectClass.FirstTable.Name;

        public string BaseTableDatabase => QueryObjectClass.FirstTable.StoredIn.DatabaseName;

        /// <summary>
        /// Reads from the Archive schema only when archive use is requested and the class has an
        /// archive schema; otherwise it uses the first table's stored schema.
        /// </summary>
        public string BaseTableDatabaseSchema =>
            UseArchiveSchema && QueryObjectClass.HasArchiveSchema ? "Archive" : QueryObjectClass.FirstTable.StoredIn.DatabaseSchema;

        public bool UseMixedArchiveDbo { get; private set; }
        public bool ForceMixedArchiveDbo { get; set; }

        public ExpressionTable ColumnExpressions { get; }

        public BaseExpression WhereExpression
        {
            get => _whereExpression;
            // Stores a clone of the assigned expression, so later edits to the caller's tree do
            // not reach this query; null clears the filter.
            internal set => _whereExpression = value?.Clone(0);
        }

        public List<AttributeExpression> ArchivingBaseRelationAttributes { get; private set; } = new List<AttributeExpression>();

        internal ObjectClass QueryObjectClass { get; }

        /// <summary>
        /// Reading this before PrepareWhereCondition has set IsPrepared throws. Otherwise it
        /// returns the first column value that is not Unique, or Unique when every column is unique
        /// or there are no columns.
        /// </summary>
        internal HasUniqueResults HasUniqueResults
        {
            get
            {
                if (IsPrepared)
                {
                    foreach (var item in ColumnExpressions)
                    {
                        if (item.HasUniqueResults != HasUniqueResults.Unique)
                        {
                            return item.HasUniqueResults;
                        }
                    }

                    return HasUniqueResults.Unique;
                }
                throw ExpressionParserException.BuildException("PrepareCallForUniqueResults");
            }
        }

        public bool AllowDistinct { get; internal set; }

        public bool ForceRecompile { get; set; }

        public bool LockForUpdate { get; set; }

        public AsqlParameterCollection AsqlParameters { get; set; }

        public bool IsPrepared { get; set; }

        public int SchemaMinorVersion { get; set; }

        public IMaterializer Materializer { get; }

        public bool IsTrivial { get; internal set; }

        public bool SuppressRecompile { get; set; }

        internal List<string> BaseTableColumns { get; } = new List<string>();
    }
}
