/*
 * Renders NOT IN but inherits the IN type check, so literal-list detection and item casts work the
 * same as for IN.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class NotInFunctionExpressionType : InFunctionExpressionType {
    internal NotInFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        // As with IN, the tested value is written before the brackets and only the list items inside.
        string result = " " + functionOperatorExpression.Parameter[0].CalculatedQuery + " NOT IN (";
        // The separator goes before every item except the first: value a with items 1 and 2 gives
        // " a NOT IN (1, 2)".
        for (int i = 1; i < functionOperatorExpression.Parameter.Count; i++)
            result += (i > 1 ? ", " : "") + functionOperatorExpression.Parameter[i].CalculatedQuery;
        result += ")";
        return result;
    }

    internal override InFunctionType InFunctionType => InFunctionType.NotIn;
    internal override OperatorType OperatorType => OperatorType.In;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
