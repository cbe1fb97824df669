namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Skips blanks, tabs and line breaks between tokens.
    /// </summary>
    internal class WhiteSpaceParser : ITokenParser
    {
        /// <summary>
        /// Returns false when there is no whitespace at the position. Otherwise the position is left
        /// on the last whitespace character, one before the next token, and true is returned.
        /// </summary>
        internal static bool SkipWhiteSpace(string parseString, ref int position)
        {
            if (position < 0 || position >= parseString.Length || !char.IsWhiteSpace(parseString[position]))
                return false;
            while (position + 1 < parseString.Length && char.IsWhiteSpace(parseString[position + 1]))
                position++;
            return true;
        }

        /// <summary>
        /// Moves the position behind any whitespace; no token is set.
        /// </summary>
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            if (!SkipWhiteSpace(parseString, ref position)) return false;
            parserState.Position = position + 1;
            return true;
        }
    }
}
