namespace talnerex.SPS.BizLayer.Objects
{
  /// <summary>The events every data object raises (see EventService).</summary>
  public enum GenericObjectEvents
  {
    OnCreate,
    OnUpdate,
    OnDelete,
    OnDeleteCompleted,
    OnExternalReload
  }
}
