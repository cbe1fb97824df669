using System.Collections;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    #region BinaryOperatorExpression

    /// <summary>
    /// Expression node with a left and a right operand: arithmetic, comparison, LIKE, AND, OR, the
    /// bit operators and the THEN pair of a CASE branch.
    /// </summary>
    public class BinaryOperatorExpression : BaseExpression
    {
        #region constructors and initializer

        private readonly OperatorType operatorType;

        private readonly BinaryOperatorSubType binaryOperatorSubType;

        /// <param name="operatorType">the operator type e.g. Then</param>
        public BinaryOperatorExpression(OperatorType operatorType) : this(operatorType, BinaryOperatorSubType.NoSubType)
        {
        }

        /// <param name="operatorType">the operator type e.g. Compare</param>
        /// <param name="binaryOperatorSubType">the sub type e.g. Equal</param>
        public BinaryOperatorExpression(OperatorType operatorType, BinaryOperatorSubType binaryOperatorSubType)
        {
            this.operatorType = operatorType;
            this.binaryOperatorSubType = binaryOperatorSubType;
            IsExpression = true;
            // Slot 0 holds the left and slot 1 the right operand, so both can be set in any order.
            Parameter.Add(null);
            Parameter.Add(null);
        }

        #endregion

        public BaseExpression LeftExpression
        {
            get => Parameter[0];
            set => Parameter[0] = value;
        }

        public BaseExpression RightExpression
        {
            get => Parameter[1];
            set => Parameter[1] = value;
        }

        public override OperatorType OperatorType => operatorType;

        public BinaryOperatorSubType BinaryOperatorSubType => binaryOperatorSubType;

        public override NodeType NodeType => NodeType.BinaryOperator;

        internal override bool IsOperator => true;

        internal override IDataDefinition BaseObjectClass => LeftExpression?.BaseObjectClass ?? RightExpression?.BaseObjectClass;

        public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Only operator and sub type are copied; both operand slots of the copy start out null.
        /// </summary>
        public override BaseExpression ConstructCopy(string parseString, ref int position)
        {
            return new BinaryOperatorExpression(operatorType, binaryOperatorSubType);
        }

        /// <summary>
        /// Collects the operands of a chain of the given sub type, e.g. (A AND B) AND C gives A, B, C
        /// for And. A node of another sub type is added as a whole.
        /// </summary>
        internal void SplitIntoArguments(ArrayList arguments, BinaryOperatorSubType subType)
        {
            if (binaryOperatorSubType != subType)
            {
                arguments.Add(this);
                return;
            }
            foreach (BaseExpression operand in new[] { LeftExpression, RightExpression })
            {
                if (operand is BinaryOperatorExpression binaryOperand)
                    binaryOperand.SplitIntoArguments(arguments, subType);
                else if (operand != null)
                    arguments.Add(operand);
            }
        }

        /// <summary>
        /// Sets the result type from the operand types and throws if the operator does not accept
        /// them. Both operands have to be set and already carry a known type.
        /// </summary>
        internal void CheckAndAddAttributeType()
        {
            if (LeftExpression == null || RightExpression == null)
                throw ExpressionParserException.BuildException("CheckAttributeTypeExpressionNotSet");

            AttributeType leftType = LeftExpression.AttributeType;
            AttributeType rightType = RightExpression.AttributeType;
            if (leftType == AttributeType.Unknown || rightType == AttributeType.Unknown)
                throw ExpressionParserException.BuildException("BinaryOpParaTypeUnknown");

            switch (operatorType)
            {
                case OperatorType.LogicalAnd:
                case OperatorType.LogicalOr:
                    if (leftType != AttributeType.BoolExpression || rightType != AttributeType.BoolExpression)
                        throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    AttributeType = AttributeType.BoolExpression;
                    break;
                case OperatorType.Then:
                    // The branch yields its result; the condition is checked by the CASE.
                    AttributeType = rightType;
                    break;
                case OperatorType.Logical:
                    // LIKE compares text with a pattern; a NULL on either side is allowed.
                    if (!IsText(leftType) || !IsText(rightType))
                        throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    AttributeType = AttributeType.BoolExpression;
                    break;
                case OperatorType.Compare:
                    CheckConversion(leftType, rightType);
                    AttributeType = AttributeType.BoolExpression;
                    break;
                default:
                    // Arithmetic and bit operators yield the common type of both sides, NULL if a
                    // side is NULL.
                    AttributeType = CheckConversion(leftType, rightType);
                    break;
            }
        }

        private static bool IsText(AttributeType attributeType)
        {
            return attributeType == AttributeType.StringType || attributeType == AttributeType.TextType ||
                   attributeType == AttributeType.Null;
        }

        private static AttributeType CheckConversion(AttributeType leftType, AttributeType rightType)
        {
            if (leftType == AttributeType.BoolExpression || rightType == AttributeType.BoolExpression)
                throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            if (leftType == AttributeType.Null || rightType == AttributeType.Null)
                return AttributeType.Null;
            AttributeType commonType = CastMatrix.CompatibilityMatrix[(int)leftType, (int)rightType];
            if (commonType == AttributeType.Unknown)
                throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            return commonType;
        }

        /// <summary>
        /// Same operator, same sub type and operands of the same meaning on the same sides.
        /// </summary>
        internal override bool HasSameMeaning(BaseExpression compareExpression)
        {
            var compare = compareExpression as BinaryOperatorExpression;
            if (compare == null) return false;
            if (!(operatorType == compare.operatorType && binaryOperatorSubType == compare.binaryOperatorSubType))
                return false;
            return SameOperand(LeftExpression, compare.LeftExpression) && SameOperand(RightExpression, compare.RightExpression);
        }

        private static bool SameOperand(BaseExpression first, BaseExpression second)
        {
            if (first == null || second == null) return first == second;
            return first.HasSameMeaning(second);
        }

        /// <summary>
        /// For example (a = 1) or (a AND b); a THEN pair gives "a THEN b" without brackets.
        /// </summary>
        internal override string CalculatedQuery
        {
            get
            {
                string left = LeftExpression?.CalculatedQuery;
                string right = RightExpression?.CalculatedQuery;
                if (operatorType == OperatorType.Then)
                    return string.Format("{0} THEN {1}", left, right);
                return string.Format("({0}{1}{2})", left, OperatorText, right);
            }
        }

        private string OperatorText
        {
            get
            {
                switch (binaryOperatorSubType)
                {
                    case BinaryOperatorSubType.Plus: return " + ";
                    case BinaryOperatorSubType.Minus: return " - ";
                    case BinaryOperatorSubType.Multiply: return " * ";
                    case BinaryOperatorSubType.Divide: return " / ";
                    case BinaryOperatorSubType.Modulo: return " % ";
                    case BinaryOperatorSubType.Equal: return " = ";
                    case BinaryOperatorSubType.UnEqual: return " <> ";
                    case BinaryOperatorSubType.Greater: return " > ";
                    case BinaryOperatorSubType.Lower: return " < ";
                    case BinaryOperatorSubType.GreaterEqual: return " >= ";
                    case BinaryOperatorSubType.LowerEqual: return " <= ";
                    case BinaryOperatorSubType.Like: return " LIKE ";
                    case BinaryOperatorSubType.And: return " AND ";
                    case BinaryOperatorSubType.Or: return " OR ";
                    case BinaryOperatorSubType.BinaryXor: return " ^ ";
                    case BinaryOperatorSubType.BinaryAnd: return " & ";
                    case BinaryOperatorSubType.BinaryOr: return " | ";
                    default: return " notSupported ";
                }
            }
        }
    }

    #endregion
}
