/*
 * Turns the operator or bracket character at the parser position into a token: a binary operator
 * with its operator group and subtype, or a parse helper for brackets, comma, dot and the closing
 * square bracket. On a match it stores the token in the shared parser state and moves the position
 * past the one or two characters it read. On no match it returns false and leaves the state
 * untouched, so another token parser can try the same position.
 */
namespace talnerex.SPS.DataLayer.Query.TokenParser
{
    /// <summary>
    /// Reads the operator and bracket characters: comparisons (=, &lt;&gt;, !=, &lt;, &gt;, &lt;=, &gt;=),
    /// arithmetic (+, -, *, /, %), bit operators (&amp;, |, ^), round brackets, comma, dot and the
    /// closing square bracket of a condition.
    /// </summary>
    internal class SymbolParser : ITokenParser
    {
        public bool TryParse(string parseString, ParserState parserState)
        {
            int position = parserState.Position;
            if (position >= parseString.Length) return false;

            // One character of lookahead decides the two-character operators. Past the end it is
            // '\0', which matches no second character, so a trailing '<' reads as Lower.
            char next = position + 1 < parseString.Length ? parseString[position + 1] : '\0';
            BaseExpression token;
            // Only the two-character forms set length to 2. For example, "<=" at position 5 moves
            // Position to 7, while "<" alone moves it to 6.
            int length = 1;
            switch (parseString[position])
            {
                case '=': token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal); break;
                case '<':
                    if (next == '>') { token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.UnEqual); length = 2; }
                    else if (next == '=') { token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.LowerEqual); length = 2; }
                    else token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Lower);
                    break;
                case '>':
                    if (next == '=') { token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.GreaterEqual); length = 2; }
                    else token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Greater);
                    break;
                case '!':
                    // A '!' without a following '=' is no operator here, so the parser reports no
                    // match and sets nothing.
                    if (next != '=') return false;
                    token = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.UnEqual);
                    length = 2;
                    break;
                case '+': token = new BinaryOperatorExpression(OperatorType.PlusMinus, BinaryOperatorSubType.Plus); break;
                case '-': token = new BinaryOperatorExpression(OperatorType.PlusMinus, BinaryOperatorSubType.Minus); break;
                // Multiply, divide and modulo are grouped under PlusMinus together with + and -.
                case '*': token = new BinaryOperatorExpression(OperatorType.PlusMinus, BinaryOperatorSubType.Multiply); break;
                case '/': token = new BinaryOperatorExpression(OperatorType.PlusMinus, BinaryOperatorSubType.Divide); break;
                case '%': token = new BinaryOperatorExpression(OperatorType.PlusMinus, BinaryOperatorSubType.Modulo); break;
                case '&': token = new BinaryOperatorExpression(OperatorType.Binary, BinaryOperatorSubType.BinaryAnd); break;
                case '|': token = new BinaryOperatorExpression(OperatorType.Binary, BinaryOperatorSubType.BinaryOr); break;
                case '^': token = new BinaryOperatorExpression(OperatorType.Binary, BinaryOperatorSubType.BinaryXor); break;
                case '(': token = new ParseHelperOperatorType(OperatorType.OpenBracket); break;
                case ')': token = new ParseHelperOperatorType(OperatorType.CloseBracket); break;
                case ',': token = new ParseHelperOperatorType(OperatorType.Comma); break;
                case '.': token = new ParseHelperOperatorType(OperatorType.Dot); break;
                case ']': token = new ParseHelperOperatorType(OperatorType.CloseCollectionBracket); break;
                // Any other character, such as '[', is left to the other token parsers.
                default: return false;
            }

            parserState.Token = token;
            // Position moves past the whole operator, so the next token parser starts right after
            // it.
            parserState.Position = position + length;
            return true;
        }
    }
}
