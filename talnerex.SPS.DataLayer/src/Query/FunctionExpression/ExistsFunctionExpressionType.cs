/*
 * Validates EXISTS(subquery), types it as BoolExpression and renders EXISTS (...). The type check
 * also marks the subquery as used inside EXISTS.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class ExistsFunctionExpressionType : FunctionExpressionType
	{
		internal ExistsFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// Set before validation, so the type is BoolExpression even if a check below throws.
			functionOperatorExpression.AttributeType = AttributeType.BoolExpression;

			// Beim Exits muss genau 1 Parameter sein
			if (functionOperatorExpression.Parameter.Count != 1)
			{
				throw ExpressionParserException.BuildException("ExistsOpParaError");
			}
			// The only parameter must be a subquery expression; any other expression, including
			// null, throws ExistsOpParaNoSubQuery.
			var subQueryExpression = functionOperatorExpression.Parameter[0] as SubQueryFunctionOperatorExpression;
			if (subQueryExpression == null)
			{
				throw ExpressionParserException.BuildException("ExistsOpParaNoSubQuery");
			}
			// The flag is set on the subquery object itself, so it stays set after this call
			// returns.
			subQueryExpression.InternalIsUsedInExists = true;
		}


		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			var result = "EXISTS (";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Exists;


		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
