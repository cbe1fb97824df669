namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Unknown is fixed at 99.
  /// </summary>
  public enum InternalType
  {
    NotInternal,
    Internal,
    BasicInternal,
    Staging,
    Unknown = 99,
    // The fragment grid's name for an internal class.
    Yes = Internal,
  }
}
