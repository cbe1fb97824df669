/*
 * Minimal entry of a schema class table: ID, Name and whether it is fully loaded.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface ISchemaClassTableMember
  {
    Guid ID { get; }

    string Name { get; }

    bool IsFullyLoaded { get; }
  }
}
