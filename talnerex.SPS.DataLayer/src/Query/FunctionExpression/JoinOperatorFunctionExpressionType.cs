/*
 * Handles a Join table-alias function with two parameters, the second being the join condition,
 * and substitutes a JoinExpression once FromClass and ToClass are set. InsteadOfExpression builds
 * that substitute lazily, caches it and moves the child expression beneath it.
 * CheckAndAddAttributeType takes the substitute's type only when it already exists with a child,
 * so call order decides whether the type is set.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression;

public class JoinOperatorFunctionExpressionType : TableAliasFunctionExpressionType {
    internal JoinOperatorFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression) {
        _insteadOfExpression = null;
    }

    internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition) {
        // Consumes no input: the parse position comes back unchanged along with the same
        // expression.
        outParsePosition = parsePosition;
        return expression;
    }

    internal override string FunctionName => "Join";
    internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Join;
    private JoinExpression _insteadOfExpression;

    internal override void CheckAndAddAttributeType(TableAliasOperatorExpression functionOperatorExpression) {
        if (functionOperatorExpression.Parameter.Count != 2)
            throw ExpressionParserException.BuildException("JoinOpParaError");

        BaseExpression joinCondition = functionOperatorExpression.Parameter[1];
        // A null condition passes; only a present, non-boolean one is rejected.
        if (joinCondition != null && joinCondition.AttributeType != AttributeType.BoolExpression)
            throw ExpressionParserException.BuildException("JoinOpSecondParaNobool");

        if (_insteadOfExpression?.ChildExpression is null) return;
        functionOperatorExpression.AttributeType = _insteadOfExpression.AttributeType;
    }

    internal override BaseExpression InsteadOfExpression {
        get {
            if (FromClass == null || ToClass == null) return null;

            // Built on the first read with both classes set, then reused on later reads.
            if (_insteadOfExpression == null) {
                _insteadOfExpression = new JoinExpression {
                    BaseObjectClassInternal = ToClass,
                };

                SetContextOfInsteadOfExpression();

                // The child is re-parented onto the join, so walking up from it reaches the
                // JoinExpression instead of this function.
                _insteadOfExpression.ChildExpression = ChildExpression;
                if (ChildExpression != null) {
                    ChildExpression.ParentExpression = _insteadOfExpression;
                }

                // The join takes the function's place in the tree: it gets the same parent,
                // Parameter[1] as its condition and the same subquery alias table.
                _insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
                _insteadOfExpression.JoinCondition = ContainingFunctionExpression.Parameter[1];
                _insteadOfExpression.SubQueryAliasTable = ContainingFunctionExpression.SubQueryAliasTable;
            }

            return _insteadOfExpression;
        }
    }

    public override void AcceptVisitor(VisitorFunctionExpressionType visitor) {
        visitor.Visit(this);

        if (InsteadOfExpression != null && visitor.BaseVisitor != null)
            InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
    }
}
