namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Decides which literals of a bound expression go to the database as parameters: text, guid
    /// and date values do when parametrization is allowed, explicit parameters (@name) always do.
    /// A list parameter varies the statement text, so it asks for a recompile.
    /// </summary>
    public class VisitorOptimizeParametrization : VisitorOnlyAttribute
    {
        public bool AllowParametrization { get; set; } = true;

        public bool ForceRecompile { get; private set; }

        public override BaseExpression Visit(LiteralExpression expression)
        {
            if (expression.ExplicitParameter)
            {
                if (expression.IsListParameter) ForceRecompile = true;
                return expression;
            }
            expression.InternalIsParameter = AllowParametrization &&
                (expression.AttributeType == AttributeType.StringType ||
                 expression.AttributeType == AttributeType.GuidType ||
                 expression.AttributeType == AttributeType.DateType);
            return expression;
        }

        public override BaseExpression Visit(AttributeExpression expression)
        {
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(JoinExpression expression)
        {
            expression.JoinCondition?.AcceptVisitor(this);
            expression.ChildExpression?.AcceptVisitor(this);
            return expression;
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            foreach (BaseExpression parameter in expression.Parameter)
            {
                parameter?.AcceptVisitor(this);
            }
            return expression;
        }

        public override BaseExpression Visit(SubFilterFunctionOperatorExpression expression) => Visit((FunctionOperatorExpression)expression);

        public override BaseExpression Visit(IfDefFunctionOperatorExpression expression) => Visit((FunctionOperatorExpression)expression);
    }
}
