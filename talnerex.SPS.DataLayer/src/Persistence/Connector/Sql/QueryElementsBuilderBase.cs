/*
 * Base for builders that produce the parts of a SELECT from an ExpressionQuery: the column list,
 * join text, ORDER BY and option suffixes. Process adds CurrentUserID for a secured query, then
 * runs the subclass's PreProcess, builds the display columns and runs PostProcess. PreProcess has
 * to assign _expressionStatementBuilder, because ProcessDisplayColumns and DisplayTables use it
 * and this class never sets it.
 */
using System.Data;
using System.Text;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql {
    internal abstract class QueryElementsBuilderBase {
        protected int _statementCount;
        protected ExpressionQuery _expressionQuery;
        protected SPSParameterCollection _parameters;
        protected SecurityWhereBuilder _securityWhereBuilder;
        protected ExpressionStatementBuilder _expressionStatementBuilder;

        private readonly StringBuilder _displayColumns = new StringBuilder();

        internal QueryElementsBuilderBase(int statementCount, ExpressionQuery expressionQuery, SPSParameterCollection parameters) {
            _statementCount = statementCount;
            _expressionQuery = expressionQuery;
            _parameters = parameters;
            // The security where-builder is created from the query's class, archive flag and
            // restricted type IDs, and shares the parameter collection.
            _securityWhereBuilder = new SecurityWhereBuilder( _expressionQuery.QueryObjectClass, _expressionQuery.UseArchiveSchema, _expressionQuery.RestrictToTypeIds, _parameters);
        }

        internal void Process() {
            // Adds CurrentUserID at most once, and only when a parameter collection exists.
            if (_securityWhereBuilder.IsSecuredQuery(_expressionQuery.IsSecured) && _parameters != null && !_parameters.Contains("CurrentUserID")) {
                _parameters.Add(DbType.Guid, SecurityHelper.GetCurrentUserFragmentId, "CurrentUserID", null);
            }
            PreProcess();
            ProcessDisplayColumns();
            PostProcess();
        }

        protected virtual void PostProcess() {}
        protected abstract void PreProcess();

        internal StringBuilder DisplayColumns {
            get { return _displayColumns; }
        }

        internal StringBuilder DisplayTables {
            get { return _expressionStatementBuilder.JoinStringBuilder; }
        }

        internal string QueryOptions {
            get {
                if (_expressionQuery.ForceRecompile) {
                    return " OPTION (recompile) ";
                }
                else return "";
            }
        }

        /// <summary>
        /// Built fresh on each read. Restricted expressions are skipped; an attribute expression
        /// uses its SqlName when set, otherwise the DataSet column name is used. Example with A and
        /// B: "ORDER BY [A] " then the order, then ", [B] " then the order.
        /// </summary>
        internal StringBuilder OrderBy {
            get {
                var orderBy = new StringBuilder();
                if (_expressionQuery.ColumnOrder != null) {
                    for (var i = 0; i < _expressionQuery.ColumnOrder.Length; ++i) {
                        BaseExpression baseExpr = _expressionQuery.ColumnOrder[i].BaseExpression;
                        if (!baseExpr.Restricted) {
                            string columnName;
                            if (baseExpr.OperatorType == OperatorType.Attribute && ((AttributeExpression) baseExpr).SqlName != null) {
                                columnName = ((AttributeExpression) baseExpr).SqlName;
                            }
                            else columnName = _expressionQuery.ColumnOrder[i].BaseExpression.DataSetColumnName;

                            if (orderBy.Length == 0) orderBy.AppendFormat("ORDER BY [{0}] ", columnName);
                            else orderBy.AppendFormat(", [{0}] ", columnName);
                            orderBy.Append(_expressionQuery.ColumnOrder[i].Order);
                        }
                    }
                }
                return orderBy;
            }
        }

        internal abstract string SelectOptions { get; }

        protected void ProcessDisplayColumns() {
            var first = true;
            foreach (var expr in _expressionQuery.ColumnExpressions) {
                if (!first) _displayColumns.Append(",");
                first = false;

                _displayColumns.AppendFormat("/*{0}*/ ", expr.DataSetColumnName.Replace("*/", "* /"));
                _expressionStatementBuilder.BuildStatement(expr, _displayColumns, _securityWhereBuilder.GetSecured(Secured.Not, _expressionQuery.IsSecured));
                //SP instructions expect name-capitalization to be exact
                _displayColumns.AppendFormat(" AS [{0}] \n", expr.DataSetColumnName.Replace("]", "]]"));
            }
        }
    }
}
