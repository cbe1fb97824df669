/*
 * Validates DATEADD(part, number, date) and types it as DateType. The base helper checks the date
 * part in position 0 when it is assigned. This class checks the parameter count and the types in
 * positions 1 and 2.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class DateAddFunctionExpressionType : DatePartHelperFunctionExpressionType
	{
		internal DateAddFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The result type stays Null if any check below throws.
			functionOperatorExpression.AttributeType = AttributeType.Null;

			// Dieser Funktion muss genau 3 Parameter haben
			if (functionOperatorExpression.Parameter.Count != 3 || functionOperatorExpression.Parameter[0] == null || functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[2] == null)
			{
				// All three parameters must be present and non-null.
				throw ExpressionParserException.BuildException("DateAddOpParaError");
			}

			// The amount must be IntType, e.g. DATEADD(day, 5, col) with a date column passes,
			// while a date or string amount throws.
			switch (functionOperatorExpression.Parameter[1].AttributeType)
			{

				case AttributeType.IntType:
					break;
				default: throw ExpressionParserException.BuildException("DateAddOpIllegalType");
			}

			// The value being shifted must be a date.
			if (functionOperatorExpression.Parameter[2].AttributeType != AttributeType.DateType)
			{
				throw ExpressionParserException.BuildException("DateAddOpIllegalType");
			}

			functionOperatorExpression.AttributeType = AttributeType.DateType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// The parameter list is emitted in its given order inside DATEADD( ).
			string result = "DATEADD(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.DateAdd;


		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
