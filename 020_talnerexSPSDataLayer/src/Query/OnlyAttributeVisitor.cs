// ReSharper disable once CheckNamespace

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Walks operands, function and join parameters without acting on any node; subclasses override
    /// the nodes they care about.
    /// </summary>
    internal class OnlyAttributeVisitor : BaseExpressionVisitor
    {


        public override void Visit(LiteralExpression expression)
        {
        }

        public override void Visit(BinaryOperatorExpression expression)
        {
            // No null checks: every operand and parameter must be present or a
            // NullReferenceException follows.
            expression.LeftExpression.AcceptVisitor(this);
            expression.RightExpression.AcceptVisitor(this);
        }

        public override void Visit(UnaryOperatorExpression expression)
        {
            expression.Expression.AcceptVisitor(this);
        }

        public override void Visit(FunctionOperatorExpression expression)
        {
            foreach (BaseExpression expr in expression.Parameter)
            {
                expr.AcceptVisitor(this);
            }
        }

        public override void Visit(JoinExpression expression)
        {
            foreach (BaseExpression expr in expression.Parameter)
            {
                expr.AcceptVisitor(this);
            }
        }

    }

}
