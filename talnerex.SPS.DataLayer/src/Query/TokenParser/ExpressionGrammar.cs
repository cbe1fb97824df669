using System;

namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Builds the expression tree from the tokens, one token ahead. Binding from weakest to
    /// strongest: OR, AND, NOT, comparisons (=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, LIKE, IN, NOT IN,
    /// IS [NOT] NULL), + - &amp; | ^, * / %, unary minus, operands. An operand is a literal, a
    /// parameter, a bracketed expression, a CASE, a function call or a path such as
    /// A.=B.{J1}C or T(Class)[condition]: after a name, "." leads to the child attribute and
    /// "[" to a child condition closed by "]", each optionally followed by the join type
    /// (= inner, &lt; left, &gt; right) and a join name in braces.
    /// </summary>
    internal class ExpressionGrammar
    {
        private static readonly WhiteSpaceParser WhiteSpace = new WhiteSpaceParser();

        private static readonly ITokenParser[] TokenParsers =
        {
            new StringLiteralParser(),
            new NumberLiteralParser(),
            new ParameterParser(),
            new KeywordParser(),
            new AttributeNameParser(),
            new SymbolParser()
        };

        private readonly ParserState _state;

        // End of the token before the current one, so the text of a column can be cut out.
        private int _previousTokenEnd;

        internal ExpressionGrammar(string parseString)
        {
            _state = new ParserState(parseString);
            NextToken();
        }

        private BaseExpression Token => _state.Token;

        internal bool AtEnd => IsToken(OperatorType.Eof);

        #region tokens

        private void NextToken()
        {
            _previousTokenEnd = _state.Position;
            WhiteSpace.TryParse(_state.ParseString, _state);
            _state.TokenStart = _state.Position;
            if (_state.AtEnd)
            {
                _state.Token = new ParseHelperOperatorType(OperatorType.Eof);
                return;
            }
            foreach (ITokenParser tokenParser in TokenParsers)
            {
                if (tokenParser.TryParse(_state.ParseString, _state)) return;
            }
            throw ExpressionParserException.BuildException("IllegalCharacter", _state.Current, _state.Position);
        }

        private bool IsToken(OperatorType helperType)
        {
            return Token is ParseHelperOperatorType && Token.OperatorType == helperType;
        }

        private void Expect(OperatorType helperType)
        {
            if (!IsToken(helperType)) throw Unexpected();
        }

        internal bool SkipComma()
        {
            if (!IsToken(OperatorType.Comma)) return false;
            NextToken();
            return true;
        }

        private ExpressionParserException Unexpected()
        {
            if (AtEnd) return ExpressionParserException.BuildException("UnexpectedEndOfExpression", _state.ParseString);
            return ExpressionParserException.BuildException("UnexpectedToken",
                _state.ParseString.Substring(_state.TokenStart, _state.Position - _state.TokenStart), _state.TokenStart);
        }

        /// <summary>
        /// Text from start up to the end of the token before the current one.
        /// </summary>
        internal string TextFrom(int start)
        {
            return _state.ParseString.Substring(start, _previousTokenEnd - start).Trim();
        }

        internal int CurrentTokenStart => _state.TokenStart;

        /// <summary>
        /// Throws unless the whole text has been read.
        /// </summary>
        internal void ExpectEnd()
        {
            if (!AtEnd) throw Unexpected();
        }

        /// <summary>
        /// Hands the parameters met since the last call to the expression and forgets them.
        /// </summary>
        internal void MoveParametersTo(BaseExpression expression)
        {
            foreach (var parameter in _state.Parameters)
            {
                if (!expression.AsqlParameter.ContainsKey(parameter.Key))
                    expression.AsqlParameter.Add(parameter.Key, parameter.Value);
            }
            _state.Parameters.Clear();
        }

        #endregion

        #region expressions

        /// <summary>
        /// Reads one expression; stops in front of the first token that cannot continue it.
        /// </summary>
        internal BaseExpression ParseExpression()
        {
            BaseExpression left = ParseAnd();
            while (Token.OperatorType == OperatorType.LogicalOr)
            {
                var or = (BinaryOperatorExpression)Token;
                NextToken();
                or.LeftExpression = left;
                or.RightExpression = ParseAnd();
                left = or;
            }
            return left;
        }

        /// <summary>
        /// Reads "AS name" if it follows and returns the name, otherwise null.
        /// </summary>
        internal string ParseAlias()
        {
            if (!IsToken(OperatorType.As)) return null;
            // The alias is read as a plain name, so keywords such as T or Count can serve as alias.
            int position = _state.Position;
            if (WhiteSpaceParser.SkipWhiteSpace(_state.ParseString, ref position)) position++;
            string alias = AttributeNameParser.ReadName(_state.ParseString, ref position);
            if (alias == null) throw ExpressionParserException.BuildException("AsMissing");
            _state.Position = position;
            NextToken();
            return alias;
        }

        private BaseExpression ParseAnd()
        {
            BaseExpression left = ParseNot();
            while (Token.OperatorType == OperatorType.LogicalAnd)
            {
                var and = (BinaryOperatorExpression)Token;
                NextToken();
                and.LeftExpression = left;
                and.RightExpression = ParseNot();
                left = and;
            }
            return left;
        }

        private BaseExpression ParseNot()
        {
            if (Token is UnaryOperatorExpression not && not.OperatorType == OperatorType.Not)
            {
                NextToken();
                not.Expression = ParseNot();
                return not;
            }
            return ParseComparison();
        }

        private BaseExpression ParseComparison()
        {
            BaseExpression left = ParseAdditive();
            while (true)
            {
                if (Token is BinaryOperatorExpression compare &&
                    (compare.OperatorType == OperatorType.Compare || compare.OperatorType == OperatorType.Logical))
                {
                    NextToken();
                    compare.LeftExpression = left;
                    compare.RightExpression = ParseAdditive();
                    left = compare;
                }
                else if (Token is FunctionOperatorExpression inFunction && inFunction.InFunctionType != InFunctionType.NoInFunctionType)
                {
                    NextToken();
                    left = ParseInList(inFunction, left);
                }
                else if (Token is UnaryOperatorExpression isNull && isNull.OperatorType == OperatorType.LogicalIsNull)
                {
                    NextToken();
                    isNull.Expression = left;
                    left = isNull;
                }
                else
                {
                    return left;
                }
            }
        }

        /// <summary>
        /// The tested value is the first parameter, the list items follow: either a bracketed
        /// list or a single operand such as SUBQUERY(...) or a list parameter.
        /// </summary>
        private BaseExpression ParseInList(FunctionOperatorExpression inFunction, BaseExpression left)
        {
            inFunction.Parameter.Add(left);
            if (IsToken(OperatorType.OpenBracket))
            {
                NextToken();
                do
                {
                    inFunction.Parameter.Add(ParseExpression());
                } while (SkipComma());
                Expect(OperatorType.CloseBracket);
                NextToken();
            }
            else
            {
                inFunction.Parameter.Add(ParseUnary());
            }
            return inFunction;
        }

        private BaseExpression ParseAdditive()
        {
            BaseExpression left = ParseMultiplicative();
            while (Token is BinaryOperatorExpression additive &&
                   (additive.OperatorType == OperatorType.Binary ||
                    additive.OperatorType == OperatorType.PlusMinus &&
                    (additive.BinaryOperatorSubType == BinaryOperatorSubType.Plus || additive.BinaryOperatorSubType == BinaryOperatorSubType.Minus)))
            {
                NextToken();
                additive.LeftExpression = left;
                additive.RightExpression = ParseMultiplicative();
                left = additive;
            }
            return left;
        }

        private BaseExpression ParseMultiplicative()
        {
            BaseExpression left = ParseUnary();
            while (Token is BinaryOperatorExpression multiplicative && multiplicative.OperatorType == OperatorType.PlusMinus &&
                   (multiplicative.BinaryOperatorSubType == BinaryOperatorSubType.Multiply ||
                    multiplicative.BinaryOperatorSubType == BinaryOperatorSubType.Divide ||
                    multiplicative.BinaryOperatorSubType == BinaryOperatorSubType.Modulo))
            {
                NextToken();
                multiplicative.LeftExpression = left;
                multiplicative.RightExpression = ParseUnary();
                left = multiplicative;
            }
            return left;
        }

        private BaseExpression ParseUnary()
        {
            if (Token is BinaryOperatorExpression sign && sign.OperatorType == OperatorType.PlusMinus)
            {
                if (sign.BinaryOperatorSubType == BinaryOperatorSubType.Minus)
                {
                    NextToken();
                    return new UnaryOperatorExpression(OperatorType.Minus) { Expression = ParseUnary() };
                }
                if (sign.BinaryOperatorSubType == BinaryOperatorSubType.Plus)
                {
                    NextToken();
                    return ParseUnary();
                }
            }
            return ParseOperand();
        }

        private BaseExpression ParseOperand()
        {
            switch (Token)
            {
                case LiteralExpression literal:
                    NextToken();
                    return literal;
                case ParseHelperOperatorType _ when Token.OperatorType == OperatorType.OpenBracket:
                    NextToken();
                    BaseExpression inner = ParseExpression();
                    Expect(OperatorType.CloseBracket);
                    NextToken();
                    return inner;
                case FunctionOperatorExpression caseFunction when caseFunction.OperatorType == OperatorType.CaseSimple ||
                                                                  caseFunction.OperatorType == OperatorType.CaseSearch:
                    return ParseCase(caseFunction);
                case FunctionOperatorExpression function when function.InFunctionType == InFunctionType.NoInFunctionType:
                    ParseArguments(function);
                    NextToken();
                    return function;
            }
            return ParsePathElement();
        }

        /// <summary>
        /// Reads an attribute, a table alias operator such as T(Class) or the asterisk, with the
        /// path that follows it.
        /// </summary>
        private BaseExpression ParsePathElement()
        {
            switch (Token)
            {
                case TableAliasOperatorExpression tableAlias:
                    ParseArguments(tableAlias);
                    return ParsePath(tableAlias);
                case AttributeExpression attribute:
                    return ParsePath(attribute);
                case BinaryOperatorExpression asterisk when asterisk.BinaryOperatorSubType == BinaryOperatorSubType.Multiply:
                    NextToken();
                    return new AttributeExpression("*", AttributeType.Asterisk);
            }
            throw Unexpected();
        }

        /// <summary>
        /// Looks at the character right behind the element: "." continues the path, "[" starts a
        /// child condition; anything else ends the element.
        /// </summary>
        private BaseExpression ParsePath(BaseExpressionWithChilds element)
        {
            char separator = _state.Current;
            if (separator != '.' && separator != '[')
            {
                NextToken();
                return element;
            }

            _state.Position++;
            ParseJoin(element);
            NextToken();
            if (separator == '.')
            {
                element.ChildExpression = ParsePathElement();
            }
            else
            {
                element.ChildExpression = ParseExpression();
                Expect(OperatorType.CloseCollectionBracket);
                NextToken();
            }
            return element;
        }

        /// <summary>
        /// Reads the optional join type (= inner, &lt; left, &gt; right) and join name ({name}).
        /// </summary>
        private void ParseJoin(BaseExpressionWithChilds element)
        {
            switch (_state.Current)
            {
                case '=':
                    element.JoinType = JoinType.InnerJoin;
                    _state.Position++;
                    break;
                case '<':
                    element.JoinType = JoinType.LeftJoin;
                    _state.Position++;
                    break;
                case '>':
                    element.JoinType = JoinType.RightJoin;
                    _state.Position++;
                    break;
            }
            if (_state.Current == '{')
            {
                int end = _state.ParseString.IndexOf('}', _state.Position);
                if (end < 0) throw ExpressionParserException.BuildException("JoinNameNotClosed", _state.Position);
                element.JoinName = _state.ParseString.Substring(_state.Position + 1, end - _state.Position - 1);
                _state.Position = end + 1;
            }
        }

        /// <summary>
        /// Reads the bracketed argument list of a function; the current token is the function
        /// name. Ends on the closing bracket without reading past it. Arguments may carry an
        /// alias (SUBQUERY(Class AS a, ...)); COUNT(DISTINCT x) becomes a distinct count.
        /// </summary>
        private void ParseArguments(BaseExpression function)
        {
            NextToken();
            Expect(OperatorType.OpenBracket);
            NextToken();
            if (IsToken(OperatorType.CloseBracket)) return;

            if (function is FunctionOperatorExpression count && count.AggregateFunctionType == AggregateFunctionType.Count &&
                Token is AttributeExpression distinct && _state.Current != '.' && _state.Current != '[' &&
                string.Equals(distinct.AttributeName, "DISTINCT", StringComparison.OrdinalIgnoreCase))
            {
                count.SetAggregateFunctionType(AggregateFunctionType.CountDistinct);
                NextToken();
            }

            do
            {
                BaseExpression argument = ParseExpression();
                string alias = ParseAlias();
                if (alias != null) argument.DataSetColumnName = alias;
                function.Parameter.Add(argument);
            } while (SkipComma());
            Expect(OperatorType.CloseBracket);
        }

        /// <summary>
        /// CASE value WHEN a THEN b ... [ELSE c] END or CASE WHEN condition THEN b ... [ELSE c] END.
        /// Each branch becomes a WHEN node over a THEN pair, the ELSE an ELSE node; the simple form
        /// has the compared value as first parameter.
        /// </summary>
        private BaseExpression ParseCase(FunctionOperatorExpression caseFunction)
        {
            NextToken();
            if (caseFunction.OperatorType == OperatorType.CaseSimple)
                caseFunction.Parameter.Add(ParseExpression());
            if (Token.OperatorType != OperatorType.When)
                throw ExpressionParserException.BuildException("CaseOpWhenExpected");

            while (Token.OperatorType == OperatorType.When)
            {
                NextToken();
                BaseExpression condition = ParseExpression();
                if (Token.OperatorType != OperatorType.Then)
                    throw ExpressionParserException.BuildException("CaseOpThenExpected");
                NextToken();
                BaseExpression result = ParseExpression();
                caseFunction.Parameter.Add(UnaryOperatorExpression.ConstructWhenThen(condition, result));
            }
            if (Token.OperatorType == OperatorType.Else)
            {
                var elseExpression = (UnaryOperatorExpression)Token;
                NextToken();
                elseExpression.Expression = ParseExpression();
                caseFunction.Parameter.Add(elseExpression);
            }
            if (!IsToken(OperatorType.End))
                throw ExpressionParserException.BuildException("CaseOpEndExpected");
            NextToken();
            return caseFunction;
        }

        #endregion
    }
}
