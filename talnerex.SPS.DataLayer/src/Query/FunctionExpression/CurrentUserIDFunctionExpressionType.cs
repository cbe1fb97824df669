/*
 * Types the parameterless CURRENTUSERID() call as GuidType and renders it as fixed text.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class CurrentUserIDFunctionExpressionType : FunctionExpressionType
	{
		internal CurrentUserIDFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The type stays Null if the parameter check below throws.
			functionOperatorExpression.AttributeType = AttributeType.Null;

			// Dieser Funktion hat keine Parameter
			if (functionOperatorExpression.Parameter.Count > 0)
			{
				throw ExpressionParserException.BuildException("CurrentUserIdOpParaError");
			}



			// Reached only with zero parameters.
			functionOperatorExpression.AttributeType = AttributeType.GuidType;
		}


		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// The parameter list is not consulted, since the check above allows none.
			return "CURRENTUSERID()";
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.CurrentUserID;


		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
