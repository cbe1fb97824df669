/*
 * Finds time zones for the global location and for a user's location, and converts UTC times into
 * them. For the global location, the integer TimeZone field of the well-known location object is
 * mapped through a pickup table to a system time zone ID. The result is cached in a static field.
 */
using System.Collections.Generic;
using System;
using System.Data;
using Valnonex.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using ObjectClass = talnerex.SPS.DataLayer.Schema.Internal.ObjectClass;

namespace talnerex.SPS.DataLayer
{
    using static System.TimeZoneInfo;

    public class TimeZoneHelper
    {
        private static TimeZoneInfo _globalLocationTimeZone;

        /// <exclude />
        public static TimeZoneInfo GlobalLocationTimeZone
        {
            get
            {
                // Only a successful lookup is cached, so a null result makes every access reload
                // the fragment and pickup table.
                if (_globalLocationTimeZone != null) return _globalLocationTimeZone;
                var bs = SPSDataEngine.Instance().BaseSchemaManager;
                var cl = bs.GetClass("SPSLocationClassBase");
                var req = new FragmentRequest(cl, WellKnownIds.GlobalLocationId,
                    ColumnSelectOption.List, "TimeZone");
                req.Load();
                // The field must be non-null and parse as an integer, and the pickup table must
                // return exactly one row with a TimeZoneId; any other outcome gives null.
                if (req.SpsFragment["TimeZone"] != DBNull.Value
                    && int.TryParse(req.SpsFragment["TimeZone"].ToString(), out var tz))
                {
                    var tzFound = PickupBroker.Instance.GetPickupDataTable("SPSLocationPickupTimeZone",
                        $"Value = {tz}", "Position ASC");
                    if (tzFound?.Rows != null && tzFound.Rows.Count == 1)
                        if (tzFound.Rows[0]["TimeZoneId"] != DBNull.Value)
                            return _globalLocationTimeZone =
                                FindSystemTimeZoneById(tzFound.Rows[0]["TimeZoneId"].ToString());
                }

                return null;
            }
        }

        public static TimeZoneInfo UserLocationTimeZone(Guid userId)
        {
            // Follows the user's location path to its TimeZoneId. The first row is used, and no
            // rows give null.
            var req = new FragmentRequest("SPSUserClassBase", userId,
                ColumnSelectOption.List, @"T(SPSCommonClassBase).Location.Timezone.TimeZoneId AS TimeZoneId");
            req.Load();
            var rows = req.DataSet.Tables[0].Rows;
            if (rows.Count > 0) return FindSystemTimeZoneById(rows[0]["TimeZoneId"].ToString());
            return null;
        }

        public static DateTime UtcToGlobalLocationTime(DateTime utc)
        {
            // If GlobalLocationTimeZone is null, ConvertTimeFromUtc throws ArgumentNullException.
            return ConvertTimeFromUtc(utc, GlobalLocationTimeZone);
        }

        public static DateTime UtcToGlobalLocationTime(DateTime utc, string timeZoneId)
        {
            var tz = FindSystemTimeZoneById(timeZoneId);
            return UtcToGlobalLocationTime(utc, tz);
        }

        public static DateTime UtcToGlobalLocationTime(DateTime utc, TimeZoneInfo timeZoneInfo)
        {
            return ConvertTimeFromUtc(utc, timeZoneInfo);
        }

        public static TimeSpan GetUtcDaylightOffset(DateTime utcDateTime, string timeZoneId)
        {
            var tz = FindSystemTimeZoneById(timeZoneId);
            return GetUtcDaylightOffset(utcDateTime, tz);
        }

        public static TimeSpan GetUtcDaylightOffset(DateTime utcDateTime, TimeZoneInfo timeZoneInfo)
        {
            var localTime = ConvertTimeFromUtc(utcDateTime, timeZoneInfo);
            // The offset is the difference between local and UTC time, e.g. 12:00 UTC in a UTC+1
            // zone during daylight saving becomes 14:00, giving two hours.
            return localTime - utcDateTime;
        }
    }
}
