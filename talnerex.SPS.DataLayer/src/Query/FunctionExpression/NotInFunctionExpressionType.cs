namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

/// <summary>
/// NOT IN shares all list checks and literal-list handling with IN; only the rendering and kind
/// differ.
/// </summary>
public class NotInFunctionExpressionType : InFunctionExpressionType {
    internal NotInFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        // Unlike IN, the tested value is written inside the brackets with the list items.
        string result = "NOT IN (";
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override InFunctionType InFunctionType => InFunctionType.NotIn;
    internal override OperatorType OperatorType => OperatorType.In;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
