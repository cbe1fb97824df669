/*
 * Implements the TYPECONTEXT query function, which stands in for an "Expression-ObjectID"
 * attribute of FromClass tied to the "ID" attribute of ToClass. FromClass, ToClass, the join
 * settings and ChildExpression are held by the base class and must be set before the replacement
 * is read. The replacement is built on the first read of InsteadOfExpression and cached until
 * Reset. Clone copies the cached replacement and the child, and visitors see this function and
 * then its replacement.
 */
using System;
using talnerex.SPS.DataLayer.Query;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	/// <summary>
	/// Query function "TYPECONTEXT": replaced by the "Expression-ObjectID" attribute of FromClass,
	/// linked to ToClass by ID.
	/// </summary>
	public class TypeClassOperatorFunctionExpressionType : TableAliasFunctionExpressionType
	{
		private AttributeExpression _insteadOfExpression;


		internal TypeClassOperatorFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
			_insteadOfExpression = null;
		}


		internal override void Reset(BaseExpression containingFunctionExpression)
		{
			// Dropping the cache makes the next read rebuild the replacement from whatever classes
			// are set after the reset.
			_insteadOfExpression = null;
			base.Reset (containingFunctionExpression);
		}

		internal override string FunctionName
		{
			get
			{
				return "TYPECONTEXT";
			}
		}

		internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition)
		{
			// Reads no further text, so the position comes back unchanged and the expression is
			// returned as parsed.
			outParsePosition = parsePosition;
			return expression;
		}

		internal override FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
		{
			// MemberwiseClone shares references, so the replacement and child are cloned below to
			// keep the copy from sharing them with this instance.
			TypeClassOperatorFunctionExpressionType result = MemberwiseClone() as TypeClassOperatorFunctionExpressionType;
			if (_insteadOfExpression != null)
				result._insteadOfExpression = _insteadOfExpression.Clone(0) as AttributeExpression;
			if (ChildExpression != null)
				result.ChildExpression = ChildExpression.Clone(0);
			result.ContainingFunctionExpression = containingFunctionExpression;
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.TypeClassOperator;
			}
		}

		internal override BaseExpression InsteadOfExpression
		{
			get
			{
				// Nothing is cached while either class is missing, so a later read after both are
				// set still builds the replacement.
				if (FromClass == null || ToClass == null)
					return null;
				
				// Built once; a ChildExpression assigned after this point is not picked up until
				// Reset clears the cache.
				if (_insteadOfExpression == null)
				{
					_insteadOfExpression = new AttributeExpression("Expression-ObjectID");
					// A class that belongs to no type gets its own error. A typed class that still
					// lacks the column gets a different one.
					if (FromClass.AttributeTable.Contains("Expression-ObjectID") == false)
					{
						if (FromClass.UsedInTypeTable.Count == 0)
							throw ExpressionParserException.BuildException("TOpClassInNoType", FromClass.Name);
						throw ExpressionParserException.BuildException("TOpNoExpressioncolumn", FromClass.Name);
					}
					_insteadOfExpression.Attribute = FromClass.AttributeTable["Expression-ObjectID"];
					_insteadOfExpression.BaseObjectClassInternal = FromClass;
					_insteadOfExpression.ObjectIDRelatedAttribute = ToClass.AttributeTable["ID"];
					// Runs before ChildExpression is attached; it only sets context and join info,
					// which do not depend on the child.
					SetContextOfInsteadOfExpression();
					_insteadOfExpression.ChildExpression = this.ChildExpression;
					// The replacement takes the parent of the containing function, standing in for
					// it in the tree.
					_insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
				}
				
				return _insteadOfExpression;
			}
		}

		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
			
			// Reading InsteadOfExpression here can build the replacement, so visiting may raise
			// the column errors above.
			if (InsteadOfExpression != null && visitor.BaseVisitor != null)
				InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
		}
	}
}
