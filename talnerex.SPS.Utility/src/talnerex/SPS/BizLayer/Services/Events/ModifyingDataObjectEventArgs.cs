using System;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Services.Events
{
  /// <summary>
  /// Raised by a business component before it writes a data object or fragment, so listeners can
  /// look at or change the data first. Exactly one of SpsObject and SpsFragment is set.
  /// </summary>
  public class ModifyingDataObjectEventArgs : EventArgs
  {
    public ModifyingDataObjectEventArgs(SPSObject spsObject)
    {
      this.SpsObject = spsObject;
    }

    public ModifyingDataObjectEventArgs(SPSFragment spsFragment)
    {
      this.SpsFragment = spsFragment;
    }

    public SPSObject SpsObject { get; }

    public SPSFragment SpsFragment { get; }
  }
}
