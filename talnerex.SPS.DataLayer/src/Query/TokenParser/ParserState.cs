using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// State of one parse run: the text, the position reached and the token read last. A token
    /// parser that recognizes its token stores it in Token and moves Position behind it.
    /// </summary>
    internal class ParserState
    {
        internal ParserState(string parseString)
        {
            ParseString = parseString ?? string.Empty;
            Position = 0;
            Parameters = new Dictionary<string, LiteralExpression>(System.StringComparer.InvariantCultureIgnoreCase);
        }

        internal string ParseString { get; private set; }

        /// <summary>
        /// Index of the next character to read.
        /// </summary>
        internal int Position { get; set; }

        /// <summary>
        /// The token read last; an Eof helper once the text is used up.
        /// </summary>
        internal BaseExpression Token { get; set; }

        /// <summary>
        /// Index at which the token read last starts, used for error messages and column names.
        /// </summary>
        internal int TokenStart { get; set; }

        /// <summary>
        /// Parameter literals (@name) met so far, by name. A name used twice keeps the first literal.
        /// </summary>
        internal Dictionary<string, LiteralExpression> Parameters { get; private set; }

        internal bool AtEnd => Position >= ParseString.Length;

        /// <summary>
        /// Character at the position, or '\0' at the end of the text.
        /// </summary>
        internal char Current => AtEnd ? '\0' : ParseString[Position];
    }
}
