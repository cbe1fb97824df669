/*
 * Defines the REVERSE function. Validation lets only a string or Null first argument through and
 * gives the operator that argument's type. Rendering wraps the parameter list in REVERSE(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class ReverseFunctionExpressionType : FunctionExpressionType
	{
		internal ReverseFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The result type stays Null if either of the checks below throws.
			functionOperatorExpression.AttributeType = AttributeType.Null ;
			// Any type other than string, text or Null throws ReverseOpParaError.
			if (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
			    functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
			    functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null)
			{
				throw ExpressionParserException.BuildException("ReverseOpParaError");
			}
			
			// A text argument passes the first check but is refused here with the separate
			// ReverseOpParaIllegalType, so only string and Null reach the end.
			if (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
			    functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null)
			{
				throw ExpressionParserException.BuildException("ReverseOpParaIllegalType");
			}
			// The result mirrors the argument: a string argument yields string, and a Null
			// argument yields Null.
			functionOperatorExpression.AttributeType = functionOperatorExpression.Parameter[0].AttributeType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "REVERSE(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.Reverse;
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
