namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Chooses the standard or the archive context.
  /// </summary>
  public enum ArchiveContext
  {
    Standard,
    Archive
  }
}
