/*
 * Validates and renders NEWID(), a parameterless function typed as Guid.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class NewIDFunctionExpressionType : FunctionExpressionType {
    internal NewIDFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // Any argument throws NewIdOpParaError; no type is assigned then, so the expression keeps
        // whatever type it had.
        if (functionOperatorExpression.Parameter.Count != 0)
            throw ExpressionParserException.BuildException("NewIdOpParaError");
        functionOperatorExpression.AttributeType = AttributeType.GuidType;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        // Rendered as fixed text because there are no arguments.
        return "NEWID()";
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.NewID;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
