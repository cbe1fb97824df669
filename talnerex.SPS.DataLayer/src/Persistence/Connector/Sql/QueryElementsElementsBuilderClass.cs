/*
 * Builds the pieces of a paged query that first selects primary keys and then reads full rows for
 * those keys. PreProcess writes InnerCte from the where expression, the security restriction and
 * the order columns, with OFFSET/FETCH when a page size is set. It then picks one of two ways to
 * hold the selected keys: a temp table #PKs{n} or a CTE named _actualSet. PostProcess adds the
 * temp table's create and insert prefix to PreInnerSelect. Every temp-table and parameter name is
 * suffixed with the statement count, so several statements can share one batch.
 */
using System.Data;
using System.Text;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class QueryElementsElementsBuilderClass : QueryElementsBuilderBase
    {
        private readonly StringBuilder _outerCteCondition = new StringBuilder();

        /// <summary>
        /// The primary-key select filled by PreProcess. It holds the select list, FROM, WHERE and,
        /// for paged ordered queries, ORDER BY with OFFSET/FETCH.
        /// </summary>
        internal StringBuilder InnerCte { get; } = new StringBuilder();

        /// <summary>
        /// Stays empty unless PostProcess takes the temp-table path.
        /// </summary>
        internal StringBuilder PreInnerSelect { get; } =
            new StringBuilder();

        internal QueryElementsElementsBuilderClass(int statementCount, ExpressionQuery expressionQuery, SPSParameterCollection parameters)
            : base(statementCount, expressionQuery, parameters)
        {
            // Unlike the report builder, this passes no security alias.
            _expressionStatementBuilder = new QueryCreation.ExpressionStatementBuilder(
                _expressionQuery,
                "T-0",
                _parameters,
                null,
                QueryCreation.DbContext.Add);

        }

        protected override void PreProcess()
        {
            StringBuilder orderBy = new StringBuilder();
            StringBuilder orderExpressions = new StringBuilder();
            // Where and order expressions share this builder, and its JoinStringBuilder supplies
            // the FROM clause further down.
            QueryCreation.ExpressionStatementBuilder orderStatementBuilder =
                new QueryCreation.ExpressionStatementBuilder(
                    _expressionQuery, "T-0", _parameters, null, QueryCreation.DbContext.Add);
            StringBuilder whereBuilder = orderStatementBuilder.BuildStatement(_expressionQuery.WhereExpression, _securityWhereBuilder.GetSecured(Secured.Not, _expressionQuery.IsSecured));
            // Adds the user's read restriction, or the type-id restriction, to the condition built
            // just above.
            _securityWhereBuilder.AppendWhereReadRestriction(whereBuilder, "T-0", _expressionQuery.IsSecured, _expressionQuery.BaseTableDatabaseSchema);
            bool hasOrder = (_expressionQuery.ColumnOrder != null);
            if (hasOrder)
            {
                // Counts only the columns actually emitted, so aliases stay consecutive. Ordering
                // on key, Name and Date makes Name OrderAttribute0 and Date OrderAttribute1.
                int i = 0;
                foreach (Query.ColumnOrder sqlColumnOrder in _expressionQuery.ColumnOrder)
                {
                    // The key is left out here because it is appended after all other order terms
                    // as the final sort column.
                    if (sqlColumnOrder.BaseExpression.DataSetColumnName == _expressionQuery.PrimaryKey)
                    {
                        continue;   //skip the primary Key in SQLORDER
                    }
                    if (sqlColumnOrder.BaseExpression.Restricted)
                    {
                        continue;
                    }
                    // Each term starts with a comma because it follows the key column in the
                    // select list. The column name is written as an SQL comment before the
                    // expression.
                    orderBy.AppendFormat(", /*{0}*/ ", sqlColumnOrder.BaseExpression.DataSetColumnName);
                    orderStatementBuilder.BuildStatement(sqlColumnOrder.BaseExpression, orderBy,
                                                         _securityWhereBuilder.GetSecured(Secured.Not,
                                                                                          _expressionQuery.IsSecured));
                    orderBy.Append(" AS ");
                    orderBy.AppendFormat(" OrderAttribute{0}", i);

                    // Every term ends in ", ", so the key can follow directly. Two terms give "
                    // OrderAttribute0 <order>,  OrderAttribute1 <order>, " before "[Key] ASC".
                    orderExpressions.AppendFormat(" OrderAttribute{0} {1}, ", i,
                                                  sqlColumnOrder.Order);
                    i++;
                }
            }

            // Only a paged query (SelectCount > 0) selects the aliased order columns with
            // DISTINCT. Otherwise only the key is selected, and the built orderBy text is not
            // used.
            if (_expressionQuery.SelectCount > 0)
            {
                InnerCte.AppendFormat("SELECT DISTINCT [T-0].[{0}] AS [{0}] {1}",
                    _expressionQuery.PrimaryKey, orderBy);
            }
            else
            {
                InnerCte.AppendFormat("SELECT [T-0].[{0}] AS [{0}] ", _expressionQuery.PrimaryKey);
            }

            // The join text is read only after the where and order expressions have gone through
            // the same builder.
            InnerCte.AppendFormat(" FROM {0}", orderStatementBuilder.JoinStringBuilder);

            if (whereBuilder.Length > 0)
                InnerCte.AppendFormat(" WHERE {0}", whereBuilder);

            // OFFSET/FETCH needs an ORDER BY in T-SQL, so paging is emitted only when there is an
            // ordering and a page size.
            if (hasOrder && _expressionQuery.SelectCount > 0)
            {
                InnerCte.AppendFormat(" ORDER BY {0} [{1}] ASC", orderExpressions, _expressionQuery.PrimaryKey);
                // With a parameter collection, start and length are bound as Int64 parameters such
                // as QueryStart2 and QueryLength2. Without one, both values are written into the
                // SQL text.
                if (_parameters != null)
                {
                    _parameters.Add(DbType.Int64, _expressionQuery.SelectStart, "QueryStart" + _statementCount, null);
                    _parameters.Add(DbType.Int64, _expressionQuery.SelectCount, "QueryLength" + _statementCount, null);

                    InnerCte.AppendFormat(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY",
                         _parameters.GetParameterName("QueryStart" + _statementCount),
                         _parameters.GetParameterName("QueryLength" + _statementCount));
                }
                else
                {
                    InnerCte.AppendFormat(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY",
                        _expressionQuery.SelectStart, _expressionQuery.SelectCount);
                }
            }

            // The temp-table form is used only when the query asks for it and configuration does
            // not disable it. Otherwise the keys are held in a CTE.
            if (_expressionQuery.UseTempIdTable && !DataLayerConfigurationManager.QueryOptimization.DisableTempTableOptimization)
            {
                InnerSelect = "SELECT x.ID FROM";
                PostInnerSelect = "x " + QueryOptions;
                PostCteResultTable = $"#PKs{_statementCount}";
                PostFinalQuery = $"DROP TABLE #PKs{_statementCount}";
            }
            else
            {
                // The leading semicolon ends any earlier statement, which T-SQL requires before
                // WITH.
                InnerSelect = ";\r\nwith _actualSet AS";
                PostInnerSelect = "";
                PostCteResultTable = "_actualSet";
                PostFinalQuery = "";
            }
        }

        protected override void PostProcess()
        {
            // Repeats PreProcess's test, so the prefix is written only on the temp-table path.
            if (_expressionQuery.UseTempIdTable &&
                !DataLayerConfigurationManager.QueryOptimization.DisableTempTableOptimization)
            {
                // Creates #PKs{n} with the key's column type and ends with "insert into
                // #PKs{n}(id)" without a row source, so the row source must be appended after it.
                PreInnerSelect.AppendFormat("create table #PKs{0} (id {1})\r\n"
                     + "\r\n"
                     + "insert into #PKs{0}(id)"
                     , _statementCount, _expressionQuery.PrimaryKeyType);
            }
        }

        internal override string SelectOptions
        {
            get
            {
                string SelectOptions = "";
                // TopClause takes precedence over SelectCount. AllowDistinct with TopClause 0 and
                // SelectCount 50 gives "DISTINCT TOP 50". Without distinct the result is " TOP
                // 50", with a leading space.
                if (_expressionQuery.AllowDistinct)
                {
                    SelectOptions = "DISTINCT";
                }

                if (_expressionQuery.TopClause > 0)
                {
                    SelectOptions = SelectOptions + " TOP " + _expressionQuery.TopClause;
                }
                else if (_expressionQuery.SelectCount > 0)
                {
                    SelectOptions = SelectOptions + " TOP " + _expressionQuery.SelectCount;
                }
                return SelectOptions;
            }
        }

        internal string InnerSelect
        {
            get; private set;
        }

        internal string PostInnerSelect
        {
            get; private set;
        }

        internal string PostCteResultTable
        {
            get; private set;
        }

        internal string PostFinalQuery
        {
            get; private set;
        }
    }
}
