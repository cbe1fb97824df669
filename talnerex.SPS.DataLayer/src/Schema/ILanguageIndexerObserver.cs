/*
 * Callbacks after a value for an LCID is inserted, removed or set.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  internal interface ILanguageIndexerObserver
  {
    void OnInsertComplete(int lcid, string value);
    void OnRemoveComplete(int lcid);
    void OnSetComplete(int lcid, string value);
  }
}
