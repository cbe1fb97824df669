/*
 * Validates a single-argument COUNT aggregate, fixes its result type to IntType and renders
 * COUNT(...). A bare class attribute is accepted without further checks, and any other argument
 * goes through a type test. CountDistinctFunctionExpressionType extends this class and calls this
 * check.
 */
using System;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class CountFunctionExpressionType : FunctionExpressionType
	{
		internal CountFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{


			// Es muss genau einen Parameter geben
			functionOperatorExpression.AttributeType = AttributeType.IntType;

			// Exactly one non-null argument is required; otherwise CountOpParaError is thrown.
			if (functionOperatorExpression.Parameter.Count != 1 || functionOperatorExpression.Parameter[0] == null) throw ExpressionParserException.BuildException("CountOpParaError");
			var expression = functionOperatorExpression.Parameter[0];
			if (expression == null) throw ExpressionParserException.BuildException("CountOpParaError");
			// A class attribute with no child expression returns early and skips the type test
			// below.
			if (expression.OperatorType == OperatorType.Attribute)
			{
				var attributeExpression = expression as AttributeExpression;
				if (attributeExpression != null && attributeExpression.IsClassExpression && attributeExpression.ChildExpression == null)
				{
					return;
				}
			}
			// This throws only when the argument's type is in this list and its IsTimeStamp value
			// differs from NotTimeStamp; either condition alone passes.
			if ((expression.AttributeType == AttributeType.Unknown ||
				 expression.AttributeType == AttributeType.Null ||
				 expression.AttributeType == AttributeType.VirtualRelationEnd ||
				 expression.AttributeType == AttributeType.TextType ||
				 expression.AttributeType == AttributeType.BlobType ||
				 expression.AttributeType == AttributeType.GuidType)
				&& expression.IsTimeStamp != Schema.AttributeTimeStamp.NotTimeStamp)
			{
				throw ExpressionParserException.BuildException("CountOpIllegalType");
			}
		}


		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// The containing expression renders the argument list, which is wrapped in COUNT( ).
			string result = "COUNT(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";

			return result;
		}

		internal override AggregateFunctionType AggregateFunctionType => AggregateFunctionType.Count;


		/// <summary>
		/// Reported as an aggregate rather than a bracket function.
		/// </summary>
		internal override OperatorType OperatorType => OperatorType.AggregateFunction;


		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
