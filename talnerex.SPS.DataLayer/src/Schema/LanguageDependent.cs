namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Tells whether values vary by language.
  /// </summary>
  public enum LanguageDependent
  {
    NotSupported,
    Supported,

    /// <summary>The name the editors use for Supported.</summary>
    LanguageDependent = Supported
  }
}
