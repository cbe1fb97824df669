namespace talnerex.SPS.DataLayer.ObjectReflector
{
  /// <summary>
  /// Business constraint of an attribute, kept as the number in the attribute's "BizState" meta info
  /// (the numbers are chosen: from no constraint to required).
  /// </summary>
  public enum AttributeBizState
  {
    NoConstraint = 0,
    BusinessRecommended = 1,
    BusinessRequired = 2,
  }
}
