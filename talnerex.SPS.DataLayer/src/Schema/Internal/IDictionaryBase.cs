/*
 * Read-only keyed collection; Count is a method here, unlike the property in
 * IDictionarySchemaBase.
 */
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IDictionaryBase<TKey, TItem>: IEnumerable<TItem>
  {
    TItem this[TKey key] { get; }
    bool ContainsKey(TKey key);
    int Count();
    ICollection<TKey> Keys { get; }
  }
}
