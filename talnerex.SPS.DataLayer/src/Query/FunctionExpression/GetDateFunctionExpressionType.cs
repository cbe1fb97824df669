/*
 * Types the parameterless GETDATE() call as DateType and renders it as fixed text.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class GetDateFunctionExpressionType : FunctionExpressionType
	{
		internal GetDateFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			// The type stays Null if the parameter check below throws.
			functionOperatorExpression.AttributeType = AttributeType.Null;


			// Diese Funktion kann keine Parameter haben
			if (functionOperatorExpression.Parameter.Count != 0)
			{
				throw ExpressionParserException.BuildException("GetDateOpParaError");
			}



			// Reached only with an empty parameter list, e.g. GETDATE() but not GETDATE(x).
			functionOperatorExpression.AttributeType = AttributeType.DateType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// Parameters are never rendered, since the check above allows none.
			return "GETDATE()";
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.GetDate;


		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
