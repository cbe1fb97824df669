namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Chooses the standard or the archive context.
  /// </summary>
  public enum ArchiveContext
  {
    Standard,
    Archive,
    // Names the portal reads the live or the archived data under.
    Live = Standard,
    CurrentOnly = Standard,
    ArchivedOnly = Archive,
    UseArchivedConnection = Archive
  }
}
