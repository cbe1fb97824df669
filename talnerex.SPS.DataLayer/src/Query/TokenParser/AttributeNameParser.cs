namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads a name, which may be an attribute, a relation, a class or an alias: letters, digits and
    /// underscores, or any text up to the closing bracket in square brackets, e.g. [Expression-ObjectID]
    /// or [BASE-1].
    /// </summary>
    internal class AttributeNameParser : ITokenParser
    {
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            string name = ReadName(parseString, ref position);
            if (name == null) return false;

            parserState.Token = new AttributeExpression(name);
            parserState.Position = position;
            return true;
        }

        /// <summary>
        /// Returns the name at the position and moves behind it, or null when no name starts there.
        /// </summary>
        internal static string ReadName(string parseString, ref int position)
        {
            if (position >= parseString.Length) return null;

            if (parseString[position] == '[')
            {
                int end = parseString.IndexOf(']', position + 1);
                if (end < 0)
                    throw ExpressionParserException.BuildException("NameBracketNotClosed", position);
                if (end == position + 1)
                    throw ExpressionParserException.BuildException("NameEmpty", position);
                string bracketName = parseString.Substring(position + 1, end - position - 1);
                position = end + 1;
                return bracketName;
            }

            if (!char.IsLetter(parseString[position]) && parseString[position] != '_') return null;
            int start = position;
            while (position < parseString.Length && (char.IsLetterOrDigit(parseString[position]) || parseString[position] == '_'))
                position++;
            return parseString.Substring(start, position - start);
        }
    }
}
