/*
 * Provides a double-dispatch visitor for function expression types: a type's AcceptVisitor calls
 * the Visit overload for its own class, as the T operator does with visitor.Visit(this). The base
 * class gives one virtual, empty overload per type, so a subclass overrides only what it handles
 * and ignores the rest. BaseVisitor carries an expression-level visitor for expressions a function
 * type stands in for. VisitorFunctionExpressionTypeFallbackDefault routes every specific overload
 * to the general Visit(FunctionExpressionType), so one override there covers every type.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
    /// <summary>
    /// The overload is chosen at compile time from the static type of the argument, so a function
    /// type must pass itself typed as its own class to reach its specific overload.
    /// </summary>
    public class VisitorFunctionExpressionType
    {
        /// <summary>
        /// Settable from inside the assembly through OperatorExpression; no Visit overload in this
        /// class reads it.
        /// </summary>
        private BaseExpression operatorExpression;
        private readonly BaseExpressionVisitor baseVisitor;

        /// <summary>
        /// baseVisitor may be null; the T operator checks BaseVisitor for null before using it.
        /// </summary>
        public VisitorFunctionExpressionType(BaseExpressionVisitor baseVisitor)
        {
            this.baseVisitor = baseVisitor;
        }

        /// <summary>
        /// Returns the expression visitor given at construction; the field is readonly, so it
        /// cannot change for the life of this visitor.
        /// </summary>
        public BaseExpressionVisitor BaseVisitor
        {
            get { return this.baseVisitor; }
        }

        /// <summary>
        /// General overload: empty here, and the target of every forward in the fallback subclass,
        /// where overriding it covers all function types at once.
        /// </summary>
        public virtual void Visit(FunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CoalesceFunctionExpressionType expressionType)
        {
        }
        public virtual void Visit(GetDateFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(NewIDFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(IsNullFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CurrentUserIDFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(InteractiveUserIDFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(InFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(NotInFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(SumFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(MaxFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(MinFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CountFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CountDistinctFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CaseSimpleFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CaseSearchFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(SubQueryFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(ExistsFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(ReverseFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(PatIndexFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(LeftFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(LenFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(LTrimFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(ReplaceFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(RightFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(RTrimFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(SubStringFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(DateAddFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(DateDiffFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(DatePartFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(CastFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(IsUsedInTypeFunctionExpressionType expressionType)
        {
        }

        /// <summary>
        /// A T operator's AcceptVisitor calls this and then separately sends its replacement join
        /// to BaseVisitor, so an override here sees the T call itself, not the join.
        /// </summary>
        public virtual void Visit(TOperatorFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(TypeClassOperatorFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(RecursiveOperatorFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit(JoinOperatorFunctionExpressionType expressionType)
        {
        }

        /// <summary>
        /// Abs is the last overload; each overload in this class is matched by one forwarding
        /// override in the fallback class below.
        /// </summary>
        public virtual void Visit(AbsFunctionExpressionType expressionType)
        {
        }

        /// <summary>
        /// Holds a reference only; setting it replaces the previous value and nothing else.
        /// </summary>
        internal BaseExpression OperatorExpression
        {
            get { return this.operatorExpression; }
            set { this.operatorExpression = value; }
        }


    }

    /// <summary>
    /// Every specific overload of the base is overridden here to forward to
    /// Visit(FunctionExpressionType). That call is virtual, so it reaches the most derived override
    /// of the general overload; with none, the empty base version runs and nothing happens. A
    /// subclass can still override a single specific overload to handle that type apart from the
    /// rest.
    /// </summary>
    internal class VisitorFunctionExpressionTypeFallbackDefault : VisitorFunctionExpressionType
    {
        /// <summary>
        /// Passes baseVisitor straight to the base class; the fallback adds no state of its own.
        /// </summary>
        public VisitorFunctionExpressionTypeFallbackDefault(BaseExpressionVisitor baseVisitor)
            : base(baseVisitor)
        {}

        /// <summary>
        /// The cast is required: without it, this.Visit(expressionType) would bind to this same
        /// overload and recurse until the stack overflows.
        /// </summary>
        public override void Visit(CoalesceFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(GetDateFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(NewIDFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(IsNullFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(CurrentUserIDFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(InteractiveUserIDFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(InFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(NotInFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        /// <summary>
        /// Example: visiting a Sum type lands here, the cast selects Visit(FunctionExpressionType),
        /// and a subclass override of that overload receives the Sum object typed as its base
        /// class, where it can still test the runtime type.
        /// </summary>
        public override void Visit(SumFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(MinFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(MaxFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(CountFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(CountDistinctFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(CaseSimpleFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(CaseSearchFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(SubQueryFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(ExistsFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(ReverseFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(PatIndexFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(LeftFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(LenFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(LTrimFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(ReplaceFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(RightFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(RTrimFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(SubStringFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(DateAddFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(DateDiffFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(DatePartFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(CastFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(IsUsedInTypeFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        /// <summary>
        /// Only the T call is forwarded here; its replacement join reaches BaseVisitor through the
        /// T operator's AcceptVisitor, not through this visitor.
        /// </summary>
        public override void Visit(TOperatorFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(TypeClassOperatorFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(RecursiveOperatorFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        public override void Visit(JoinOperatorFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

        /// <summary>
        /// Each overload here has the same one-line body, so a function type added to the base
        /// class needs its own copy of it here to fall back to the general overload.
        /// </summary>
        public override void Visit(AbsFunctionExpressionType expressionType)
        {
            this.Visit((FunctionExpressionType)expressionType);
        }

    }
}
