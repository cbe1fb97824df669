/*
 * Base class for the per-function behaviour of a function operator expression, plus factory
 * methods that pick the subclass for a parsed function kind. Each instance keeps the containing
 * expression it was constructed with. Subclasses receive the FunctionOperatorExpression they serve
 * as an argument in OnParameterSet, CheckAndAddAttributeType and CalculatedQuery. The virtual
 * defaults here either do nothing or defer back to that expression, so a subclass overrides only
 * what its function needs. AcceptVisitor gives visitors double dispatch, and Clone and Reset
 * rebind an instance to a new containing expression.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class FunctionExpressionType
	{
		/// <summary>
		/// Maps a bracket function kind to a new subclass instance; NoBracketFunctionType and any
		/// unlisted value throw FunctionOpUnknownBraketType.
		/// </summary>
		internal static FunctionExpressionType GetBracketFunctionExpressionType(BracketFunctionType bracketFunctionType, BaseExpression containingFunctionExpression)
		{
			switch (bracketFunctionType)
			{
				case BracketFunctionType.Coalesce: return new CoalesceFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.GetDate: return new GetDateFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.NewID: return new NewIDFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Reverse: return new ReverseFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.IsNull: return new IsNullFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.IsUsedInType: return new IsUsedInTypeFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.CurrentUserID: return new CurrentUserIDFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.InteractiveUserID: return new InteractiveUserIDFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.SubQuery: return new SubQueryFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Exists: return new ExistsFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.PatIndex: return new PatIndexFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Left: return new LeftFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Len: return new LenFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.LTrim: return new LTrimFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Replace: return new ReplaceFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Right: return new RightFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.RTrim: return new RTrimFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.SubString: return new SubStringFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.DateAdd: return new DateAddFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.DateDiff: return new DateDiffFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.DatePart: return new DatePartFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Cast: return new CastFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.TOperator: return new TOperatorFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Join: return new JoinOperatorFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.TypeClassOperator: return new TypeClassOperatorFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Recursive: return new RecursiveOperatorFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.Abs: return new AbsFunctionExpressionType(containingFunctionExpression);

				case BracketFunctionType.IfDef: return new IfDefFunctionExpressionType(containingFunctionExpression);
				case BracketFunctionType.SubFilter: return new SubFilterFunctionExpressionType(containingFunctionExpression);
				default: throw ExpressionParserException.BuildException("FunctionOpUnknownBraketType");
			}
		}

		/// <summary>
		/// Only In and NotIn are mapped; any other value throws InFunctionOpUnknownType.
		/// </summary>
		internal static FunctionExpressionType GetInFunctionExpressionType(InFunctionType inFunctionType, BaseExpression containingFunctionExpression)
		{
			switch (inFunctionType)
			{
				case InFunctionType.In: return new InFunctionExpressionType(containingFunctionExpression);
				case InFunctionType.NotIn: return new NotInFunctionExpressionType(containingFunctionExpression);
				default: throw ExpressionParserException.BuildException("InFunctionOpUnknownType");
			}
		}

		/// <summary>
		/// Each aggregate kind, CountDistinct included, gets its own class; other values throw.
		/// </summary>
		internal static FunctionExpressionType GetAggregateFunctionExpressionType(AggregateFunctionType aggregateFunctionType, BaseExpression containingFunctionExpression)
		{
			switch (aggregateFunctionType)
			{
				case AggregateFunctionType.Count: return new CountFunctionExpressionType(containingFunctionExpression);
				case AggregateFunctionType.CountDistinct: return new CountDistinctFunctionExpressionType(containingFunctionExpression);
				case AggregateFunctionType.Sum: return new SumFunctionExpressionType(containingFunctionExpression);
				case AggregateFunctionType.Max: return new MaxFunctionExpressionType(containingFunctionExpression);
				case AggregateFunctionType.Min: return new MinFunctionExpressionType(containingFunctionExpression);
				default: throw ExpressionParserException.BuildException("AggregateFunctionOpUnknownType");
			}
		}

		/// <summary>
		/// Keyed by OperatorType, and only the two CASE forms are accepted.
		/// </summary>
		internal static FunctionExpressionType GetCaseFunctionExpressionType(OperatorType operatorType, BaseExpression containingFunctionExpression)
		{
			switch (operatorType)
			{
				case OperatorType.CaseSearch: return new CaseSearchFunctionExpressionType(containingFunctionExpression);
				case OperatorType.CaseSimple: return new CaseSimpleFunctionExpressionType(containingFunctionExpression);
				default: throw ExpressionParserException.BuildException("CaseFunctionOpUnknownType");
			}
		}

		internal FunctionExpressionType(BaseExpression containingFunctionExpression)
		{
			_containingFunctionExpression = containingFunctionExpression;
		}

		/// <summary>
		/// Returns the expression unchanged and reports the input position as the new one, e.g. a
		/// call at position 17 sets outParsePosition to 17, so no characters are consumed.
		/// </summary>
		internal BaseExpression PostParse(string parseString, FunctionOperatorExpression expression, int parsePosition, out int outParsePosition)
		{
			outParsePosition = parsePosition;
			return expression;
		}

		/// <summary>
		/// Settable so the owner can be replaced after construction; Clone and Reset also rebind
		/// it.
		/// </summary>
		internal BaseExpression ContainingFunctionExpression
		{
			get => _containingFunctionExpression;
			set => _containingFunctionExpression = value;
		}

		/// <summary>
		/// Defaults to no replacement expression, and the setter discards any value.
		/// </summary>
		internal virtual BaseExpression InsteadOfExpression
		{
			get => null;
			set
			{
			}
		}

		/// <summary>
		/// Receives the parameter index and the old and new values; Cast and the date-part helper
		/// override this to reject bad parameters as soon as they are assigned.
		/// </summary>
		internal virtual void OnParameterSet(int key, BaseExpression oldParameter, BaseExpression newParameter, FunctionOperatorExpression functionOperatorExpression)
		{
		}

		internal virtual void OnParameterSetComplete(int key, BaseExpression oldParameter, BaseExpression newParameter, FunctionOperatorExpression functionOperatorExpression)
		{
		}

		/// <summary>
		/// These defaults mark an instance as none of the bracket, IN or aggregate kinds; each
		/// subclass overrides the one that matches its kind.
		/// </summary>
		internal virtual BracketFunctionType BracketFunctionType => BracketFunctionType.NoBracketFunctionType;

		internal virtual InFunctionType InFunctionType => InFunctionType.NoInFunctionType;

		internal virtual AggregateFunctionType AggregateFunctionType => AggregateFunctionType.NoAggregateFunctionType;

		/// <summary>
		/// The default is BracketFunktion; the count subclasses report AggregateFunction.
		/// </summary>
		internal virtual OperatorType OperatorType => OperatorType.BracketFunktion;

		/// <summary>
		/// The default hands validation back to the expression's own parameterless
		/// CheckAndAddAttributeType, so a subclass that does not override this leaves typing to the
		/// expression.
		/// </summary>
		internal virtual void CheckAndAddAttributeType(FunctionOperatorExpression functionOperatorExpression)
		{
			functionOperatorExpression.CheckAndAddAttributeType();
		}
		/// <summary>
		/// The default returns the expression's CalculatedQuery property, so the expression renders
		/// itself.
		/// </summary>
		internal virtual string CalculatedQuery(FunctionOperatorExpression functionOperatorExpression)
		{
			return functionOperatorExpression.CalculatedQuery;
		}

		/// <summary>
		/// This three-argument overload is separate from the four-argument one, so overriding one
		/// does not change calls made to the other.
		/// </summary>
		internal virtual void OnParameterSet(int key, BaseExpression oldParameter, BaseExpression newParameter)
		{
		}

		/// <summary>
		/// Each subclass overrides this with the same body so that visitor.Visit is resolved
		/// against the subclass type; this base version selects the overload for
		/// FunctionExpressionType.
		/// </summary>
		public virtual void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
		}

		internal virtual FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
		{
			// MemberwiseClone makes a shallow copy of the runtime type, so subclass fields come
			// along: value fields are copied, and reference fields such as a parsed format object
			// end up shared with the original.
			FunctionExpressionType result = MemberwiseClone() as FunctionExpressionType;

			// The copy is rebound to the new owner so it no longer points at the original's
			// container.
			result._containingFunctionExpression = containingFunctionExpression;

			return result;
		}

		/// <summary>
		/// This base version only rebinds the owner; subclass state such as a derived cast type is
		/// left as it was.
		/// </summary>
		internal virtual void Reset(BaseExpression containingFunctionExpression)
		{
			_containingFunctionExpression = containingFunctionExpression;
		}

		/// <summary>
		/// The owner expression, set by the constructor, Clone, Reset or the property setter.
		/// </summary>
		private BaseExpression _containingFunctionExpression;
	}
}
