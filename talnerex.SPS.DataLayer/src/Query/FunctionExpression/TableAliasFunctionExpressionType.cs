/*
 * Base class for table-alias functions such as RECURSIVE, which name a class by alias and may
 * carry a child expression joined to it. It stores the from and to classes, the child expression,
 * and the join type and name. Subclasses supply the function name, the post-parse step and an
 * optional replacement expression. Validation accepts at most one bare attribute argument and
 * takes the replacement's type when that replacement has a child. Rendering appends the child in
 * brackets with a join marker, and visiting also visits the replacement.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public abstract class TableAliasFunctionExpressionType : FunctionExpressionType
	{
		#region private member

		private talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition _fromClass;
		private talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition _toClass;
		private BaseExpression _childExpression;

		private JoinType _joinType;
		private string _joinName;
		#endregion

		internal TableAliasFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
		}

		internal override void Reset(BaseExpression containingFunctionExpression)
		{
			_fromClass = null;
			_toClass = null;
			_toClass = null;
			_joinName = null;
			base.Reset (containingFunctionExpression);
		}

		/// <summary>
		/// Null when there is no replacement or when the replacement is not a
		/// BaseExpressionWithChilds.
		/// </summary>
		private BaseExpressionWithChilds InsteadOfAttribute
		{
			get
			{
				return InsteadOfExpression as BaseExpressionWithChilds;
			}
		}
		#region abstract member

		internal abstract BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition);
		#endregion
		#region virtual member

		internal virtual void CheckAndAddAttributeType(TableAliasOperatorExpression functionOperatorExpression)
		{
			functionOperatorExpression.AttributeType = AttributeType.Null ;
			if (functionOperatorExpression.Parameter.Count > 1)
			{
				throw ExpressionParserException.BuildException("TOpParaError");
			}
			
			// Da die Aliasnamen im Ausdruck nicht aufgelöst werden können, wird hier
			// die SchemaAuflösung für den Ausdruck deaktiviert.
			if (functionOperatorExpression.Parameter.Count == 1)
			{
				var argument = functionOperatorExpression.Parameter[0] as AttributeExpression;
				// The single argument must be a plain attribute with no child expression and an
				// empty data set column name; anything else throws TOpParaError.
				if (argument == null || argument.ChildExpression != null || argument.DataSetColumnName.Length != 0)
				{
					throw ExpressionParserException.BuildException("TOpParaError");
				}
				argument.NoSchemaResolve = true;
			}
			
			if (InsteadOfAttribute != null && InsteadOfAttribute.ChildExpression != null)
			{
				functionOperatorExpression.AttributeType = InsteadOfAttribute.AttributeType;
			}
		}

		/// <summary>
		/// Copies the sub-query alias table, when present, and the join settings onto the
		/// replacement. It dereferences InsteadOfAttribute, so it needs a replacement of that kind
		/// to exist already, as RECURSIVE ensures by calling it right after building one.
		/// </summary>
		internal void SetContextOfInsteadOfExpression()
		{
			if (ContainingFunctionExpression.SubQueryAliasTable != null)
			{
				InsteadOfExpression.SubQueryAliasTable = ContainingFunctionExpression.SubQueryAliasTable;
			}
			InsteadOfAttribute.JoinType = JoinType;
			InsteadOfAttribute.JoinName = JoinName;
		}

		internal string CalculatedQuery(TableAliasOperatorExpression functionOperatorExpression)
		{
			string result = FunctionName + "(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			// With a child, the join type picks the marker: inner or undefined give
			// name(args)[child], left gives <[, and right gives >[. A join name is inserted in
			// braces; for example, with x as the rendered argument list, RECURSIVE(x)<[{j}y].
			// Other join types fall back to the plain bracket.
			if (ChildExpression != null)
			{
				switch (this.JoinType)
				{
					case JoinType.InnerJoin:
					case JoinType.Undefined:
						if (this.JoinName != null)
							return string.Format("{0}[{{{1}}}{2}]", result, this.JoinName, ChildExpression.CalculatedQuery);
						return string.Format("{0}[{1}]", result, ChildExpression.CalculatedQuery);

					case JoinType.LeftJoin:
						if (this.JoinName != null)
							return string.Format("{0}<[{{{1}}}{2}]", result, this.JoinName, ChildExpression.CalculatedQuery);
						return string.Format("{0}<[{1}]", result, ChildExpression.CalculatedQuery);
					case JoinType.RightJoin:
						if (this.JoinName != null)
							return string.Format("{0}>[{{{1}}}{2}]", result, this.JoinName, ChildExpression.CalculatedQuery);
						return string.Format("{0}>[{1}]", result, ChildExpression.CalculatedQuery);
						
				}	
				if (this.JoinName != null)
					return string.Format("{0}[{{{1}}}{2}]", result, this.JoinName, ChildExpression.CalculatedQuery);
				return string.Format("{0}[{1}]", result, ChildExpression.CalculatedQuery);
			}
			return result;
		}
		#endregion

		#region properties
		internal abstract string FunctionName
		{
			get;
		}

		internal override OperatorType OperatorType
		{
			get
			{
				return OperatorType.TableAliasFunction;
			}
		}

		public BaseExpression ChildExpression
		{
			get
			{
				return _childExpression;
			}
			set
			{
				_childExpression = value;
			}
		}

		public JoinType JoinType
		{
			get
			{
				return _joinType;
			}
			set
			{
				_joinType = value;
			}
		}

		public string JoinName
		{
			get
			{
				return _joinName;
			}
			set
			{
				_joinName = value;
			}
		}

		internal talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition FromClass
		{
			get
			{
				return _fromClass;
			}
			set
			{
				_fromClass = value;
			}
		}

		internal talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition ToClass
		{
			get
			{
				return _toClass;
			}
			set
			{
				_toClass = value;
			}
		}

		#endregion


		#region AcceptVisitor 
		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			// The function is visited first, then its replacement with the base visitor when one
			// exists; reading InsteadOfExpression here may itself trigger building the
			// replacement.
			visitor.Visit(this);
			
			if (InsteadOfExpression != null && visitor.BaseVisitor != null)
				InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
		}
		#endregion
	}
}
