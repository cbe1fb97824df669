/*
 * Flag values for trigger events that can be combined; for example Update | Insert is 0x01 | 0x04
 * = 5.
 */
using System;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  [Flags]
  internal enum TriggerType
  {
    Update = 0x01,
    Delete = 0x02,
    Insert = 0x04
  }
}
