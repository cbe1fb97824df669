/*
 * Validates DATEPART(part, date), types it as IntType and renders the SQL. For the weekday part it
 * adjusts the result so the numbering does not depend on the server's first-day-of-week setting.
 * The base helper checks the part name in position 0 when it is assigned.
 */
using System;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class DatePartFunctionExpressionType : DatePartHelperFunctionExpressionType
	{
		internal DatePartFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The type stays Null if validation throws.
			functionOperatorExpression.AttributeType = AttributeType.Null;

			// Dieser Funktion muss 2 Parameter haben
			if (functionOperatorExpression.Parameter.Count != 2 || functionOperatorExpression.Parameter[1] == null)
			{
				throw ExpressionParserException.BuildException("DatePartParaError");
			}

			// der zweite Parameter muss ein Datum sein
			if (functionOperatorExpression.Parameter[1].AttributeType != AttributeType.DateType)
			{
				throw ExpressionParserException.BuildException("DatePartIllegalType");
			}

			// Only the count and position 1 are checked here; position 0 relies on the base class
			// check made on assignment.
			functionOperatorExpression.AttributeType = AttributeType.IntType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// The rendered list starts with the date part name, which the prefix test below
			// inspects.
			string datePart = functionOperatorExpression.CalculatedQueryParameterList();

			string result = "DATEPART(" + datePart + ")";

			// Das Problem liegt in der Rechnung: http://technet.microsoft.com/en-us/library/ms174420.aspx#Datetime_new

			if (datePart.StartsWith("dw", StringComparison.OrdinalIgnoreCase) ||
				datePart.StartsWith("WeekDay", StringComparison.OrdinalIgnoreCase))
			{
				// SQL Server's weekday numbering shifts with @@DateFirst, and this formula maps
				// Monday to 1 and Sunday to 7 for any setting, e.g. Monday with DATEFIRST 7 gives
				// DATEPART 2, and (2 + 7 - 2) % 7 + 1 = 1.
				return "(" + result + " + @@DateFirst - 2) % 7 + 1";
			}
			return result;
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.DatePart;


		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor) => visitor.Visit(this);
	}
}
