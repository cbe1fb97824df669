/*
 * Type-checks and renders the MAX aggregate over one decimal, float, int, long, bool or date
 * expression, whose type becomes the result type.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class MaxFunctionExpressionType : FunctionExpressionType {
    internal MaxFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null)
            throw ExpressionParserException.BuildException("MaxOpParaError");

        BaseExpression expression = functionOperatorExpression.Parameter[0];
        if (expression == null)
            throw ExpressionParserException.BuildException("MaxOpParaError");
        // An attribute that names a class with no child attribute below it is rejected before any
        // type is assigned.
        if (expression.OperatorType == OperatorType.Attribute) {
            var attributeExpression = expression as AttributeExpression;
            if (attributeExpression.IsClassExpression && attributeExpression.ChildExpression == null) {
                throw ExpressionParserException.BuildException("MaxOpParaError");
            }
        }

        // The type is copied before the switch, so a disallowed type such as StringType leaves the
        // expression typed StringType when the exception is thrown.
        functionOperatorExpression.AttributeType = expression.AttributeType;

        switch (expression.AttributeType) {
            case AttributeType.DecimalType:
            case AttributeType.FloatType:
            case AttributeType.IntType:
            case AttributeType.LongType:
            case AttributeType.BoolType:
            case AttributeType.DateType:
                break;
            default:
                // The offending type is passed to BuildException together with the error key.
                throw ExpressionParserException.BuildException("MaxOpIllegalType", expression.AttributeType);
        }
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "MAX(";
        // Output is MAX( followed by the rendered parameter and a closing bracket.
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override AggregateFunctionType AggregateFunctionType => AggregateFunctionType.Max;
    internal override OperatorType OperatorType => OperatorType.AggregateFunction;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
