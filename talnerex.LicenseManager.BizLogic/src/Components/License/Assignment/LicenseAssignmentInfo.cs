/*
 * Holds the license data that assignment uses: type, free count, unlimited flag and downgrade,
 * roaming and maintenance settings, plus two derived views of the remaining usage rights.
 */
using System;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment
{
    public class LicenseAssignmentInfo : AssignmentInfo
    {
        public LicenseAssignmentInfo(Guid typeId, Guid objId, Guid id) : base(typeId, objId, id)
        {
        }

        public LicenseType Type { get; set; }
        public int FreeCount { get; set; }
        public bool UnlimitedCount { get; set; }
        public bool AllowDowngrades { get; set; }
        public bool AllowRoamingByLocation { get; set; }
        public bool AllowRoamingByOrgUnit { get; set; }
        public bool IsMaintenance { get; set; }
        /// <summary>
        /// Rights exist when the count is unlimited or at least one unit is free.
        /// </summary>
        public bool UsageRightsExist => UnlimitedCount || FreeCount > 0;
        /// <summary>
        /// Unlimited maps to int.MaxValue so one integer covers both cases; a limited license with
        /// 4 free yields 4.
        /// </summary>
        public int UsageRightsLeftIncludingUnlimited => UnlimitedCount ? int.MaxValue : FreeCount;
    }
}
