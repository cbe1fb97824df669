namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads a string literal in single quotes; a doubled quote stands for one quote, as in SQL.
    /// The literal keeps its text with the enclosing quotes, e.g. 'it''s'. A Unicode literal, N'...', reads as the
    /// same literal.
    /// </summary>
    internal class StringLiteralParser : ITokenParser
    {
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            if (position + 1 < parseString.Length && (parseString[position] == 'N' || parseString[position] == 'n') && parseString[position + 1] == '\'')
                position++;
            int start = position;
            if (position >= parseString.Length || parseString[position] != '\'') return false;

            position++;
            while (true)
            {
                if (position >= parseString.Length)
                    throw ExpressionParserException.BuildException("StringNotTerminated", parserState.Position);
                if (parseString[position] == '\'')
                {
                    if (position + 1 < parseString.Length && parseString[position + 1] == '\'')
                    {
                        position += 2;
                        continue;
                    }
                    break;
                }
                position++;
            }

            parserState.Token = new LiteralExpression(parseString.Substring(start, position + 1 - start), AttributeType.StringType);
            parserState.Position = position + 1;
            return true;
        }
    }
}
