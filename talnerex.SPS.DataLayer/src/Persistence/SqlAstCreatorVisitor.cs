/*
 * Rewrites a query expression tree before SQL is built, resolving IfDef functions against the
 * supplied ASQL parameters. ConstructAst creates a visitor and gives it a collection built from
 * those parameters. It then lets the expression accept the visitor and returns the rewritten root.
 * Each IfDef node is replaced by its second or third argument. Join and attribute nodes have their
 * child rewritten in place, and all other node kinds go to the base visitor.
 */
using System.Collections;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence
{
    /// <summary>
    /// Visitor, welcher für Ausdrücke aus Abfragen eines DataSets die restrictiveExpression
    /// erzeugt.
    /// </summary>
    public class SqlAstCreatorVisitor : VisitorOnlyAttribute
    {
        /// <summary>
        /// Erzeugt die AST-Repräsentation des Ausdrucks.
        /// Die Substitution einiger Ausdrücke ist abhängig von den übergebenen AsqlParametern.
        /// </summary>
        /// <param name="expression">Ausdruck, dessen AST-Repräsentation gezeichnet werden soll</param>
        /// <param name="asqlParameters">Parameter für die Erzeugung der AST-Repräsentation</param>
        /// <returns>AST-Repräsentation des Ausdrucks</returns>
        public static BaseExpression ConstructAst(BaseExpression expression, AsqlParameterCollection asqlParameters)
        {
            var visitor = new SqlAstCreatorVisitor();
            // A null collection is ignored and Parameters stays null. Every IfDef then takes its
            // else branch.
            visitor.SetParameters(asqlParameters);
            return expression.AcceptVisitor(visitor);
        }

        public void SetParameters(AsqlParameterCollection parameters)
        {
            if (parameters != null)
            {
                // A new collection is built from the given one rather than storing the caller's
                // instance.
                Parameters = new AsqlParameterCollection(parameters);
            }
        }

        public AsqlParameterCollection Parameters { get; set; }

        /// <summary>
        /// Requires exactly three arguments, the first being a literal marked as an explicit
        /// parameter; otherwise the exception below is thrown. The then-argument is chosen when the
        /// named parameter's value is non-null and either not enumerable or yielding at least one
        /// item. Otherwise the else-argument is chosen. Examples: value 5 selects the
        /// then-argument, an empty list selects the else-argument, and an unknown parameter name
        /// also selects the else-argument.
        /// </summary>
        public override BaseExpression Visit(IfDefFunctionOperatorExpression expression)
        {
            var paramName = expression.Parameter[0] as LiteralExpression;

            //IfDef(ExplicitParameter, Expression1, Expression2) und valider Parameter, dann
            if (paramName != null && expression.Parameter.Count == 3 && paramName.ExplicitParameter)
            {
                object paramValue = null;
                // The literal's Value is used as the lookup key, and a missing key leaves
                // paramValue null.
                if (Parameters != null && Parameters.ContainsKey(paramName.Value as string))
                {
                    paramValue = Parameters[paramName.Value as string].Value;
                }

                // wenn der Wert gefüllt ist, dann wird das ThenPart-Argument zurückgegeben. Ansonsten wird je nach Typ das ThenPart- bzw. ElsePartArgument zurückgegeben
                return paramValue != null && ((!(paramValue is IEnumerable)) || ((IEnumerable)paramValue).GetEnumerator().MoveNext()) ? expression.Parameter[1] : expression.Parameter[2];
            }
            else
            {
                throw ExpressionParserException.BuildException("IfDefFunctionOpNotThreePara");
            }
        }

        /// <summary>
        /// These overrides, down to the OrderByExpression one, only defer to the base visitor, so
        /// those node kinds get its default handling.
        /// </summary>
        public override BaseExpression Visit(TableAliasOperatorExpression expression)
        {
            return base.Visit(expression);
        }

        public override BaseExpression Visit(BinaryOperatorExpression expression)
        {
            return base.Visit(expression);
        }

        public override BaseExpression Visit(BaseExpression expression)
        {
            return base.Visit(expression);
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            return base.Visit(expression);
        }

        public override BaseExpression Visit(LiteralExpression expression)
        {
            return base.Visit(expression);
        }

        public override BaseExpression Visit(UnaryOperatorExpression expression)
        {
            return base.Visit(expression);
        }

        public override BaseExpression Visit(SecurityFunctionOperatorExpression expression)
        {
            return base.Visit(expression);
        }

        internal override BaseExpression Visit(OrderByExpression expression)
        {
            return base.Visit(expression);
        }

        /// <summary>
        /// Only the child is visited, and the result replaces it on the same join node. The tree
        /// passed in is changed rather than copied, so an IfDef below a join is resolved in place.
        /// </summary>
        public override BaseExpression Visit(JoinExpression expression)
        {
            if (expression.ChildExpression != null)
            {
                expression.ChildExpression = expression.ChildExpression.AcceptVisitor(this);
            }

            return expression;
        }

        /// <summary>
        /// Works like the join case: the rewritten child is stored back on this attribute node, and
        /// the node itself is returned.
        /// </summary>
        public override BaseExpression Visit(AttributeExpression expression)
        {
            if (expression.ChildExpression != null)
            {
                expression.ChildExpression = expression.ChildExpression.AcceptVisitor(this);
            }

            return expression;
        }
    }
}
