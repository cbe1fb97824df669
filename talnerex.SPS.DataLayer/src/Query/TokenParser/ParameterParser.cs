namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads a parameter such as @IDs. It becomes a literal of unknown type that is written as a
    /// query parameter; type and value come from the AsqlParameters bound later.
    /// </summary>
    internal class ParameterParser : ITokenParser
    {
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            if (position >= parseString.Length || parseString[position] != '@') return false;

            position++;
            while (position < parseString.Length && (char.IsLetterOrDigit(parseString[position]) || parseString[position] == '_'))
                position++;
            if (position == parserState.Position + 1)
                throw ExpressionParserException.BuildException("ParameterNameMissing", parserState.Position);

            string name = parseString.Substring(parserState.Position, position - parserState.Position);
            var parameter = new LiteralExpression(name, AttributeType.Unknown)
            {
                ExplicitParameter = true,
                InternalIsParameter = true
            };
            if (!parserState.Parameters.ContainsKey(name)) parserState.Parameters.Add(name, parameter);

            parserState.Token = parameter;
            parserState.Position = position;
            return true;
        }
    }
}
