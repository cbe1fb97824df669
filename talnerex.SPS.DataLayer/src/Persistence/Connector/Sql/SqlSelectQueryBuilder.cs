/*
 * Accumulates several SELECT statements for one batch, together with their shared parameters,
 * security prechecks and result-to-table mappings. Each ProcessExpressionQuery call numbers the
 * next statement by its position and renders it with a report builder for report-only or trivial
 * queries, or with a class builder otherwise. It then records a table mapping for that position.
 * GetSql joins the parameter declarations and all statements into one script, and GetTableMappings
 * routes each result set of that script to its DataSet table, so call order must match result-set
 * order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using System.Text;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

#endregion

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{ 
    internal class SqlSelectQueryBuilder : ISelectQueryBuilder
    {
        #region ISelectQueryBuilder Members

        /// <summary>
        /// Shared by every statement in the batch; its declarations are emitted once, at the top of
        /// GetSql.
        /// </summary>
        public SPSParameterCollection SpsParameters { get;  } = new SPSParameterCollection();

        public void AddSecurityPrecheck(ObjectType forType, BaseExpression whereCondition)
        {
            // Prechecks are only recorded here; the select connector executes them before the main
            // query.
            _securityPrecheckList.Add(new DataCommandQuery(whereCondition, DataCommand.PrePostSecurity.CheckPreRead, DataCommand.AttributeSecurity.NoCheck,
                                                          forType.SchemaObjectClass, forType.ID));
        }

        public IEnumerable<DataCommandQuery> SecurityPrecheckList
        {
            get
            {
                return _securityPrecheckList;
            }
        }

        public int ProcessExpressionQuery(ExpressionQuery expressionQuery, CreateSqlQueryParameters createParameter)
        {
            // The number is the count before adding, so the first statement gets 0 and the second
            // gets 1. It serves both as the mapping index and as the result-set position.
            int newStatementNumber = this._expressionQueryList.Count;

            expressionQuery.AddMapping(newStatementNumber);

            string selectStatement;
            if(expressionQuery.ReportOnlyQuery || expressionQuery.IsTrivial)
            {
                selectStatement = this.CalculateSqlStringQuery(newStatementNumber, expressionQuery, createParameter);
            }
            else
            {
                selectStatement = this.CalculateSqlStringClassQuery(newStatementNumber, expressionQuery, createParameter);
            }
            this._expressionQueryList.Add(selectStatement);
            this.AddTableMapping(expressionQuery, newStatementNumber);

            return newStatementNumber;
        }

        public string GetQuerySql(int queryNumber)
        {
            // Returns null for any number at or beyond the count of processed statements.
            return queryNumber < this._expressionQueryList.Count ? this._expressionQueryList[queryNumber] : null;
        }

        public List<DataTableMapping> GetTableMappings()
        {
            List<DataTableMapping> result = new List<DataTableMapping>();
            _connectorMappings.ForEach(r => result.Add(r.GetDataTableMapping()));
            return result;
        }

        public string GetSql()
        {
            // Parameter declarations precede all statements so every statement in the batch can
            // use them; each statement is then terminated with a semicolon and a newline.
            StringBuilder completeSql = new StringBuilder("\n");
            completeSql.Append(this.SpsParameters.GetSqlForParameters());

            foreach (string querySqlString in this._expressionQueryList)
            {
                completeSql.Append(querySqlString);
                completeSql.Append(";\n");
            }

            return completeSql.ToString();
        }

        #endregion

        #region private methods for query calculation

        private readonly List<string> _expressionQueryList = new List<string>();

        private readonly List<TableMapping> _connectorMappings = new List<TableMapping>();

        private readonly List<DataCommandQuery> _securityPrecheckList = new List<DataCommandQuery>();

        private string CalculateSqlStringQuery(int statementCount, ExpressionQuery expressionQuery,
                                             CreateSqlQueryParameters createParameter)
        {
            // Report and trivial queries become a flat SELECT from the builder's tables, followed
            // by its where clause and query options.
            var materializerBuilder = new QueryElementsBuilderReport(statementCount, expressionQuery,
                this.GetSPSParametersForProcessing(createParameter));

            materializerBuilder.Process();

            return string.Format(@"
SELECT {0}
{1}
FROM
{2}
{3}
{4};
",
                materializerBuilder.SelectOptions,
                materializerBuilder.DisplayColumns,
                materializerBuilder.DisplayTables,
                materializerBuilder.Where,
                materializerBuilder.QueryOptions);
        }

        private string CalculateSqlStringClassQuery(int statementCount, ExpressionQuery expressionQuery,
                                                 CreateSqlQueryParameters createParameter)
        {
            // The class query is built as the builder's inner CTE part, followed by a final SELECT
            // restricted to rows whose primary key appears in the ID column of the post-CTE result
            // table, then ordering, query options and a trailing statement.
            QueryElementsElementsBuilderClass elementBuilder = new QueryElementsElementsBuilderClass(statementCount, expressionQuery, GetSPSParametersForProcessing(createParameter));

            elementBuilder.Process();

            return String.Format(@"
{0}
{1}
( 
	{2}
)

{3}

SELECT {4}
{5}
FROM
{6}
WHERE [T-0].[{7}] IN (
SELECT ID FROM {8})
{9} 
{10};
{11};",
                elementBuilder.PreInnerSelect,
                elementBuilder.InnerSelect,
                elementBuilder.InnerCte,


                elementBuilder.PostInnerSelect,


                elementBuilder.SelectOptions,
                elementBuilder.DisplayColumns,
                elementBuilder.DisplayTables,
                expressionQuery.PrimaryKey,
                elementBuilder.PostCteResultTable,
                elementBuilder.OrderBy,
                elementBuilder.QueryOptions,
                elementBuilder.PostFinalQuery);
        }

        private SPSParameterCollection GetSPSParametersForProcessing(
            CreateSqlQueryParameters createParameter)
        {
            // With parameter creation disabled, the builders receive null instead of the shared
            // collection.
            return createParameter == CreateSqlQueryParameters.Enable ? this.SpsParameters : null;
        }

        private void AddTableMapping(ExpressionQuery expressionQuery, int counter)
        {
            var dataSet = expressionQuery.DataSet;

            // No mapping is recorded when the DataSet has no table of that name.
            if (!dataSet.Tables.Contains(expressionQuery.SelectTableName))
                return;

            var dt = dataSet.Tables[expressionQuery.SelectTableName];

            TableMapping tableMapping;
            // Names follow the adapter result-set convention Table, Table1, Table2. They come from
            // the statement number, not the list size, so a skipped mapping does not shift later
            // names; for example, statement 2 maps Table2 to its select table.
            if (counter > 0)
                tableMapping = new TableMapping("Table" + counter.ToString(), expressionQuery.SelectTableName);
            else
                tableMapping = new TableMapping("Table", expressionQuery.SelectTableName);

            _connectorMappings.Add(tableMapping);

            foreach (var e in expressionQuery.ColumnExpressions)
            {
                // Only expression columns that exist in the target DataTable are mapped, with the
                // same name on both sides.
                if (!dt.Columns.Contains(e.DataSetColumnName))
                    continue;

                tableMapping.AddColumnMapping(e.DataSetColumnName, e.DataSetColumnName);
            }
        }

        #endregion

        #region TableMapping

        /// <summary>
        /// Holds a result-set name, its target table and its column pairs until GetDataTableMapping
        /// turns them into an ADO.NET DataTableMapping; each call builds a new mapping object.
        /// </summary>
        private class TableMapping
        {
            private List<Tuple<string, string>> _columnMapping = new List<Tuple<string, string>>();

            public TableMapping(string tableName, string selectTableName)
            {
                TableName = tableName;
                SelectTableName = selectTableName;
            }

            public string TableName { get; private set; }

            public string SelectTableName { get; private set; }

            public void AddColumnMapping(string sourceColumn, string dataSetColumn)
            {
                _columnMapping.Add(new Tuple<string, string>(sourceColumn, dataSetColumn));
            }

            public DataTableMapping GetDataTableMapping()
            {
                DataTableMapping result = new DataTableMapping(TableName, SelectTableName);
                _columnMapping.ForEach(m => result.ColumnMappings.Add(m.Item1, m.Item2));
                return result;
            }
        }

        #endregion
    }
    }
