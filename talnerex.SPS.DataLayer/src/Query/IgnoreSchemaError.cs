/*
 * Flags that can be combined: VirtualEnd | Parameter is 3 and ignores both.
 */
using System;

namespace talnerex.SPS.DataLayer.Query
{
  [Flags]
  public enum IgnoreSchemaError
  {
    None = 0,
    VirtualEnd = 1,
    Parameter = 2,
  }
}
