/*
 * A single-operand operator node for When, Else, Not, IS NULL / IS NOT NULL and unary minus, with
 * the operand stored in Parameter[0]. The constructor reserves that slot, and Expression reads and
 * writes it. CheckAndAddAttributeType checks the operand's type against the operator's rules and
 * sets the node's result type. CalculatedQuery renders the SQL fragment. HasSameMeaning,
 * BaseObjectClass, CalculatedQuery and CheckAndAddAttributeType past its null check all read
 * Expression, so it must be assigned before they are used.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    #region UnaryOperatorExpression

    public class UnaryOperatorExpression : BaseExpression
    {
        #region constructors and initializer

        /// <summary>
        /// Builds the WHEN branch of a CASE: for condition c and result r it returns When(Then(c,
        /// r)), which renders as " WHEN " followed by the Then expression's query.
        /// </summary>
        internal static UnaryOperatorExpression ConstructWhenThen(BaseExpression condition, BaseExpression thenResult)
        {
            var result = new UnaryOperatorExpression(OperatorType.When);
            var thenExpression = new BinaryOperatorExpression(OperatorType.Then);
            thenExpression.LeftExpression = condition;
            thenExpression.RightExpression = thenResult;
            result.Expression = thenExpression;
            return result;
        }

        /// <summary>
        /// Fixed for the life of the node. The subtype below can still be changed through its
        /// property.
        /// </summary>
        private readonly OperatorType operatorType;


        /// <summary>
        /// Only LogicalIsNull reads this, to pick IS NOT NULL over IS NULL.
        /// </summary>
        private UnaryOperatorSubType unaryOperatorSubType;

        /// <param name="operatorType">the operator type e.g Not</param>
        public UnaryOperatorExpression(OperatorType operatorType, UnaryOperatorSubType unaryOperatorSubType) : this(
            operatorType)
        {
            // Set after the chained constructor, which first resets the subtype to NoSubType.
            this.unaryOperatorSubType = unaryOperatorSubType;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="operatorType">the operator type e.g Not</param>
        public UnaryOperatorExpression(OperatorType operatorType)
        {
            this.operatorType = operatorType;
            this.unaryOperatorSubType = UnaryOperatorSubType.NoSubType;
            IsExpression = true;
            // Reserves slot 0 so that the Expression getter and setter can index Parameter[0]
            // before an operand is assigned.
            Parameter.Add(null);
        }

        #endregion

        public override BaseExpression ConstructCopy(string parseString, ref int position)
        {
            return new UnaryOperatorExpression(operatorType, unaryOperatorSubType);
        }

        internal void CheckAndAddAttributeType()
        {
            if (Expression == null)
            {
                // The operand must be set and its type known before any operator-specific rule
                // runs.
                throw ExpressionParserException.BuildException("CheckAttributeTypeExpressionNotSet");
            }

            if (Expression.AttributeType == AttributeType.Unknown)
            {
                throw ExpressionParserException.BuildException("UnaryOpParaTypeUnknown");
            }

            switch (operatorType)
            {
                case OperatorType.When:
                    // WHEN accepts only a Then expression whose type is neither boolean nor a
                    // virtual relation end. The node then takes the Then branch's type, for
                    // example int when the Then result is int.
                    if ((Expression.OperatorType != OperatorType.Then ||
                         Expression.AttributeType == AttributeType.BoolExpression ||
                         Expression.AttributeType == AttributeType.VirtualRelationEnd) ||
                        Expression.AttributeType == AttributeType.Unknown)
                        throw ExpressionParserException.BuildException("WhenOpWrongInnerType");
                    AttributeType = Expression.AttributeType;
                    break;
                // ELSE accepts any known operand type except boolean and virtual relation end, and
                // passes that type through unchanged.
                case OperatorType.Else:
                    if ((Expression.AttributeType == AttributeType.BoolExpression ||
                         Expression.AttributeType == AttributeType.VirtualRelationEnd) ||
                        Expression.AttributeType == AttributeType.Unknown)
                        throw ExpressionParserException.BuildException("ElseOpWrongInnerType");
                    AttributeType = Expression.AttributeType;
                    break;
                case OperatorType.Not:
                    // NOT needs a boolean operand and yields a boolean.
                    if (Expression.AttributeType != AttributeType.BoolExpression)
                    {
                        throw ExpressionParserException.BuildException("NotOpWrongExpressionType");
                    }
                    AttributeType = AttributeType.BoolExpression;
                    break;
                case OperatorType.LogicalIsNull:
                    // IS NULL tests any known value type except boolean and virtual relation end,
                    // and always yields a boolean.
                    if ((Expression.AttributeType == AttributeType.BoolExpression ||
                         Expression.AttributeType == AttributeType.VirtualRelationEnd) ||
                        Expression.AttributeType == AttributeType.Unknown)
                    {
                        throw ExpressionParserException.BuildException("IsOpUnexpectedType");
                    }
                    AttributeType = AttributeType.BoolExpression;
                    break;
                case OperatorType.Minus:
                    // Minus takes only decimal, float, double, int, short or long operands and keeps
                    // the operand type, e.g. int stays int.
                    if (Expression.AttributeType != AttributeType.DecimalType &&
                        Expression.AttributeType != AttributeType.FloatType &&
                        Expression.AttributeType != AttributeType.DoubleType &&
                        Expression.AttributeType != AttributeType.IntType &&
                        Expression.AttributeType != AttributeType.ShortType &&
                        Expression.AttributeType != AttributeType.LongType)
                    {
                        throw ExpressionParserException.BuildException("MinusOpUnexpectedType");
                    }
                    AttributeType = Expression.AttributeType;
                    break;
                default:
                    // Any other operator type gets Unknown here without an exception.
                    AttributeType = AttributeType.Unknown;
                    break;
            }
        }

        internal override IDataDefinition BaseObjectClass
        {
            get
            {
                // Throws if Expression is unset. Otherwise it yields the operand's
                // BaseObjectClass, which may be null.
                if (Expression.BaseObjectClass != null)
                    return Expression.BaseObjectClass;
                return null;
            }
        }

        internal override bool HasSameMeaning(BaseExpression compareExpression)
        {
            var compare = compareExpression as UnaryOperatorExpression;
            if (compare == null) return false;
            // Including the subtype keeps IS NULL and IS NOT NULL on the same operand from being
            // treated as the same.
            if (!(operatorType == compare.operatorType && unaryOperatorSubType == compare.unaryOperatorSubType))
                return false;
            // Compares the operands recursively and expects this node's Expression to be non-null.
            return Expression.HasSameMeaning(compare.Expression);
        }

        public BaseExpression Expression
        {
            get => Parameter[0];
            set => Parameter[0] = value;
        }

        public override OperatorType OperatorType
        {
            get { return operatorType; }
        }


        public UnaryOperatorSubType UnaryOperatorSubType
        {
            get { return unaryOperatorSubType; }
            set { unaryOperatorSubType = value; }
        }


        internal override string CalculatedQuery
        {
            get
            {
                // Each fragment is padded with spaces so it can be joined with neighbouring
                // fragments. For example, NOT over "a = 1" gives " NOT (a = 1) ", and Minus over
                // "x" gives " -(x) ".
                switch (operatorType)
                {
                    case OperatorType.Else:
                        return string.Format(" ELSE {0} ", Expression.CalculatedQuery);
                    case OperatorType.Not:
                        return string.Format(" NOT ({0}) ", Expression.CalculatedQuery);
                    case OperatorType.When:
                        return string.Format(" WHEN {0} ", Expression.CalculatedQuery);
                    case OperatorType.LogicalIsNull:
                        // Only IsNotNull gives IS NOT NULL. NoSubType or any other subtype renders
                        // IS NULL.
                        if (unaryOperatorSubType == UnaryOperatorSubType.IsNotNull)
                            return string.Format(" {0} IS NOT NULL ", Expression.CalculatedQuery);
                        else
                            return string.Format(" {0} IS NULL ", Expression.CalculatedQuery);
                    case OperatorType.Minus:
                        return string.Format(" -({0}) ", Expression.CalculatedQuery);
                }
                // Any unhandled operator ends up as this marker text.
                return " notSupported ";
            }
        }

        internal override bool IsOperator => true;

        public override NodeType NodeType => NodeType.UnaryOperator;

        public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }

    #endregion
}
