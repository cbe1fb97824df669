namespace Valnonex.BizLogic.Common
{
  /// <summary>
  /// State (SPSCommonClassBase.State) of an approval (order or change approval task); the same
  /// numbers as talnerex.SPS.Contracts.Portal.DataContracts.ApprovalTaskState.
  /// </summary>
  public enum ApprovalState
  {
    Open = 10022,
    Close = 10023
  }
}
