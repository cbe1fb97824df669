/*
 * One parse attempt on a string against a ParserState, with the outcome reported as a bool.
 */
namespace talnerex.SPS.DataLayer.Query.TokenParser
{
  internal interface ITokenParser
  {
    bool TryParse(string parseString, ParserState parserState);
  }
}
