/*
 * Turns function expressions of a query tree into SQL Server T-SQL text by appending to the string
 * builder of a shared column visitor, which also renders each argument. Arguments and function
 * text therefore interleave in one output, in call order. Most functions become NAME(arg, arg,
 * ...), while CAST, weekday DATEPART, IN lists, user IDs and subqueries get their own handling.
 * Literal IN lists may be moved into the shared parameter collection, either as one scalar or as a
 * table-valued list read back by a SELECT from a temp table. Subqueries render their column,
 * filter and ordering with a separate inner visitor, and protected Combine hooks let derived
 * builders change how multi-row subqueries are concatenated into one string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Query.Format;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    /// <summary>
    /// Arguments are read from the inherited OperatorExpression; FirstParameter and the separator
    /// helpers throw SQLConnectorException when it is not a FunctionOperatorExpression.
    /// </summary>
    internal class VisitorBuilderSqlForFunctionExpressionType : VisitorFunctionExpressionType
    {
        /// <summary>
        /// Shared with the caller: its ColumnSqlBuilder receives everything written here, and it is
        /// the visitor that renders each argument.
        /// </summary>
        private readonly VisitorBuilderSqlForBaseExpression _columnExpressionVisitor;

        /// <summary>
        /// May be null; then the current user ID is inlined as a quoted literal and literal IN
        /// lists are never turned into parameters.
        /// </summary>
        private readonly SPSParameterCollection _spsParameters;
        /// <summary>
        /// Null means no version limit; a value below 64 turns off IN-list parameterization in
        /// PrepareInExpression.
        /// </summary>
        private readonly int? _schemaVersionMinor;

        internal VisitorBuilderSqlForFunctionExpressionType(VisitorBuilderSqlForBaseExpression columnExpressionVisitor, SPSParameterCollection spsParameters, int? schemaVersionMinor = null) : base(columnExpressionVisitor)
        {
            _columnExpressionVisitor = columnExpressionVisitor ;
            _spsParameters = spsParameters;
            _schemaVersionMinor = schemaVersionMinor;
        }
        #region General functions

        public override void Visit(CastFunctionExpressionType expressionType)
        {
            #region internal or external formating expression

            // When an external format builder exists for this cast, it writes the whole expression
            // instead of the CAST below.
            IFormatExpressionBuilder formatExpressionBuilder = BuilderSqlForFormatExpression.GetFormatExpressionBuilder(expressionType, _columnExpressionVisitor);
            if (formatExpressionBuilder == null)
            {
                // Fallback form: CAST(arg AS type), with the argument rendered by the column
                // visitor.
                _columnExpressionVisitor.ColumnSqlBuilder.Append(" CAST(");
                AppendParameter(FirstParameter);
                // Only int, bool and string targets are supported; bool is also cast to INT, and
                // any other target type throws.
                switch (expressionType.CastType)
                {
                    case AttributeType.IntType:
                    case AttributeType.BoolType:
                        _columnExpressionVisitor.ColumnSqlBuilder.Append(" AS INT");
                        break;
                    case AttributeType.StringType:
                        // A Guid's text form has 36 characters, so NVARCHAR(36) is enough; every
                        // other source type gets NVARCHAR(4000).
                        _columnExpressionVisitor.ColumnSqlBuilder.Append(FirstParameter.AttributeType == AttributeType.GuidType ? " AS NVARCHAR(36)" : " AS NVARCHAR(4000)");
                        break;
                    default:
                        throw new SQLConnectorException(typeof(VisitorBuilderSqlForFunctionExpressionType), "CastCastTypeUnknown");
                }
                _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
            }
            else
            {
                expressionType.FormatInfo.CreateExpression(formatExpressionBuilder);
            }

            #endregion
        }



        public override void Visit(CoalesceFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" COALESCE(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(ReverseFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" REVERSE(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        #endregion

        #region String functions

        public override void Visit(PatIndexFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" PATINDEX(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(LeftFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" LEFT(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(LenFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" LEN(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(LTrimFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" LTRIM(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(ReplaceFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" REPLACE(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(RightFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" RIGHT(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(RTrimFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" RTRIM(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(SubStringFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" SUBSTRING(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(DateAddFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" DATEADD(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(DateDiffFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" DATEDIFF(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(DatePartFunctionExpressionType expressionType)
        {
          // Weekday is detected when the first argument's rendered text is dw or WeekDay, ignoring
          // case.
          var isWeekdayFunction = (OperatorExpression is FunctionOperatorExpression foe && foe.Parameter.Count > 0) && Array.Exists(new[] { "dw", "WeekDay" }, p => p.Equals(foe.Parameter[0].CalculatedQuery, StringComparison.OrdinalIgnoreCase));
          _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" {0}DATEPART(", isWeekdayFunction ? "(" : "");
          AppendCommaSeparatedParameters();
          // The wrapper makes the weekday independent of SET DATEFIRST, giving Monday = 1 through
          // Sunday = 7. With @@DATEFIRST 7, a Monday has DATEPART 2, and (2 + 7 - 2) % 7 + 1 = 1.
          // With @@DATEFIRST 1, it is (1 + 1 - 2) % 7 + 1 = 1. A Sunday under 7 gives (1 + 5) % 7
          // + 1 = 7.
          _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat("){0} ", isWeekdayFunction ? " + @@DateFirst - 2) % 7 + 1" : "");
        }

      #endregion

        #region System functions

        public override void Visit(ExistsFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" EXISTS(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(GetDateFunctionExpressionType expressionType)
        {
            // Uses the UTC clock rather than the server's local GETDATE().
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" GETUTCDATE()");
        }

        public override void Visit(NewIDFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" NEWID()");
        }

        public override void Visit(IsNullFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" ISNULL(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        #endregion

        public override void Visit(AbsFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" ABS(");
            AppendCommaSeparatedParameters();
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        #region Security functions

        /// <summary>
        /// With a parameter collection, the ID goes in as a Guid parameter and only the name
        /// returned by Add is written; without one, the ID is inlined in quotes.
        /// </summary>
        public override void Visit(CurrentUserIDFunctionExpressionType expressionType)
        {
            if (_spsParameters != null)
            {
                _columnExpressionVisitor.ColumnSqlBuilder.Append(_spsParameters.Add(DbType.Guid, SecurityHelper.GetCurrentUserFragmentId));
            }
            else
            {
                _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" '{0}' ", SecurityHelper.GetCurrentUserFragmentId);
            }
        }

        public override void Visit(InteractiveUserIDFunctionExpressionType expressionType)
        {
           // Inlined as a quoted literal even when a parameter collection exists.
           _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" '{0}' ", SecurityHelper.GetInteractiveUserFragmentId);
        }

        public override void Visit(InFunctionExpressionType expressionType)
        {
            // Non-null when the literal list was moved into a parameter; the SQL is then the first
            // argument, ' IN (', and either the parameter name or a SELECT from the ID temp table.
            var sqlIds = PrepareInExpression(expressionType);
            if (sqlIds != null)
            {
                AppendParameter(expressionType.ContainingFunctionExpression.Parameter[0]);
                _columnExpressionVisitor.ColumnSqlBuilder.Append(" IN (");
                _columnExpressionVisitor.ColumnSqlBuilder.Append(sqlIds);
            }
            else
            {
                // Without a prepared list, the first argument is the tested value and the
                // remaining arguments form the list.
                AppendSeparatedParameters(", ", " IN (");
            }

            // Restores the default, because PrepareInExpression may have set it to false for
            // multi-item literal lists.
            _columnExpressionVisitor.AppendAsParameter = true;
            _columnExpressionVisitor.ColumnSqlBuilder.Append(")");
        }

        public override void Visit(CaseSimpleFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" CASE ");
            // No keywords are added here, so any WHEN, THEN or ELSE text must come from the
            // arguments' own rendering.
            AppendSeparatedParameters(" ", null);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" END ");
        }

        public override void Visit(CaseSearchFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" CASE ");
            AppendSeparatedParameters(" ", null);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" END ");
        }

        /// <summary>
        /// Follows the same steps as the IN visitor, but writes NOT IN.
        /// </summary>
        public override void Visit(NotInFunctionExpressionType expressionType)
        {
            var sqlIds = PrepareInExpression(expressionType);
            if (sqlIds != null)
            {
                AppendParameter(expressionType.ContainingFunctionExpression.Parameter[0]);
                _columnExpressionVisitor.ColumnSqlBuilder.Append(" NOT IN (");
                _columnExpressionVisitor.ColumnSqlBuilder.Append(sqlIds);
            }
            else
            {
                AppendSeparatedParameters(", ", " NOT IN (");
            }

            _columnExpressionVisitor.AppendAsParameter = true;
            _columnExpressionVisitor.ColumnSqlBuilder.Append(")");
        }

        /// <summary>
        /// Returns SQL for the list side of IN when the list is parameterized, otherwise null so
        /// the caller writes the arguments inline. Returns null for schema minor versions below 64,
        /// for lists that are not literal lists, when parameterization is needed but there is no
        /// parameter collection, and for element types other than Guid, int, string and date.
        /// </summary>
        private string PrepareInExpression(InFunctionExpressionType expressionType)
        {
            if (_schemaVersionMinor != null && _schemaVersionMinor.Value < 64)
            {
                return null;
            }
            if (!expressionType.IsLiteralList)
            {
                return null;
            }

            // Parameterizes when the list is longer than the configured threshold (for example, 25
            // literals against a threshold of 20) or when the first literal already holds a whole
            // list.
            var isIdListParameterizationNeeded = expressionType.LiteralList.Length > DataLayerConfigurationManager.QueryOptimization.GuidListAutoParametrization;
            if (!isIdListParameterizationNeeded)
            {
              isIdListParameterizationNeeded = expressionType.LiteralList.Length > 0
                  && expressionType.LiteralList[0].AttributeType is AttributeType.GuidTypeList or AttributeType.IntTypeList or AttributeType.StringTypeList or AttributeType.DateTypeList;
            }

            if (isIdListParameterizationNeeded)
            {

                // The first literal's type picks the element type for every item; int values are
                // parsed from their text when possible and cast otherwise.
                return _spsParameters == null
                    ? null
                    : expressionType.LiteralList[0].AttributeType switch
                    {
                        AttributeType.GuidType or AttributeType.GuidTypeList => AddListParameter<Guid>(expressionType, DbType.Guid, "uniqueidentifier"),
                        AttributeType.IntType or AttributeType.IntTypeList => AddListParameter<int>(expressionType, DbType.Int32, "int", value => int.TryParse(value.ToString(), out var result) ? result : (int)value),
                        AttributeType.StringType or AttributeType.StringTypeList => AddListParameter<string>(expressionType, DbType.String, "nvarchar"),
                        AttributeType.DateType or AttributeType.DateTypeList => AddListParameter<DateTime>(expressionType, DbType.DateTime, "datetime"),
                        _ => null,
                    };
            }

            // Not parameterized: AppendAsParameter stays on for a single literal and is turned off
            // for longer lists, and the caller resets it after the list.
            _columnExpressionVisitor.AppendAsParameter = expressionType.LiteralList.Length <= 1;
            return null;
        }

        /// <summary>
        /// Puts the IN list's values into one parameter keyed by LiteralListID and returns the SQL
        /// that reads them back. Literals flagged as list parameters contribute every element of
        /// their IEnumerable&lt;T&gt; value, or none if the value is not that type; other literals
        /// count as one value each.
        /// </summary>
        private string AddListParameter<T>(InFunctionExpressionType expressionType, DbType dbType, string sqlCustomType, Func<object, T> valueFunc = null)
        {
            var totalListItems = 0;
            foreach (var literalExpression in expressionType.LiteralList)
            {
                if (literalExpression.IsListParameter)
                {
                    totalListItems += (literalExpression.ParameterValue as IEnumerable<T> ?? Array.Empty<T>()).Count();
                }
                else
                {
                    totalListItems++;
                }
            }

            string idListParameter;

            // A list already registered under this ID is reused by name, so visiting the same list
            // twice adds only one parameter.
            if (!_spsParameters.Contains(expressionType.LiteralListID))
            {
                var idList = new List<T>();
                foreach (var literalExpression in expressionType.LiteralList)
                {
                    if (literalExpression.IsListParameter)
                    {
                        idList.AddRange(literalExpression.ParameterValue as IEnumerable<T> ?? Array.Empty<T>());
                    }
                    else
                    {
                        // Non-list literals use their inner value, converted by valueFunc when one
                        // is given and cast directly to T otherwise.
                        idList.Add(valueFunc != null
                            ? valueFunc(literalExpression.InnerValue)
                            : (T)literalExpression.InnerValue);
                    }
                }

                // Exactly one value becomes a plain scalar parameter of the given DbType, taken
                // from the last list element.
                if (totalListItems == 1)
                {
                    idListParameter = _spsParameters.Add(dbType, idList[idList.Count - 1], expressionType.LiteralListID);
                }
                else
                {
                    // Two or more values, or none, go in as a table-valued parameter. Its type
                    // name is schema.<type>_id_list in the base table's schema, with archive
                    // mapped to dbo; for example, dbo.int_id_list.
                    idListParameter = _spsParameters.Add(
                        DbType.Object,
                        CreateIdList(idList),
                        expressionType.LiteralListID,
                            -1,
                        $"{(string.Equals(_columnExpressionVisitor.BaseTableSchema, "archive", StringComparison.InvariantCultureIgnoreCase) ? "dbo" : _columnExpressionVisitor.BaseTableSchema)}.{sqlCustomType}_id_list");
                    // Records the SQL element type for this parameter in the collection.
                    _spsParameters.MarkAsListParameter(idListParameter, sqlCustomType);
                }
            }
            else
            {
                idListParameter = _spsParameters.GetParameterName(expressionType.LiteralListID);
            }

            string sqlIds;
            if (totalListItems == 1)
            {
                sqlIds = idListParameter;
            }
            else
            {
                // The TOP count is the next multiple of ten above the item count: 23 gives 23 + 10
                // - 3 = 30, and an exact 20 also gives 30.
                var numTop = totalListItems + 10 - totalListItems % 10;
                // Reads from a temp table named #IDs plus the parameter name without its @; for
                // example, @x becomes #IDsx.
                sqlIds = $"SELECT TOP {numTop} ID FROM #IDs{idListParameter.Replace("@", "")}";
            }

            return sqlIds;
        }


        /// <summary>
        /// Builds a one-column DataTable with an id column of type T and one row per value, keeping
        /// order and duplicates.
        /// </summary>
        private static DataTable CreateIdList<T>(IEnumerable<T> ids)
        {
            var idList = new DataTable();
            idList.Columns.Add("id", typeof(T));

            foreach (var id in ids)
            {
                idList.Rows.Add(id);
            }

            return idList;
        }

        #endregion

        #region Aggregate functions

        /// <summary>
        /// Aggregates render only the first argument; further arguments are ignored, and a missing
        /// one throws via FirstParameter.
        /// </summary>
        public override void Visit(SumFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" SUM(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(MaxFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" MAX(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(MinFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" MIN(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(CountFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" COUNT(");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(CountDistinctFunctionExpressionType expressionType)
        {
            _columnExpressionVisitor.ColumnSqlBuilder.Append(" COUNT(DISTINCT ");
            FirstParameter.AcceptVisitor(_columnExpressionVisitor);
            _columnExpressionVisitor.ColumnSqlBuilder.Append(") ");
        }

        public override void Visit(SubQueryFunctionExpressionType expressionType)
        {
          // Builds a nested SELECT from the operator's arguments: 1 is the selected column, 2 an
          // optional filter and 3 an optional OrderByExpression. Joins met while rendering are
          // collected into sqlJoins.
          var subQueryFunctionOperatorExpression = OperatorExpression as SubQueryFunctionOperatorExpression;
          var isCombineSubQuery = OperatorExpression is CombineFunctionOperatorExpression;
          // Alias of the inner table; base name X gives [A-X], and the Base, OrderN and Inner
          // aliases below are derived from it.
          var aliasTable = @"A-" + OperatorExpression.AliasBaseName;
          var sqlJoins = new StringBuilder();
          var dbContext = new JoinDisposer(sqlJoins, aliasTable, DbContext.Add) { Alias = OperatorExpression.AliasBaseName };
          // The inner visitor gets both the outer visitor's alias table and the new join context.
          var aliasTab = new JoinDisposerAliasTable { _columnExpressionVisitor.JoinDisposerAliasTable, dbContext };
          // A separate visitor with its own builder renders the subquery parts, so they don't land
          // in the outer SQL before the SELECT is written; it inherits the Secured setting.
          var columnExpressionVisitor = FabricBuilderSql.CreateForBaseExpression(aliasTab, _spsParameters);
          columnExpressionVisitor.ColumnSqlBuilder = new StringBuilder();
          columnExpressionVisitor.Secured = _columnExpressionVisitor.Secured;
          OperatorExpression.Parameter[1].AcceptVisitor(columnExpressionVisitor);
          var queryColumn = columnExpressionVisitor.ColumnSqlBuilder.ToString();
          if (isCombineSubQuery)
            queryColumn = GetColumnSqlForCombine(queryColumn);

          string queryWhere = null;
          if (OperatorExpression.Parameter[2] != null)
          {
            // The inner builder is reused, and clearing it leaves only the WHERE text.
            columnExpressionVisitor.ColumnSqlBuilder.Length = 0;
            columnExpressionVisitor.ColumnSqlBuilder.Append(" WHERE ");
            OperatorExpression.Parameter[2].AcceptVisitor(columnExpressionVisitor);
            queryWhere = columnExpressionVisitor.ColumnSqlBuilder.ToString();
          }

          var queryOrderBy = new StringBuilder();
          var queryAs = new StringBuilder();
          var paged = false;
          if (OperatorExpression.Parameter[3] is OrderByExpression orderByExpression)
          {
            queryOrderBy.Append(" ORDER BY ");
            var count = 0;
            foreach (var columnOrder in orderByExpression.Columns)
            {
              columnExpressionVisitor.ColumnSqlBuilder.Length = 0;
              columnOrder.BaseExpression.AcceptVisitor(columnExpressionVisitor);
              if (count > 0)
              {
                queryOrderBy.Append(",");
              }
              // Each ORDER BY column is selected in the inner query under its own alias and sorted
              // by that alias, e.g. [A-XOrder0] followed by the column's Order value, so the outer
              // SELECT can return only the Base column.
              queryAs.AppendFormat(", {0} as [{1}Order{2}]", columnExpressionVisitor.ColumnSqlBuilder, aliasTable, count);
              queryOrderBy.AppendFormat("[{0}Order{1}] {2}", aliasTable, count, columnOrder.Order);
              count++;
            }

            // A nonzero Count adds OFFSET/FETCH paging; for example, Start 10 and Count 5 skip ten
            // rows and return five.
            if (orderByExpression.Count != 0)
            {
                queryOrderBy.AppendFormat(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", orderByExpression.Start, orderByExpression.Count);
                paged = true;
            }
          }
            
          string useTopClause = "";
          // TOP 1 applies only to a subquery that is outside EXISTS, is not used for
          // concatenation, and is flagged UseTopClause.
          if (!subQueryFunctionOperatorExpression.IsUsedInExists && !isCombineSubQuery && subQueryFunctionOperatorExpression.UseTopClause)
          {
            useTopClause = "TOP 1";
          }

          if (isCombineSubQuery)
          {
              // For concatenation, the prefix hook's text comes before the subquery.
              _columnExpressionVisitor.ColumnSqlBuilder.Append(GetPreSelectSqlForCombine());
          }
          if (queryAs.Length > 0)
          {
              // With ordering, the subquery is a derived table: the inner SELECT carries the order
              // columns and the outer one returns only [A-XBase]. The inner TOP is dropped when
              // paging, because SQL Server does not allow TOP together with OFFSET.
              _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" (SELECT {3} [{0}Base] FROM (SELECT {4} {1} AS [{0}Base]{2}", aliasTable, queryColumn, queryAs, useTopClause, paged ? "" : useTopClause);
          }
          else
          {
              // Without ordering, no derived table is needed: the column is selected directly,
              // with TOP 1 when chosen.
              _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat("(SELECT {1} {0}", queryColumn, useTopClause);
          }

          if (expressionType.UseArchive)
          {
              // Archive reads take the listed columns from the table in the archive schema,
              // UNIONed with the same table in its normal schema, which also removes duplicate
              // rows.
              _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat("\r\nFROM (SELECT [{0}] FROM [{1}].[archive].[{3}] \r\nUNION\r\nSELECT [{0}] FROM [{1}].[{2}].[{3}]) [{4}] ",
                  string.Join("],[", expressionType.DBTableTableColumns),
                  expressionType.DBTableDatabase,
                  expressionType.DBTableDatabaseSchema,
                  expressionType.DBTableName,
              aliasTable);
          }
          else
          {
              _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(" FROM [{0}].[{1}].[{2}] [{3}] ", expressionType.DBTableDatabase, expressionType.DBTableDatabaseSchema, expressionType.DBTableName, aliasTable);
          }
          // Joins gathered while rendering the column, filter and order columns go right after
          // FROM and before WHERE.
          _columnExpressionVisitor.ColumnSqlBuilder.Append(sqlJoins);
          
          if (OperatorExpression.Parameter[2] != null)
          {
              _columnExpressionVisitor.ColumnSqlBuilder.Append(queryWhere);
          }
          

          if (queryOrderBy.Length > 0)
          {
              _columnExpressionVisitor.ColumnSqlBuilder.Append(queryOrderBy);
              // Closes the derived table opened for ordering.
              _columnExpressionVisitor.ColumnSqlBuilder.AppendFormat(") [{0}Inner]", aliasTable);
          }

          if (isCombineSubQuery)
          {
              _columnExpressionVisitor.ColumnSqlBuilder.Append(GetEndingSqlForCombine());
          }

          // Closes the subquery, or, when concatenating, the call left open by the ending hook.
          _columnExpressionVisitor.ColumnSqlBuilder.Append(" ) ");
        }

        /// <summary>
        /// Text written before the subquery when its rows are concatenated; empty for the FOR XML
        /// form.
        /// </summary>
        protected virtual string GetPreSelectSqlForCombine()
        {
            return "";
        }

        protected virtual string GetEndingSqlForCombine()
        {
            // FOR XML PATH('') joins all row values into one XML value, and .value(...) reads it
            // back as NVARCHAR(MAX). The parenthesis closing .value is the final ' ) ' written by
            // the subquery visitor.
            return " FOR XML PATH(''), TYPE).value('.','NVARCHAR(MAX)'";
        }

        protected virtual string GetColumnSqlForCombine(string columnSql)
        {
            // Removes control characters 1–8, 11, 12 and 14–31, which XML 1.0 cannot carry, before
            // the value goes through FOR XML; tab, line feed and carriage return are kept.
            return "REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(" + columnSql + ",NCHAR(1),N''),NCHAR(2),N''),NCHAR(3),N''),NCHAR(4),N''),NCHAR(5),N''),NCHAR(6),N''),NCHAR(7),N''),NCHAR(8),N''),NCHAR(11),N''),NCHAR(12),N''),NCHAR(14),N''),NCHAR(15),N''),NCHAR(16),N''),NCHAR(17),N''),NCHAR(18),N''),NCHAR(19),N''),NCHAR(20),N''),NCHAR(21),N''),NCHAR(22),N''),NCHAR(23),N''),NCHAR(24),N''),NCHAR(25),N''),NCHAR(26),N''),NCHAR(27),N''),NCHAR(28),N''),NCHAR(29),N''),NCHAR(30),N''),NCHAR(31),N'')";
        }

        #endregion

        #region Private methods

        private talnerex.SPS.DataLayer.Query.BaseExpression FirstParameter
        {
            get
            {
                // Throws when the current node is not a function operator or has no arguments, and
                // also when the first argument is null.
                if (!(OperatorExpression is FunctionOperatorExpression funcOperatorExp) || funcOperatorExp.Parameter.Count == 0)
                {
                    throw new SQLConnectorException(typeof(VisitorBuilderSqlForFunctionExpressionType), "InvalidFunctionOperator");
                }

                return funcOperatorExp.Parameter[0] ?? throw new SQLConnectorException(typeof(VisitorBuilderSqlForFunctionExpressionType), "InvalidFirstParameter");
            }
        }

        private void AppendCommaSeparatedParameters()
        {
         AppendSeparatedParameters(", ", null);
        }

        /// <summary>
        /// Writes every argument through the shared visitor, each preceded by its separator from
        /// GetDelimiter.
        /// </summary>
        private void AppendSeparatedParameters(string delimiter, string specialDelimiterAfterFirstParameter)
        {
            if (!(OperatorExpression is FunctionOperatorExpression funcOperatorExp))
            {
                throw new SQLConnectorException(typeof(VisitorBuilderSqlForFunctionExpressionType), "InvalidOperatorExpression");
            }

            for (var i = 0; i < funcOperatorExp.Parameter.Count; i++)
            {
                var parameter = funcOperatorExp.Parameter[i];

                _columnExpressionVisitor.ColumnSqlBuilder.Append(GetDelimiter(i, delimiter, specialDelimiterAfterFirstParameter));
                AppendParameter(parameter);
            }
        }

        private void AppendParameter(BaseExpression parameter)
        {
            parameter.AcceptVisitor(_columnExpressionVisitor);
        }

        private static string GetDelimiter(int position, string delimiter, string specialDelimiterAfterFirstParameter)
        {
            // The first argument gets no separator, the second gets the special separator when one
            // is given, and the rest get the normal one. With ', ' and ' IN (', the arguments x,
            // a, b become 'x IN (a, b'.
            return position switch
            {
                <= 0 => "",
                1 when !string.IsNullOrEmpty(specialDelimiterAfterFirstParameter) => specialDelimiterAfterFirstParameter,
                _ => delimiter,
            };
        }
        #endregion
    }
}
