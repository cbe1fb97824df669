/*
 * Validates DATEDIFF(part, start, end) and types it as IntType. The base helper checks the date
 * part in position 0 on assignment. This class requires three non-null parameters, and both
 * positions 1 and 2 must be DateType.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class DateDiffFunctionExpressionType : DatePartHelperFunctionExpressionType
	{
		internal DateDiffFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The type stays Null if validation throws.
			functionOperatorExpression.AttributeType = AttributeType.Null;

			// Dieser Funktion muss genau 3 Parameter haben
			if (functionOperatorExpression.Parameter.Count != 3 || functionOperatorExpression.Parameter[0] == null || functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[2] == null)
			{
				throw ExpressionParserException.BuildException("DateDiffParaError");
			}

			// Both compared values must be dates, e.g. DATEDIFF(day, col1, GETDATE()) passes when
			// col1 is a date, while an IntType start throws.
			switch (functionOperatorExpression.Parameter[1].AttributeType)
			{

				case AttributeType.DateType:
					break;
				default: throw ExpressionParserException.BuildException("DateDiffIllegalType");
			}

			if (functionOperatorExpression.Parameter[2].AttributeType != AttributeType.DateType)
			{
				throw ExpressionParserException.BuildException("DateDiffIllegalType");
			}

			// The difference is an integer count of the requested part.
			functionOperatorExpression.AttributeType = AttributeType.IntType;
		}


		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// Rendered as DATEDIFF( ) around the parameter list in its given order.
			string result = "DATEDIFF(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.DateDiff;


		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
