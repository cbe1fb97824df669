using System;
using System.Collections.Concurrent;
using System.Web;
using talnerex.SPS.Security;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Stores <see cref="TimeZoneInfo"/> in the current session and cache
    /// </summary>
    public static class TimeZoneState
    {
        /// <summary>
        /// The session holds the value for one request context; the static cache keeps it per user
        /// across sessions.
        /// </summary>
        private const string ClientTimeZoneKey = "ClientTimeZone";
        private static readonly ConcurrentDictionary<Guid, TimeZoneInfo> TimeZonesCache = new ConcurrentDictionary<Guid, TimeZoneInfo>();

        /// <summary>
        /// Gets or sets the current user's <see cref="TimeZoneInfo"/>. If no TimeZone has been set it falls back to the
        /// cached value of the current user, otherwise to <see cref="TimeZoneInfo.Local"/>.
        /// </summary>
        public static TimeZoneInfo UserTimeZone
        {
            get
            {
                object value = null;
                // With no HTTP context or session, as in background work, the getter falls back to
                // the cache or to the server's local zone.
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    value = HttpContext.Current.Session[ClientTimeZoneKey];
                }
                TimeZoneInfo tzInfo = value as TimeZoneInfo;
                return tzInfo ?? GetTimeZoneFromCache();
            }
            set
            {
                // Needs a live session. A null value clears the session entry but is still stored
                // in the cache.
                HttpContext.Current.Session[ClientTimeZoneKey] = value;
                SaveTimeZoneIntoCache(value);
            }
        }

        /// <summary>
        /// True until a zone has been set for this session, even if the user has one in the cache.
        /// </summary>
        public static bool ResolvingUserTimeZoneRequired => HttpContext.Current.Session[ClientTimeZoneKey] == null;

        /// <summary>
        /// Saves the value in the cache, keyed by the current user's fragment ID.
        /// </summary>
        /// <param name="info">The time zone to store</param>
        private static void SaveTimeZoneIntoCache(TimeZoneInfo info)
        {
            SpsPrincipal principal = SpsPrincipal.Current;
            if (principal != null)
            {
                // The last value written wins for a given user.
                TimeZonesCache.AddOrUpdate(principal.Identity.UserFragmentID, info, (guid, zoneInfo) => info);
            }
        }

        private static TimeZoneInfo GetTimeZoneFromCache()
        {
            SpsPrincipal principal = SpsPrincipal.Current;
            if (principal != null)
            {
                TimeZoneInfo tzInfo;
                if (TimeZonesCache.TryGetValue(principal.Identity.UserFragmentID, out tzInfo))
                {
                    return tzInfo;
                }
            }

            // With no principal or cached entry, the server's local zone is used.
            return TimeZoneInfo.Local;
        }
    }
}
