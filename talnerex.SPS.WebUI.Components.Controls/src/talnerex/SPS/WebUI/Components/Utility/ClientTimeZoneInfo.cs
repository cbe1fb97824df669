using System;

namespace talnerex.SPS.WebUI.Components.Utility
{
  /// <summary>
  /// Provides a simple version of TimeZoneInfo to be serialized from the client.
  /// </summary>
  [Serializable]
  public class ClientTimeZoneInfo
  {
    /// <summary>
    /// Only the id is set once in the constructor and never changed, like the other fields.
    /// </summary>
    private string _timeZoneId;
    private readonly DateTime _startDate;
    private readonly TimeSpan _daylightDelta;

    /// <summary>
    /// Values are stored as given; nothing here checks the id or the delta.
    /// </summary>
    public ClientTimeZoneInfo( string timeZoneId, DateTime startDate, TimeSpan daylightDelta )
    {
      _timeZoneId = timeZoneId;
      _startDate = startDate;
      _daylightDelta = daylightDelta;
    }

    /// <summary>
    /// Gets the current offset of the DaylightTime time zone.
    /// </summary>
    public TimeSpan DaylightDelta
    {
      // Offset applied during daylight time, as supplied by the client.
      get { return _daylightDelta; }
    }

    /// <summary>
    /// Gets the start date of the current date time.
    /// </summary>
    public DateTime StartDate
    {
      get { return _startDate; }
    }

    /// <summary>
    /// Gets the time zone id.
    /// </summary>
    public string TimeZoneId
    {
      get { return _timeZoneId; }
    }
  }
}
