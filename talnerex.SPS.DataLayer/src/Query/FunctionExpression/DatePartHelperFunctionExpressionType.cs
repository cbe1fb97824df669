/*
 * Base class for the date functions that take a date-part keyword as their first parameter.
 * OnParameterSet checks that keyword when it is assigned to position 0. DATEADD, DATEDIFF and
 * DATEPART therefore only have to validate their remaining parameters.
 */
using System;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class DatePartHelperFunctionExpressionType : FunctionExpressionType
	{
		internal DatePartHelperFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}



		/// <summary>
		/// Accepted part names and abbreviations; matching ignores case.
		/// </summary>
		private static readonly string[] AllowedGeneralDateParts = new string[]
		{
			"Year", "YY", "YYYY",
			"Quarter", "QQ", "Q",
			"Month", "MM", "M",
			"DayOfYear", "DY", "Y",
			"DAY", "DD", "D",
			"Week", "WK", "WW",
			"Hour", "HH",
			"Minute", "MI", "N",
			"Second", "SS", "S",
			"Millisecond", "MS",
			"WeekDay", "dw",
			"ISO_Week", "ISOwk", "ISOww"
		};

		/// <summary>
		/// Uses an ordinal case-insensitive comparison, so yyyy matches YYYY and WEEKDAY matches
		/// WeekDay.
		/// </summary>
		private static bool IsInValues(string[] array, string value) => Array.Exists(array, v => v.Equals(value, StringComparison.OrdinalIgnoreCase));

		/// <summary>
		/// An unlisted name such as Fortnight throws UnknownDatePart carrying that name.
		/// </summary>
		private static void CheckDatePart(string value)
		{
			if (!IsInValues(AllowedGeneralDateParts, value))
				throw ExpressionParserException.BuildException("UnknownDatePart", value);
		}

		internal override void OnParameterSet(int key, BaseExpression oldParameter, BaseExpression newParameter, FunctionOperatorExpression functionOperatorExpression)
		{
			// Only position 0 is checked, and a null assignment is ignored.
			if (key != 0 || newParameter == null) return;
			// OK einmal
			var dateAttribute = newParameter as AttributeExpression;
			// The part must be a plain attribute expression without a child expression.
			if (dateAttribute == null || dateAttribute.ChildExpression != null)
			{
				throw ExpressionParserException.BuildException("FirstParaMustBeDatePart");
			}
			CheckDatePart(dateAttribute.AttributeName);
			// Marked NoSchemaResolve because the name is a date-part keyword.
			dateAttribute.NoSchemaResolve = true;
		}
	}
}
