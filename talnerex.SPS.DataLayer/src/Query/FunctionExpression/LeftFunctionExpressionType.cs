/*
 * Type-checks and renders LEFT with a string, text or Null value and an integer length, yielding a
 * string.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class LeftFunctionExpressionType : FunctionExpressionType {
    internal LeftFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // Set before validation, so a rejected call still carries StringType.
        functionOperatorExpression.AttributeType = AttributeType.StringType;
        if (functionOperatorExpression.Parameter.Count != 2 || functionOperatorExpression.Parameter[0] == null ||
            (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
             functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
            throw ExpressionParserException.BuildException("LeftOpParaError");
        // The length must be exactly IntType. Unlike the first argument, it may not be Null, and a
        // LongType length is rejected as well.
        if (functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[1].AttributeType != AttributeType.IntType)
            throw ExpressionParserException.BuildException("LeftOpParaError");
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "LEFT(";
        // Both arguments are rendered in order by CalculatedQueryParameterList inside LEFT(...).
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Left;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
