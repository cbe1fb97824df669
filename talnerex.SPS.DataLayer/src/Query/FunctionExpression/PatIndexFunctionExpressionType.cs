/*
 * Type-checks and renders PATINDEX with two parameters and an integer result.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class PatIndexFunctionExpressionType : FunctionExpressionType {
    internal PatIndexFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // Stays Null until both checks pass, so only a valid call ends up IntType.
        functionOperatorExpression.AttributeType = AttributeType.Null;
        // The first parameter passes if it is any literal, whatever its type, or if its type is
        // StringType, TextType or Null.
        if (functionOperatorExpression.Parameter.Count != 2 || functionOperatorExpression.Parameter[0] == null ||
            (functionOperatorExpression.Parameter[0].OperatorType != OperatorType.Literal &&
             functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
             functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
            throw ExpressionParserException.BuildException("PatIndexParaError");
        // The second parameter is stricter: only StringType or Null, so a TextType column is
        // refused here.
        if (functionOperatorExpression.Parameter[1] == null ||
            (functionOperatorExpression.Parameter[1].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[1].AttributeType != AttributeType.Null))
            throw ExpressionParserException.BuildException("PatIndexParaError");

        functionOperatorExpression.AttributeType = AttributeType.IntType;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "PATINDEX(";
        // Both parameters are rendered in order inside PATINDEX(...).
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.PatIndex;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
