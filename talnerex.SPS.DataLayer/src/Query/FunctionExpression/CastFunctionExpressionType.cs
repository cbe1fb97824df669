/*
 * Validates and types a CAST call in a parsed query expression and renders it as SQL CAST text.
 * The second parameter must be a bare attribute whose name is INTEGER, STRING or BOOLEAN.
 * OnParameterSet checks it when it is assigned, and CheckAndAddAttributeType checks it again and
 * derives the call's result type from it. An optional third string literal is a date format. It is
 * accepted only when a date is cast to STRING, and it is parsed into the object exposed through
 * FormatInfo. CastType and FormatInfo hold nothing useful until CheckAndAddAttributeType has run.
 */
using System;
using talnerex.SPS.DataLayer.Query.Format;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class CastFunctionExpressionType : FunctionExpressionType
	{
		internal CastFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
			// _formatInfo stays null unless CheckAndAddAttributeType sees a date-typed first
			// parameter.
			_formatInfo = null;
		}

		/// <summary>
		/// Holds the enum's default value until CheckAndAddAttributeType has run.
		/// </summary>
		public AttributeType CastType => _castType;

		private AttributeType GetAttributeType(string parameter)
		{
			// Matching ignores case, so "integer" yields IntType, while any other name, such as
			// "DATE", throws CastOpSecondParameterIllegal.
			switch (parameter.ToUpperInvariant())
			{
				case "INTEGER": return AttributeType.IntType;
				case "STRING": return AttributeType.StringType;
				case "BOOLEAN": return AttributeType.BoolType;
				default: throw ExpressionParserException.BuildException("CastOpSecondParameterIllegal");
			}
		}

		internal override void OnParameterSet(int key, BaseExpression oldParameter, BaseExpression newParameter, FunctionOperatorExpression functionOperatorExpression)
		{
			// Index 1 is the target type name, and it is checked as soon as it is assigned, so a
			// bad type fails before typing runs.
			if (key == 1 && newParameter != null)
			{
				// !!! AttributeType und AttributeName noch nicht gesetzt.
				// OK einmal
				var castAttributeExpression = newParameter as AttributeExpression;
				if (castAttributeExpression == null || castAttributeExpression.ChildExpression != null)
				{
					throw ExpressionParserException.BuildException("CastOpSecondParameterIllegal");
				}
				// The name is matched against type keywords rather than attributes, so it gets the
				// same NoSchemaResolve flag that CheckAndAddAttributeType sets.
				castAttributeExpression.NoSchemaResolve = true;

			}
			// Index 2, the optional format, only has to be some literal here; its string type is
			// checked later in CheckAndAddAttributeType.
			if (key == 2 && newParameter != null)
			{
				// !!! AttributeType und AttributeName noch nicht gesetzt.
				// OK einmal
				var castAttributeExpression = newParameter as LiteralExpression;
				if (castAttributeExpression == null)
				{
					throw ExpressionParserException.BuildException("CastOpThirdParameterNoString");
				}
			}
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// Two or three parameters with a non-null first one are accepted; anything else throws
			// CastOpParameter.
			if (functionOperatorExpression.Parameter.Count < 2 || functionOperatorExpression.Parameter.Count > 3 || functionOperatorExpression.Parameter[0] == null) throw ExpressionParserException.BuildException("CastOpParameter");

			// zweiter Parameter Attribute stellt dar, wohin gecastet werden soll
			var secondExpressionAsAttributeExpression = functionOperatorExpression.Parameter[1] as AttributeExpression;
			if (secondExpressionAsAttributeExpression == null || secondExpressionAsAttributeExpression.ChildExpression != null)
			{
				throw ExpressionParserException.BuildException("CastOpSecondParameterIllegal");
			}
			secondExpressionAsAttributeExpression.NoSchemaResolve = true;

			// The result type comes from the target name, e.g. CAST(x, STRING) types the call as
			// StringType, and it is also kept in _castType for CastType and the format checks
			// below.
			functionOperatorExpression.AttributeType = GetAttributeType(secondExpressionAsAttributeExpression.AttributeName);
			_castType = functionOperatorExpression.AttributeType;
			var firstParameter = functionOperatorExpression.Parameter[0];
			if (firstParameter == null)
			{
				throw ExpressionParserException.BuildException("CastOpFirstParaNull");
			}

			// dritter Parameter gibt das Datumsformat an
			var onlyThirdParameterLiteral = functionOperatorExpression.Parameter[2] as LiteralExpression;
			// Without a literal third parameter, a non-literal third parameter is rejected, and so
			// is a date source, because a date can only be cast with an explicit format.
			if (onlyThirdParameterLiteral == null)
			{
				if (functionOperatorExpression.Parameter[2] != null)
				{
					throw ExpressionParserException.BuildException("CastOpThirdParameterNoString");
				}
				if (firstParameter.AttributeType == AttributeType.DateType)
				{
					throw ExpressionParserException.BuildException("CastOpThirdParaforDateTime");
				}
			}
			else
			{
				// With a format literal, all three must hold: the target is STRING, the source is
				// a date, and the literal is string-typed.
				if (_castType != AttributeType.StringType)
				{
					throw ExpressionParserException.BuildException("CastOpThirdParaOnlyToString");
				}
				if (firstParameter.AttributeType != AttributeType.DateType)
				{
					throw ExpressionParserException.BuildException("CastOpThirdParaOnlyForDateTime");
				}
				if (onlyThirdParameterLiteral.AttributeType != AttributeType.StringType)
				{
					throw ExpressionParserException.BuildException("CastOpThirdParameterNoString");
				}
			}

			// A date source that reaches this point always has a format literal, because the
			// branch above throws otherwise.
			if (firstParameter.AttributeType == AttributeType.DateType)
			{
				string format = onlyThirdParameterLiteral.Value as string;

				// When the value is longer than two characters, its first and last characters are
				// dropped, e.g. 'dd.MM.yyyy' with its surrounding quotes becomes dd.MM.yyyy.
				if (format.Length > 2)
				{
					format = format.Substring(1, format.Length - 2);
				}
				// The first parameter is passed along with the stripped format string.
				_formatInfo = DateFormatInfo.ParseDateTimeFormat(format, firstParameter);
			}

			// Source types that cannot be cast are rejected last, after the target type and the
			// format have already been stored.
			if (firstParameter.AttributeType == AttributeType.Unknown ||
				 firstParameter.AttributeType == AttributeType.VirtualRelationEnd ||
				 firstParameter.AttributeType == AttributeType.Expression ||
				 firstParameter.AttributeType == AttributeType.BoolExpression ||
				 firstParameter.AttributeType == AttributeType.Asterisk ||
				 firstParameter.AttributeType == AttributeType.TextType ||
				 firstParameter.AttributeType == AttributeType.BlobType)
			{
				throw ExpressionParserException.BuildException("CastOpFirstParaWrongType");
			}

		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// Emits CAST( followed by the rendered parameter list and a closing bracket.
			string result = "CAST(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Cast;

		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		/// <summary>
		/// Null unless the source was date-typed; exposed through the IFormatInfo interface.
		/// </summary>
		internal IFormatInfo FormatInfo => _formatInfo;

		private AttributeType _castType;
		private DateFormatInfo _formatInfo;

		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}

	}
}
