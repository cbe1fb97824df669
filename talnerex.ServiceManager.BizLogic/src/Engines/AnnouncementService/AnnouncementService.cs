/*
 * Loads the announcements visible to the current user. It builds a filter string over visibility
 * windows and restriction by user, org unit or role, loads the matching rows and wraps each in an
 * Announcement. The class is marked obsolete as an error, so any code that references it fails to
 * compile.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Licensing;
using talnerex.SPS.Licensing.Enumerations;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.Security;

namespace talnerex.ServiceManager.BizLogic.Engines.AnnouncementService
{
    [Obsolete("This service must not be used anymore", true)]
    public class AnnouncementService: IAnnouncementService
    {
        public SPS.Contracts.ServiceManager.DataContracts.Announcement[] GetCurrentAnnouncements(string additionalFilter)
        {
            Guid ALL_USERS_GROUP_OBJECT_ID = new Guid("6167BCDB-9A7D-4736-B215-4218FB64360D");
            // Visible = 1 passes unconditionally, and Visible = 2 passes only inside the optional
            // VisibleFrom/VisibleUntil window. The restriction part checks the user id and a user
            // subquery on org unit, role membership or the fixed group id in {2}. A non-empty
            // additionalFilter is appended after AND in parentheses.
            string conditions = (string.Format(@"(Visible = 1 OR (Visible = 2 AND (VisibleFrom IS NULL OR VisibleFrom < GetDate()) AND (VisibleUntil IS NULL OR VisibleUntil > GetDate()))) AND 
                                                 (Restricted IS NULL OR Restricted = 0 OR (Restricted = 1 AND Users.ID = '{0}' OR EXISTS(SUBQUERY(SPSUserClassBase As U, U.ID, U.ID = '{0}' AND (U.T(SPSCommonClassBase).OU.ID = base.OrgUnits.ID OR U.MemberOf.ID = base.Roles.ID OR base.Roles.ID = '{2}'))))) {1}", SpsIdentity.Current.UserFragmentID, String.IsNullOrEmpty(additionalFilter) ? "" : " AND (" + additionalFilter + ")", ALL_USERS_GROUP_OBJECT_ID));

            var info = new FragmentRequestBase("SVMAnnouncementClassBase", ColumnSelectOption.Basic|ColumnSelectOption.List, "MessageHTML as Message, CreatedDate, Subject");
            info.Where = conditions;
            info.Load();

            var announcementList = new List<SPS.Contracts.ServiceManager.DataContracts.Announcement>();
            // Only the first table of the loaded data set is read; no matching rows gives an empty
            // array.
            foreach (System.Data.DataRow dr in info.DataSet.Tables[0].Rows)
            {
                announcementList.Add(new SPS.Contracts.ServiceManager.DataContracts.Announcement(dr));
            }

            return announcementList.ToArray();
        }
    }
}
