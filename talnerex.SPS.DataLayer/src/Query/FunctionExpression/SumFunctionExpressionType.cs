/*
 * Defines the SUM aggregate. Validation requires one numeric or boolean argument and gives the
 * operator that argument's type. Rendering wraps the parameter list in SUM(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class SumFunctionExpressionType : FunctionExpressionType
	{
		internal SumFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null)
			{
				throw ExpressionParserException.BuildException("SumOpParaError");
			}
			
			BaseExpression para = functionOperatorExpression.Parameter[0]; 
			if (para == null)
			{
				throw ExpressionParserException.BuildException("SumOpParaError");
			}
			
			// An attribute naming a whole class, with no child expression selecting a member,
			// cannot be summed and throws SumOpParaError.
			if (para.OperatorType == OperatorType.Attribute)
			{
				AttributeExpression parameter = para as AttributeExpression;
				if (parameter.IsClassExpression && parameter.ChildExpression == null)
				{
					throw ExpressionParserException.BuildException("SumOpParaError");
				}
			}
			
			
			// The type is copied before the type check, so a refused argument still leaves its
			// type on the operator.
			functionOperatorExpression.AttributeType = para.AttributeType;
			// Decimal, float, int, long and bool are accepted, and the result keeps the argument's
			// type; for example, SUM over an int attribute is typed int.
			if (para.AttributeType != AttributeType.DecimalType && para.AttributeType != AttributeType.FloatType &&
			    para.AttributeType != AttributeType.IntType && para.AttributeType != AttributeType.LongType && para.AttributeType != AttributeType.BoolType)
			{
				throw ExpressionParserException.BuildException("SumOpIllegalType");
			}
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "SUM(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}

		internal override AggregateFunctionType AggregateFunctionType
		{
			get
			{
				return AggregateFunctionType.Sum;
			}
		}

		internal override OperatorType OperatorType
		{
			get
			{
				// Marks this as an aggregate, which for example makes SubQuery drop its TOP clause
				// when this is its value expression.
				return OperatorType.AggregateFunction;
			}
		}

		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
