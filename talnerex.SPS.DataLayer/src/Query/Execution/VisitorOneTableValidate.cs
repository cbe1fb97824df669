/*
 * Evaluates a parsed filter expression against one row of a single table and reports whether the
 * row satisfies it. Each visit first sets the node's AttributeType, then leaves the node's value
 * in _currentValue. Parent nodes visit a child and read _currentValue at once, before the next
 * child overwrites it, so the order of visits matters. Column values come from
 * IQueryExecutionSource by column index, and literals are parsed from their text. A THEN node also
 * records branch state (_hasResult, _checkValue, _checkValueType), which the enclosing CASE
 * function copies for each parameter to choose its branch.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Valnonex.Hosting.Contracts;
using CultureInfo = System.Globalization.CultureInfo;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    public class VisitorOneTableValidate : BaseExpressionVisitor
    {
        /// <summary>
        /// Both maps use the case-insensitive invariant comparer, so "Name" and "NAME" resolve to
        /// the same column.
        /// </summary>
        private readonly Dictionary<string, Type> _columnToType;
        private readonly Dictionary<string, int> _columnToId;
        private readonly IQueryExecutionSource _source;

        /// <summary>
        /// Result of the most recently visited node; it acts as the return value shared between
        /// visits.
        /// </summary>
        private object _currentValue;
        /// <summary>
        /// The WHEN value of a THEN node whose condition was not true. A simple CASE compares it
        /// with its operand.
        /// </summary>
        private object _checkValue;
        private AttributeType _checkValueType;
        /// <summary>
        /// Set when a THEN condition was true or an ELSE was reached. A searched CASE takes the
        /// first parameter that has it set.
        /// </summary>
        private bool _hasResult;

        /// <summary>
        /// columns maps a column name to the index passed to the source and the CLR type of that
        /// column. Names that differ only in case collide, and Add then throws ArgumentException.
        /// </summary>
        public VisitorOneTableValidate(Dictionary<string, (int, Type)> columns, IQueryExecutionSource source)
        {
            _columnToType = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
            _columnToId = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            
            foreach (var column in columns)
            {
                _columnToType.Add(column.Key, column.Value.Item2);
                _columnToId.Add(column.Key, column.Value.Item1);
            }
            _source = source;
        }

        /// <summary>
        /// The row passes only when the root left a boxed true. null, false or any non-bool value
        /// yields false.
        /// </summary>
        public bool Result => (_currentValue as bool?) ?? false;

        public override BaseExpression Visit(AttributeExpression expression)
        {
            // An unknown column name aborts evaluation instead of being treated as null.
            if (!_columnToType.TryGetValue(expression.AttributeName, out var childType))
            {
                throw new Exception("Only existing column names are allowed in expression.");
            }

            _currentValue = _source.GetValue(_columnToId[expression.AttributeName]);
            // Both null and DBNull are stored as null and tagged Null, which the operator visits
            // check before doing any arithmetic or comparison.
            if (_currentValue == null || _currentValue == DBNull.Value)
            {
                _currentValue = null;
                expression.AttributeType = AttributeType.Null;
                return expression;
            }

            // Only the type tag is set from the declared column type; the value from the source is
            // kept as it is.
            if (childType == typeof(string))
            {
                expression.AttributeType = AttributeType.StringType;
            }
            else if (childType == typeof(int))
            {
                expression.AttributeType = AttributeType.IntType;
            }
            else if (childType == typeof(short))
            {
                expression.AttributeType = AttributeType.ShortType;
            }
            else if (childType == typeof(long))
            {
                expression.AttributeType = AttributeType.LongType;
            }
            else if (childType == typeof(float))
            {
                expression.AttributeType = AttributeType.FloatType;
            }
            else if (childType == typeof(double))
            {
                expression.AttributeType = AttributeType.DoubleType;
            }
            else if (childType == typeof(DateTime))
            {
                expression.AttributeType = AttributeType.DateType;
            }
            else if (childType == typeof(Guid))
            {
                expression.AttributeType = AttributeType.GuidType;
            }
            else if (childType == typeof(decimal))
            {
                expression.AttributeType = AttributeType.DecimalType;
            }
            else if (childType == typeof(bool))
            {
                expression.AttributeType = AttributeType.BoolType;
            }
            else
            {
                // Column types not listed above are tagged as strings.
                expression.AttributeType = AttributeType.StringType;
            }

            return expression;
        }
        
        public override BaseExpression Visit(LiteralExpression expression)
        {
            // A date literal keeps its already-typed Value; every other literal must carry its
            // text in InnerValue.
            if (expression.AttributeType == AttributeType.DateType)
            {
                _currentValue = expression.Value;
                return expression;
            }
            
            var stringValue = expression.InnerValue as string;
            if (stringValue == null)
                throw new ArgumentOutOfRangeException();
            
            switch (expression.AttributeType)
            {
                case AttributeType.StringType:
                case AttributeType.TextType:
                    _currentValue = stringValue;
                    break;
                case AttributeType.GuidType:
                    _currentValue = new Guid(stringValue);
                    break;
                case AttributeType.IntType:
                    // Int32.Parse uses the current culture and throws OverflowException for text
                    // beyond the int range, such as "3000000000".
                    _currentValue = Int32.Parse(stringValue);
                    break;
                case AttributeType.LongType:
                    _currentValue = Int64.Parse(stringValue);
                    break;
                case AttributeType.FloatType:
                    // Parsed with the invariant culture, so "1.5" always means one and a half
                    // whatever the thread culture is.
                    _currentValue = Single.Parse(stringValue, CultureInfo.InvariantCulture.NumberFormat);
                    break;
                case AttributeType.Null:
                    _currentValue = null;
                    break;
                case AttributeType.DateType:
                case AttributeType.ShortType:
                case AttributeType.DoubleType:
                case AttributeType.BoolType:
                case AttributeType.BoolExpression:
                case AttributeType.DecimalType:
                default:
                    throw new Exception(string.Format("Not supported literal {0} of type {1}", expression.Value, expression.AttributeType));
            }

            return expression;
        }

        public override BaseExpression Visit(BinaryOperatorExpression expression)
        {
            // The left value is copied before the right child is visited, because that visit
            // replaces _currentValue.
            expression.LeftExpression.AcceptVisitor(this);
            var leftValue = _currentValue;
            expression.RightExpression.AcceptVisitor(this);
            var rightValue = _currentValue;

            expression.CheckAndAddAttributeType();

            // Arithmetic with a null operand yields null, so 5 + NULL is NULL.
            if (expression.OperatorType == OperatorType.PlusMinus && (expression.LeftExpression.AttributeType == AttributeType.Null || expression.RightExpression.AttributeType == AttributeType.Null))
            {
                expression.AttributeType = AttributeType.Null;
                _currentValue = null;
                return expression;
            }

            // A comparison with a null side is false, so even NULL = NULL is false; only IS NULL
            // tests for null.
            if (expression.OperatorType == OperatorType.Compare && (expression.LeftExpression.AttributeType == AttributeType.Null || expression.RightExpression.AttributeType == AttributeType.Null))
            {
                expression.AttributeType = AttributeType.BoolExpression;
                _currentValue = false;
                return expression;
            }

            switch (expression.BinaryOperatorSubType)
            {
                case BinaryOperatorSubType.Plus:
                    _currentValue = CastValueMatrix.Plus(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Minus:
                    _currentValue = CastValueMatrix.Minus(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Multiply:
                    _currentValue = CastValueMatrix.Multiply(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Divide:
                    _currentValue = CastValueMatrix.Divide(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Modulo:
                    _currentValue = CastValueMatrix.Modulo(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Equal:
                    _currentValue = CastValueMatrix.Equal(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.UnEqual:
                    _currentValue = CastValueMatrix.UnEqual(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Greater:
                    _currentValue = CastValueMatrix.Greater(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.Lower:
                    _currentValue = CastValueMatrix.Lower(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.GreaterEqual:
                    _currentValue = CastValueMatrix.GreaterEqual(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.LowerEqual:
                    _currentValue = CastValueMatrix.LowerEqual(leftValue, rightValue, expression.LeftExpression.AttributeType, expression.RightExpression.AttributeType);
                    break;
                case BinaryOperatorSubType.And:
                    // Both operands must already be boxed bools; unboxing null or another type
                    // throws.
                    _currentValue = (bool)leftValue && (bool)rightValue;
                    break;
                case BinaryOperatorSubType.Or:
                    _currentValue = (bool)leftValue || (bool)rightValue;
                    break;
                case BinaryOperatorSubType.Like:
                    // A null left side never matches. A non-string left side is matched as an
                    // empty string.
                    if (leftValue == null)
                    {
                        _currentValue = false;
                        break;
                    }

                    // Turns a LIKE pattern into an anchored regex: % becomes .*, _ becomes ., [..]
                    // classes are kept, and other runs are escaped. For example, ab%[0-9]_ becomes
                    // ^ab.*[0-9].$. A null pattern becomes ^$, which matches only an empty string.
                    var pattern = '^' + Regex.Replace(rightValue as string ?? String.Empty, "[%_]|\\[[^]]*\\]|[^%_[]+", match =>
                    {
                        if (match.Value == "%")
                            return ".*";
                        
                        if (match.Value == "_")
                            return ".";

                        if (match.Value.StartsWith("[") && match.Value.EndsWith("]"))
                            return match.Value;

                        return Regex.Escape(match.Value);
                    }) + '$';
                    // Matching ignores case, as in a case-insensitive LIKE.
                    _currentValue = Regex.Match(leftValue as string ?? String.Empty, pattern, RegexOptions.IgnoreCase).Success;
                    break;
                case BinaryOperatorSubType.NoSubType:
                    // A THEN node: its left value is the WHEN part and its right value is the
                    // branch result. The result is always passed up; only the WHEN part decides
                    // whether it counts.
                    if (expression.OperatorType == OperatorType.Then)
                    {
                        if (leftValue is bool && (bool)leftValue)
                        {
                            _hasResult = true;
                            _currentValue = rightValue;
                        }
                        else
                        {
                            // A WHEN value that is not true may still be a value to compare in a
                            // simple CASE, so it is saved together with its type for the enclosing
                            // CASE function.
                            _hasResult = false;
                            _currentValue = rightValue;
                            _checkValue = leftValue;
                            _checkValueType = expression.LeftExpression.AttributeType;
                        }
                    }

                    break;
                case BinaryOperatorSubType.BinaryOr:
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return expression;
        }

        public override BaseExpression Visit(UnaryOperatorExpression expression)
        {
            expression.Expression.AcceptVisitor(this);
            var currentV = _currentValue;
            expression.CheckAndAddAttributeType();

            switch (expression.OperatorType)
            {
                case OperatorType.When:
                    _currentValue = currentV;
                    break;
                // An ELSE always counts as a hit, so a searched CASE falls through to it when no
                // earlier branch hit.
                case OperatorType.Else:
                    _currentValue = currentV;
                    _hasResult = true;
                    break;
                case OperatorType.Not:
                    // Only a boxed false gives true; NOT on null or a non-bool gives false.
                    _currentValue = currentV is bool && !(bool)currentV;
                    break;
                case OperatorType.LogicalIsNull:
                    switch (expression.UnaryOperatorSubType)
                    {
                        case UnaryOperatorSubType.IsNull:
                            // True when the child was tagged Null or evaluated to null, for
                            // example from null arithmetic.
                            _currentValue = expression.Expression.AttributeType == AttributeType.Null || currentV == null;
                            break;
                        case UnaryOperatorSubType.IsNotNull:
                            _currentValue = expression.Expression.AttributeType != AttributeType.Null && currentV != null;
                            break;
                        case UnaryOperatorSubType.NoSubType:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                case OperatorType.Minus:
                    switch (expression.Expression.AttributeType)
                    {
                        case AttributeType.IntType:
                            // When the value's CLR type does not match the tag, the result is null
                            // instead of an exception.
                            _currentValue = currentV is int intValue ? (object)(-intValue) : null;
                            break;
                        case AttributeType.LongType:
                            _currentValue = currentV is long longValue ? (object)(-longValue) : null;
                            break;
                        case AttributeType.FloatType:
                            _currentValue = currentV is float floatValue ? (object)(-floatValue) : null;
                            break;
                        case AttributeType.DecimalType:
                            _currentValue = currentV is decimal decimalValue ? (object)(-decimalValue) : null;
                            break;
                        case AttributeType.ShortType:
                            // Negating a short yields an int in C#, so the result is cast back to
                            // keep the ShortType tag true.
                            _currentValue = currentV is short shortValue ? (object)(short)(-shortValue) : null;
                            break;
                        case AttributeType.DoubleType:
                            _currentValue = currentV is double doubleValue ? (object)(-doubleValue) : null;
                            break;
                        case AttributeType.Null:
                            _currentValue = null;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }


                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return expression;
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            // One slot per parameter for its value and for the branch state that its visit left
            // behind.
            var parameters = new object[expression.Parameter.Count];
            var checkValues = new object[expression.Parameter.Count];
            var checkValueTypes = new AttributeType[expression.Parameter.Count];
            var hasResults = new bool[expression.Parameter.Count];
            for (var i = 0; i < expression.Parameter.Count; i++)
            {
                var parameterAttributeExpression = expression.Parameter[i] as AttributeExpression;
                switch (expression.BracketFunctionType)
                {
                    // For the first argument of the date functions and the second argument of
                    // Cast, a bare name is taken as a keyword and passed as a string instead of
                    // being looked up as a column. For example, DATEADD(day, ...) passes "day" as
                    // text.
                    case BracketFunctionType.DateAdd when i == 0 && parameterAttributeExpression != null:
                    case BracketFunctionType.DateDiff when i == 0 && parameterAttributeExpression != null:
                    case BracketFunctionType.DatePart when i == 0 && parameterAttributeExpression != null:
                    case BracketFunctionType.Cast when i == 1 && parameterAttributeExpression != null:
                        parameters[i] = parameterAttributeExpression.AttributeName;
                        break;
                    default:
                        // The visit may return a replacement node, so the result is written back.
                        // The shared state is copied at once, because the next parameter's visit
                        // overwrites it.
                        expression.Parameter[i] = expression.Parameter[i].AcceptVisitor(this);
                        parameters[i] = _currentValue;
                        checkValues[i] = _checkValue;
                        checkValueTypes[i] = _checkValueType;
                        hasResults[i] = _hasResult;
                        break;
                }
            }

            expression.CheckAndAddAttributeType();

            switch (expression.BracketFunctionType)
            {
                case BracketFunctionType.Reverse:
                    _currentValue = StringValidation.Reverse(parameters[0] as string);
                    break;
                case BracketFunctionType.PatIndex:
                    _currentValue = StringValidation.PatIndex(parameters[0] as string, parameters[1] as string);
                    break;
                case BracketFunctionType.Left:
                    // The length argument must be a boxed int; a long or short value makes the
                    // unboxing throw.
                    _currentValue = StringValidation.Left(parameters[0] as string, (int)parameters[1]);
                    break;
                case BracketFunctionType.Len:
                    _currentValue = StringValidation.Len(parameters[0] as string);
                    break;
                case BracketFunctionType.LTrim:
                    _currentValue = StringValidation.LTrim(parameters[0] as string);
                    break;
                case BracketFunctionType.Replace:
                    _currentValue = StringValidation.Replace(parameters[0] as string, parameters[1] as string, parameters[2] as string);
                    break;
                case BracketFunctionType.Right:
                    _currentValue = StringValidation.Right(parameters[0] as string, (int)parameters[1]);
                    break;
                case BracketFunctionType.RTrim:
                    _currentValue = StringValidation.RTrim(parameters[0] as string);
                    break;
                case BracketFunctionType.SubString:
                    _currentValue = StringValidation.SubString(parameters[0] as string, (int)parameters[1], (int)parameters[2]);
                    break;
                case BracketFunctionType.IsNull:
                    // Takes the first value unless it is null; a DBNull from a column has already
                    // been turned into null by the attribute visit.
                    _currentValue = parameters[0] ?? parameters[1];
                    break;
                case BracketFunctionType.GetDate:
                    _currentValue = DateTime.UtcNow;
                    break;
                case BracketFunctionType.DateAdd:
                    _currentValue = DateValidation.DateAdd(parameters);
                    break;
                case BracketFunctionType.DateDiff:
                    _currentValue = DateValidation.DateDiff(parameters);
                    break;
                case BracketFunctionType.DatePart:
                    _currentValue = DateValidation.DatePart(parameters);
                    break;
                case BracketFunctionType.Cast:
                    _currentValue = CastValueMatrix.Cast(expression, parameters);
                    break;
                case BracketFunctionType.Abs:
                    break;
                case BracketFunctionType.Coalesce:
                    // Returns the first non-null parameter, or null when every parameter is null.
                    _currentValue = Array.Find(parameters, v => v != null);
                    break;
                case BracketFunctionType.NoBracketFunctionType:
                    if (expression.OperatorType == OperatorType.In)
                    {
                        switch (expression.InFunctionType)
                        {
                            case InFunctionType.In:
                                _currentValue = InExpressionValidator.ValidateIn(expression, parameters);
                                break;
                            case InFunctionType.NotIn:
                                _currentValue = InExpressionValidator.ValidateNotIn(expression, parameters);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    if (expression.OperatorType == OperatorType.CaseSearch)
                    {
                        // A searched CASE takes the first branch that produced a result. If none
                        // did, the result is null.
                        _currentValue = null;
                        // With a row where a = 2, CASE WHEN a = 1 THEN 'x' ELSE 'y' END gives the
                        // THEN parameter no result and the ELSE parameter a result, so the value
                        // is 'y'.
                        for (var i = 0; i < parameters.Length; i++)
                        {
                            if (!hasResults[i])
                                continue;

                            _currentValue = parameters[i];
                            break;
                        }
                    }

                    if (expression.OperatorType == OperatorType.CaseSimple)
                    {
                        // A simple CASE has the operand first and an optional ELSE last, with the
                        // WHEN/THEN branches between them. The loop compares the operand with each
                        // branch's saved WHEN value.
                        var checkValue = parameters[0];
                        var foundEqualValue = false;
                        // Only the last parameter is checked for an ELSE node.
                        var hasElse = expression.Parameter[parameters.Length - 1] is UnaryOperatorExpression elseExpression && elseExpression.OperatorType == OperatorType.Else;
                        // With CASE c WHEN 1 THEN 'a' WHEN 2 THEN 'b' ELSE 'c' END and c = 2, the
                        // loop runs over indices 1 and 2 and matches at index 2, giving 'b'.
                        for (var i = 1; i < parameters.Length - (hasElse ? 1 : 0); i++)
                        {
                            var equalResult = CastValueMatrix.Equal(checkValue, checkValues[i], expression.Parameter[0].AttributeType, checkValueTypes[i]);
                            // Only an explicit false skips a branch; any other result from Equal,
                            // including null, is taken as a match.
                            if (equalResult is bool && (bool)equalResult == false)
                                continue;

                            foundEqualValue = true;
                            _currentValue = parameters[i];
                            break;
                        }

                        // With no match the ELSE value is used when an ELSE is present, otherwise
                        // the result is null.
                        if (!foundEqualValue)
                        {
                            _currentValue = hasElse ? parameters[parameters.Length - 1] : null;
                        }
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The base visitor gets the node only after _currentValue has been set for the parent
            // to read.
            return base.Visit(expression);
        }
    }
}
