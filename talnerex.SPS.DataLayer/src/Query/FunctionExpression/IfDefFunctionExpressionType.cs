/*
 * Type-checks and renders an IfDef macro call: an explicit parameter literal followed by two
 * boolean expressions, yielding a boolean. Both methods read the operator through the
 * IfDefFunctionOperatorExpression property, which casts the containing expression, rather than
 * through the argument they receive.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

internal class IfDefFunctionExpressionType : FunctionExpressionType {
    public IfDefFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {
    }

    internal override OperatorType OperatorType => OperatorType.MacroFunction;
    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // The type is reset to Null first, so a call that throws leaves the expression marked Null
        // rather than BoolExpression.
        IfDefFunctionOperatorExpression.AttributeType = AttributeType.Null;
        if (IfDefFunctionOperatorExpression.Parameter.Count != 3)
            throw ExpressionParserException.BuildException("IfDefFunctionOpNotThreePara");

        LiteralExpression literalExpression = IfDefFunctionOperatorExpression.Parameter[0] as LiteralExpression;
        // The property pattern also rejects a missing or non-literal first argument, because the
        // as-cast then yields null.
        if (literalExpression is not { ExplicitParameter: true })
            throw ExpressionParserException.BuildException("IfDefFunctionOpFirstArgNoParameter");

        if (IfDefFunctionOperatorExpression.Parameter[1]?.AttributeType != AttributeType.BoolExpression
            || IfDefFunctionOperatorExpression.Parameter[2]?.AttributeType != AttributeType.BoolExpression)
            throw ExpressionParserException.BuildException("IfDefFunctionOpSecondThirdArgNoBool");


        IfDefFunctionOperatorExpression.AttributeType = AttributeType.BoolExpression;
    }

    /// <summary>
    /// Null when the containing expression is not an IfDef operator.
    /// </summary>
    private IfDefFunctionOperatorExpression IfDefFunctionOperatorExpression => ContainingFunctionExpression as IfDefFunctionOperatorExpression;

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        IfDefFunctionOperatorExpression ifDefOperator = IfDefFunctionOperatorExpression;
        if (ifDefOperator == null)
            return "unknown error";

        string result = "IfDef(";
        result = result + ifDefOperator.Parameter[0].CalculatedQuery + ", ";
        result = result + ifDefOperator.Parameter[1].CalculatedQuery + ", ";
        // With arguments a, b and c the result is IfDef(a, b, c); the third argument is appended
        // only when it is present.
        if (ifDefOperator.Parameter.Count == 3 && ifDefOperator.Parameter[2] != null) {
            result += ifDefOperator.Parameter[2].CalculatedQuery;
        }
        result += ")";
        return result;
    }
}
