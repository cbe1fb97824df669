/*
 * Defines the RIGHT function. Validation expects a textual first argument and an integer second
 * argument, and types the operator as a string. Rendering wraps the parameter list in RIGHT(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class RightFunctionExpressionType : FunctionExpressionType
	{
		internal RightFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The string result type is assigned before any check, so it stays set even when
			// validation throws.
			functionOperatorExpression.AttributeType = AttributeType.StringType ;
			// Exactly two arguments are required, and the first may be string, text or Null.
			if (functionOperatorExpression.Parameter.Count != 2 || functionOperatorExpression.Parameter[0] == null ||
			    (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
			     functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
			     functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
			{
				throw ExpressionParserException.BuildException("RightOpParaError");
			}
			
			// The second argument must be non-null and IntType; any other type, including Null,
			// throws the same RightOpParaError as the first check.
			if (functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[1].AttributeType != AttributeType.IntType)
			{
				throw ExpressionParserException.BuildException("RightOpParaError");
			}
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "RIGHT(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.Right;
			}
		}

		internal override OperatorType OperatorType
		{
			get
			{
				return OperatorType.BracketFunktion;
			}
		}

		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
