/*
 * Callbacks for an expression that is added or removed, each with its key and index.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal interface IExpressionTableObserver
  {
    void OnAdd(BaseExpression expression, string key, int index);
    void OnRemove(BaseExpression expression, string key, int index);
  }
}
