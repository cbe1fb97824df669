/*
 * Walks a freshly parsed condition to enforce the single-table restriction, throwing an Exception
 * that names the reason. Column references must be bare names present in the column dictionary.
 * Function nodes are screened by type, and the accepted ones have their parameters visited and
 * replaced with the node each visit returns.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    public class VisitorOneTableConditionCheck : VisitorOnlyAttribute
    {

        private readonly Dictionary<string, (int Index, System.Type Type)> _columns;
        public VisitorOneTableConditionCheck(Dictionary<string, (int Index, System.Type Type)> columns)
        {
            _columns = columns;
        }

        public override BaseExpression Visit(AttributeExpression expression)
        {
            // Column lookup follows the dictionary's comparer, which ExpressionValidator makes
            // case-insensitive.
            if (expression.ChildExpression != null )
            {
                throw new Exception("Only column names are allowed in expression.");
            }
            if (!_columns.ContainsKey(expression.AttributeName))
            {
                throw new Exception("Only existing column names are allowed in expression.");
            }
            expression.NoSchemaResolve = true;
            return expression;
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            // Because && binds tighter than ||, the last clause rejects a plain operator unless it
            // is IN, NOT IN or one of the two CASE forms.
            if (expression.BracketFunctionType == BracketFunctionType.SubQuery ||  //using SELECT subqueries
                    expression.BracketFunctionType == BracketFunctionType.Exists || //uses SELECT subqueries
                    expression.BracketFunctionType == BracketFunctionType.CurrentSecurity ||
                    expression.BracketFunctionType == BracketFunctionType.CurrentUserID ||
                    expression.BracketFunctionType == BracketFunctionType.InteractiveUserID ||
                    expression.BracketFunctionType == BracketFunctionType.Join ||
                    expression.BracketFunctionType == BracketFunctionType.Recursive ||
                    expression.BracketFunctionType == BracketFunctionType.TOperator ||
                    expression.BracketFunctionType == BracketFunctionType.TypeClassOperator ||
                    expression.BracketFunctionType == BracketFunctionType.IsUsedInType ||
                    expression.BracketFunctionType == BracketFunctionType.NewID ||
                    expression.BracketFunctionType == BracketFunctionType.IfDef ||
                    expression.BracketFunctionType == BracketFunctionType.SubFilter ||
                expression.BracketFunctionType == BracketFunctionType.NoBracketFunctionType && (
                    expression.InFunctionType != InFunctionType.In &&
                    expression.InFunctionType != InFunctionType.NotIn &&
                    expression.OperatorType != OperatorType.CaseSimple &&
                    expression.OperatorType != OperatorType.CaseSearch))
            {
                throw new Exception("The condition is too complex.");
            }

            // Other accepted nodes go to the base visitor; Cast and the three date functions are
            // handled below.
            if(expression.BracketFunctionType != BracketFunctionType.DateDiff &&
                    expression.BracketFunctionType != BracketFunctionType.DateAdd &&
                    expression.BracketFunctionType != BracketFunctionType.DatePart &&
                    expression.BracketFunctionType != BracketFunctionType.Cast)
            {                
                return base.Visit(expression);
            }

            if (expression.BracketFunctionType == BracketFunctionType.Cast)
            {
                // Parameter 1 is never visited, so it is not checked as a column.
                expression.Parameter[0] = expression.Parameter[0].AcceptVisitor(this); //<- Der Wert
                if (expression.Parameter.Count > 2)
                {
                    expression.Parameter[2] = expression.Parameter[2].AcceptVisitor(this);  //<- Das Attribut (optional verschachtelt)
                }

                return expression;
            }

            // Starting at 1 skips parameter 0, the datepart name that DateValidation reads as a
            // string, so that word is not checked as a column.
            for (int i = 1; i < expression.Parameter.Count; i++)
            {
                expression.Parameter[i] = expression.Parameter[i].AcceptVisitor(this);
            }
            return expression;
        }
    }
}
