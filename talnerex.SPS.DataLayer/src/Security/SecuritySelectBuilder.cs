/*
 * Adds the current user's attribute read and write restrictions to an ExpressionQuery. The
 * constructor decides once whether security applies. AddQueryWhereSecurity then checks the WHERE
 * expression, and AddSelectSecurityColumns flags restricted columns and appends access-control
 * columns. Both methods do nothing when security is off.
 */
namespace talnerex.SPS.DataLayer.Security
{
    using System.Collections.Generic;
    using talnerex.SPS.DataLayer.Persistence;
    using talnerex.SPS.DataLayer.Persistence.Connector;
    using talnerex.SPS.DataLayer.Query;
    using talnerex.SPS.DataLayer.Schema.Internal;

    internal class SecuritySelectBuilder
    {
        private readonly ExpressionQuery _expressionQuery;
        private readonly SchemaManager _schemaManager;
        private readonly bool _isSecured;
        private readonly AttributeSecurityDenyRules _currentUserDenyRules;

        internal SecuritySelectBuilder(ExpressionQuery expressionQuery)
        {
            this._expressionQuery = expressionQuery;
            this._schemaManager = expressionQuery.QueryObjectClass.SchemaManager;
            if (this._schemaManager.IsSecurityInitialized && this._schemaManager.SecurityManager != null)
            {
                // Rules are taken only when security is initialized and a SecurityManager exists;
                // otherwise they stay null.
                this._currentUserDenyRules = this._schemaManager.SecurityManager.CurrentUserRules;
            }

            // Security applies only when rules are present and the query is not marked Unsecured.
            if (this._currentUserDenyRules == null || expressionQuery.IsSecured == IsSecured.Unsecured)
            {
                this._isSecured = false;
            }
            else
            {
                this._isSecured = true;
            }
        }

        internal void AddQueryWhereSecurity()
        {
            if (this._isSecured && this._currentUserDenyRules != null)
            {
                // With throwException set to true, a WHERE that refers to a read-denied attribute
                // throws instead of being flagged.
                var visitorSecurityExpression = new VisitorSecurityExpression(this._currentUserDenyRules, true);

                // Ermittle alle gesicherten Attribute in der WHERE-Klausel und fuege in der WHERE-Klausel
                // einen Vergleich zu den dienstlich zugelaessigen Rechten dazu.
                if (this._expressionQuery.WhereExpression != null)
                {
                    this._expressionQuery.WhereExpression.AcceptVisitor(visitorSecurityExpression);
                }
            }
        }

        internal void AddSelectSecurityColumns()
        {
            if (this._isSecured && this._currentUserDenyRules != null)
            {
                var newExpressions = new List<BaseExpression>();
                var visitorSecurityExpression = new VisitorSecurityExpression(this._currentUserDenyRules, false);
                // One visitor is reused for every column, so its IsRestricted and
                // SecurityExpression are reset before each visit.
                foreach (BaseExpression expression in this._expressionQuery.ColumnExpressions)
                {
                    // Ermittlung aller gesicherten Attribute in allen Spalten
                    visitorSecurityExpression.IsRestricted = false;
                    visitorSecurityExpression.SecurityExpression = null;
                    expression.AcceptVisitor(visitorSecurityExpression);
                    expression.Restricted = visitorSecurityExpression.IsRestricted;
                    if (visitorSecurityExpression.SecurityExpression != null)
                    {
                        // The extra column is named after its source column, for example "Name"
                        // becomes "Name-AccessControl".
                        visitorSecurityExpression.SecurityExpression.DataSetColumnName = expression.DataSetColumnName + "-AccessControl";
                        newExpressions.Add(visitorSecurityExpression.SecurityExpression);
                    }
                }

                // New columns are appended after the loop, so the collection being enumerated is
                // not changed during the walk.
                foreach (BaseExpression newExpression in newExpressions)
                {
                    this._expressionQuery.ColumnExpressions.Add(newExpression);
                }

                // Ermittlung aller gesicherten Attribute bein ORDER BY
                if (this._expressionQuery.ColumnOrder != null)
                {
                    // ORDER BY expressions are only flagged as Restricted; no access-control
                    // columns are added for them.
                    foreach (ColumnOrder columnOrder in this._expressionQuery.ColumnOrder)
                    {
                        visitorSecurityExpression.IsRestricted = false;
                        visitorSecurityExpression.SecurityExpression = null;
                        columnOrder.BaseExpression.AcceptVisitor(visitorSecurityExpression);
                        columnOrder.BaseExpression.Restricted = visitorSecurityExpression.IsRestricted;
                    }
                }
            }
        }
    }
}
