/*
 * Minimal public identity, made of a Guid ID and a Name.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema
{
  public interface ISPSBase
  {
    Guid ID { get; }
    string Name { get; }
  }
}
