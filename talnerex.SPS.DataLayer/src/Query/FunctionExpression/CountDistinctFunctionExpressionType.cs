/*
 * Handles COUNT(DISTINCT x). It rejects an asterisk argument, then applies the plain count's
 * checks through the base class, and renders COUNT(DISTINCT ...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class CountDistinctFunctionExpressionType : CountFunctionExpressionType
	{
		internal CountDistinctFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{


			// Es muss genau einen Parameter geben
			functionOperatorExpression.AttributeType = AttributeType.IntType;

			// Exactly one non-null argument is required; the result stays IntType as set above
			// even if this throws.
			if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null) throw ExpressionParserException.BuildException("CountOpParaError");
			var parameter = functionOperatorExpression.Parameter[0];
			// COUNT(DISTINCT *) is refused here because the base type check does not list Asterisk
			// and would let it through.
			if (parameter.AttributeType == AttributeType.Asterisk)
			{
				throw ExpressionParserException.BuildException("CountOpDistinctWithAsterix");
			}
			// Repeats the parameter checks and applies the attribute-type rules of
			// CountFunctionExpressionType.
			base.CheckAndAddAttributeType(functionOperatorExpression);
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// The DISTINCT keyword and a trailing space go in front of the argument list.
			string result = "COUNT(DISTINCT ";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override AggregateFunctionType AggregateFunctionType => AggregateFunctionType.Count;


		internal override OperatorType OperatorType => OperatorType.AggregateFunction;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
