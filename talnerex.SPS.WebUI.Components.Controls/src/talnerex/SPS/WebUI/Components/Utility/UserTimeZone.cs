using System;
using Ajax;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Utility
{
    /// <summary>
    /// Ajax end point through which the page's script reports the browser's time zone; it becomes the user's
    /// time zone for the session (TimeZoneState).
    /// </summary>
    public class UserTimeZone
    {
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public void SetClientTimeZone(string timeZoneId, int utcOffsetMinutes)
        {
            SetClientTimeZone(new ClientTimeZoneInfo(timeZoneId, DateTime.UtcNow, TimeSpan.FromMinutes(utcOffsetMinutes)));
        }

        public static void SetClientTimeZone(ClientTimeZoneInfo info)
        {
            TimeZoneState.UserTimeZone = ToTimeZoneInfo(info);
        }

        /// <summary>
        /// The system zone of the id, else a zone with the client's offset.
        /// </summary>
        public static TimeZoneInfo ToTimeZoneInfo(ClientTimeZoneInfo info)
        {
            if (!string.IsNullOrEmpty(info.TimeZoneId))
            {
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById(info.TimeZoneId);
                }
                catch (TimeZoneNotFoundException)
                {
                }
                catch (InvalidTimeZoneException)
                {
                }
            }
            string id = string.IsNullOrEmpty(info.TimeZoneId) ? "UTC" + info.DaylightDelta : info.TimeZoneId;
            return TimeZoneInfo.CreateCustomTimeZone(id, info.DaylightDelta, id, id);
        }
    }
}
