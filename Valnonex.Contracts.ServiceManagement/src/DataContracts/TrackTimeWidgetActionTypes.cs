/*
 * Numbered from 1, so a default zero matches no action.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public enum TrackTimeWidgetActionTypes
  {
    Open = 1,
    Close = 2,
    CloseLast = 3,
    CloseAll = 4
  }
}
