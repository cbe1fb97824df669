using System;
using System.Linq;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Display lines and keys of service dependencies (MutualServicesInfo) for the confirmation
    /// messages of the catalog and the wizards; targets, when known, follow in parentheses.
    /// </summary>
    public static class FormatExtensions
    {
        /// <summary>
        /// "Excluding service (target1,target2)".
        /// </summary>
        public static string FormatExcluding(this MutualServicesInfo info)
        {
            return AppendTargets(info.ExcludingServiceName, info);
        }

        /// <summary>
        /// "Excluded service (target1,target2)": the service that is excluded, or required.
        /// </summary>
        public static string FormatExcluded(this MutualServicesInfo info)
        {
            return AppendTargets(info.ExcludedServiceName, info);
        }

        /// <summary>
        /// "Excluded service - Excluding service (target1,target2)".
        /// </summary>
        public static string Format(this MutualServicesInfo info)
        {
            return AppendTargets(info.ExcludedServiceName + " - " + info.ExcludingServiceName, info);
        }

        /// <summary>
        /// Key of the pair of services, the same whichever of the two excludes the other, so a
        /// mutual exclusion reported in both directions counts once.
        /// </summary>
        public static string GetKey(this MutualServicesInfo info)
        {
            Guid first = info.ExcludedServiceID, second = info.ExcludingServiceID;
            if (first.CompareTo(second) > 0)
            {
                first = info.ExcludingServiceID;
                second = info.ExcludedServiceID;
            }
            return first + "_" + second;
        }

        private static string AppendTargets(string text, MutualServicesInfo info)
        {
            string targets = info.TargetDisplayName;
            return string.IsNullOrEmpty(targets) ? text : string.Format("{0} ({1})", text, targets);
        }
    }
}
