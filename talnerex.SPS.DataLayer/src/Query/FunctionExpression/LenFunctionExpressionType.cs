/*
 * Type-checks and renders LEN over one string, text or Null argument, giving an integer result.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class LenFunctionExpressionType : FunctionExpressionType {
    internal LenFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // IntType is assigned before the check, so even a rejected call carries it.
        functionOperatorExpression.AttributeType = AttributeType.IntType;
        // Exactly one non-null parameter of StringType, TextType or Null is accepted; LEN over an
        // IntType argument throws LenOpParaError.
        if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null ||
            (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
             functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
            throw ExpressionParserException.BuildException("LenOpParaError");
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "LEN(";
        // The bracket contents come from CalculatedQueryParameterList.
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Len;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
