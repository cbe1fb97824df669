namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads a string literal in single quotes; a doubled quote stands for one quote, as in SQL.
    /// The literal keeps its text with the enclosing quotes, e.g. 'it''s'.
    /// </summary>
    internal class StringLiteralParser : ITokenParser
    {
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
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

            parserState.Token = new LiteralExpression(parseString.Substring(parserState.Position, position + 1 - parserState.Position), AttributeType.StringType);
            parserState.Position = position + 1;
            return true;
        }
    }
}
