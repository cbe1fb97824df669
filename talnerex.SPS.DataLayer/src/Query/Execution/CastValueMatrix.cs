/*
 * Evaluates binary arithmetic, comparisons and casts for query expressions on boxed values, where
 * each operand arrives as an object together with an AttributeType tag that says what it holds.
 * Each operator method first handles null, then switches on the left tag and, inside that, on the
 * right tag. It unboxes both operands to exact CLR types and lets C# numeric promotion choose the
 * result type, except that a Single left operand always gives a Double. Arithmetic methods return
 * the boxed result or null, and comparison methods return a boxed bool, which is false when either
 * side is null. Unsupported tag pairs throw an exception built by
 * ExpressionParserException.BuildException from a message key and both tags. The class keeps no
 * state, so its methods can be called in any order, and Cast converts a function argument to the
 * target tag of its FunctionOperatorExpression.
 */
using System;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    /// <summary>
    /// The class has only static methods and no fields, so it works as a lookup table written as
    /// code: each supported operand pair is a case label, and a new type combination needs its own
    /// case in every operator method that should accept it. The tags decide which unbox is
    /// attempted. A tag that does not match the boxed value's real type therefore fails with
    /// InvalidCastException rather than a parser exception; for example, IntType on a boxed Int64
    /// cannot unbox as Int32.
    /// </summary>
    public class CastValueMatrix
    {
        // + - * / %
        public static Object Plus(Object t, Object v, AttributeType leftType, AttributeType rightType)
        {
            // A null on either side makes the whole result null, so a missing value passes through
            // arithmetic without raising an error. The tags are not checked first, so even an
            // unsupported tag pair returns null when one operand is null.
            if (t == null || v == null)
            {
                return null;
            }
            // Dispatch is on the left tag first. No operator method has a ShortType left case, so
            // a short on the left always reaches the default and throws, although a short on the
            // right is accepted by every numeric row.
            switch (leftType)
            {
                // StringType and TextType are treated alike on both sides. Plus is the only
                // arithmetic method with a text row; Minus, Multiply, Divide and Modulo throw for
                // text operands.
                case AttributeType.StringType:
                case AttributeType.TextType:
                    switch (rightType)
                    {
                        case AttributeType.StringType:
                        case AttributeType.TextType:
                            // Concatenation unboxes with a plain cast, so a value tagged as text
                            // that is not really a string throws InvalidCastException. For
                            // example, "ab" plus "cd" gives "abcd", and a number is never appended
                            // to text because every numeric right tag throws just below.
                            return (string)t + (string)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // For an Int32 left operand, C# promotes to the wider or floating operand: Decimal
                // gives Decimal, Single gives Single, Int64 gives Int64 and Double gives Double,
                // while Int16 and Int32 both give Int32. So 7 plus a Decimal 0.5 boxes Decimal
                // 7.5, and 7 plus a short 3 boxes Int32 10.
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            // The Int32 is converted to Decimal exactly, so the sum uses decimal
                            // arithmetic with no binary rounding; 1 plus 0.1m gives 1.1m.
                            return (Int32)t + (Decimal)v;
                        case AttributeType.FloatType:
                            // Int32 plus Single yields a boxed Single, not a Double. An Int32
                            // above 16777216 can lose its low digits when it is converted to
                            // Single.
                            return (Int32)t + (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t + (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t + (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t + (Int16)v;
                        case AttributeType.IntType:
                            // Int32 plus Int32 stays Int32 and does not widen to Int64. A sum past
                            // Int32.MaxValue therefore wraps in an unchecked context and throws
                            // OverflowException in a checked one; for example, 2147483647 plus 1
                            // gives -2147483648 when unchecked.
                            return (Int32)t + (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // For an Int64 left operand, Int16 and Int32 right operands widen to Int64, while
                // Decimal, Single and Double right operands make the result take their type. Int64
                // plus Single yields Single, which has a 24-bit mantissa, so a large long can lose
                // low digits in that case.
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t + (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t + (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t + (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t + (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t + (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t + (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // Every case in the Single row returns a boxed Double. The operation runs on
                // Single operands and the result is then widened, except for Single plus Double,
                // which C# already computes in Double. The Int32 and Int64 rows return Single for
                // a Single right operand, so 1 plus 2.5f is a boxed Single while 2.5f plus 1 is a
                // boxed Double; callers must not assume the result type is symmetric.
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            // The cast widens only the finished Single sum, so the Double result
                            // has no more range or digits than the Single operation that produced
                            // it.
                            return (Double)((Single)t + (Single)v);
                        case AttributeType.LongType:
                            return (Double)((Single)t + (Int64)v);
                        case AttributeType.DoubleType:
                            return (Single)t + (Double)v;
                        case AttributeType.ShortType:
                            return (Double)((Single)t + (Int16)v);
                        case AttributeType.IntType:
                            return (Double)((Single)t + (Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // The Double row accepts every numeric right tag except DecimalType, which C#
                // cannot mix with Double implicitly. Single, Int64, Int16 and Int32 are converted
                // to Double and the result is always a boxed Double; an overflow gives Infinity
                // rather than an exception.
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t + (Single)v;
                        case AttributeType.LongType:
                            return (Double)t + (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t + (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t + (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t + (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // The Decimal row accepts only integer right operands and converts each one to
                // Decimal explicitly before adding. Any other right tag throws
                // BinaryOpNoConversion. A Decimal result outside the Decimal range throws
                // OverflowException whether or not the context is checked.
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            // The inner cast unboxes the Int64 first and the outer cast then
                            // converts it. Casting the object straight to Decimal would be an
                            // unboxing to Decimal and would throw InvalidCastException for a boxed
                            // Int64.
                            return (Decimal)t + (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t + (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t + (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // Any left tag without a row here, such as ShortType, GuidType, DateType or
                // BoolExpression, ends in this default and throws BinaryOpNoConversion.
                default:
                    throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            }
        }

        /// <summary>
        /// Subtracts the right operand from the left, using the same null rule, promotion and
        /// result types as Plus. There is no text row, so string or text operands throw
        /// BinaryOpNoConversion.
        /// </summary>
        public static Object Minus(Object t, Object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return null;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t - (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t - (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t - (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t - (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t - (Int16)v;
                        case AttributeType.IntType:
                            // Int32 minus Int32 stays Int32, so -2147483648 minus 1 wraps to
                            // 2147483647 in an unchecked context instead of widening.
                            return (Int32)t - (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t - (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t - (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t - (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t - (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t - (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t - (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // As in Plus, the Single row subtracts and then widens the result to Double, while
                // an Int32 or Int64 left with a Single right stays Single. So 5 minus 2.5f is a
                // boxed Single 2.5, but 2.5f minus 5 is a boxed Double -2.5.
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)((Single)t - (Single)v);
                        case AttributeType.LongType:
                            return (Double)((Single)t - (Int64)v);
                        case AttributeType.DoubleType:
                            return (Single)t - (Double)v;
                        case AttributeType.ShortType:
                            return (Double)((Single)t - (Int16)v);
                        case AttributeType.IntType:
                            return (Double)((Single)t - (Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t - (Single)v;
                        case AttributeType.LongType:
                            return (Double)t - (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t - (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t - (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t - (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // Decimal minus an integer converts the integer to Decimal exactly, so 10.5m minus
                // 3 gives 7.5m with no binary rounding.
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t - (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t - (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t - (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            }
        }

        /// <summary>
        /// Multiplies using the same null rule, promotion table and error keys as Plus and Minus.
        /// Products overflow sooner than sums, so Int32 times Int32 is the case most likely to
        /// wrap; for example, 65536 times 65536 gives 0 in an unchecked context.
        /// </summary>
        public static Object Multiply(Object t, Object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return null;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t * (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t * (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t * (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t * (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t * (Int16)v;
                        case AttributeType.IntType:
                            return (Int32)t * (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t * (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t * (Single)v;
                        case AttributeType.LongType:
                            // Int64 times Int64 also stays Int64; 4294967296 times 4294967296 is 2
                            // to the 64th and wraps to 0 when unchecked.
                            return (Int64)t * (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t * (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t * (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t * (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // In the Single row, Int16, Int32 and Int64 right operands are converted to Single
                // before the product. An Int64 above 16777216 can therefore be rounded before it
                // is multiplied, and the product is then widened to Double.
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)((Single)t * (Single)v);
                        case AttributeType.LongType:
                            return (Double)((Single)t * (Int64)v);
                        case AttributeType.DoubleType:
                            return (Single)t * (Double)v;
                        case AttributeType.ShortType:
                            return (Double)((Single)t * (Int16)v);
                        case AttributeType.IntType:
                            return (Double)((Single)t * (Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t * (Single)v;
                        case AttributeType.LongType:
                            return (Double)t * (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t * (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t * (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t * (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // Decimal times an integer keeps at most 28 or 29 significant digits. A product
                // beyond the Decimal range, about 7.9e28, throws OverflowException.
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t * (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t * (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t * (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            }
        }
        /// <summary>
        /// The tags decide which kind of division runs. Int32, Int64 and Int16 combinations use
        /// integer division that truncates toward zero, Decimal combinations use decimal division,
        /// and any Single or Double operand gives floating division. For example, 7 divided by 2
        /// with both tags IntType returns Int32 3, while 7 divided by 2.0 with a Double right tag
        /// returns 3.5.
        /// </summary>
        public static Object Divide(Object t, Object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return null;
            }
            switch (leftType)
            {
                // Integer division by zero throws DivideByZeroException, and so does a Decimal
                // divisor of zero. A zero Single or Double divisor returns infinity or NaN
                // instead, so whether a zero divisor fails depends only on the tags.
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t / (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t / (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t / (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t / (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t / (Int16)v;
                        case AttributeType.IntType:
                            // Int32 divided by Int32 truncates toward zero, so -7 divided by 2
                            // yields -3, not -4.
                            return (Int32)t / (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t / (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t / (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t / (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t / (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t / (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t / (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // A zero divisor in the Single row gives positive or negative infinity, or NaN for
                // 0 divided by 0, and that value is widened to the matching Double.
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)((Single)t / (Single)v);
                        case AttributeType.LongType:
                            return (Double)((Single)t / (Int64)v);
                        case AttributeType.DoubleType:
                            return (Single)t / (Double)v;
                        case AttributeType.ShortType:
                            return (Double)((Single)t / (Int16)v);
                        case AttributeType.IntType:
                            return (Double)((Single)t / (Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // Double division never throws for a zero divisor: 1.0 divided by 0 gives
                // PositiveInfinity and 0.0 divided by 0 gives NaN. These values flow on to later
                // comparisons, where NaN makes every ordered comparison false.
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t / (Single)v;
                        case AttributeType.LongType:
                            return (Double)t / (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t / (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t / (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t / (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // Decimal divided by an integer rounds to Decimal precision, so 1m divided by 3
                // gives 0.3333333333333333333333333333 with 28 threes. A zero integer divisor
                // throws DivideByZeroException.
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t / (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t / (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t / (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            }
        }
        /// <summary>
        /// The remainder follows C# % for each promoted type. The result takes the sign of the left
        /// operand, integer and Decimal remainders by zero throw DivideByZeroException, and Single
        /// or Double remainders by zero give NaN. For example, -7 modulo 3 with both tags IntType
        /// returns Int32 -1, and 7.5 modulo 2 with a Double left tag returns Double 1.5.
        /// </summary>
        public static Object Modulo(Object t, Object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return null;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t % (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t % (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t % (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t % (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t % (Int16)v;
                        case AttributeType.IntType:
                            // Int32 modulo Int32 uses the truncated quotient, so 7 modulo -3 is 1
                            // and -7 modulo -3 is -1; the sign of the divisor does not change the
                            // result.
                            return (Int32)t % (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t % (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t % (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t % (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t % (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t % (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t % (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // The Single row computes the remainder and widens it to Double; 5.5f modulo 2
                // gives 1.5, which is exact in both types.
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)((Single)t % (Single)v);
                        case AttributeType.LongType:
                            return (Double)((Single)t % (Int64)v);
                        case AttributeType.DoubleType:
                            return (Single)t % (Double)v;
                        case AttributeType.ShortType:
                            return (Double)((Single)t % (Int16)v);
                        case AttributeType.IntType:
                            return (Double)((Single)t % (Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t % (Single)v;
                        case AttributeType.LongType:
                            return (Double)t % (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t % (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t % (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t % (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                // A Decimal remainder by an integer keeps the sign of the left operand, so 10.5m
                // modulo 4 gives 2.5m and -10.5m modulo 4 gives -2.5m.
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t % (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t % (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t % (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
            }
        }

        //== != > < >= <=
        public static object Equal(object t, object v, AttributeType leftType, AttributeType rightType)
        {
            // Equality never treats null as a value: if either side is null the answer is false,
            // so two nulls are not equal here. UnEqual also returns false for the same inputs, so
            // a null operand fails both tests.
            if (t == null || v == null)
            {
                return false;
            }
            // Equal and UnEqual have text and Guid rows, which the four ordering methods lack; all
            // six comparison methods share the numeric and Date rows.
            switch (leftType)
            {
                case AttributeType.StringType:
                case AttributeType.TextType:
                    // Text equality ignores case under invariant culture rules, so "ABC" equals
                    // "abc" whatever the current culture is. The right tag is not checked; both
                    // values pass through as string, so a right value that is not a string becomes
                    // null, which string.Compare sorts before any string, and the result is false
                    // when the left is a string.
                    return string.Compare(t as string, v as string, StringComparison.InvariantCultureIgnoreCase) == 0;
                // Numeric equality uses C# == after promotion to the wider operand, so values with
                // different tags compare by value: Int32 3 equals Int64 3, Int16 3 and Double 3.0.
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t == (Decimal)v;
                        case AttributeType.FloatType:
                            // Int32 against Single converts the integer to Single, which has a
                            // 24-bit mantissa. 16777217 can round to 16777216f, so it can be
                            // reported equal to a Single 16777216.
                            return (Int32)t == (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t == (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t == (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t == (Int16)v;
                        case AttributeType.IntType:
                            return (Int32)t == (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t == (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t == (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t == (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t == (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t == (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t == (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            // NaN equals nothing, not even itself, so a NaN from an earlier
                            // floating division makes this false and the matching UnEqual case
                            // true.
                            return (Single)t == (Single)v;
                        case AttributeType.LongType:
                            return (Single)t == (Int64)v;
                        case AttributeType.DoubleType:
                            // Single against Double widens the Single exactly, so 0.1f compared
                            // with Double 0.1 is false: 0.1f widened is not the Double nearest to
                            // 0.1.
                            return (Single)t == (Double)v;
                        case AttributeType.ShortType:
                            return (Single)t == (Int16)v;
                        case AttributeType.IntType:
                            return (Single)t == (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t == (Single)v;
                        case AttributeType.LongType:
                            return (Double)t == (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t == (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t == (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t == (Int32)v;
                        default:
                            // The Double row reports BinaryOpNoConversion for an unsupported right
                            // tag, while the other comparison rows report
                            // BinaryOpLogicalOpIllegal. The same split appears in every comparison
                            // method, so code that reacts to the message key sees a different key
                            // under a Double left.
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            // Decimal against an integer converts the integer to Decimal, and
                            // Decimal equality ignores scale, so 3.0m equals 3.
                            return (Decimal)t == (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t == (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t == (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                // The Guid row ignores rightType and checks the runtime values instead: a Guid
                // compared with a string parses the string. If neither branch matches, both values
                // are unboxed as Guid, so a pair of strings throws InvalidCastException.
                case AttributeType.GuidType:
                    // Guid.Parse accepts the usual text forms, such as 32 hex digits with or
                    // without hyphens, braces or parentheses, and throws FormatException for
                    // anything else. A malformed string therefore raises an error rather than
                    // giving false.
                    if (t is Guid && v is string)
                        return ((Guid)t == Guid.Parse((string)v));
                    else if (t is string && v is Guid)
                    {
                        // This mirrored branch lets the string sit on the left while the tag still
                        // says GuidType, so the tag describes the comparison but does not
                        // guarantee that t itself is a Guid.
                        return (Guid.Parse((string)t) == (Guid)v);
                    }
                    return ((Guid)t == (Guid)v);
                case AttributeType.DateType:
                    switch (rightType)
                    {
                        case AttributeType.DateType:
                            // DateTime equality compares Ticks only and ignores Kind, so a Utc
                            // value and a Local value with the same clock reading are equal even
                            // though they name different instants. A Date compares only with a
                            // Date; any other right tag throws.
                            return (DateTime)t == (DateTime)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                default:
                    // Other left tags, BoolExpression among them, throw here, because there is no
                    // boolean equality row.
                    throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
            }
        }

        /// <summary>
        /// Mirrors Equal case for case with != and uses the same text, Guid and Date rows and the
        /// same error keys. It is written as its own table rather than as the negation of Equal, so
        /// null operands give false from both methods instead of opposite answers.
        /// </summary>
        public static object UnEqual(object t, object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return false;
            }
            switch (leftType)
            {
                case AttributeType.StringType:
                case AttributeType.TextType:
                    // Text inequality is also case-insensitive, so "ABC" and "abc" are not
                    // unequal.
                    return string.Compare(t as string, v as string, StringComparison.InvariantCultureIgnoreCase) != 0;
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            // The Int32 is converted to Decimal exactly, so 3 != 3.00m is false.
                            return (Int32)t != (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t != (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t != (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t != (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t != (Int16)v;
                        case AttributeType.IntType:
                            return (Int32)t != (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t != (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t != (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t != (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t != (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t != (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t != (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Single)t != (Single)v;
                        case AttributeType.LongType:
                            return (Single)t != (Int64)v;
                        case AttributeType.DoubleType:
                            // The Single is widened to Double, so 0.1f != 0.1 is true.
                            return (Single)t != (Double)v;
                        case AttributeType.ShortType:
                            return (Single)t != (Int16)v;
                        case AttributeType.IntType:
                            return (Single)t != (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t != (Single)v;
                        case AttributeType.LongType:
                            return (Double)t != (Int64)v;
                        case AttributeType.DoubleType:
                            // NaN != NaN is true, because NaN is unequal to every value, including
                            // itself.
                            return (Double)t != (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t != (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t != (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t != (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t != (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t != (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.GuidType:
                    // An unparsable string makes Guid.Parse throw FormatException, so inequality
                    // against a malformed id string fails the query instead of reporting true.
                    if (t is Guid && v is string)
                        return ((Guid)t != Guid.Parse((string)v));
                    else if (t is string && v is Guid)
                    {
                        return (Guid.Parse((string)t) != (Guid)v);
                    }
                    return ((Guid)t != (Guid)v);
                case AttributeType.DateType:
                    switch (rightType)
                    {
                        case AttributeType.DateType:
                            // Like Equal, this compares Ticks only, so values that differ only in
                            // Kind are not unequal.
                            return (DateTime)t != (DateTime)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
            }
        }

        /// <summary>
        /// Strict ordering over the numeric and Date rows. Text and Guid have no row and throw
        /// BinaryOpLogicalOpIllegal, so strings cannot be ordered through this method. A null side
        /// returns false, so null is never greater or lower than anything.
        /// </summary>
        public static object Greater(object t, object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return false;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            // The Int32 is converted to Decimal exactly, so 3 > 2.5m is true with
                            // no rounding.
                            return (Int32)t > (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t > (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t > (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t > (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t > (Int16)v;
                        case AttributeType.IntType:
                            return (Int32)t > (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t > (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t > (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t > (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t > (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t > (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t > (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            // Any ordered comparison with NaN is false, so NaN is neither greater
                            // nor lower than a number. Greater, Lower, GreaterEqual and LowerEqual
                            // all return false for it.
                            return (Single)t > (Single)v;
                        case AttributeType.LongType:
                            return (Single)t > (Int64)v;
                        case AttributeType.DoubleType:
                            return (Single)t > (Double)v;
                        case AttributeType.ShortType:
                            return (Single)t > (Int16)v;
                        case AttributeType.IntType:
                            return (Single)t > (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t > (Single)v;
                        case AttributeType.LongType:
                            return (Double)t > (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t > (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t > (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t > (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t > (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t > (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t > (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DateType:
                    switch (rightType)
                    {
                        case AttributeType.DateType:
                            // The later DateTime wins by Ticks, and Kind is ignored, so a Local
                            // and a Utc value are ordered by their raw clock readings.
                            return (DateTime)t > (DateTime)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
            }
        }

        /// <summary>
        /// Lower and the two inclusive comparisons after it are internal, unlike the public methods
        /// above, so only code in the same assembly can call them. The rows and error keys match
        /// Greater, with &lt; in place of &gt;.
        /// </summary>
        internal static object Lower(object t, object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return false;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t < (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t < (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t < (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t < (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t < (Int16)v;
                        case AttributeType.IntType:
                            // Int32 against Int32 compares directly. Mixed with Int64, the Int32
                            // widens first, so 2147483647 < 2147483648L is true without overflow.
                            return (Int32)t < (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t < (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t < (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t < (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t < (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t < (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t < (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Single)t < (Single)v;
                        case AttributeType.LongType:
                            // The Int64 right operand is converted to Single and can round, so
                            // 16777216f < 16777217L can come out false.
                            return (Single)t < (Int64)v;
                        case AttributeType.DoubleType:
                            return (Single)t < (Double)v;
                        case AttributeType.ShortType:
                            return (Single)t < (Int16)v;
                        case AttributeType.IntType:
                            return (Single)t < (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t < (Single)v;
                        case AttributeType.LongType:
                            return (Double)t < (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t < (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t < (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t < (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t < (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t < (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t < (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DateType:
                    switch (rightType)
                    {
                        case AttributeType.DateType:
                            // The earlier DateTime is lower by Ticks, and Kind is ignored as in
                            // Greater.
                            return (DateTime)t < (DateTime)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
            }
        }
        /// <summary>
        /// Uses the same rows as Greater with &gt;=. A null side returns false, so for null neither
        /// GreaterEqual nor LowerEqual holds, even though neither value is greater than the other.
        /// </summary>
        internal static object GreaterEqual(object t, object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return false;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            // The Int32 converts to Decimal, so 3 >= 3.0m is true.
                            return (Int32)t >= (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t >= (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t >= (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t >= (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t >= (Int16)v;
                        case AttributeType.IntType:
                            return (Int32)t >= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t >= (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t >= (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t >= (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t >= (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t >= (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t >= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Single)t >= (Single)v;
                        case AttributeType.LongType:
                            return (Single)t >= (Int64)v;
                        case AttributeType.DoubleType:
                            // The Single is widened to Double, so 0.1f >= 0.1 is true because 0.1f
                            // widened is slightly above the Double 0.1.
                            return (Single)t >= (Double)v;
                        case AttributeType.ShortType:
                            return (Single)t >= (Int16)v;
                        case AttributeType.IntType:
                            return (Single)t >= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t >= (Single)v;
                        case AttributeType.LongType:
                            return (Double)t >= (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t >= (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t >= (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t >= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t >= (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t >= (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t >= (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DateType:
                    switch (rightType)
                    {
                        case AttributeType.DateType:
                            // DateTimes with equal Ticks satisfy >= whatever their Kind.
                            return (DateTime)t >= (DateTime)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
            }
        }

        /// <summary>
        /// Uses the same rows as Greater with &lt;=. A NaN operand or a null side returns false.
        /// </summary>
        internal static object LowerEqual(object t, object v, AttributeType leftType, AttributeType rightType)
        {
            if (t == null || v == null)
            {
                return false;
            }
            switch (leftType)
            {
                case AttributeType.IntType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int32)t <= (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int32)t <= (Single)v;
                        case AttributeType.LongType:
                            return (Int32)t <= (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int32)t <= (Double)v;
                        case AttributeType.ShortType:
                            return (Int32)t <= (Int16)v;
                        case AttributeType.IntType:
                            return (Int32)t <= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.LongType:
                    switch (rightType)
                    {
                        case AttributeType.DecimalType:
                            return (Int64)t <= (Decimal)v;
                        case AttributeType.FloatType:
                            return (Int64)t <= (Single)v;
                        case AttributeType.LongType:
                            return (Int64)t <= (Int64)v;
                        case AttributeType.DoubleType:
                            return (Int64)t <= (Double)v;
                        case AttributeType.ShortType:
                            return (Int64)t <= (Int16)v;
                        case AttributeType.IntType:
                            return (Int64)t <= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.FloatType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Single)t <= (Single)v;
                        case AttributeType.LongType:
                            return (Single)t <= (Int64)v;
                        case AttributeType.DoubleType:
                            // By the same widening, 0.1f <= 0.1 is false.
                            return (Single)t <= (Double)v;
                        case AttributeType.ShortType:
                            return (Single)t <= (Int16)v;
                        case AttributeType.IntType:
                            return (Single)t <= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DoubleType:
                    switch (rightType)
                    {
                        case AttributeType.FloatType:
                            return (Double)t <= (Single)v;
                        case AttributeType.LongType:
                            return (Double)t <= (Int64)v;
                        case AttributeType.DoubleType:
                            return (Double)t <= (Double)v;
                        case AttributeType.ShortType:
                            return (Double)t <= (Int16)v;
                        case AttributeType.IntType:
                            return (Double)t <= (Int32)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpNoConversion", leftType, rightType);
                    }
                case AttributeType.DecimalType:
                    switch (rightType)
                    {
                        case AttributeType.LongType:
                            return (Decimal)t <= (Decimal)((Int64)v);
                        case AttributeType.ShortType:
                            return (Decimal)t <= (Decimal)((Int16)v);
                        case AttributeType.IntType:
                            return (Decimal)t <= (Decimal)((Int32)v);
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                case AttributeType.DateType:
                    switch (rightType)
                    {
                        case AttributeType.DateType:
                            // DateTimes with equal Ticks satisfy <= whatever their Kind.
                            return (DateTime)t <= (DateTime)v;
                        default:
                            throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
                    }
                default:
                    throw ExpressionParserException.BuildException("BinaryOpLogicalOpIllegal", leftType, rightType);
            }
        }

        //类型转换
        public static Object Cast(FunctionOperatorExpression expression, Object[] values)
        {
            // The source value is values[0] and its declared tag is expression.Parameter[0], so
            // both must have at least one element. A Null source tag or a null value returns null
            // before the target tag is looked at, so null casts to null for every target type,
            // even an unsupported one.
            if (expression.Parameter[0].AttributeType == AttributeType.Null || values[0] == null)
            {
                return null;
            }
            // The target type is the tag of the cast expression itself, not of a parameter.
            // BoolExpression, StringType and IntType are the only supported targets; every other
            // target throws CastOpSecondParameterIllegal.
            switch (expression.AttributeType)
            {
                case AttributeType.BoolExpression:
                    bool t;
                    // Boolean casting accepts only strings. bool.TryParse takes "true" or "false"
                    // in any letter case with surrounding white space, so " TRUE " gives true. A
                    // string such as "1" or "yes", or a value that is not a string at all, even a
                    // boxed bool, throws CastOpParameter.
                    if (values[0] as string != null && bool.TryParse(values[0] as string, out t))
                    {
                        return t;
                    }
                    throw ExpressionParserException.BuildException("CastOpParameter");
                case AttributeType.StringType:
                    // Date formatting applies only when the parameter tag is DateType and the
                    // value really is a DateTime. The format comes from values[2], so a dated cast
                    // needs at least three values; values[1] is not read.
                    if (expression.Parameter[0].AttributeType == AttributeType.DateType && values[0] is DateTime)
                    {
                        var dt = (DateTime)values[0];
                        var format = values[2] as string;
                        // With no string format, for example when the third value is null, control
                        // falls through to the generic ToString below, which uses the current
                        // culture's default date and time pattern.
                        if(format != null)
                        {
                            // Each doubled single quote becomes one, so a format written as
                            // yyyy-MM-dd ''at'' HH reaches DateTime.ToString as yyyy-MM-dd 'at'
                            // HH, where the quotes mark literal text. An invalid custom format
                            // throws FormatException.
                            return dt.ToString(format.Replace("''", "'"));
                        }
                    }
                    if(expression.Parameter[0].AttributeType == AttributeType.GuidType && values[0] is System.Guid)
                    {
                        System.Guid id = (System.Guid)values[0];
                        // Guid.ToString with no argument uses the D format: 32 lowercase hex
                        // digits in groups of 8, 4, 4, 4 and 12, joined by hyphens.
                        return id.ToString();
                    }
                    // Every other source becomes its own ToString, so numbers follow the current
                    // culture; a Double 1.5 may become "1,5" under a culture with a comma decimal
                    // separator, and a bool becomes "True" or "False".
                    return values[0].ToString();
                case AttributeType.IntType:                    
                    // Integer casting accepts only a source tagged StringType that holds a string.
                    // An Int64 or Double source is not converted and throws, and so does an Int32
                    // source.
                    if (expression.Parameter[0].AttributeType == AttributeType.StringType && values[0] as string != null)
                    {
                        int n;
                        // int.TryParse with default styles allows surrounding white space and a
                        // leading sign, but no decimal point or group separator, and fails outside
                        // the Int32 range. So " -42 " gives -42, while "4.0" and "2147483648"
                        // throw CastOpSecondParameterIllegal.
                        if (int.TryParse(values[0] as string, out n))
                        {
                            return n;
                        }
                    }
                    throw ExpressionParserException.BuildException("CastOpSecondParameterIllegal");
                default:
                    // Any other target tag, including DateType, GuidType and numeric tags other
                    // than IntType, throws the same key as a failed integer parse.
                    throw ExpressionParserException.BuildException("CastOpSecondParameterIllegal");
            }
        }
    }
}
