/*
 * Maps the keywords of the query language to the token expressions the grammar works with.
 * CreateKeywords fills one static KeywordState, and TryParse matches it at the current position
 * and lets PostParse settle the token and its end. Function and table alias matches without a
 * following bracket are dropped. On failure the parser state is untouched, so the next parser in
 * ExpressionGrammar's list, the attribute name parser, can read the same text.
 */
namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads the keywords of the query language (operators, functions, CASE parts) through a
    /// state machine; case does not matter and the longest keyword wins, so NOT IN beats NOT. A
    /// function name counts as keyword only when an opening bracket follows, otherwise it is left
    /// to the attribute name parser.
    /// </summary>
    internal class KeywordParser : ITokenParser
    {
        /// <summary>
        /// Built once when the class is initialized and shared by all instances; entries are only
        /// added during creation.
        /// </summary>
        private static readonly KeywordState<BaseExpression> Keywords = CreateKeywords();

        private static KeywordState<BaseExpression> CreateKeywords()
        {
            var keywords = new KeywordState<BaseExpression>();

            // AND and OR get their own operator types because ParseAnd and ParseExpression loop on
            // exactly those. LIKE uses OperatorType.Logical, which ParseComparison handles like
            // the comparison operators.
            keywords.Add("AND#", new BinaryOperatorExpression(OperatorType.LogicalAnd, BinaryOperatorSubType.And));
            keywords.Add("OR#", new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or));
            keywords.Add("LIKE#", new BinaryOperatorExpression(OperatorType.Logical, BinaryOperatorSubType.Like));
            // NOT is a prefix operator taken by ParseNot, while the two IS forms are postfix and
            // attach in ParseComparison to the value before them.
            keywords.Add("NOT#", new UnaryOperatorExpression(OperatorType.Not));
            keywords.Add("IS NULL#", new UnaryOperatorExpression(OperatorType.LogicalIsNull, UnaryOperatorSubType.IsNull));
            keywords.Add("IS NOT NULL#", new UnaryOperatorExpression(OperatorType.LogicalIsNull, UnaryOperatorSubType.IsNotNull));
            // IN and NOT IN are function tokens with an InFunctionType. ParseComparison adds the
            // tested value as their first parameter, and TryParse exempts them from the bracket
            // check, since a single operand may follow.
            keywords.Add("IN#", new FunctionOperatorExpression(InFunctionType.In));
            keywords.Add("NOT IN#", new FunctionOperatorExpression(InFunctionType.NotIn));
            keywords.Add("NULL#", new LiteralExpression("NULL", AttributeType.Null));
            // AS is only a helper token; ParseAlias then reads the alias after it as a plain name.
            keywords.Add("AS#", new ParseHelperOperatorType(OperatorType.As));

            // CASE WHEN leaves the position in front of WHEN (see ConstructCopy).
            keywords.Add("CASE#", new FunctionOperatorExpression(OperatorType.CaseSimple));
            // CASE alone yields the simple form, whose compared value ParseCase reads first; CASE
            // WHEN yields the searched form.
            keywords.Add("CASE WHEN#", new FunctionOperatorExpression(OperatorType.CaseSearch));
            keywords.Add("WHEN#", new UnaryOperatorExpression(OperatorType.When));
            keywords.Add("THEN#", new BinaryOperatorExpression(OperatorType.Then));
            keywords.Add("ELSE#", new UnaryOperatorExpression(OperatorType.Else));
            keywords.Add("END#", new ParseHelperOperatorType(OperatorType.End));

            // COUNT turns into a distinct count later, when ParseArguments finds DISTINCT as its
            // first argument.
            keywords.Add("COUNT#", new FunctionOperatorExpression(AggregateFunctionType.Count));
            keywords.Add("SUM#", new FunctionOperatorExpression(AggregateFunctionType.Sum));
            keywords.Add("MAX#", new FunctionOperatorExpression(AggregateFunctionType.Max));
            keywords.Add("MIN#", new FunctionOperatorExpression(AggregateFunctionType.Min));

            // Plain bracket functions; ParseOperand reads their argument list and returns them as
            // operands.
            keywords.Add("REVERSE#", new FunctionOperatorExpression(BracketFunctionType.Reverse));
            keywords.Add("ISNULL#", new FunctionOperatorExpression(BracketFunctionType.IsNull));
            keywords.Add("CURRENTUSERID#", new FunctionOperatorExpression(BracketFunctionType.CurrentUserID));
            keywords.Add("INTERACTIVEUSERID#", new FunctionOperatorExpression(BracketFunctionType.InteractiveUserID));
            keywords.Add("GETDATE#", new FunctionOperatorExpression(BracketFunctionType.GetDate));
            keywords.Add("COALESCE#", new FunctionOperatorExpression(BracketFunctionType.Coalesce));
            keywords.Add("EXISTS#", new FunctionOperatorExpression(BracketFunctionType.Exists));
            keywords.Add("PATINDEX#", new FunctionOperatorExpression(BracketFunctionType.PatIndex));
            keywords.Add("LEFT#", new FunctionOperatorExpression(BracketFunctionType.Left));
            keywords.Add("LEN#", new FunctionOperatorExpression(BracketFunctionType.Len));
            keywords.Add("LTRIM#", new FunctionOperatorExpression(BracketFunctionType.LTrim));
            keywords.Add("REPLACE#", new FunctionOperatorExpression(BracketFunctionType.Replace));
            keywords.Add("RIGHT#", new FunctionOperatorExpression(BracketFunctionType.Right));
            keywords.Add("RTRIM#", new FunctionOperatorExpression(BracketFunctionType.RTrim));
            keywords.Add("SUBSTRING#", new FunctionOperatorExpression(BracketFunctionType.SubString));
            keywords.Add("DATEADD#", new FunctionOperatorExpression(BracketFunctionType.DateAdd));
            keywords.Add("DATEDIFF#", new FunctionOperatorExpression(BracketFunctionType.DateDiff));
            keywords.Add("DATEPART#", new FunctionOperatorExpression(BracketFunctionType.DatePart));
            keywords.Add("NEWID#", new FunctionOperatorExpression(BracketFunctionType.NewID));
            keywords.Add("CAST#", new FunctionOperatorExpression(BracketFunctionType.Cast));
            keywords.Add("ISUSEDINTYPE#", new FunctionOperatorExpression(BracketFunctionType.IsUsedInType));
            keywords.Add("ABS#", new FunctionOperatorExpression(BracketFunctionType.Abs));
            keywords.Add("SUBQUERY#", new SubQueryFunctionOperatorExpression());
            keywords.Add("COMBINE#", new CombineFunctionOperatorExpression());
            keywords.Add("CURRENTSECURITY#", new SecurityFunctionOperatorExpression());
            keywords.Add("IFDEF#", new IfDefFunctionOperatorExpression());
            keywords.Add("SUBFILTER#", new SubFilterFunctionOperatorExpression());

            // Table alias operators: ParsePathElement reads their arguments and then the path
            // behind them, as in T(Class).Name.
            keywords.Add("T#", new TableAliasOperatorExpression(BracketFunctionType.TOperator));
            keywords.Add("JOIN#", new TableAliasOperatorExpression(BracketFunctionType.Join));
            keywords.Add("TYPECONTEXT#", new TableAliasOperatorExpression(BracketFunctionType.TypeClassOperator));
            keywords.Add("RECURSIVE#", new TableAliasOperatorExpression(BracketFunctionType.Recursive));

            return keywords;
        }

        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            // Only a letter can start a keyword, so digits, symbols and bracketed names fall
            // through at once without a lookup.
            if (position >= parseString.Length || !char.IsLetter(parseString[position])) return false;

            BaseExpression keyword = Keywords.match(parseString, ref position);
            if (keyword == null) return false;

            // PostParse supplies the token that is handed out and the position where it ends.
            keyword = keyword.PostParse(parseString, position, out position);
            // In "Count > 3", COUNT matches but no bracket follows, so false is returned and the
            // attribute name parser reads Count as a name. "COUNT (x)" passes because the
            // whitespace before the bracket is skipped.
            if ((keyword is FunctionOperatorExpression function && function.InFunctionType == InFunctionType.NoInFunctionType &&
                 function.OperatorType != OperatorType.CaseSimple && function.OperatorType != OperatorType.CaseSearch ||
                 keyword is TableAliasOperatorExpression) && !IsFollowedByOpenBracket(parseString, position))
                return false;

            parserState.Token = keyword;
            parserState.Position = position;
            return true;
        }

        private static bool IsFollowedByOpenBracket(string parseString, int position)
        {
            // Works on its own copy of the position, so no whitespace is consumed here; NextToken
            // skips it again before reading the bracket token.
            if (WhiteSpaceParser.SkipWhiteSpace(parseString, ref position)) position++;
            return position < parseString.Length && parseString[position] == '(';
        }
    }
}
