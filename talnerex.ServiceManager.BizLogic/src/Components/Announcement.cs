/*
 * Exposes announcement create, update, delete and query operations over SPS data-layer objects of
 * the announcement type. Create and Update check their input, then share FillAnnouncementData to
 * copy fields into the SVMAnnouncementClassBase fragment before saving. Delete and Update do
 * nothing when the object is missing or empty. GetAnnouncements builds a paged, ordered fragment
 * request with a computed Active column, loads it and maps each row to an AnnouncementInfo, while
 * GetCurrentAnnouncements hands off to the announcement engine.
 */
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using System;
using talnerex.ServiceManager.BizLogic.Engines.AnnouncementService;

namespace talnerex.ServiceManager.BizLogic.Components
{
    [Obsolete("This component must not be used anymore")]
    public class Announcement : IAnnouncementService
    {
        public SPS.Contracts.ServiceManager.DataContracts.Announcement[] GetCurrentAnnouncements(string additionalFilter)
        {
            // A new engine instance is made on every call, so this component keeps no state
            // between calls.
            var announcementService = new AnnouncementService();
            return announcementService.GetCurrentAnnouncements(additionalFilter);
        }
        public Guid Create(CreateAnnouncementInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info", "Announcement create info is not defined");
            }

            if (string.IsNullOrEmpty(info.Subject))
            {
                throw new ArgumentException("Announcement Subject is not defined");
            }

            // The object is created under a freshly generated id, and that object's ObjectID is
            // returned once it has been saved.
            var spsObject = SPS.DataLayer.ObjectBroker.CreateObject(ServiceManager.Common.DataContracts.SVMConst.AnnouncementTypeId, Guid.NewGuid());

            FillAnnouncementData(spsObject, info);
            spsObject.Update();
            return spsObject.ObjectID;
        }
        public void Delete(Guid objectId)
        {
            if (objectId == Guid.Empty)
            {
                throw new ArgumentException("Announcement Object Id is not defined");
            }

            var spsObject = SPS.DataLayer.ObjectBroker.GetObject(ServiceManager.Common.DataContracts.SVMConst.AnnouncementTypeId, objectId);
            // A missing or empty object is ignored rather than raising, so deleting an unknown id
            // is a no-op.
            if (spsObject != null && !spsObject.IsEmpty)
            {
                spsObject.Delete();
            }
        }
        public void Update(UpdateAnnouncementInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info", "Announcement update info is not defined");
            }

            if (info.ObjectId == Guid.Empty)
            {
                throw new ArgumentException("Announcement ObjectId is empty");
            }

            var spsObject = SPS.DataLayer.ObjectBroker.GetObject(ServiceManager.Common.DataContracts.SVMConst.AnnouncementTypeId, info.ObjectId);
            if (spsObject != null && !spsObject.IsEmpty)
            {
                // Passing isUpdate keeps the stored CreatedDate, and an empty Subject or Message
                // leaves the stored value unchanged.
                FillAnnouncementData(spsObject, info, true);
                spsObject.Update();
            }
        }
        /// <summary>
        /// Only a non-empty Subject and Message and VisibleFrom or VisibleUntil values that are
        /// present get written, so this method cannot clear those fields. Restricted and Visible
        /// are written on every call: Restricted as 1 or 0 and Visible as the enum's integer value.
        /// </summary>
        private void FillAnnouncementData(SPS.DataLayer.SPSObject spsObject, AnnouncementBaseInfo info, bool isUpdate = false)
        {
            if (!isUpdate)
            {
                spsObject["SVMAnnouncementClassBase"]["CreatedDate"] = DateTime.UtcNow;
            }

            if (!string.IsNullOrEmpty(info.Subject))
            {
                spsObject["SVMAnnouncementClassBase"]["Subject"] = info.Subject;
            }

            if (!string.IsNullOrEmpty(info.Message))
            {
                spsObject["SVMAnnouncementClassBase"]["MessageHTML"] = info.Message;
            }
            spsObject["SVMAnnouncementClassBase"]["Restricted"] = info.IsRestricted ? 1 : 0;
            spsObject["SVMAnnouncementClassBase"]["Visible"] = (int)info.Visibility;

            if (info.VisibleFrom.HasValue)
            {
                spsObject["SVMAnnouncementClassBase"]["VisibleFrom"] = info.VisibleFrom;
            }
            if (info.VisibleUntil.HasValue)
            {
                spsObject["SVMAnnouncementClassBase"]["VisibleUntil"] = info.VisibleUntil;
            }

            // Saves the object here, in addition to the Update calls that Create and Update make
            // after this method returns.
            spsObject.Update();
        }
        public AnnouncementInfo[] GetAnnouncements(GetAnnouncementsInfo info)
        {
            if (info == null)
            {
                throw new ArgumentException("GetAnnouncements info is not defined");
            }

            // With no OrderBy, results sort by CreatedDate descending. The text is split on commas
            // and each part is trimmed, so "Subject , Desc" becomes ["Subject", "Desc"]; a string
            // made only of commas yields no parts and is passed on as null.
            var orderBy = !string.IsNullOrEmpty(info.OrderBy) ? info.OrderBy : "CreatedDate, Desc";
            string[] orderColumn = null;
            orderColumn = orderBy.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < orderColumn.Length; i++)
            {
                orderColumn[i] = orderColumn[i].Trim();
            }
            if (orderColumn.Length == 0)
            {
                orderColumn = null;
            }

            var AllUsersRoleId = new Guid("6167BCDB-9A7D-4736-B215-4218FB64360D");
            // An empty UserId falls back to the current SPS identity. A Start below zero becomes
            // 0, and a Count of 0 becomes 20, while a negative Count passes through unchanged.
            var userId = info.UserId != Guid.Empty ? info.UserId : SPS.Security.SpsIdentity.Current.UserFragmentID;
            var start = info.Start > 0 ? info.Start : 0;
            var count = info.Count != 0 ? info.Count : 20;
            var columns = new System.Collections.Generic.List<string>();
            columns.Add("[Expression-ObjectId] as ObjectId, MessageHTML, Visible, Restricted, VisibleUntil, VisibleFrom, Subject, CreatedDate");
            // Active is 1 when the announcement is visible now and the user passes the restriction
            // test. Visible now means Visible is 1, or Visible is 2 and the date falls within the
            // optional VisibleFrom and VisibleUntil bounds, checked against the database clock.
            // The restriction test passes when Restricted is null or 0, when Restricted is 1 and
            // Users.ID matches, or when the subquery finds the user sharing an org unit or role or
            // the role is AllUsersRoleId. Both ids are put into the query text by string
            // formatting.
            columns.Add(string.Format(@"CASE WHEN (Visible = 1 OR (Visible = 2 AND (VisibleFrom IS NULL OR VisibleFrom < GetDate()) AND (VisibleUntil IS NULL OR VisibleUntil > GetDate()))) AND  
				(Restricted IS NULL OR Restricted = 0 OR (Restricted = 1 AND Users.ID = '{0}' OR EXISTS(SUBQUERY(SPSUserClassBase As U, U.ID, U.ID = '{0}' AND (U.T(SPSCommonClassBase).OU.ID = base.OrgUnits.ID OR U.MemberOf.ID = base.Roles.ID OR base.Roles.ID = '{1}'))))) THEN 1 ELSE 0 END as Active", userId, AllUsersRoleId));

            var whereConditions = new System.Collections.Generic.List<string>();
            // The caller's filter is added as it stands and is the only condition; with no filter,
            // Where is an empty string.
            if (!string.IsNullOrEmpty(info.Filter))
            {
                whereConditions.Add(info.Filter);
            }

            var request = new SPS.DataLayer.FragmentRequestBase("SVMAnnouncementClassBase", SPS.DataLayer.ColumnSelectOption.List,
                string.Join(",", columns.ToArray()), count, start, orderColumn);
            request.Where = string.Join(" AND ", whereConditions.ToArray());
            request.Load();

            // Fallback for null or unparseable dates, so a missing VisibleFrom or VisibleUntil
            // comes back as this fixed UTC value instead of null.
            var emptyDate = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            var items = new System.Collections.Generic.List<AnnouncementInfo>();

            foreach (System.Data.DataRow row in request.DataSet.Tables[0].Rows)
            {
                // Each column has a parse default: false, an empty string, 0, Guid.Empty or
                // emptyDate.
                AnnouncementInfo announcement = new AnnouncementInfo
                {
                    Active = Valnonex.Common.ConvertHelper.ParseBool(row["Active"], false),
                    Subject = Valnonex.Common.ConvertHelper.ParseString(row["Subject"], string.Empty),
                    Visibility = (SPS.Contracts.ServiceManager.DataContracts.AnnouncementVisibility)Valnonex.Common.ConvertHelper.ParseInt(row["Visible"], 0),
                    Message = Valnonex.Common.ConvertHelper.ParseString(row["MessageHTML"], string.Empty),
                    ObjectId = Valnonex.Common.ConvertHelper.ParseGuid(row["ObjectId"], Guid.Empty),
                    CreatedDate = Valnonex.Common.ConvertHelper.ParseDateTime(row["CreatedDate"], emptyDate),
                    VisibleUntil = Valnonex.Common.ConvertHelper.ParseDateTime(row["VisibleUntil"], emptyDate),
                    VisibleFrom = Valnonex.Common.ConvertHelper.ParseDateTime(row["VisibleFrom"], emptyDate)
                };
                items.Add(announcement);
            }
            return items.ToArray();
        }
    }
}
