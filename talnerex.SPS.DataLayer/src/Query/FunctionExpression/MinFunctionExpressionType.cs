/*
 * Type-checks and renders the MIN aggregate over one decimal, float, int, long, bool or date
 * expression, whose type becomes the result type.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class MinFunctionExpressionType : FunctionExpressionType {
    internal MinFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null)
            throw ExpressionParserException.BuildException("MinOpParaError");

        BaseExpression expression = functionOperatorExpression.Parameter[0];
        if (expression == null)
            throw ExpressionParserException.BuildException("MinOpParaError");
        // An attribute that names a class with no child attribute below it is rejected before any
        // type is assigned.
        if (expression.OperatorType == OperatorType.Attribute) {
            var attributeExpression = expression as AttributeExpression;
            if (attributeExpression.IsClassExpression && attributeExpression.ChildExpression == null) {
                throw ExpressionParserException.BuildException("MinOpParaError");
            }
        }

        // Copied before the switch, so a disallowed type such as StringType remains on the
        // expression when the exception is thrown.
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
                // Unlike the MAX check, no type is passed along with this error key.
                throw ExpressionParserException.BuildException("MinOpIllegalType");
        }
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        // Emitted as Min( in mixed case, followed by the rendered parameter and a closing bracket.
        string result = "Min(";
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override AggregateFunctionType AggregateFunctionType => AggregateFunctionType.Min;
    internal override OperatorType OperatorType => OperatorType.AggregateFunction;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);
    }
}
