namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Pickup is 0.
  /// </summary>
  public enum PickupAttribute
  {
    Pickup,
    NoPickup,

    /// <summary>The attribute shows the pickup's display value.</summary>
    Display = Pickup,

    /// <summary>The attribute's values come from its pickup table.</summary>
    Table = Pickup,

    /// <summary>The attribute holds a pickup value.</summary>
    Attribute = Pickup,

    /// <summary>The fragment grid's name: the attribute is a pickup attribute.</summary>
    Yes = Pickup,

    /// <summary>The search area's name: the attribute is a pickup attribute.</summary>
    Active = Pickup,

    HandlePickup = Pickup,

    /// <summary>The portal search panel's name: the attribute is no pickup attribute.</summary>
    Unspecified = NoPickup
  }
}
