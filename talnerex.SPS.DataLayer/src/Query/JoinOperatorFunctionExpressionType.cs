/*
 * Models the Join(...) table-alias function in a parsed expression. CheckAndAddAttributeType
 * requires exactly two parameters, with the second one a boolean condition. The first read of
 * InsteadOfExpression after FromClass and ToClass are known builds a JoinExpression on ToClass and
 * caches it. That expression takes over the function's child and parent and uses parameter 1 as
 * its join condition. AcceptVisitor visits this type first and then walks the substitute with the
 * visitor's BaseVisitor.
 */
using talnerex.SPS.DataLayer.Query.Enums;
using talnerex.SPS.DataLayer.Schema.Internal;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer.Query
{
	public class JoinOperatorFunctionExpressionType : TableAliasFunctionExpressionType
	{
		internal JoinOperatorFunctionExpressionType(BaseExpression containingFunctionExpression)
			: base(containingFunctionExpression)
		{
            _insteadOfExpression = null;
		}

		/// <summary>
		/// Join has no trailing syntax after its parameters, so parsing resumes at the same
		/// position and the expression is returned unchanged.
		/// </summary>
		internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression,
			int parsePosition, out int outParsePosition)
		{
			outParsePosition = parsePosition;
			return expression;
		}


		internal override string FunctionName => "Join";

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Join;

		/// <summary>
		/// Example: Join(X, a = b) passes when a = b is typed BoolExpression, Join(X) throws
		/// JoinOpParaError, and a null second parameter skips the bool check. The function takes
		/// the substitute's attribute type only once that substitute exists and has a child.
		/// </summary>
		internal override void CheckAndAddAttributeType(TableAliasOperatorExpression functionOperatorExpression)
		{
            if (functionOperatorExpression.Parameter.Count != 2)
            {
                throw ExpressionParserException.BuildException("JoinOpParaError");
            }
			
			var co = functionOperatorExpression.Parameter[1];
			if (co != null && co.AttributeType != AttributeType.BoolExpression)
				throw ExpressionParserException.BuildException("JoinOpSecondParaNobool");

            if (_insteadOfExpression != null && _insteadOfExpression.ChildExpression != null)
            {
                functionOperatorExpression.AttributeType = _insteadOfExpression.AttributeType;
            }

		}




        #region InsteadOfExpression

        private JoinExpression _insteadOfExpression;

        internal override BaseExpression InsteadOfExpression
        {
            get
            {
                // Returns null without caching while either class is unset, so a later read can
                // still build the substitute.
                if (FromClass == null || ToClass == null)
                    return null;

                if (_insteadOfExpression == null)
                {
                    _insteadOfExpression = new JoinExpression {BaseObjectClassInternal = ToClass};
                    SetContextOfInsteadOfExpression();

                    // The child chain is re-parented to the JoinExpression so it hangs below the
                    // substitute rather than below the function call.
                    _insteadOfExpression.ChildExpression = ChildExpression;
                    if (ChildExpression != null)
                    {
                        ChildExpression.ParentExpression = _insteadOfExpression;
                    }

                    _insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;

                    // Parameter 1 is the condition checked in CheckAndAddAttributeType, and the
                    // substitute shares the containing function's subquery alias table.
                    _insteadOfExpression.JoinCondition = ContainingFunctionExpression.Parameter[1];
                    _insteadOfExpression.SubQueryAliasTable = ContainingFunctionExpression.SubQueryAliasTable;
                }
                return _insteadOfExpression;
            }
        }

        public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
        {
            visitor.Visit(this);
            // Reading InsteadOfExpression here may build and cache the substitute on the first
            // call.
            if (InsteadOfExpression != null && visitor.BaseVisitor != null)
                InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
        }

        #endregion
    }
}
