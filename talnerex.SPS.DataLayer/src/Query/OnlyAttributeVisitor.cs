// ReSharper disable once CheckNamespace

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Walks an expression tree and returns each node unchanged. Binary, unary and function nodes
    /// recurse into their operands or parameters, and literals end the recursion.
    /// </summary>
    public class VisitorOnlyAttribute : BaseExpressionVisitor
    {


        public override BaseExpression Visit(LiteralExpression expression)
        {
            return expression;
        }

        public override BaseExpression Visit(BinaryOperatorExpression expression)
        {
            expression.LeftExpression.AcceptVisitor(this);
            expression.RightExpression.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(UnaryOperatorExpression expression)
        {
            expression.Expression.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            foreach (BaseExpression expr in expression.Parameter)
            {
                expr.AcceptVisitor(this);
            }
            return expression;
        }

        /// <summary>
        /// For a join, only its Parameter list is visited here.
        /// </summary>
        public override BaseExpression Visit(JoinExpression expression)
        {
            foreach (BaseExpression expr in expression.Parameter)
            {
                expr.AcceptVisitor(this);
            }
            return expression;
        }

    }

}
