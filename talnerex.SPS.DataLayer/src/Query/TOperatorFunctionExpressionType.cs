/*
 * Models the T table-alias function, which links two classes through their "Expression-ObjectID"
 * attributes. PostParse handles what follows the name "T". The first read of InsteadOfExpression
 * after FromClass and ToClass are set replaces the call with a Join table alias on ToClass, whose
 * condition compares L.Expression-ObjectID with R.Expression-ObjectID. Reset and Clone manage that
 * cached substitute, and AcceptVisitor walks it with BaseVisitor after visiting this type.
 */
using talnerex.SPS.DataLayer.Query.Enums;
using talnerex.SPS.DataLayer.Schema.Internal;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer.Query
{
	public class TOperatorFunctionExpressionType : TableAliasFunctionExpressionType
	{
		internal TOperatorFunctionExpressionType(BaseExpression containingFunctionExpression)
			: base(containingFunctionExpression)
		{
            _insteadOfExpression = null;
		}

		/// <summary>
		/// Drops the cached join so it is rebuilt against the new containing expression.
		/// </summary>
		internal override void Reset(BaseExpression containingFunctionExpression)
		{
			_insteadOfExpression = null;
			base.Reset(containingFunctionExpression);
		}

		internal override string FunctionName => "T";

        /// <summary>
        /// The copy is shallow, so the cached join and the child are cloned separately before the
        /// copy is attached to the new containing expression.
        /// </summary>
        internal override FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
        {
            TOperatorFunctionExpressionType tOperatorFunctionExpressionType = MemberwiseClone() as TOperatorFunctionExpressionType;
            if (_insteadOfExpression != null)
                tOperatorFunctionExpressionType._insteadOfExpression = _insteadOfExpression.Clone() as TableAliasOperatorExpression;
            if (ChildExpression != null)
                tOperatorFunctionExpressionType.ChildExpression = ChildExpression.Clone();
            tOperatorFunctionExpressionType.ContainingFunctionExpression = containingFunctionExpression;
            return tOperatorFunctionExpressionType;
        }

	    /// <summary>
	    /// Looks at one token after "T". For an open bracket with no attribute after it and then a
	    /// close bracket, as in "T()", parsing moves past the brackets and an "Expression-ObjectID"
	    /// attribute is returned. With any other bracket content, the expression is returned with
	    /// the position unchanged. Without an open bracket, a plain attribute named "T" is
	    /// returned.
	    /// </summary>
	    internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression,
	        int parsePosition, out int outParsePosition)
	    {
	        outParsePosition = parsePosition;
            int parseLength;
            // The bracket count is local to this look-ahead and does not affect the caller's
            // count.
            int bracketCount = 0;
            BaseExpression bracket = BinaryOperatorExpression.Parse(parseString,
                parsePosition, out parseLength, null, ref bracketCount, "T", false);
            if (bracket != null && bracket.OperatorType == OperatorType.OpenBracket)
            {
                AttributeExpression exp = AttributeExpression.Parse(parseString, parseLength, out parseLength,
                    bracket, ref bracketCount, "T");
                if (exp == null)
                {
                    BaseExpression bracket2 = BinaryOperatorExpression.Parse(parseString,
                        parseLength, out parseLength, exp, ref bracketCount, "T", false);
                    if (bracket2 != null && bracket2.OperatorType == OperatorType.CloseBracket)
                    {
                        outParsePosition = parseLength;
                        return new AttributeExpression("Expression-ObjectID");
                    }
                }
                return expression;
            }
	        return new AttributeExpression("T");
	    }

        internal override BracketFunctionType BracketFunctionType => BracketFunctionType.TOperator;

	    #region InsteadOfExpression

        private TableAliasOperatorExpression _insteadOfExpression;

        internal override BaseExpression InsteadOfExpression
        {
            get
            {
                if (FromClass == null || ToClass == null)
                    return null;

                if (_insteadOfExpression == null)
                {
					// Both classes need an Expression-ObjectID attribute. The error raised for a
					// missing one depends on the class: TOpClassInNoType when the class is used in
					// no type, otherwise TOpNoExpressioncolumn, each carrying the class name.
					if (!FromClass.AttributeTable.Contains("Expression-ObjectID"))
					{
						if (FromClass.UsedInTypeTable.Count == 0)
							throw ExpressionParserException.BuildException("TOpClassInNoType", FromClass.Name);
						throw ExpressionParserException.BuildException("TOpNoExpressioncolumn", FromClass.Name);
					}
					if (!ToClass.AttributeTable.Contains("Expression-ObjectID"))
					{
						if (ToClass.UsedInTypeTable.Count == 0)
							throw ExpressionParserException.BuildException("TOpClassInNoType", ToClass.Name);
						throw ExpressionParserException.BuildException("TOpNoExpressioncolumn", ToClass.Name);
					}
					// Example: T from class A to B becomes a Join alias with B's name at index 0
					// and L.Expression-ObjectID = R.Expression-ObjectID at index 1, the same
					// two-parameter shape Join expects. BasedOnExpression points back to the T
					// call.
					_insteadOfExpression = new TableAliasOperatorExpression(BracketFunctionType.Join) { BasedOnExpression = this.ContainingFunctionExpression};
                    _insteadOfExpression.Parameter.Insert(0, new AttributeExpression(ToClass.Name));
					_insteadOfExpression.Parameter.Insert(1, new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal)
                    {
                        LeftExpression = new AttributeExpression("L") { ChildExpression = new AttributeExpression("Expression-ObjectID") },
                        RightExpression = new AttributeExpression("R") { ChildExpression = new AttributeExpression("Expression-ObjectID") }
					});




                    SetContextOfInsteadOfExpression();

                    _insteadOfExpression.ChildExpression = ChildExpression;

                    _insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
                }
                return _insteadOfExpression;
            }
        }

        public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
        {
            visitor.Visit(this);
            if (InsteadOfExpression != null && visitor.BaseVisitor != null)
                InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
        }
        #endregion


    }
}
