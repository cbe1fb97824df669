using System.Globalization;

namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads a number without sign: digits give an int literal (long when too big for int), digits
    /// with a decimal point a float literal. The literal keeps the text as written, e.g. "42".
    /// </summary>
    internal class NumberLiteralParser : ITokenParser
    {
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            if (position >= parseString.Length || !char.IsDigit(parseString[position])) return false;

            while (position < parseString.Length && char.IsDigit(parseString[position])) position++;
            bool isFloat = false;
            if (position + 1 < parseString.Length && parseString[position] == '.' && char.IsDigit(parseString[position + 1]))
            {
                isFloat = true;
                position++;
                while (position < parseString.Length && char.IsDigit(parseString[position])) position++;
            }

            string text = parseString.Substring(parserState.Position, position - parserState.Position);
            AttributeType attributeType;
            if (isFloat)
                attributeType = AttributeType.FloatType;
            else if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out _))
                attributeType = AttributeType.IntType;
            else if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out _))
                attributeType = AttributeType.LongType;
            else
                throw ExpressionParserException.BuildException("NumberTooLarge", text);

            parserState.Token = new LiteralExpression(text, attributeType);
            parserState.Position = position;
            return true;
        }
    }
}
