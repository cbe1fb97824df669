/*
 * Defines the SubFilter macro function. Validation and rendering both read the containing
 * expression cast to SubFilterFunctionOperatorExpression, not the operator passed in. The first
 * argument must be an explicit Guid parameter literal, and an optional second argument must be a
 * boolean expression. The function is then typed as a boolean expression and rendered as
 * SubFilter(first) or SubFilter(first, second).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{

	/// <summary>
	/// problems with translation of the following filter:
	/// taddress.class.oe_organisationseinheiten>{SR.Arbeitsplatz->taddress.organisationseinheiten>oe_organisationseinheiten.id}
	/// 
	/// since his function is working on the related class (filter function in FilterHelper)
	/// the following function is no longer working:
	/// OE_Organisationseinheiten.Class&::&ID>{SR.Arbeitsplatz->TAddress.organisationseinheiten>OE_Organisationseinheiten.ID}
	/// </summary>
	internal class SubFilterFunctionExpressionType : FunctionExpressionType
	{
		public SubFilterFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override OperatorType OperatorType
		{
			get
			{
				return OperatorType.MacroFunction;
			}
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The type is reset to Null first, so a failed check leaves the expression untyped.
			SubFilterFunctionOperatorExpression.AttributeType = AttributeType.Null;
			if (!(SubFilterFunctionOperatorExpression.Parameter.Count == 1 || SubFilterFunctionOperatorExpression.Parameter.Count == 2))
			{
				throw ExpressionParserException.BuildException("SubFilterFunctionOpNotTwoPara");
			}
			BaseExpression firstArgument = SubFilterFunctionOperatorExpression.Parameter[0];
			// The cast yields null for any non-literal, which the same check refuses along with
			// literals that are not explicit parameters or not Guid-typed.
			LiteralExpression literal = firstArgument as LiteralExpression;

			if (literal == null || literal.ExplicitParameter == false || firstArgument.AttributeType != AttributeType.GuidType)
			{
				throw ExpressionParserException.BuildException("SubFilterFunctionOpFirstArgNoParameter");
			}

			if (SubFilterFunctionOperatorExpression.Parameter.Count == 2)
			{
				BaseExpression secondParam = SubFilterFunctionOperatorExpression.Parameter[1];
				// With two arguments, the second must be a non-null boolean expression.
				if (secondParam == null || secondParam.AttributeType != AttributeType.BoolExpression)
				{
					throw ExpressionParserException.BuildException("SubFilterFunctionOpSecondArgNoBool");
				}
			}

			SubFilterFunctionOperatorExpression.AttributeType = AttributeType.BoolExpression;
		}

		private SubFilterFunctionOperatorExpression SubFilterFunctionOperatorExpression
		{
			get
			{
				return ContainingFunctionExpression as SubFilterFunctionOperatorExpression;
			}
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// Rendering checks for a missing SubFilter container and returns a placeholder text in
			// that case.
			var subFiterOperatorExpression = SubFilterFunctionOperatorExpression;
			if (subFiterOperatorExpression == null)
			{
				return "unknown error";
			}
			
			string result = "SubFilter(";
			result = result + subFiterOperatorExpression.Parameter[0].CalculatedQuery;
			// Parameter[1] is optional and is rendered only in the two-argument form.
			if (subFiterOperatorExpression.Parameter.Count == 2)
			{
				result += ", " + subFiterOperatorExpression.Parameter[1].CalculatedQuery;
			}
			result += ")";
			return result;

		}

	}
}
