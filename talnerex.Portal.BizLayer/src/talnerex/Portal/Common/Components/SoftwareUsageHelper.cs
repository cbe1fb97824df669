/*
 * Loads the usage figures of booked software in one query, then keeps only rows for
 * software/computer pairs that were actually booked together. Software and computer ids are
 * collected and deduplicated from the bookings, and each set becomes its own IN condition. Because
 * the two conditions match any combination of the ids, a filter on the joined key afterwards
 * removes pairs that no booking holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// Reads the metered usage (SPSApplicationClassUsage rows of a software, joined to the computer
    /// through the application inventory they were reported for) of booked software.
    /// </summary>
    public static class SoftwareUsageHelper
    {
        public static SoftwareUsage[] GetBookingsSoftwareInfo(ServiceBookingInfo[] bookings)
        {
            var softwareIds = bookings.Select(b => b.SoftwareId).Where(id => id != Guid.Empty).Distinct().ToArray();
            var computerIds = bookings.Select(b => b.TargetComputerId).Where(id => id != Guid.Empty).Distinct().ToArray();
            // Bookings with an empty software or target computer id add nothing to the lists; if
            // either list is empty, no query runs and an empty array comes back.
            if (softwareIds.Length == 0 || computerIds.Length == 0)
                return new SoftwareUsage[0];

            DataTable usages = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassUsage"),
                "[Expression-ObjectID] AS SoftwareId, InventoryApplication.[Expression-ObjectID] AS ComputerId, LastUsage, EffectiveUsage, OverallUsage",
                AsqlHelper.BuildInCondition("[Expression-ObjectID]", softwareIds) + " AND " +
                AsqlHelper.BuildInCondition("InventoryApplication.[Expression-ObjectID]", computerIds));

            // Only the pairs that are booked are returned.
            var booked = new HashSet<string>(bookings.Select(b => b.SoftwareId + "|" + b.TargetComputerId));
            // Example: bookings (S1,C1) and (S2,C2) query every pairing of S1 and S2 with C1 and
            // C2, so a row for (S1,C2) can come back; its key "S1|C2" is not in the booked set, so
            // it is dropped. LastUsage is converted from UTC to the user's time zone and formatted
            // with the current culture, and missing values become empty strings.
            return usages.Rows.Cast<DataRow>()
                .Select(row => new SoftwareUsage
                {
                    SoftwareId = ConvertHelper.ParseGuid(row["SoftwareId"], Guid.Empty),
                    ComputerId = ConvertHelper.ParseGuid(row["ComputerId"], Guid.Empty),
                    LastUsage = row["LastUsage"] is DateTime ? ConvertHelper.UTCtoLocalTime((DateTime)row["LastUsage"], talnerex.SPS.Utility.TimeZoneState.UserTimeZone).ToString() : string.Empty,
                    EffectiveUsage = ConvertHelper.ParseString(row["EffectiveUsage"], string.Empty),
                    OverallUsage = ConvertHelper.ParseString(row["OverallUsage"], string.Empty)
                })
                .Where(usage => booked.Contains(usage.SoftwareId + "|" + usage.ComputerId))
                .ToArray();
        }
    }
}
