/*
 * Read-only collection looked up by Guid or by string. The out modifier makes it covariant, so an
 * IDictionarySchemaBase<IAttribute> converts to IDictionarySchemaBase<ISchemaItem>.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IDictionarySchemaBase<out TItem>: IEnumerable<TItem>
  {
    TItem this[Guid key] { get; }
    bool Contains(Guid key);
    TItem this[string key] { get; }
    bool Contains(string key);
    int Count { get; }
  }
}
