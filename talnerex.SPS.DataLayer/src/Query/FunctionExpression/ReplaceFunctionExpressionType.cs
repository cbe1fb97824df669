/*
 * Defines the REPLACE function. Validation requires three string or text arguments and then types
 * the operator as a string. Rendering wraps the rendered parameter list in REPLACE(...).
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class ReplaceFunctionExpressionType : FunctionExpressionType
	{
		internal ReplaceFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}


		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// All three arguments must be non-null and typed string or text. Unlike the
			// single-argument string functions here, an argument typed Null is refused and throws
			// ReplaceOpParaError.
			if (functionOperatorExpression.Parameter.Count != 3 || functionOperatorExpression.Parameter[0] == null ||
			     (functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType) ||
			    functionOperatorExpression.Parameter[1] == null ||
			    (functionOperatorExpression.Parameter[1].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[1].AttributeType != AttributeType.TextType) ||
			    functionOperatorExpression.Parameter[2] == null || (functionOperatorExpression.Parameter[2].AttributeType != AttributeType.StringType && functionOperatorExpression.Parameter[2].AttributeType != AttributeType.TextType))
			{
				throw ExpressionParserException.BuildException("ReplaceOpParaError");
			}
			
			// The string result type is assigned only after every argument has passed, so a failed
			// check leaves the operator's earlier type untouched.
			functionOperatorExpression.AttributeType = AttributeType.StringType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "REPLACE(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}

		/// <summary>
		/// Identifies this type as the Replace bracket function to code that dispatches on
		/// BracketFunctionType.
		/// </summary>
		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.Replace;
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
