/*
 * Validates a COALESCE call, derives a single result type from all its arguments and renders
 * COALESCE(...) SQL. The type is folded from left to right through CastMatrix.CompatibilityMatrix,
 * starting from the first argument's type, and Null acts as a placeholder that takes on the next
 * argument's type.
 */
using System;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class CoalesceFunctionExpressionType : FunctionExpressionType
	{
		internal CoalesceFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{

			// Starts as Null, so the expression keeps that type if validation throws below.
			functionOperatorExpression.AttributeType = AttributeType.Null;

			// Es muss mindestens einer sein
			if (functionOperatorExpression.Parameter.Count < 1 || functionOperatorExpression.Parameter[0] == null) throw ExpressionParserException.BuildException("CoalesceOpParaError");
			// This is the running type of the fold; it starts at the first argument, which the
			// loop then compares with itself.
			var paraType = functionOperatorExpression.Parameter[0].AttributeType;

			foreach (var para in functionOperatorExpression.Parameter)
			{
				// Es sind nur sinnvolle Ausdrücke erlaubt
				switch (para.AttributeType)
				{
					case AttributeType.Unknown:
					case AttributeType.VirtualRelationEnd:
					case AttributeType.Expression:
					case AttributeType.BoolExpression:
					case AttributeType.Asterisk:
					case AttributeType.GuidTypeList:
					case AttributeType.IntTypeList:
					case AttributeType.DateTypeList:
					case AttributeType.StringTypeList:
						throw ExpressionParserException.BuildException("CoalesceOpIllegalType");
				}

				// gibt es eine Konvertierung
				var nextType = CastMatrix.CompatibilityMatrix[(int)paraType, (int)para.AttributeType];
				// An Unknown entry means the pair has no common type, and this throws unless both
				// sides are Null.
				if (nextType == AttributeType.Unknown)
					// nein !! Sonderfall: null kann immer konvertiert werden.
					// Sonst war es der zweite Fall
					if (paraType != AttributeType.Null || para.AttributeType != AttributeType.Null)
					{
						throw ExpressionParserException.BuildException("CoalesceOpParaDifferentType");
					}

				// While the running type is still Null, the argument's own type is taken over,
				// e.g. COALESCE(NULL, x) with an int x ends as IntType when that pair passes the
				// check above.
				if (paraType == AttributeType.Null)
				{
					paraType = para.AttributeType;
					continue;
				}
				// Otherwise the matrix result becomes the new running type.
				paraType = nextType;
			}

			// Reached only when every argument passed; holds the folded type.
			functionOperatorExpression.AttributeType = paraType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "COALESCE(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Coalesce;

		internal override OperatorType OperatorType => OperatorType.BracketFunktion;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
