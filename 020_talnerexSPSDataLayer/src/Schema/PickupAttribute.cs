namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Pickup is 0.
  /// </summary>
  public enum PickupAttribute
  {
    Pickup,
    NoPickup
  }
}
