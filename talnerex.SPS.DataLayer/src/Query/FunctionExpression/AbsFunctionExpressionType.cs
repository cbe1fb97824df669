/*
 * Types and renders the ABS function for the query parser. CheckAndAddAttributeType accepts
 * exactly one int, long, float, decimal or Null argument and gives the call that argument's type.
 * CalculatedQuery wraps the rendered argument list in ABS(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

/// <summary>
/// ABS(number) on int, long, float, decimal or Null input; yields the type of its argument.
/// </summary>
public class AbsFunctionExpressionType : FunctionExpressionType {
    internal AbsFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // Reset first, so the call still carries type Null when a check below throws.
        functionOperatorExpression.AttributeType = AttributeType.Null;
        if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null)
            throw ExpressionParserException.BuildException("AbsOpParaError");
        AttributeType parameterType = functionOperatorExpression.Parameter[0].AttributeType;
        if (parameterType is not (AttributeType.IntType or AttributeType.LongType or AttributeType.FloatType or AttributeType.DecimalType or AttributeType.Null))
            throw ExpressionParserException.BuildException("AbsOpIllegalType", parameterType);
        // The result type is the argument's type: ABS(x) with x of LongType is LongType, while any
        // other type has already thrown AbsOpIllegalType above.
        functionOperatorExpression.AttributeType = parameterType;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "ABS(";
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Abs;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
