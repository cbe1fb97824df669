/*
 * Type-checks and renders LTRIM over a single string, text or Null argument, with a string result.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class LTrimFunctionExpressionType : FunctionExpressionType {
    internal LTrimFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // The result type is assigned before the check, so a rejected call is still typed
        // StringType.
        functionOperatorExpression.AttributeType = AttributeType.StringType;
        // For example, a single IntType argument, or two string arguments, throws
        // LTrimOpParaError.
        if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null ||
            (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
             functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
            throw ExpressionParserException.BuildException("LTrimOpParaError");
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "LTRIM(";
        // The bracket contents come from CalculatedQueryParameterList.
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.LTrim;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
