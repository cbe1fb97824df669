/*
 * Builds the WHERE clause and the SELECT options for a report query on top of
 * QueryElementsBuilderBase. The constructor creates an expression statement builder on the base
 * alias "T-0". It passes the where expression's AliasBaseName as the security alias. When
 * PreProcess runs, it turns the query's where expression into SQL, appends the read restriction
 * from the security builder, and only then adds the WHERE keyword. The result is exposed through
 * Where. SelectOptions merges the distinct flag and the top count into one prefix for the select
 * list.
 */
using System.Text;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class QueryElementsBuilderReport : QueryElementsBuilderBase
    {
        private StringBuilder _whereBuilder;

        internal QueryElementsBuilderReport(int statementCount, ExpressionQuery expressionQuery, SPSParameterCollection parameters)
            : base(statementCount, expressionQuery, parameters)
        {
            // Stays null when the query has no where expression, so the statement builder then
            // gets no security alias.
            string securityWhereAlias = null;
            if (expressionQuery.WhereExpression != null)
                securityWhereAlias = expressionQuery.WhereExpression.AliasBaseName;

            _expressionStatementBuilder = new QueryCreation.ExpressionStatementBuilder(
                _expressionQuery,
                "T-0",
                _parameters,
                securityWhereAlias,
                QueryCreation.DbContext.Add);
        }

        internal StringBuilder Where
        {
            get
            {
                return _whereBuilder;
            }
        }

        protected override void PreProcess()
        {
            _whereBuilder = _expressionStatementBuilder.BuildStatement(_expressionQuery.WhereExpression, _securityWhereBuilder.GetSecured(Secured.Not, _expressionQuery.IsSecured));
            // The restriction is joined with AND when an expression already exists, or it becomes
            // the whole condition when none does.
            _securityWhereBuilder.AppendWhereReadRestriction(_whereBuilder, "T-0", _expressionQuery.IsSecured, _expressionQuery.BaseTableDatabaseSchema);
            // The keyword is added last, so a query with neither an expression nor a restriction
            // produces no WHERE at all.
            if (_whereBuilder.Length != 0)
            {
                _whereBuilder.Insert(0, " WHERE ");
            }
        }

        internal override string SelectOptions
        {
            get
            {
                // For example, AllowDistinct with TopClause 10 gives "DISTINCT TOP 10". A
                // TopClause of 0 or less means no TOP and gives "DISTINCT" or an empty string.
                if (_expressionQuery.AllowDistinct && _expressionQuery.TopClause > 0)
                {
                    return "DISTINCT TOP " + _expressionQuery.TopClause;
                }
                if (_expressionQuery.AllowDistinct)
                {
                    return "DISTINCT";
                }
                if (_expressionQuery.TopClause > 0)
                {
                    return "TOP " + _expressionQuery.TopClause;
                }
                return "";
            }
        }
    }
}
