/*
 * Type-checks and renders ISNULL with exactly two non-null parameters, deriving the result type
 * from the compatibility of the two parameter types.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class IsNullFunctionExpressionType : FunctionExpressionType {
    internal IsNullFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {}

    internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression) {
        // Reset to Null so that any rejected call leaves the expression typed Null.
        functionOperatorExpression.AttributeType = AttributeType.Null;
        if (functionOperatorExpression.Parameter.Count != 2)
            throw ExpressionParserException.BuildException("IsNullOpParaError");

        BaseExpression first = functionOperatorExpression.Parameter[0];
        BaseExpression second = functionOperatorExpression.Parameter[1];
        if (first == null || second == null)
            throw ExpressionParserException.BuildException("IsNullOpParaError");

        if (first.AttributeType is AttributeType.Unknown or AttributeType.Asterisk or AttributeType.BoolExpression or AttributeType.Expression
            or AttributeType.VirtualRelationEnd)
            throw ExpressionParserException.BuildException("IsNullOpFirstParaType");

        // The second parameter is checked more strictly than the first: list types such as
        // IntTypeList are refused only here.
        if (second.AttributeType
            is AttributeType.Unknown or AttributeType.VirtualRelationEnd or AttributeType.Expression or AttributeType.BoolExpression or AttributeType.Asterisk
            or AttributeType.GuidTypeList or AttributeType.IntTypeList or AttributeType.DateTypeList or AttributeType.StringTypeList)
            throw ExpressionParserException.BuildException("IsNullOpSecondParaType");

        // The result type is the CompatibilityMatrix cell for [first type, second type].
        AttributeType newType = CastMatrix.CompatibilityMatrix[(int) first.AttributeType, (int) second.AttributeType];
        // An Unknown cell is rejected unless both parameters are Null. A Null/Null pair passes
        // even when the cell is Unknown, and Unknown is then stored as the type.
        if (newType == AttributeType.Unknown && (first.AttributeType != AttributeType.Null || second.AttributeType != AttributeType.Null))
            throw ExpressionParserException.BuildException("IsNullOpFirstSecondParaDifferentType");

        functionOperatorExpression.AttributeType = newType;
    }

    internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression) {
        string result = "ISNULL(";
        // CalculatedQueryParameterList supplies the bracket contents, so the output is ISNULL
        // followed by the rendered parameters in brackets.
        result += functionOperatorExpression.CalculatedQueryParameterList();
        result += ")";
        return result;
    }

    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.IsNull;
    internal override OperatorType OperatorType => OperatorType.BracketFunktion;

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) => visitor.Visit(this);
}
