/*
 * Flags enum with one bit per weekday, so Monday | Friday combines to 1 + 16 = 17.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  [Flags]
  public enum DaysWeek
  {
    Monday = 1,
    Tuesday = Monday << 1,
    Wednesday = Tuesday << 1,
    Thursday = Wednesday << 1,
    Friday = Thursday << 1,
    Saturday = Friday << 1,
    Sunday = Saturday << 1
  };
}
