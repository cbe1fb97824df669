namespace talnerex.SPS.Config
{
  /// <summary>
  /// External settings source the Provider hands every read and write to in wrapper mode
  /// (see Provider.InitializeAsWrapper); keys keep the "element-attribute" form.
  /// </summary>
  public interface ISpsConfigSource
  {
    string GetString(string key, string defaultVal);

    bool GetBoolean(string key, bool defaultVal);

    int GetInt(string key, int defaultVal);

    void SetString(string key, string value);

    bool Remove(string key);
  }
}
