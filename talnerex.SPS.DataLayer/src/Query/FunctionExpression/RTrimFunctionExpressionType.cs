/*
 * Defines the RTRIM function for the query expression parser. Validation types the containing
 * function operator as a string after checking its single argument. Rendering wraps the operator's
 * rendered parameter list in RTRIM(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class RTrimFunctionExpressionType : FunctionExpressionType
	{
		internal RTrimFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The string result type is assigned before validation, so it is already set when the
			// exception below is thrown.
			functionOperatorExpression.AttributeType = AttributeType.StringType ;
			// Exactly one non-null argument is accepted, typed string, text or Null; any other
			// count or type throws RTrimOpParaError.
			if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null ||
			    (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
			     functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType &&
			     functionOperatorExpression.Parameter[0].AttributeType != AttributeType.Null))
			{
				throw ExpressionParserException.BuildException("RTrimOpParaError");
			}
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "RTRIM(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.RTrim;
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
