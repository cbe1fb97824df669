/*
 * Defines the SQL string functions (PATINDEX, LEFT, LEN, LTRIM, REPLACE, RIGHT, RTRIM, SUBSTRING)
 * and the TYPECONTEXT table-alias function for the expression parser. For each function,
 * CheckAndAddAttributeType checks the parsed parameter list and sets the expression's result type,
 * and CalculatedQuery rebuilds the query text from the parameters. The table-alias base class also
 * holds join state (source and target classes, child expression, join type and name). The
 * TYPECONTEXT subclass uses that state to build, on demand, an attribute expression that stands in
 * for the function call; visitors walk into that expression too.
 */
using System;

namespace talnerex.SPS.DataLayer.Query
{
	#region PatIndex FunctionExpressionType
	public class PatIndexFunctionExpressionType : FunctionExpressionType
	{
		internal PatIndexFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Sets the result type to Null before checking, so a failed check leaves Null rather than
		/// a usable type. The first parameter passes if it is a literal of any attribute type, or
		/// if it is a string or text expression. The second parameter must be StringType. IntType
		/// is set only when every check passes.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			functionOperatorExpression.AttributeType = AttributeType.Null;
			// Count is checked first, so the indexers on Parameter[0] and Parameter[1] below can
			// only run when exactly two parameters exist.
			if (functionOperatorExpression.Parameter.Count != 2 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].OperatorType != OperatorType.Literal &&
				functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("PatIndexParaError");
			if (functionOperatorExpression.Parameter[1] == null ||
				functionOperatorExpression.Parameter[1].AttributeType != AttributeType.StringType)
				throw ExpressionParserException.BuildException("PatIndexParaError");

			functionOperatorExpression.AttributeType = AttributeType.IntType;
		}

		/// <summary>
		/// Wraps the parameter list text in the function call; a parameter list X gives
		/// "PATINDEX(X)". The same pattern is used by every plain string function below.
		/// </summary>
		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "PATINDEX(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.PatIndex;}
		}

		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}
		
		/// <summary>
		/// Passing the concrete type lets overload resolution pick the Visit overload for this
		/// function.
		/// </summary>
		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region Left FunctionExpressionType
	public class LeftFunctionExpressionType : FunctionExpressionType
	{
		internal LeftFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Unlike PATINDEX, the StringType result is set before validation, so it stays set even
		/// when an exception is thrown. The call needs exactly two parameters: a string or text
		/// source, then an IntType count.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			functionOperatorExpression.AttributeType = AttributeType.StringType;
			if (functionOperatorExpression.Parameter.Count != 2 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("LeftOpParaError");
			// Count is already known to be two here, so Parameter[1] is in range.
			if (functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[1].AttributeType != AttributeType.IntType)
				throw ExpressionParserException.BuildException("LeftOpParaError");
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "LEFT(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.Left;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}
		
		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region Len FunctionExpressionType
	public class LenFunctionExpressionType : FunctionExpressionType
	{
		internal LenFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Sets IntType up front, then requires exactly one string or text parameter; any other
		/// count, a null entry or another type throws LenOpParaError.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			functionOperatorExpression.AttributeType = AttributeType.IntType;
			if (functionOperatorExpression.Parameter.Count != 1 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("LenOpParaError");
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "LEN(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.Len;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}

		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region LTrim FunctionExpressionType
	public class LTrimFunctionExpressionType : FunctionExpressionType
	{
		internal LTrimFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Requires exactly one string or text parameter; StringType is set before the check and
		/// remains even if the check throws.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			functionOperatorExpression.AttributeType = AttributeType.StringType;
			if (functionOperatorExpression.Parameter.Count != 1 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("LTrimOpParaError");
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "LTRIM(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.LTrim;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}

		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region Replace FunctionExpressionType
	public class ReplaceFunctionExpressionType : FunctionExpressionType
	{
		internal ReplaceFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// All three parameters (source, search and replacement) must be non-null and of string or
		/// text type. The short-circuit order means each index is read only after Count == 3 holds.
		/// The result type is written only on success, so a failure leaves the previous value
		/// unchanged.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			if (functionOperatorExpression.Parameter.Count != 3 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType) ||
				functionOperatorExpression.Parameter[1] == null ||
				(functionOperatorExpression.Parameter[1].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[1].AttributeType != AttributeType.TextType) ||
				functionOperatorExpression.Parameter[2] == null ||
				(functionOperatorExpression.Parameter[2].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[2].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("ReplaceOpParaError");
			functionOperatorExpression.AttributeType = AttributeType.StringType;
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "REPLACE(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.Replace;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}

		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region Right FunctionExpressionType
	public class RightFunctionExpressionType : FunctionExpressionType
	{
		internal RightFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Same rules as LEFT: two parameters, a string or text source and an IntType length, with
		/// StringType preset before validation.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			functionOperatorExpression.AttributeType = AttributeType.StringType;
			if (functionOperatorExpression.Parameter.Count != 2 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("RightOpParaError");
			if (functionOperatorExpression.Parameter[1] == null || functionOperatorExpression.Parameter[1].AttributeType != AttributeType.IntType)
				throw ExpressionParserException.BuildException("RightOpParaError");
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "RIGHT(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.Right;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}

		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region RTrim FunctionExpressionType
	public class RTrimFunctionExpressionType : FunctionExpressionType
	{
		internal RTrimFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Same single-parameter string or text rule as LTRIM, under its own error key.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			functionOperatorExpression.AttributeType = AttributeType.StringType;
			if (functionOperatorExpression.Parameter.Count != 1 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("RTrimOpParaError");
		}

		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "RTRIM(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.RTrim;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}

		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region SubString FunctionExpressionType
	public class SubStringFunctionExpressionType : FunctionExpressionType
	{
		internal SubStringFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Null is set first and StringType only at the end, so the expression gets a string type
		/// only when there are three parameters: a string or text source and two IntType arguments.
		/// </summary>
		internal override void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{			
			functionOperatorExpression.AttributeType = AttributeType.Null;
			if (functionOperatorExpression.Parameter.Count != 3 || 
				functionOperatorExpression.Parameter[0] == null ||
				(functionOperatorExpression.Parameter[0].AttributeType != AttributeType.StringType &&
				 functionOperatorExpression.Parameter[0].AttributeType != AttributeType.TextType))
				throw ExpressionParserException.BuildException("SubstringOpParaError");
			// Parameter[1] and Parameter[2] are read only after the count check above has
			// confirmed there are three entries.
			if (functionOperatorExpression.Parameter[1] == null || 
				functionOperatorExpression.Parameter[1].AttributeType != AttributeType.IntType ||
				functionOperatorExpression.Parameter[2] == null || 
				functionOperatorExpression.Parameter[2].AttributeType != AttributeType.IntType)
				throw ExpressionParserException.BuildException("SubstringOpParaError");
			functionOperatorExpression.AttributeType = AttributeType.StringType;
		}
		
		internal override string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			string result = "SUBSTRING(";
			result += functionOperatorExpression.CalculatedQueryParameterList();
			result += ")";
			return result;
		}
		
		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.SubString;}
		}
		
		internal override OperatorType OperatorType
		{
			get{return OperatorType.BracketFunktion;}
		}
		
		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
	#endregion

	#region TableAliasFunctionExpressionType base class
	/// <summary>
	/// Base for functions that introduce a table alias and may carry a bracketed child expression
	/// joined in. Subclasses supply the function name, any parsing after the call, and the
	/// substitute expression exposed through InsteadOfExpression.
	/// </summary>
	public abstract class TableAliasFunctionExpressionType : FunctionExpressionType
	{
		/// <summary>
		/// Source and target classes of the alias; a subclass can use them to build its substitute
		/// expression.
		/// </summary>
		private Schema.Internal.ObjectClass _fromClass;
		private Schema.Internal.ObjectClass _toClass;
		private BaseExpression _childExpression;
		private JoinType _joinType;
		private string _joinName;

		/// <summary>
		/// Called after the function's own parameters are parsed. It returns the expression to use
		/// and the position where parsing continues.
		/// </summary>
		internal abstract BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition);
		
		internal abstract string FunctionName{get;}

		internal TableAliasFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
		}

		/// <summary>
		/// Clears all alias and join state before the base reset, so a reused instance keeps
		/// nothing from an earlier parse.
		/// </summary>
		internal override void Reset(BaseExpression containingFunctionExpression)
		{
			_fromClass = null;
			_toClass = null;
			_childExpression = null;
			_joinType = default(JoinType);
			_joinName = null;
			base.Reset (containingFunctionExpression);
		}

		/// <summary>
		/// Null when there is no substitute expression or when it cannot carry child expressions.
		/// </summary>
		private BaseExpressionWithChilds InsteadOfAttribute
		{
			get{return InsteadOfExpression as BaseExpressionWithChilds;}
		}

		/// <summary>
		/// Accepts zero parameters or exactly one plain AttributeExpression with no child
		/// expression and an empty data-set column name. More than one parameter, or any other
		/// kind, throws TOpParaError.
		/// </summary>
		internal virtual void CheckAndAddAttributeType(TableAliasOperatorExpression functionOperatorExpression)
		{
			functionOperatorExpression.AttributeType = AttributeType.Null;
			if (functionOperatorExpression.Parameter.Count > 1)
				throw ExpressionParserException.BuildException("TOpParaError");
			else if (functionOperatorExpression.Parameter.Count == 1)
			{
				AttributeExpression ae = functionOperatorExpression.Parameter[0] as AttributeExpression;
				if (ae == null || ae.ChildExpression != null || ae.DataSetColumnName.Length != 0)
					throw ExpressionParserException.BuildException("TOpParaError");
				// Marks the single alias argument so it is not resolved against the schema.
				ae.NoSchemaResolve = true;
			}
			// The call takes the substitute's type only when that substitute has a child
			// expression; otherwise it stays Null.
			if (InsteadOfAttribute != null && InsteadOfAttribute.ChildExpression != null)
				functionOperatorExpression.AttributeType = InsteadOfAttribute.AttributeType;
		}

		/// <summary>
		/// Copies the sub-query alias table (only when the containing expression has one), the join
		/// type and the join name onto the substitute. InsteadOfAttribute is dereferenced without a
		/// null check, so the substitute must already exist and carry children when this runs.
		/// </summary>
		internal void SetContextOfInsteadOfExpression()
		{
			if (ContainingFunctionExpression.SubQueryAliasTable != null)
				InsteadOfExpression.SubQueryAliasTable = ContainingFunctionExpression.SubQueryAliasTable;
			InsteadOfAttribute.JoinType = this.JoinType;
			InsteadOfAttribute.JoinName = JoinName;
		}

		/// <summary>
		/// Builds "NAME(params)" and, when there is a child expression, appends it in brackets.
		/// LeftJoin uses the "&lt;[" prefix, RightJoin "&gt;[", and all other join types plain "[".
		/// A non-null JoinName is written in braces right after the opening bracket. For example,
		/// with TYPECONTEXT, params P, LeftJoin, join name j and child C, the result is
		/// "TYPECONTEXT(P)&lt;[{j}C]".
		/// </summary>
		internal string CalculatedQuery(TableAliasOperatorExpression functionOperatorExpression)
		{
			string result = FunctionName + "(";
			result +=functionOperatorExpression.CalculatedQueryParameterList();
			result +=")";
			if (ChildExpression != null)
			{
				switch (JoinType)
				{
					case JoinType.Undefined:
					case JoinType.InnerJoin:
						if (JoinName != null)
							result += "[{" + JoinName + "}" + ChildExpression.CalculatedQuery + "]";
						else result += "[" + ChildExpression.CalculatedQuery + "]";
						break;
					case JoinType.LeftJoin:
						if (JoinName != null)
							result += "<[{" + JoinName + "}" + ChildExpression.CalculatedQuery + "]";
						else result += "<[" + ChildExpression.CalculatedQuery + "]";
						break;
					case JoinType.RightJoin:
						if (JoinName != null)
							result += ">[{" + JoinName + "}" + ChildExpression.CalculatedQuery + "]";
						else result += ">[" + ChildExpression.CalculatedQuery + "]";
						break;
					// Any join type not listed above is written the same way as an inner join.
					default:
						if (JoinName != null)
							result += "[{" + JoinName + "}" + ChildExpression.CalculatedQuery + "]";
						else result += "[" + ChildExpression.CalculatedQuery + "]";
						break;
				}
			}
			return result;
		}

		internal override OperatorType OperatorType
		{
			get{return OperatorType.TableAliasFunction;}
		}

		public BaseExpression ChildExpression
		{
			get{return _childExpression;}
			set{_childExpression = value;}
		}

		public JoinType JoinType
		{
			get{return _joinType;}
			set{_joinType = value;}
		}

		public string JoinName
		{
			get{return _joinName;}
			set{_joinName = value;}
		}

		internal Schema.Internal.ObjectClass FromClass
		{
			get{return _fromClass;}
			set{_fromClass = value;}
		}

		internal Schema.Internal.ObjectClass ToClass
		{
			get {return _toClass;}
			set {_toClass = value;}
		}

		/// <summary>
		/// The cast makes the visitor use its general FunctionExpressionType overload. Afterwards
		/// the substitute expression, if there is one, is visited with the base visitor. Reading
		/// InsteadOfExpression may build that substitute, and building it can throw.
		/// </summary>
		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit((FunctionExpressionType)this);
			if (InsteadOfExpression != null && visitor.BaseVisitor != null)
				InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
		}
	}
	#endregion
	#region TypeClassOperator FunctionExpressionType
	/// <summary>
	/// Implements TYPECONTEXT. It stands in for an attribute expression that links the
	/// Expression-ObjectID column of FromClass to the ID attribute of ToClass.
	/// </summary>
	public class TypeClassOperatorFunctionExpressionType : TableAliasFunctionExpressionType
	{
		/// <summary>
		/// Cache for the substitute built lazily in InsteadOfExpression; it is cleared by Reset.
		/// </summary>
		private AttributeExpression _insteadOfExpression;

		internal TypeClassOperatorFunctionExpressionType(BaseExpression containingFunctionExpression) : base(containingFunctionExpression)
		{
			_insteadOfExpression = null;
		}

		internal override void Reset(BaseExpression containingFunctionExpression)
		{
			_insteadOfExpression = null;
			base.Reset (containingFunctionExpression);
		}

		internal override string FunctionName
		{
			get{return "TYPECONTEXT";}
		}

		/// <summary>
		/// Reads no further input: it returns the expression unchanged and continues parsing at the
		/// same position.
		/// </summary>
		internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition)
		{
			outParsePosition = parsePosition;
			return expression;
		}
		/// <summary>
		/// MemberwiseClone copies references, so the cached substitute and the child expression are
		/// cloned explicitly. Otherwise the copy would share them with the original. The clone is
		/// then attached to the new containing expression.
		/// </summary>
		internal override FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
		{
			TypeClassOperatorFunctionExpressionType clone = MemberwiseClone() as TypeClassOperatorFunctionExpressionType;
			if (_insteadOfExpression != null) clone._insteadOfExpression = _insteadOfExpression.Clone() as AttributeExpression;
			if (ChildExpression != null) clone.ChildExpression = ChildExpression.Clone();
			clone.ContainingFunctionExpression = containingFunctionExpression;
			return clone;
		}
		internal override BracketFunctionType BracketFunctionType
		{
			get{return BracketFunctionType.TypeClassOperator;}
		}

		internal override BaseExpression InsteadOfExpression
		{
			// Returns null until both FromClass and ToClass are set. After the first build, the
			// cached expression is returned unchanged, so later changes to the classes, the child
			// or the join settings take effect only after Reset.
			get
			{
				if (FromClass == null || ToClass == null) return null;
				if (_insteadOfExpression == null)
				{
					// The field is assigned before SetContextOfInsteadOfExpression runs. That call
					// reads InsteadOfExpression again, which then returns this object instead of
					// recursing.
					_insteadOfExpression = new AttributeExpression("Expression-ObjectID");
					// A class with no Expression-ObjectID column gets one of two errors:
					// TOpClassInNoType if no type table uses the class, otherwise
					// TOpNoExpressioncolumn.
					if (!FromClass.AttributeTable.Contains("Expression-ObjectID"))
					{
						if (FromClass.UsedInTypeTable.Count == 0) 
							throw ExpressionParserException.BuildException("TOpClassInNoType", FromClass.Name);
						else throw ExpressionParserException.BuildException("TOpNoExpressioncolumn", FromClass.Name);
					}
					_insteadOfExpression.ObjectAttribute = FromClass.AttributeTable["Expression-ObjectID"];
					_insteadOfExpression.BaseObjectClassInternal = FromClass;
					_insteadOfExpression.ObjectIDRelatedAttribute = ToClass.AttributeTable["ID"];
					SetContextOfInsteadOfExpression();
					// The child is attached after the join context is copied, and the parent is
					// taken from the containing function expression so the substitute sits at the
					// same place in the tree.
					_insteadOfExpression.ChildExpression = ChildExpression;
					_insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
				}
				return _insteadOfExpression;
			}
		}
	
		/// <summary>
		/// Calls the visitor with the concrete type rather than the base cast. It repeats the
		/// substitute visit itself instead of calling the base method, so the visitor and the
		/// substitute each get one visit.
		/// </summary>
		public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
		{
			visitor.Visit(this);
			if (InsteadOfExpression != null && visitor.BaseVisitor != null)
				InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
		}	
	}
	#endregion
}
