/*
 * Defines the SUBSTRING function. Validation expects a textual first argument and two integer
 * arguments, and types the operator as a string only when all of them pass. Rendering wraps the
 * parameter list in SUBSTRING(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class SubStringFunctionExpressionType : FunctionExpressionType
	{
		internal SubStringFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The operator starts as Null, so a failed check leaves it untyped.
			functionOperatorExpression.AttributeType = AttributeType.Null ;
			// Exactly three arguments are required, and the first must be string, text or Null.
			if (functionOperatorExpression.Parameter.Count != 3 || functionOperatorExpression.Parameter[0] == null ||
			    (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
			     functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
			     functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
			{
				throw ExpressionParserException.BuildException("SubstringOpParaError");
			}
			
			// Both remaining arguments must be non-null IntType. An argument typed Null throws
			// here, unlike in the first position.
			if (functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[1].AttributeType != AttributeType.IntType ||
			    functionOperatorExpression.Parameter[2] == null || functionOperatorExpression.Parameter[2].AttributeType != AttributeType.IntType)
			{
				throw ExpressionParserException.BuildException("SubstringOpParaError");
			}
			functionOperatorExpression.AttributeType = AttributeType.StringType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "SUBSTRING(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.SubString;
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
