/*
 * Loads a stored data query definition, turns its columns and several filter sources into one
 * filter expression, and returns the id pairs of the rows that match. GetData drives the flow:
 * GetFromRepository reads and validates the query record, GetColumnInfos expands its columns into
 * display, order, relation and system columns, and each filter group is converted to filter text
 * with those columns. ConvertQueryFilterToSql turns raw filter values into literals for the column
 * type, and GetExpression and GetBinaryExpression build the condition text from those literals.
 * The schema service, dependency resolver, repository and two static regexes are the only shared
 * state, and none of them is changed here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Valnonex.Common;
using Valnonex.Common.DomainModel;
using Valnonex.Hosting.Contracts;
using Valnonex.Pandora.Contracts.DataQuery;
using Valnonex.Pandora.Contracts.Internationalization;
using Valnonex.Pandora.Persistence.Contracts;
using Valnonex.Persistence.Contracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using ColumnType = Valnonex.Services.Description.Contracts.ColumnType;

namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
    /// <summary>
    /// Supports the basic data query routines
    /// </summary>
    public partial class DataQueryDirectService : IDataQueryDirectService
    {
        #region Fields
        /// <summary>
        /// Group 1 captures the word inside a bracketed name such as "[Name]" and group 2 captures
        /// a bare word such as "Name". An empty string or "[]" also matches, giving an empty name.
        /// </summary>
        private static readonly Regex RegSimpleExpression = new Regex(@"^\[(\w*)]$|^(\w*)$");
        /// <summary>
        /// The first branch matches either "T(Class)" (groups 1 and 2) or a word (group 3),
        /// followed by dotted segments. The second branch matches a "Subquery(" prefix and captures
        /// its first letter in group 4. IgnoreCase also lets "t(" and "subquery(" match.
        /// </summary>
        private static readonly Regex RegAsql = new Regex(@"^(?:(T)\((\w+)\)|(\w+))(?:\.\w+)+\w+$|^(S)ubquery\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly ISchemaService _schemaService;
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IDataQueryRepository _dataQueryRepository;
        /// <summary>
        /// Used as the Sys-DisplayName expression when GetColumnInfos finds no display expression
        /// for the class.
        /// </summary>
        private readonly string _defaultDisplayExpression;
        private static readonly object LcidLock = new object();
        private const string CurrencyCodePrefix = "__CC";
        /// <summary>
        /// IsTypeDisplayColumn compares expressions to this name ignoring case. Such columns skip
        /// schema validation, always get the String type, and filters on them are expanded for each
        /// entity type in GetExpression.
        /// </summary>
        private const string TypeDisplayValueColumnName = "$TypeDisplayString";//@TypeDisplayString was removed from queries by previous version
        private const string ItemTypeColumnName = "Expression-TypeID";
     
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DataQueryDirectService(IDbProvider dbProvider, ISchemaService schemaService, IDependencyResolver resolver, 
            IDataQueryRepository repository)
        {
            _schemaService = schemaService;
            _dependencyResolver = resolver;
            _dataQueryRepository = repository;
            _defaultDisplayExpression = "DisplayExpressionNotDefined";
        }

        #endregion

        #region Public

        /// <summary>
        /// Builds one AND-joined filter from four sources: the request's filter expression, the
        /// query's primary filter, an optional dataset view filter, and each converted filter
        /// group. It then loads two id columns of the query's schema class with that filter. A
        /// request with no filters at all still yields "1=1 AND 1=1 AND 1=1", which matches every
        /// row.
        /// </summary>
        public IList<(Guid Id, Guid ObjectId)> GetData(DataQueryRequestInfo requestInfo)
        {
            var queryInfoCache = this.GetFromRepository(requestInfo.DataQueryId);
            var allColumnInfos = this.GetColumnInfos(queryInfoCache, true, true, null, queryInfoCache.DataQuery.SchemaClassName);
            var filters = new DataQueryDirectFilterService().GetFilterQueryGroups(requestInfo.Filters.ToArray(), requestInfo);
            string dataSetFilter = null;
            // The dataset view filter is read only when a view id is given. The reader callback
            // runs once per returned row, and TOP 1 limits that to at most one row.
            if (requestInfo.DatasetViewId != System.Guid.Empty)
            {
                DirectDbCommand.ExecuteReader(c =>
                {
                    c.CommandText = string.Format(
                        "SELECT TOP 1 [FilterExpression] FROM [dbo].[PDRContentWidgetClassList] WHERE [Expression-ObjectId] = '{0}'",
                        requestInfo.DatasetViewId);

                }, r =>
                {
                    dataSetFilter = r["FilterExpression"].ToString();
                });
            }
            // Each missing source is replaced by "1=1", so the AND join below always gets valid
            // operands. The filter groups are appended after these three entries.
            var expressions = new List<string> { requestInfo.FilterExpression ?? "1=1", queryInfoCache.DataQuery.PrimaryFilter ?? "1=1", dataSetFilter ?? "1=1" };

            foreach (var filterId in filters.Keys)
            {
                foreach (var queryFilterGroup in filters[filterId])
                {
                    // Each group is converted against the full column list (including system and
                    // relation columns), so filters can refer to any of them by key.
                    var asqlFilter = this.ConvertQueryFilterGroupToAsql(allColumnInfos.ToArray(), queryFilterGroup, this.IsCommonClass(queryInfoCache.DataQuery.SchemaClassName), null, null, true);
                    expressions.Add(asqlFilter);
                }
            }

            // With a request filter "Age > 3" and no other sources, the result is "Age > 3 AND 1=1
            // AND 1=1".
            var filterExpression = expressions.Count > 0 ?
            expressions.Aggregate((a, b) => a + " AND " + b) : "1=1";

            var result = FragmentRequestBase.SimpleLoad(_schemaService.GetClassIdFromName(queryInfoCache.DataQuery.SchemaClassName), "[Expression-ObjectID], [ID]",
                filterExpression);
            var retItems = new List<(Guid Id, Guid ObjectId)>(result.Rows.Count);
            foreach (DataRow dr in result.Rows)
            {
                // Each cell is unboxed straight to Guid in select order, so a DBNull in either
                // column throws InvalidCastException.
                retItems.Add((Id: (Guid)dr[0], ObjectId: (Guid)dr[1]));
            }

            return retItems;
        }
        #endregion

        #region Execute

        /// <summary>
        /// Reads the query record with the security and invariant-culture contexts active, since
        /// the repository call sits inside both using blocks. It copies the record into a
        /// DataQueryInfo plus cache settings. For SQL-based queries the columns are only adjusted
        /// by name. Otherwise every reference column is validated against the schema in one call
        /// and then given its class, attribute, value type, target paths and relation data.
        /// </summary>
        private DataQueryInfoCacheItem GetFromRepository(Guid dataQueryId)
        {
            DataQueryRecord dataRule;
            using (_dependencyResolver.Get<IBizLogicSecurityContext>())
            {
                using (_dependencyResolver.Get<IInvariantCultureContext>())
                {
                    dataRule = _dataQueryRepository.Get(dataQueryId);
                }
            }
            DataQueryInfo dataQuery = new DataQueryInfo
            {
                Id = dataRule.Id,
                SchemaClassName = dataRule.DataQueryBase.SchemaClassName,
                Priority = dataRule.DataQueryBase.Priority,
                PrimaryFilter = dataRule.DataQueryBase.PrimaryFilter,
                Operation = dataRule.DataQueryBase.Operation,
                SubCollection = dataRule.DataQueryBase.SubCollection,
                Name = dataRule.DataQueryBase.Name,
                IsDefault = dataRule.DataQueryBase.IsDefault,
                SqlQuery = dataRule.DataQueryBase.SqlQuery,
                Tag = dataRule.DataQueryBase.Tag,
            };

            var ret = new DataQueryInfoCacheItem()
            {
                DataQuery = dataQuery,
                CacheInfo = new DataQueryCacheInfo
                {
                    AllowCache = dataRule.DataQueryBase.AllowCache,
                    CacheInterval = dataRule.DataQueryBase.CacheInterval,
                    CultureSensitive = dataRule.DataQueryBase.CultureSensitive
                }
            };

            if (dataRule.LocalizationStringTranslations != null)
            {
                // Groups title translation rows by Owner. Each row becomes a one-element array,
                // and SelectMany flattens each group, so two rows with the same Owner give one
                // entry holding two LCID/value pairs. A row with a null Owner or LCID would fail
                // the casts.
                ret.TitleLocalization =
                    dataRule.LocalizationStringTranslations.Rows.Cast<DataRow>().GroupBy(row => (Guid)row["Owner"],
                        row => new[] { new LocalizationStringValue { Lcid = (int)row["LCID"], Value = row["Title"].ToString() } }).ToDictionary(
                        groups => groups.Key,
                        groups => groups.SelectMany(group => group).ToArray());
            }

            var referenceColumns = dataRule.Columns.ProjectedAs<DataQueryReferenceColumn>().ToArray();

            // SQL-based queries skip schema validation entirely. Their columns are only retyped by
            // AdjustSqlColumn and sorted by Position.
            if (!string.IsNullOrEmpty(dataQuery.SqlQuery))
            {
                dataQuery.Columns =
                    referenceColumns.Select(AdjustSqlColumn).Cast<DataQueryColumn>()
                        .OrderBy(column => column.Position)
                        .ToArray();

                return ret;
            }

            // Builds one select list with a numbered alias for each column that is not a type
            // display column. For example, columns "Name", "$TypeDisplayString" and "Manager.Name"
            // give "Name as [T_0], Manager.Name as [T_1]". With no columns, validation is skipped
            // and the result counts as valid.
            var validationResult = referenceColumns.Length == 0
                ? new SchemaValidationResult() {IsValid = true}
                : _schemaService.ValidateColumns(dataQuery.SchemaClassName,
                    string.Join(", ",
                        referenceColumns.Where(clm => !IsTypeDisplayColumn(clm.Expression))
                            .Select((column, i) => string.Format("{0} as [T_{1}]", column.Expression, i))));

            // An invalid column list aborts the load with the schema error message and the query
            // name appended.
            if (!validationResult.IsValid)
            {
                throw new PandoraException(validationResult.ErrorMessage + " (Data Query: " + dataQuery.Name + ")");
            }

            // Advances only for validated columns, so it stays in step with the index used for the
            // T_n aliases above, where type display columns were filtered out first.
            int columnCounter = 0;
            foreach (var clm in referenceColumns)
            {
                // Type display columns were left out of the validation list, so they have no T_n
                // entry and are simply typed as String.
                if (IsTypeDisplayColumn(clm.Expression))
                {
                    clm.ValueType = ColumnType.String;
                    continue;
                }
                string columnName = string.Format("T_{0}", columnCounter);
                // Finds the validation result for this column by the alias built above.
                var clmValidationResult = Array.Find(validationResult.Columns, f => f.ColumnName == columnName);
                clm.Class = clmValidationResult.ClassName;
                clm.Attribute = clmValidationResult.AttributeName;
                clm.ValueType = clmValidationResult.DataType;
                clm.TargetAttributePaths = GetTargetAttributePaths(clm.Class, clm.Expression);
                columnCounter++;
                // Only columns that point to another class get a ReferenceTo and a display
                // expression. These feed the relation handling in GetColumnInfos.
                if (clmValidationResult.RelationClass != null)
                {
                    if (ret.RelationColumnsDisplayExpressions == null)
                    {
                        ret.RelationColumnsDisplayExpressions = new Dictionary<Guid, string>();
                    }

                    clm.ReferenceTo = clmValidationResult.RelationClass.Name;
                    // Keyed by column id. Dictionary.Add throws if two columns share an id.
                    ret.RelationColumnsDisplayExpressions.Add(clm.Id, clmValidationResult.RelationDisplayStringExpr);
                }
                clm.ReadOnly = true;

            }
            // The final column order follows Position, not the stored order of the record.
            dataQuery.Columns =
                referenceColumns.Select(column => (DataQueryColumn)column).OrderBy(column => column.Position).
                    ToArray();

            return ret;
        }

        /// <summary>
        /// Returns a class/attribute pair for the column, or an empty array when the expression
        /// cannot be resolved. With className "User", the expression "[Name]" or "Name" gives
        /// ["User", "Name"]. "T(Person).Manager.Name" gives ["Person", "Manager"]. "Manager.Name"
        /// gives an empty array, because it matches without a T(...) part.
        /// </summary>
        private static string[] GetTargetAttributePaths(string className, string expression)
        {
            var match = RegSimpleExpression.Match(expression);
            if (match.Success)
            {
                //return simple expression
                return new[] { className, string.IsNullOrWhiteSpace(match.Groups[1].Value) ? match.Groups[2].Value : match.Groups[1].Value };
            }

            match = RegAsql.Match(expression);
            if (match.Success)
            {
                // Only the T(Class) form is resolved further, and IgnoreCase allows a lowercase
                // "t".
                if (match.Groups[1].Length > 0 && match.Groups[1].Value.ToUpper()[0] == 'T' || match.Groups[4].Length > 0 && match.Groups[4].Value.ToUpper()[0] == 'T')
                {
                    //return expression after T(class) part
                    return new[] { match.Groups[2].Value, expression.Split('.')[1] };
                }
            }
            return Array.Empty<string>();
        }

        /// <summary>
        /// For SQL-based queries, recognises columns by name and marks them as Id references to a
        /// fixed set of classes. The match ignores case and also accepts each caption with an "id"
        /// or "_id" suffix, so a column named "orgunit_id" becomes an Id reference to
        /// SPSOrgUnitClassBase. Columns that match no caption, including those with a null name,
        /// are returned unchanged.
        /// </summary>
        private static DataQueryReferenceColumn AdjustSqlColumn(DataQueryReferenceColumn column)
        {
            var classNamesByCaption = new Dictionary<string, string[]>
            {
                {"SPSCostCenterClassBase", new[] {"CostCenter"}},
                {"SPSOrgUnitClassBase", new[] {"OU", "OrgUnit", "OrganizationalUnit"}},
                {"SPSLocationClassBase", new[] {"Location"}},
                {"SPSUserClassBase", new[] {"UserId", "User"}}
            };

            bool Match(IEnumerable<string> source) =>
                DataQueryDirectService.GetNameVariants(source).Any(n => n.Equals(column.Name, StringComparison.OrdinalIgnoreCase));

            // Takes the first class whose captions match. Each caption belongs to one class, so at
            // most one class can match.
            var className = classNamesByCaption.FirstOrDefault(t => Match(t.Value)).Key;
            if (className != null)
            {
                column.ReferenceTo = className;
                // Both the value type and the search type become Id, so filters on this column use
                // the Id branch of ConvertQueryFilterToSql.
                column.ValueType = ColumnType.Id;
                column.SearchValueType = ColumnType.Id;
            }

            return column;
        }

        /// <summary>
        /// Expands the query's columns into the list used for loading and filtering, keyed
        /// case-insensitively. The first column with a given key wins, through
        /// AddColumnIfNotContain. Besides each column, it can add an "_Order" sort column, and for
        /// relation columns a "_Value" raw reference column plus "_Image" and "_Color" columns.
        /// Then come Id, Sys-ObjectId, Sys-Entity, Sys-ObjectId2, Sys-DisplayName and Sys-Name,
        /// depending on the flags and the schema class.
        /// </summary>
        private IEnumerable<QueryColumn> GetColumnInfos(
            DataQueryInfoCacheItem queryInfoCache,
            bool includeReferenceValue,
            bool includeSysEntity,
            string[] entityTypeNames = null,
            string baseClassName = null,
            DataQueryInfo queryInfo = null)
        {
            queryInfo = queryInfo ?? queryInfoCache.DataQuery;
            var schemaClassName = queryInfo.SchemaClassName;
            var hasSchemaClassName = !string.IsNullOrEmpty(schemaClassName);
            var result = new List<QueryColumn>();
            // When any query column is a keyword, Sys-DisplayName below is not marked as one.
            var hasKeyword = Array.Exists(queryInfo.Columns, c => c.IsKeyword);

            foreach (var column in queryInfo.Columns)
            {
                var queryColumn = new QueryColumn
                {
                    Id = column.Id,
                    Key = column.Name,
                    Title = column.Title,
                    Type = column.ValueType,
                    Expression = column.Expression,
                    Keyword = column.IsKeyword,
                    IsInvisible = column.DisplayType == DataQueryColumnDisplayType.Invisible
                };

                this.AddColumnIfNotContain(result, queryColumn);

                // The sort column shares the title but has its own key, such as "Price_Order", and
                // the Order type.
                if (!string.IsNullOrEmpty(column.SortingExpression))
                {
                    var orderColumn = new QueryColumn
                    {
                        Id = Guid.NewGuid(),
                        Key = queryColumn.Key + OrderColumnSuffix,
                        Title = queryColumn.Title,
                        Type = ColumnType.Order,
                        Expression = column.SortingExpression
                    };
                    this.AddColumnIfNotContain(result, orderColumn);
                }

                // Continues only for reference columns of a schema-based query whose display
                // expression was recorded by GetFromRepository. All other columns keep their plain
                // expression.
                if (!hasSchemaClassName || !(column is DataQueryReferenceColumn referenceColumn) || referenceColumn.ReferenceTo == null || queryInfoCache.RelationColumnsDisplayExpressions == null || !queryInfoCache.RelationColumnsDisplayExpressions.TryGetValue(referenceColumn.Id, out string relationDisplayExpression))
                {
                    // skip not relation columns
                    continue;
                }

                // When no display expression is recorded, the related object's Id is displayed
                // instead.
                if (relationDisplayExpression == null)
                {
                    relationDisplayExpression = "Id";
                }

                // queryColumn is already in the list, so changing it here changes the listed
                // column. For example, "Manager" with display expression "Name" becomes the String
                // column "Manager[Name]".
                queryColumn.Type = ColumnType.String;
                queryColumn.Expression = column.Expression + "[" + relationDisplayExpression + "]";
                // The "_Value" column keeps the raw reference expression and the original type, so
                // the referenced id stays available next to the display text.
                if (includeReferenceValue)
                {
                    var referenceValueColumn = new ReferenceColumn
                    {
                        Id = Guid.NewGuid(),
                        Key = queryColumn.Key + RelationColumnSuffix,
                        Title = queryColumn.Title,
                        Type = column.ValueType,
                        Expression = column.Expression,
                        ReferenceTo = referenceColumn.ReferenceTo,
                        SchemaClassName = schemaClassName
                    };
                    this.AddColumnIfNotContain(result, referenceValueColumn);
                    // Only integer references are looked up in the pickup table, to find its image
                    // and color columns.
                    if (column.ValueType == ColumnType.Integer)
                    {
                        var from = PickupBroker.Instance.GetPickupDataTable(referenceColumn.ReferenceTo);

                        if (column.DisplayImage > 0)
                        {
                            string imageName = null;
                            // Icon is preferred and falls back to Image when null. Image alone is
                            // used only when the table has no Icon column.
                            if (from.Columns.Contains("Icon")) imageName = "ISNULL(Icon, Image)";
                            else if (from.Columns.Contains("Image")) imageName = "Image";

                            if (!string.IsNullOrEmpty(imageName))
                            {
                                this.AddColumnIfNotContain(result,
                                    new QueryColumn
                                    {
                                        Id = Guid.NewGuid(),
                                        Key = queryColumn.Key + "_Image",
                                        Type = ColumnType.String,
                                        Expression = "(" + column.Expression + "[" + imageName + "])"
                                    });
                            }
                        }

                        // Color
                        if (from.Columns.Contains("Color") && column.ColorType.HasValue)
                        {
                            this.AddColumnIfNotContain(result, new QueryColumn
                            {
                                Id = Guid.NewGuid(),
                                Key = queryColumn.Key + "_Color",
                                Type = ColumnType.String,
                                Expression = "(" + column.Expression + "[Color])"
                            });
                        }

                    }
                }

            }

            // True only when the first entity type lists the schema class as a related class with
            // one-to-many or many-to-many cardinality. Any other entity type names are not
            // consulted.
            var hasTypeClassName = hasSchemaClassName && entityTypeNames != null && entityTypeNames.Length != 0 &&
                                   Array.Exists(_schemaService.GetType(entityTypeNames[0]).RelatedClasses,
                                       f =>
                                           f.InternalName == schemaClassName &&
                                           (f.Cardinality == Cardinality.ManyToMany || f.Cardinality == Cardinality.OneToMany));

            // Always requested, but a query column already keyed "Id" takes precedence over it.
            this.AddColumnIfNotContain(result, new QueryColumn { Expression = "Id", Key = "Id", Type = ColumnType.Id });

            if (includeSysEntity)
            {
                if (hasSchemaClassName)
                {
                    // Uses [Expression-ObjectId] when the class has that attribute and is not a
                    // type-related class. Otherwise it falls back to Id.
                    this.AddColumnIfNotContain(result, new QueryColumn
                    {
                        Expression = !hasTypeClassName && _schemaService.ClassHasAttribute(schemaClassName, "Expression-ObjectId") ? "[Expression-ObjectId]" : "Id",
                        Key = "Sys-ObjectId",
                        Type = ColumnType.Id
                    });
                }

                string displayExpression;
                if (hasSchemaClassName)
                {
                    // A type-related class uses its class display expression and also gets a
                    // constant Sys-Entity column holding the class name, plus Sys-ObjectId2.
                    if (hasTypeClassName)
                    {
                        displayExpression = _schemaService.GetClassDisplayExpression(schemaClassName);
                        this.AddColumnIfNotContain(result, new QueryColumn { Expression = "'" + schemaClassName + "'", Key = "Sys-Entity", Type = ColumnType.String });
                        this.AddColumnIfNotContain(result, new QueryColumn { Expression = "[Expression-ObjectId]", Key = "Sys-ObjectId2", Type = ColumnType.Id });
                    }
                    else
                    {
                        displayExpression = _schemaService.GetEntityDisplayNameExpression(schemaClassName, entityTypeNames);
                    }

                    if (string.IsNullOrEmpty(displayExpression))
                    {
                        displayExpression = null;
                    }
                    else
                    {
                        // The expression is wrapped as "T(Class)[expr]" only when the schema class
                        // equals baseClassName and is not a pickup class. GetData passes the
                        // schema class as baseClassName, so a "Person" class with display "Name"
                        // gives "T(Person)[Name]".
                        displayExpression = schemaClassName != baseClassName || _schemaService.GetClass(schemaClassName).IsPickup == true ? displayExpression : "T(" + schemaClassName + ")[" + displayExpression + "]";
                    }
                }
                else
                {
                    displayExpression = "oData query";
                }

                // An empty display expression was turned into null above, so it falls back to the
                // default expression here.
                this.AddColumnIfNotContain(result, new QueryColumn { Expression = displayExpression ?? this._defaultDisplayExpression, Key = "Sys-DisplayName", Type = ColumnType.String, Keyword = !hasKeyword });

                // Queries without a schema class use a fixed name expression. For schema classes,
                // Sys-Name is added only when the schema returns a non-empty expression.
                string nameExpression = hasSchemaClassName ? _schemaService.GetEntityNameExpression(schemaClassName, entityTypeNames) : "oDataQuery";
                if (!string.IsNullOrEmpty(nameExpression))
                {
                    this.AddColumnIfNotContain(result, new QueryColumn { Expression = nameExpression, Key = "Sys-Name", Type = ColumnType.String });
                }
            }

            return result;
        }

        /// <summary>
        /// Turns one filter condition into filter text, or null when no value applies. When userId
        /// is given, the column Key is used as the property. Otherwise the expression override is
        /// used, or the column expression if there is none. Values are first turned into literals
        /// by column type, then passed to GetExpression. The passed condition's Operator may be
        /// changed to a wildcard variant.
        /// </summary>
        public string ConvertQueryFilterToSql(
            QueryColumn column, QueryFilterCondition condition,
            string expression = null,
            Guid? userId = null,
            IReadOnlyCollection<string> entityTypes = null,
            string className = null,
            bool isDataTableExpression = false)
        {
            string property = userId == null ? (expression ?? column.Expression) : column.Key;

            switch (condition.Operator)
            {
                case QueryFilterOperator.Contains:
                    // A wildcard in the first value, when allowed, switches to the Ex variant.
                    // This changes the condition object held by the caller.
                    if (HasWildcard(condition))
                    {
                        condition.Operator = QueryFilterOperator.ContainsEx;
                    }
                    break;
                case QueryFilterOperator.Empty:
                case QueryFilterOperator.NotEmpty:
                    // Empty and NotEmpty need no values and return at once.
                    return GetExpression(property, null, condition.Operator, column.Type, entityTypes, className, false);
                case QueryFilterOperator.NotContains:
                    if (HasWildcard(condition))
                    {
                        condition.Operator = QueryFilterOperator.NotContainsEx;
                    }
                    break;
            }

            // Works on a copy of the values so the literals built below do not replace the
            // condition's own value array.
            var value = new string[condition.Value.Length];
            condition.Value.CopyTo(value, 0);

            var canConvert = false;
            for (int i = 0; i < value.Length; i++)
            {
                string s = value[i];
                bool usedBlankOrNull = false;
                // Null or empty values are skipped for most operators. In and NotIn keep them
                // unchanged, and GetBinaryExpression turns them into "= ''" or "IS NULL" checks.
                if (string.IsNullOrEmpty(s))
                {
                    switch (condition.Operator)
                    {
                        case QueryFilterOperator.In:
                        case QueryFilterOperator.NotIn:
                            usedBlankOrNull = true;
                            break;
                        default:
                            continue;
                    }
                }
                // True once any value is used. When every value is skipped, the method returns
                // null instead of a condition.
                canConvert = true;

                if (!usedBlankOrNull)
                {
                    switch (column.Type)
                    {
                        case ColumnType.String:
                        case ColumnType.Text:
                        case ColumnType.ImagePath:
                        case ColumnType.Choice:
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                // Equality and list operators only double single quotes. Pattern
                                // operators go through AsqlHelper.Escape, told whether wildcards
                                // must be kept for the Ex variants. Whitespace-only values are
                                // quoted but not escaped.
                                switch (condition.Operator)
                                {
                                    case QueryFilterOperator.Equals:
                                    case QueryFilterOperator.NotEqual:
                                    case QueryFilterOperator.In:
                                    case QueryFilterOperator.NotIn:
                                        s = s.Replace("'", "''");
                                        break;
                                    default:
                                        s = Valnonex.Common.AsqlHelper.Escape(s, condition.Operator == QueryFilterOperator.NotContainsEx || condition.Operator == QueryFilterOperator.ContainsEx);
                                        break;
                                }
                            }

                            // DataTable expressions use plain quotes. Other expressions get the N
                            // prefix, so "O'Brien" with Equals becomes N'O''Brien'.
                            var pattern = isDataTableExpression ? "" : "N";
                            s = pattern + "'" + s + "'";
                            break;
                        case ColumnType.DateTime:
                            // Only comparison, list and range operators rewrite date values. Other
                            // operators pass the value through unchanged.
                            if (condition.Operator == QueryFilterOperator.Equals ||
                                condition.Operator == QueryFilterOperator.NotEqual ||
                                condition.Operator == QueryFilterOperator.In ||
                                condition.Operator == QueryFilterOperator.NotIn ||
                                condition.Operator == QueryFilterOperator.Between ||
                                condition.Operator == QueryFilterOperator.NotBetween ||
                                condition.Operator == QueryFilterOperator.GreaterThen ||
                                condition.Operator == QueryFilterOperator.GreaterThenEqual ||
                                condition.Operator == QueryFilterOperator.LessThen ||
                                condition.Operator == QueryFilterOperator.LessThenEqual)
                            {
                                string byFormat = "day";
                                bool useTime = true;
                                // Relative dates: an optional 'd' (days, the default) or 'm'
                                // (minutes) prefix, then an optional 't' to drop the time, then an
                                // integer offset from UtcNow. For example, "d-7" gives UtcNow
                                // minus 7 days as "#yyyy-MM-dd HH:mm:ss#", "dt0" gives today's
                                // date as "#yyyy-MM-dd#", and "m30" gives 30 minutes ahead.
                                if (s[0] == 'm' || s[0] == 'd')
                                {
                                    if (s[0] == 'm')
                                    {
                                        byFormat = "minute";
                                    }
                                    s = s.Substring(1);
                                }

                                if (s.Length > 0 && s[0] == 't')
                                {
                                    // exclude time component
                                    useTime = false;
                                    s = s.Substring(1);
                                }

                                if (int.TryParse(s, out var intDate))
                                {
                                    var d = DateTime.UtcNow;
                                    if (intDate != 0)
                                    {
                                        d = byFormat == "day" ? d.AddDays(intDate) : d.AddMinutes(intDate);
                                    }

                                    s = GetParameterValue(d, useTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd");
                                }
                                else if (DateTime.TryParse(s, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out var dateTime))
                                {
                                    dateTime = dateTime.Kind != DateTimeKind.Utc ? dateTime.ToUniversalTime() : dateTime;

                                    // Italy - UTC c1 2015-05-19 09:51:28 Client +2 2015-05-19 11:51:28 DB 2015-05-19 09:51:28
                                    // German - UTC c2 2015-05-19 09:51:28 Client +1 DB 2015-05-19 10:51:28 DB 2015-05-19 09:51:28
                                    // US -  UTC c3 2015-05-19 09:51:28 Client -7 DB 2015-05-19 02:51:28 DB 2015-05-19 09:51:28

                                    //Using UTC times
                                    s = GetParameterValue(dateTime, "yyyy-MM-dd HH:mm:ss");
                                }
                                else if (s != "null")
                                {
                                    // A value that is neither relative nor a parsable date is
                                    // quoted, while "null" is kept as a bare null literal.
                                    s = "'" + s.Replace("'", "''") + "'";
                                }
                            }
                            break;
                        case ColumnType.Boolean:
                            // Only a value that parses as true (ignoring case) gives 1. Every
                            // other value, including unparsable text, gives 0.
                            s = Boolean.TryParse(s, out bool boolValue) && boolValue ? "1" : "0";
                            break;
                        case ColumnType.Id: 
                            var lower = s.Trim().ToLowerInvariant(); ;// @me?
                            switch (lower) {
                                // "@me" becomes the CurrentUserId() function, or the given user id
                                // as a quoted literal when userId is set.
                                case "@me": s = !userId.HasValue ? "CurrentUserId()" : string.Format("'{0}'", userId.Value); break;
                                // Equals and NotEqual keep the null literal, which
                                // GetBinaryExpression turns into "is" or "is not". Other operators
                                // get a C# null, which In and NotIn turn into an IS NULL check.
                                case "null": s = condition.Operator == QueryFilterOperator.Equals || condition.Operator == QueryFilterOperator.NotEqual ? "null" : null; break;
                                default:
                                    s = "'" + s.Replace("'", "''") + "'";break;
                            }
                            break;
                    }
                }
                value[i] = s;
            }

            // A single "@me" In filter on a reference column of a schema class is rewritten as a
            // subquery. Its result is "ID in SubQuery([Class] as CND, CND.ID, CND[expr] =
            // CurrentUserID())".
            if (!userId.HasValue && canConvert && expression==null && column is ReferenceColumn referenceColumn && referenceColumn.SchemaClassName != null && condition.Operator == QueryFilterOperator.In &&value.Length==1 && value[0]== "CurrentUserId()")
            {
                return "ID in SubQuery(["+ referenceColumn.SchemaClassName + "] as CND, CND.ID, CND[" + column.Expression + "] = CurrentUserID())";
            }

            // Column types without a case above, such as integers, reach this point with their
            // values unchanged.
            return canConvert ? GetExpression(property, value, condition.Operator, column.Type, entityTypes, className, isDataTableExpression) : null;
        }

        /// <summary>
        /// For the type display column, builds one condition per entity type that has a type
        /// display expression and joins them with OR. It returns null when the class name or types
        /// are missing or no condition results. Every other property goes straight to
        /// GetBinaryExpression.
        /// </summary>
        public string GetExpression(string property, IReadOnlyList<string> values, QueryFilterOperator operation, ColumnType columnType, IReadOnlyCollection<string> entityTypes = null, string className = null, bool isDataTableExpression = false)
        {
            if (IsTypeDisplayColumn(property))
            {
                if (string.IsNullOrEmpty(className) || entityTypes == null || entityTypes.Count == 0)
                {
                    return null;
                }

                var conditionList = new List<string>();

                foreach (var type in entityTypes)
                {
                    string displayExpression = _schemaService.GetTypeDisplayExpression(type);
                    if (string.IsNullOrEmpty(displayExpression))
                    {
                        continue;
                    }

                    // The type display expression is placed in the context of the class before it
                    // is wrapped in parentheses and compared.
                    displayExpression = this._schemaService.GetEntityDisplayNameExpression(className, type, displayExpression);
                    string condition = GetBinaryExpression("(" + displayExpression + ")", values, operation, columnType, isDataTableExpression);
                    
                    if (!string.IsNullOrEmpty(condition))
                    {
                        conditionList.Add(condition);
                    }
                }

                return conditionList.Count == 0 ? null : string.Join(" OR ", conditionList);
            }
            
            return GetBinaryExpression(property, values, operation, columnType, isDataTableExpression);
        }

        private static bool IsTypeDisplayColumn(string columnExpr)
        {
            //@TypeDisplayString was removed from queries by previous version
            return string.Compare(columnExpr, TypeDisplayValueColumnName, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Builds one condition from a property and the literals made by ConvertQueryFilterToSql.
        /// Every operator except Empty and NotEmpty reads values[0], so the list must have at least
        /// one element for them. An unknown operator throws InvalidOperationException.
        /// </summary>
        private static string GetBinaryExpression(string property, IReadOnlyList<string> values, QueryFilterOperator operation, ColumnType columnType, bool isDataTableExpression)
        {
            switch (operation)
            {
                case QueryFilterOperator.Empty:
                    // String and text columns also treat '' as empty. Other types only test for
                    // NULL.
                    if (columnType == ColumnType.String || columnType == ColumnType.Text)
                    {
                        return string.Format("({0} IS NULL OR {0} = '')", property);
                    }
                    return string.Format("({0} IS NULL)", property);
                case QueryFilterOperator.NotEmpty:
                    if (columnType == ColumnType.String || columnType == ColumnType.Text)
                    {
                        return string.Format("({0} IS NOT NULL AND {0} <> '')", property);
                    }
                    return string.Format("({0} IS NOT NULL)", property);
            }

            string value = values[0];
            string nStr = isDataTableExpression ? "" : "N";

            switch (operation)
            {
                case QueryFilterOperator.Contains:
                case QueryFilterOperator.ContainsEx:
                    // getRawValue removes the quoting added earlier, so N'abc' becomes abc, and
                    // the result is "(Name LIKE N'%abc%')".
                    return "(" + property + " LIKE " + nStr + "'%" + getRawValue(value) + "%')";
                case QueryFilterOperator.NotContains:
                case QueryFilterOperator.NotContainsEx:
                    return "(NOT (" + property + " LIKE " + nStr + "'%" + getRawValue(value) + "%'))";
                case QueryFilterOperator.EndsWith:
                    return "(" + property + " LIKE " + nStr + "'%" + getRawValue(value) + "')";
                case QueryFilterOperator.StartsWith:
                    return "(" + property + " LIKE " + nStr + "'" + getRawValue(value) + "%')";
                case QueryFilterOperator.ContainsOr:
                    // Splits the unquoted value on spaces, commas, periods and semicolons, giving
                    // one LIKE per word. "foo bar" gives "((P LIKE N'%foo%') or (P LIKE
                    // N'%bar%'))". With no words, the result is null.
                    var exprItems = getRawValueContainsEx(value);
                    return exprItems.Any() ? "(" + string.Join(" or ", exprItems) + ")" : null;
                case QueryFilterOperator.ContainsAnd:
                    var exprItemsEx = getRawValueContainsEx(value);
                    return exprItemsEx.Any() ? "(" + string.Join(" and ", exprItemsEx) + ")" : null;
                case QueryFilterOperator.NotContainsOr:
                    var exprItems3 = getRawValueContainsEx(value);
                    return exprItems3.Any() ? "(not (" + string.Join(" or ", exprItems3) + "))" : null;
                case QueryFilterOperator.NotContainsAnd:
                    var exprItems4 = getRawValueContainsEx(value);
                    return exprItems4.Any() ? "(not (" + string.Join(" and ", exprItems4) + "))" : null;
                case QueryFilterOperator.Equals:
                    // A null literal uses "is" instead of "=". Id columns are cast to string
                    // first, so the result looks like "(cast(Id, string) = 'x')".
                    return string.Format("({0} {2} {1})", GetPropertyName(property, columnType), value, value == "null" ? "is" : "=");
                case QueryFilterOperator.NotEqual:
                    return string.Format("({0} {2} {1})", GetPropertyName(property, columnType), value, value == "null" ?  "is not" : "<>");
                case QueryFilterOperator.GreaterThen:
                    return "(" + property + " > " + value + ")";
                case QueryFilterOperator.GreaterThenEqual:
                    return "(" + property + " >= " + value + ")";
                case QueryFilterOperator.LessThen:
                    return "(" + property + " < " + value + ")";
                case QueryFilterOperator.LessThenEqual:
                    return "(" + property + " <= " + value + ")";
                case QueryFilterOperator.In:
                case QueryFilterOperator.NotIn:
                    var builder = new StringBuilder();
                    builder.Append("((");
                    bool not = operation == QueryFilterOperator.NotIn;
                    string op = not ? " AND " : " OR ";
                    string s = not ? "<>" : "=";
                    // Non-empty literals are joined with OR for In, or AND with <> for NotIn.
                    // Empty and null entries are added after them as separate checks.
                    builder.Append(string.Join(not ? " AND " : " OR ",
                        values.Where(v => !string.IsNullOrEmpty(v))
                            .Select(v => property + " " + s + " " + v)));
                    if (values.Contains(String.Empty))
                    {
                        builder.AppendFormat(" {2} {0} {1} ''", property, not ? "<>" : "=", builder.Length > 2 ? op : "");
                    }
                    if (values.Contains(null))
                    {
                        builder.AppendFormat(" {2} {0} IS {1} NULL", property, not ? " NOT " : "", builder.Length > 2 ? op : "");
                    }
                    else if (not && builder.Length > 2)
                    {
                        builder.AppendFormat(") OR ({0} IS NULL", property);
                    }
                    builder.Append("))");
                    // Only the opening and closing parentheses means no check was added, so null
                    // is returned.
                    return builder.Length > 4 ? builder.ToString() : null;
                case QueryFilterOperator.Between:
                case QueryFilterOperator.NotBetween:
                    string rangeCondition = "";
                    // Either bound may be missing. ["5", "10"] gives "((P >= 5) AND (P <= 10))",
                    // and ["5"] gives "((P >= 5))".
                    if (!string.IsNullOrEmpty(values[0]))
                    {
                        rangeCondition = "(" + property + " >= " + values[0] + ")";
                    }
                    if (values.Count > 1 && !string.IsNullOrEmpty(values[1]))
                    {
                        if (rangeCondition.Length > 0)
                        {
                            rangeCondition += " AND ";
                        }
                        rangeCondition += "(" + property + " <= " + values[1] + ")";
                        return operation == QueryFilterOperator.NotBetween ? "(NOT (" + rangeCondition + "))" : "(" + rangeCondition + ")";
                    }
                    return operation == QueryFilterOperator.NotBetween ? "(NOT (" + rangeCondition + "))" : "(" + rangeCondition + ")";
                default:
                    throw new InvalidOperationException("QueryFilterOperator");
            }

            // The N-prefixed form has two leading characters and one trailing character to remove.
            // The DataTable form has one on each side.
            string getRawValue(string rawValue)
            {
                return isDataTableExpression ? value.Substring(1, rawValue.Length - 2) : value.Substring(2, rawValue.Length - 3);
            }

            IEnumerable<string> getRawValueContainsEx(string rawValue)
            {
                return getRawValue(rawValue).Split(new[] {' ', ',', '.', ';'})
                    .Where(w => !string.IsNullOrWhiteSpace(w))
                    .Select(s => "(" + property + " LIKE " + nStr + "'%" + s + "%')");
            }
        }

        /// <summary>
        /// Maps the logical operator to its lowercase keyword. Any other value throws
        /// InvalidOperationException.
        /// </summary>
        private static string GetLogicalOperator(QueryFilterLogicalOperator logicalOperator)
        {
            switch (logicalOperator)
            {
                case QueryFilterLogicalOperator.And:
                    return "and";
                case QueryFilterLogicalOperator.Or:
                    return "or";
                default:
                    throw new InvalidOperationException("QueryFilterLogicalOperator");
            }
        }

        /// <summary>
        /// A class the schema does not know gives a null class type and so returns false.
        /// </summary>
        private bool IsCommonClass(string className)
        {
            var classType = _schemaService.GetClass(className)?.ClassType;

            return classType == ClassType.CommonClass || classType == ClassType.StaticCommonClass;
        }

        /// <summary>
        /// Formats a date with invariant culture between '#' delimiters, as used for the date
        /// literals in ConvertQueryFilterToSql.
        /// </summary>
        private static string GetParameterValue(DateTime value, string format)
        {
            return @"#" + value.ToString(format, CultureInfo.InvariantCulture) + @"#";
        }

        /// <summary>
        /// Keys are compared with current-culture case-insensitive rules, so "Name" and "name"
        /// collide and the column added first is kept.
        /// </summary>
        private void AddColumnIfNotContain(List<QueryColumn> result, QueryColumn column)
        {

            if(result.TrueForAll(col=>!string.Equals(col.Key, column.Key, StringComparison.CurrentCultureIgnoreCase)))
            {
                result.Add(column);
            }
        }

        /// <summary>
        /// "User" gives "User", "Userid" and "User_id". AdjustSqlColumn compares these to column
        /// names ignoring case.
        /// </summary>
        private static IEnumerable<string> GetNameVariants(IEnumerable<string> source) =>
            source.SelectMany(n => new List<string> { n, n + @"id", n + "_id" });

        /// <summary>
        /// Only the first value is checked for wildcards, and DenyWildcard turns the check off.
        /// </summary>
        private static bool HasWildcard(QueryFilterCondition condition) =>
            !condition.DenyWildcard && Valnonex.Common.AsqlHelper.ContainsWildcard(condition.Value[0]);

        /// <summary>
        /// Id columns are cast to string so Equals and NotEqual compare them with the quoted
        /// literals built in ConvertQueryFilterToSql.
        /// </summary>
        private static string GetPropertyName(string propertyName, ColumnType type) =>
            type == ColumnType.Id ? "cast(" + propertyName + ", string)" : propertyName;

        /// <summary>
        /// Order Column Suffix
        /// </summary>
        public static string OrderColumnSuffix => @"_Order";

        /// <summary>
        /// Relation Column Suffix
        /// </summary>
        public static string RelationColumnSuffix => @"_Value";
        #endregion
    }
}
