/*
 * Covariant in T; ConstructCopy reads parseString from position, and the ref lets it move the
 * caller's position.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal interface IKeywordStateEnabled<out T>
  {
    T ConstructCopy(string parseString, ref int position);
  }
}
