// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Base class for double dispatch over function expression types: a FunctionExpressionType
    /// subclass calls visitor.Visit(this), and C# overload resolution picks the overload below that
    /// matches the static type of this. Every overload is an empty virtual method, so a derived
    /// visitor overrides only the function kinds it handles, and all other kinds pass through
    /// without effect.
    /// </summary>
    public class FunctionExpressionTypeVisitor
    {
        private BaseExpression operatorExpression;
        /// <summary>
        /// The expression visitor that the T, Recursive and Join function types use to walk their
        /// substitute expression after calling Visit. When it is null, they skip that walk; it is
        /// set once in the constructor and never replaced.
        /// </summary>
        private readonly BaseExpressionVisitor baseVisitor;

        public FunctionExpressionTypeVisitor(BaseExpressionVisitor baseVisitor)
        {
            this.baseVisitor = baseVisitor;
        }

        public BaseExpressionVisitor BaseVisitor
        {
            get { return baseVisitor; }
        }

        /// <summary>
        /// Chosen by overload resolution only when the argument's static type is the base
        /// FunctionExpressionType rather than one of the subclasses listed below.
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

        public virtual void Visit (ExistsFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit (ReverseFunctionExpressionType expressionType)
        {
        }

        public virtual void Visit (PatIndexFunctionExpressionType expressionType)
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
        /// The shown T, Recursive and Join types call their overload first and then walk their
        /// InsteadOfExpression with BaseVisitor, so an override here runs before the substitute
        /// expression is visited.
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

        public virtual void Visit(AbsFunctionExpressionType expressionType)
        {
        }
        
        /// <summary>
        /// Gives internal callers plain get/set access to operatorExpression; none of the Visit
        /// methods in this class read or change it.
        /// </summary>
        internal BaseExpression OperatorExpression
        {
            get { return operatorExpression; }
            set { operatorExpression = value; }
        }

    }
}
