using System.Globalization;
using talnerex.SPS.DataLayer;

namespace Valnonex.BizLogic.Common.PickupHelper
{
  /// <summary>
  /// Display strings of pickup values (the schema's lookup lists such as states, types and
  /// payment cycles): the DisplayString of the pickup row whose Value is the given number.
  /// </summary>
  public static class PickupHelper
  {
    private const string ValueAttribute = "Value";
    private const string DisplayStringAttribute = "DisplayString";
    private const string ObjectStatePickupName = "SPSCommonPickupObjectStatus";
    private const string ObjectStateReasonPickupName = "SPSCommonPickupObjectStateReason";

    /// <summary>
    /// The display string of value in the pickup; the number itself when the pickup has no
    /// (or more than one) row for it.
    /// </summary>
    public static string GetDisplayString(string pickupName, int value)
    {
      return PickupBroker.Instance.GetPickupValueString(pickupName, PickupHelper.DisplayStringAttribute, PickupHelper.ValueAttribute, value)
             ?? value.ToString(CultureInfo.InvariantCulture);
    }

    public static string ToDisplayString(string pickupName, int value)
    {
      return PickupHelper.GetDisplayString(pickupName, value);
    }

    /// <summary>Display string of an object state (SPSCommonClassBase.State).</summary>
    public static string ObjectStateToDisplayString(int state)
    {
      return PickupHelper.GetDisplayString(PickupHelper.ObjectStatePickupName, state);
    }

    /// <summary>Display string of an object state reason (SPSCommonClassBase.Reason).</summary>
    public static string ObjectStateReasonToDisplayString(int reason)
    {
      return PickupHelper.GetDisplayString(PickupHelper.ObjectStateReasonPickupName, reason);
    }
  }
}
