/*
 * Validates and renders the parameterless INTERACTIVEUSERID() bracket function, which has Guid
 * type.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class InteractiveUserIDFunctionExpressionType : FunctionExpressionType {
    internal InteractiveUserIDFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // Set to Null before the count check, so a rejected call carries Null; only an empty
        // parameter list is accepted, and it then yields GuidType.
        functionOperatorExpression.AttributeType = AttributeType.Null;
        if (functionOperatorExpression.Parameter.Count != 0)
            throw ExpressionParserException.BuildException("InteractiveUserIDOpParaError");
        functionOperatorExpression.AttributeType = AttributeType.GuidType;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        // The text is fixed because the function takes no arguments.
        return "INTERACTIVEUSERID()";
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.InteractiveUserID;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
