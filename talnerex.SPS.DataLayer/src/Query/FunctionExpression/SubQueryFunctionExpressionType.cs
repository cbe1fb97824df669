/*
 * Defines the SubQuery function, whose containing SubQueryFunctionOperatorExpression holds an
 * alias base and a parameter list. Validation checks the parameter count and disables schema
 * resolution for the alias base. It then requires a scalar value expression in the second
 * parameter and a boolean filter in an optional third. The function takes the value expression's
 * type, and the TOP clause is switched off when that value is an aggregate.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	using System.Collections.Generic;
	
	public class SubQueryFunctionExpressionType : FunctionExpressionType
	{
		internal SubQueryFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}
		
		/// <summary>
		/// Starts as an empty list and can only be replaced from inside the class, so callers add
		/// columns to this same instance.
		/// </summary>
		public List<string> DBTableTableColumns { get; private set; } = new List<string>();

		public string DBTableName { get; set; }
		public string DBTableDatabase { get; set; }

		private string _dbTableDatabaseSchema;
		public string DBTableDatabaseSchema
		{
			get
			{
				return _dbTableDatabaseSchema;
			}
			set
			{
				_dbTableDatabaseSchema = value;
			}
		}

		/// <summary>
		/// benutze die Archive Tabellen
		/// </summary>
		internal bool UseArchive { get; set; }

		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			SubQueryFunctionOperatorExpression.AttributeType = AttributeType.Null;
			// Two or three parameters are expected. More than three passes only when the fourth is
			// an OrderByExpression; for example, five parameters with an OrderByExpression fourth
			// pass, while a single parameter always throws.
			if (SubQueryFunctionOperatorExpression.Parameter.Count > 3 || SubQueryFunctionOperatorExpression.Parameter.Count < 2)
			{
			    var orderByExpression = SubQueryFunctionOperatorExpression.Parameter.Count > 3 ? SubQueryFunctionOperatorExpression.Parameter[3] as OrderByExpression : null;
			    if (orderByExpression == null)
			    {
				    throw ExpressionParserException.BuildException("SubQueryOpTwoOrThreePara");
			    }
			}
			
			
			// Schema resolution is switched off for the alias base, as for the T operator
			// argument, because the alias name cannot be resolved against the schema.
			SubQueryFunctionOperatorExpression.AliasBaseParameter.NoSchemaResolve = true;
			BaseExpression expression = SubQueryFunctionOperatorExpression.Parameter[1];
			if (expression == null)
				throw ExpressionParserException.BuildException("SubQueryOpSecondParaWrongformat");

			// The value expression has to produce a scalar. Boolean, virtual-relation-end, unknown
			// and asterisk types are refused.
			if (expression.AttributeType == AttributeType.BoolExpression ||
			    expression.AttributeType == AttributeType.VirtualRelationEnd ||
			    expression.AttributeType == AttributeType.Unknown ||
			    expression.AttributeType == AttributeType.Asterisk)
			{
				throw ExpressionParserException.BuildException("SubQueryOpThirdParaIllegalType");
			}
						
			// An aggregate value expression is marked so that no internal TOP clause is used.
			if (expression.OperatorType == OperatorType.AggregateFunction)
			{
				SubQueryFunctionOperatorExpression.InternalUseTopClause = false;
			}
			
			BaseExpression secondParam = null;
			// The filter is read only with exactly three parameters; with four or more it is not
			// checked.
			if (SubQueryFunctionOperatorExpression.Parameter.Count == 3)
				secondParam = SubQueryFunctionOperatorExpression.Parameter[2];
			if (secondParam != null && secondParam.AttributeType != AttributeType.BoolExpression)
				throw ExpressionParserException.BuildException("SubQueryOpThirdParaNobool");

			// The subquery takes the value expression's type; for example, an int value makes the
			// whole function int.
			SubQueryFunctionOperatorExpression.AttributeType = expression.AttributeType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			// Renders the alias base as class AS alias, then the value expression, then the filter
			// only when there are exactly three parameters and the third is non-null.
			var subQueryFunctionOperatorExpression = functionOperatorExpression as SubQueryFunctionOperatorExpression;
			string result = "SubQuery(";
			result = result + subQueryFunctionOperatorExpression.AliasBaseClassName + " AS " + subQueryFunctionOperatorExpression.AliasBaseName + ", ";
			result = result + subQueryFunctionOperatorExpression.Parameter[1].CalculatedQuery + ", ";
			if (subQueryFunctionOperatorExpression.Parameter.Count == 3 && subQueryFunctionOperatorExpression.Parameter[2] != null)
			{
				result += subQueryFunctionOperatorExpression.Parameter[2].CalculatedQuery;
			}
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.SubQuery;
			}
		}

		internal override OperatorType OperatorType
		{
			get
			{
				return OperatorType.SubQueryFunktion;
			}
		}

		private SubQueryFunctionOperatorExpression SubQueryFunctionOperatorExpression
		{
			get
			{
				return ContainingFunctionExpression as SubQueryFunctionOperatorExpression;
			}
		}

		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}
	}
}
