/*
 * Builds text fragments of a query language (where clauses and extra select columns) scoped to the
 * current portal user, and also reads display strings for tickets and articles, builds details
 * page URLs, picks a default computer and emits client-side upload script calls. The query
 * fragments come from string.Format with the interactive principal's user fragment ID or the
 * current user representatives, plus display expressions read from the schema reader. Some
 * fragments nest others: the incident column list ends with the incident rating column, the
 * article column list ends with the article rate column, and the user change filter embeds the
 * general change filter. The class is stateless and every member is static, so each call reads the
 * current principal and configuration again.
 */
namespace talnerex.Portal.UI.Components
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using SPS.DataLayer;
    using SPS.DataLayer.DataReader;
    using Portal.Common.DataContracts;
    using SPS.Contracts.ServiceManager.DataContracts;
    using UI.Utility;
    using SPS.Security;
    using SPS.Utility;
    using ServiceManager.Client;
    using SPS.WebUI.Components.Controls.Attachments;
    using SPS.Utility.GlobalConfiguration;

    /// <summary>
    /// Static helpers only; the methods read the current principal and global configuration on
    /// every call and keep nothing between calls.
    /// </summary>
    public class SupportHelper
    {
        public static string GetIncidentAllowedRating()
        {
            // When incident rating is disabled the column is the constant 0, and that text has no
            // placeholders, so formatting returns it unchanged. Otherwise it is 1 only for a row
            // whose state is Closed, whose reason differs from 10001, and which has no rating by
            // this user created after the row's ClosedDate. The placeholders are {0} for the user
            // ID, {1} for Closed as an int and {2} for 10001.
            var sql = string.Format(
                GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableIncidentRating
                    ? "0 AS AllowRating"
                    : "CASE WHEN (T(SPSCommonClassBase)[State = {1} AND Reason <> {2}] AND NOT EXISTS(SUBQUERY(SPSRatingClassBase As R, R.ID, R.[Expression-ObjectID] = base.[Expression-ObjectID] AND R.User = '{0}' AND base.ClosedDate < R.CreatedDate))) THEN 1 ELSE 0 END AS AllowRating",
                SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                (int)ActivityState.Closed,
                10001);

            return sql;
        }

        public static string GetIncidentBasicWhereExpression()
        {
            // Matches incidents where any of the current user representatives is the initiator or
            // is among the attached users. Each IN condition comes from
            // AsqlHelper.BuildInCondition over the same representatives list, applied to a
            // different column.
            var sql = string.Format(@"(UsedInTypeSPSActivityTypeIncident IS NOT NULL AND
(ID IN SUBQUERY(SPSActivityClassBase as CB, CB.ID, {0})
OR
ID IN SUBQUERY([SchemaRelation-SPSActivityClassBase2SPSUserClassBase] as attachedUsers,
				attachedUsers.AttachedUsers, {1})))",
                    AsqlHelper.BuildInCondition("CB.Initiator", SessionHelper.CurrentUserRepresentatives),
                    AsqlHelper.BuildInCondition("attachedUsers.AttachedActivities", SessionHelper.CurrentUserRepresentatives));

            return sql;
        }

        public static string GetChangeGeneralWhereExpression()
        {
            // Keeps change requests and drops those whose EntryBy equals the fixed value 3, which
            // is the only format argument.
            var sql = string.Format(
@"(UsedInTypeSVMChangeRequestType IS NOT NULL AND  T(SVMActivityClassChange).EntryBy <> {0})",
 3);

            return sql;
        }

        public static string GetUserChangeBasicWhereExpression()
        {
            var currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            // Unlike the incident filter, this matches only the current user's own ID, not the
            // representatives. {0} is used in both subqueries, and {1} embeds the general change
            // filter so both conditions must hold.
            var sql = string.Format(
@"({1} AND
(ID IN SUBQUERY(SPSActivityClassBase as CB,  CB.ID, CB.Initiator = '{0}') 
OR
ID IN SUBQUERY([SchemaRelation-SPSActivityClassBase2SPSUserClassBase] as attachedUsers,
				attachedUsers.AttachedUsers, attachedUsers.AttachedActivities = '{0}')))",
                currentUserId,
                GetChangeGeneralWhereExpression());

            return sql;
        }

        public static string GetAnnouncementBasicWhereExpression()
        {
            var guestPortalRoleID = new Guid("6167BCDB-9A7D-4736-B215-4218FB64360D");
            var currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            // Visible = 1 shows the announcement always, and Visible = 2 shows it only inside the
            // VisibleFrom/VisibleUntil window, where a null bound leaves that side open. An
            // unrestricted row (Restricted null or 0) is always shown. A restricted one needs a
            // role equal to the fixed guest portal role ID {3}, a direct user match {2}, or the
            // user's organisational unit or role membership matching the announcement's.
            var sql = string.Format(@"(Visible = {0} OR (Visible = {1} AND  (VisibleFrom IS NULL OR VisibleFrom < GetDate()) 
				AND (VisibleUntil IS NULL OR VisibleUntil > GetDate()))) 
				AND (Restricted IS NULL OR Restricted = 0 OR (Restricted = 1 AND (Roles.ID = '{3}' OR Users.ID = '{2}' 
					OR EXISTS(SUBQUERY(SPSUserClassBase As U, U.ID, U.ID = '{2}' AND (U.T(SPSCommonClassBase).OU.ID = base.OrgUnits.ID OR U.MemberOf.ID = base.Roles.ID))))))",
                1,
                2,
                currentUserId,
                guestPortalRoleID);

            return sql;
        }

        public static string GetKBArticleBasicWhereExpression()
        {
            var currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // Delegates to the shared article helper with the current user's ID, so portal and
            // service code use the same article filter.
            return ServiceManager.Common.KBArticleHelper.GetKBArticleBasicWhereExpression(currentUserId);
        }

        /// <summary>
        /// Fulltext search for Knowledge base articles.
        /// </summary>
        /// <param name="keyword">Search keyword.</param>
        /// <param name="type">Search type, possible values are 1=current and future published articles. 2=old published articles. 3= drafts. </param>
        /// <param name="combineType">keyword search type - AND, OR</param>
        /// <param name="excludeOldVersions">Exclude old versions(versions of revision where Replaced By is filled)</param>
        /// <returns>Ids of the found articles</returns>
        public static Guid[] SearchKBArticlesWithFullText(string keyword, int type, CombineType combineType, bool excludeOldVersions)
        {
            // An empty keyword is rejected too, and both cases raise ArgumentNullException.
            if (string.IsNullOrEmpty(keyword))
                throw new ArgumentNullException("keyword");

            var currenUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            SearchCriteriaCondition condition;
            // Translates the portal enum to the search service's condition, and any value other
            // than And or Or becomes a phrase search.
            switch (combineType)
            {
                case CombineType.And:
                    condition = SearchCriteriaCondition.And;
                    break;
                case CombineType.Or:
                    condition = SearchCriteriaCondition.Or;
                    break;
                default:
                    condition = SearchCriteriaCondition.Phrase;
                    break;
            }

            // The type and excludeOldVersions arguments go to the KB article service unchanged,
            // and the service returns the matching article IDs.
            return SVMServiceContainer.GetKBArticleService().ExecuteSearchInPortal(currenUserId, keyword, condition, type, excludeOldVersions);

        }

        public static string GetAnnouncementAdditionalColumns()
        {
            // string.Format is given no arguments here, so the literal is returned as is.
            return string.Format("T(SPSCommonClassBase).TypeID as TypeID");
        }

        private static string GetKBArticleAllowRateColumn(Guid userid)
        {
            // AllowRate is 1 only when the user is neither the creator nor the last reviser (a
            // null counts as someone else) and has not yet rated the article. With rating disabled
            // in the service desk configuration it is the constant 0.
            var allowrate = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableKBArticleRating
                                ? "0 AS AllowRate"
                                : string.Format(
                                    "CASE WHEN (CreatedBy IS NULL OR CreatedBy <> '{0}') AND (LastRevisedBy IS NULL OR LastRevisedBy <> '{0}') AND NOT EXISTS(SUBQUERY(SPSRatingClassBase As R, R.ID, R.[Expression-ObjectID] = base.[Expression-ObjectID] AND R.User = '{0}')) THEN 1 ELSE 0 END as AllowRate", userid);

            return allowrate;

        }

        public static string GetKBArticleAdditionalColumns()
        {
            var currentUser = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // The rate column text is concatenated into the format string before formatting, so it
            // must contain no braces. Its user ID is already substituted at that point. {0}
            // receives the user class display expression, which renders LastRevisedBy and
            // CreatedBy as readable strings.
            return string.Format(
                "T(SPSCommonClassBase).TypeID as TypeID," +
                "T(SPSCommonClassBase).State.DisplayString as StateString," +
                "T(SPSRatingSummaryClassBase).Average as RatingAverage," +
                "T(SPSRatingSummaryClassBase).[Count] as RatingCount," +
                "Type.DisplayString as TypeString, LastRevisedBy[{0}] as LastRevisedByString," +
                "CreatedBy[{0}] as CreatedByString," +
                 GetKBArticleAllowRateColumn(currentUser),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"), currentUser);
        }

        public static string GetKBArticleDisplayString(Guid articleID)
        {
            // An empty GUID is treated as a missing argument and raises ArgumentNullException.
            if (articleID == Guid.Empty)
                throw new ArgumentNullException("articleID");

            // ISNULL makes a missing article ID or subject collapse to an empty part, for example
            // a null subject yields just the article ID.
            object displayString = ObjectReader.GetValue(SVMConst.KBArticleTypeId, articleID,
                                                         "RelatedSVMKBArticleClassBase[ISNULL(ArticleID,'') + ISNULL('- ' + Subject,'')]");


            // A missing object or value yields an empty string rather than null.
            return displayString != null ? displayString.ToString() : string.Empty;
        }

        public static string GetIncidentDisplayString(Guid incidentId)
        {
            if (incidentId == Guid.Empty)
                throw new ArgumentNullException("incidentId");

            // The display expression comes from the incident type's schema metadata, so the text
            // follows whatever that metadata defines.
            object displayString = ObjectReader.GetValue(SVMConst.IncidentTypeId, incidentId,
                                                         SPSDataEngineSchemaReader.TypeGetMetaInfo("SPSActivityTypeIncident", "DisplayExpression"));


            return displayString != null ? displayString.ToString() : string.Empty;
        }

        public static string GetChangeDisplayString(Guid changeId)
        {
            if (changeId == Guid.Empty)
                throw new ArgumentNullException("changeId");

            // The direct cast means a null value is returned as null, unlike the incident and
            // article variants, which return an empty string.
            return (string)ObjectReader.GetValue(SVMConst.ChangeRequestTypeId, changeId, SPSDataEngineSchemaReader.TypeGetMetaInfo("SVMChangeRequestType", "DisplayExpression"));
        }

        public static string GetIncidentAdditionalColumns()
        {

            // Every piece ends with a comma except the appended rating column, which closes the
            // list. That appended text is also run through formatting. Placeholders {0} to {3}
            // receive the display expressions for the user, role, category and service level
            // agreement classes, in that order.
            var text = string.Format("T(SPSCommonClassBase).TypeID as TypeID, " +
                                     "T(SPSCommonClassBase).State as State,"+
                                     "T(SPSCommonClassBase).State.DisplayString as StateString," +
                                     "T(SPSCommonClassBase).Reason.DisplayString as Reason," +
                                     "T(SPSCommonClassBase).Reason as ReasonValue, " +
                                     "Initiator[{0}] as InitiatorString," +
                                     "Creator[{0}] as CreatorString, "+
                                     "Recipient[{0}] AS RecipientString, " +
                                     "RecipientRole[{1}] as RecipientRoleString," +
                                     "T(SPSActivityClassIncident).EntryBy.DisplayString as EntryByString," +
                                     "Category[{2}] as CategoryString, " +
                                     "SLA[{3}] as SLAString, " +
                                     "Priority.Description as PriorityString, " +
                                    GetIncidentAllowedRating(),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScRoleClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScCategoryClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SVCServiceLevelAgreementClassBase", "DisplayExpression"));

            return text;
        }

        public static string GetChangeAdditionalColumns()
        {
            // Same pattern as the incident columns, with change-specific effort, date and cost
            // columns and a fifth placeholder {4} for the cost center display expression. It has
            // no rating column, so the cost center column closes the list.
            var text = string.Format("T(SVMActivityClassChange).EffortResources as Efforts, " +
                                     "T(SVMActivityClassChange).EffortResourcesUnit.DisplayString as EffortsUnitString," +
                                     "T(SVMActivityClassChange).StartDateChange as StartDate, "+
                                     "T(SVMActivityClassChange).EndDateChange as EndDate,"+
                                     "T(SVMActivityClassChange).TotalCosts as TotalCosts,"+
                                     "T(SVMActivityClassChange).TotalCosts__CC as TotalCostsCurrencyCode,"+
                                     "T(SVMActivityClassChange).ChangeType.DisplayString as ChangeTypeString,"+
                                     "T(SPSCommonClassBase).TypeID as TypeID," +
                                     "T(SPSCommonClassBase).State as State,"+
                                     "T(SPSCommonClassBase).State.DisplayString as StateString," +
                                     "T(SPSCommonClassBase).Reason.DisplayString as Reason," +
                                     "T(SPSCommonClassBase).Reason as ReasonValue," +
                                     "Initiator[{0}] as InitiatorString," +
                                    "Creator[{0}] as CreatorString," +
                                     "T(SVMActivityClassChange).EntryBy.DisplayString as EntryByString," +
                                     "RecipientRole[{1}] as RecipientRoleString," +
                                     "Category[{2}] as CategoryString," +
                                     "SLA[{3}] as SLAString," +
                                     "Priority.Description as PriorityString," +
                                     "T(SPSCommonClassBase).CostCenter[{4}] AS CostCenterString",
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScRoleClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScCategoryClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SVCServiceLevelAgreementClassBase", "DisplayExpression"),
                                     SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression"));

            return text;
        }

        public static string GetKBArticleDetailsURL(Page page, Guid kbArticleID, Guid tabulatorID, string parameters = null)
        {
            // An empty article or tabulator ID is left out of the query. With article A only the
            // result is ".../KBArticleDetails.aspx?ArticleID=A". With both empty and parameters
            // "x=1" it is ".../KBArticleDetails.aspx?&x=1".
            var url = page.ResolveUrl("~/Portal/Pages/Support/KBArticleDetails.aspx");
            List<string> queryParameters = new List<string>();

            if (kbArticleID != Guid.Empty)
            {
                queryParameters.Add(string.Format("ArticleID={0}", kbArticleID));
            }

            if (tabulatorID != Guid.Empty)
            {
                queryParameters.Add(string.Format("TabulatorID={0}", tabulatorID));
            }

            // The "?" is always appended, even when no IDs were added.
            url = string.Format("{0}?{1}", url, string.Join("&", queryParameters.ToArray()));

            if (!string.IsNullOrEmpty(parameters))
            {
                // Extra parameters are appended verbatim after "&", so they must already be
                // encoded query text without a leading separator.
                url = string.Format("{0}&{1}", url, parameters);
            }

            return url;
        }

        public static string GetIncidentDetailsURL(Page page, Guid incidentID, Guid tabulatorID, string parameters)
        {
            // Same construction as the article URL, with IncidentID as the key. Here the extra
            // parameters argument has no default, and null or empty adds nothing.
            var url = page.ResolveUrl("~/Portal/Pages/Support/IncidentDetails.aspx");
            List<string> queryParameters = new List<string>();

            if (incidentID != Guid.Empty)
            {
                queryParameters.Add(string.Format("IncidentID={0}", incidentID));
            }

            if (tabulatorID != Guid.Empty)
            {
                queryParameters.Add(string.Format("TabulatorID={0}", tabulatorID));
            }

            url = string.Format("{0}?{1}", url, string.Join("&", queryParameters.ToArray()));

            if (!string.IsNullOrEmpty(parameters))
            {
                url = string.Format("{0}&{1}", url, parameters);
            }

            return url;
        }

        public static string GetChangeDetailsURL(Page page, Guid changeID, Guid tabulatorID, string parameters)
        {
            // Same construction as the incident URL, with ChangeID as the key and the change
            // details page as the target.
            var url = page.ResolveUrl("~/Portal/Pages/Support/ChangeDetails.aspx");
            List<string> queryParameters = new List<string>();

            if (changeID != Guid.Empty)
            {
                queryParameters.Add(string.Format("ChangeID={0}", changeID));
            }

            if (tabulatorID != Guid.Empty)
            {
                queryParameters.Add(string.Format("TabulatorID={0}", tabulatorID));
            }

            url = string.Format("{0}?{1}", url, string.Join("&", queryParameters.ToArray()));

            if (!string.IsNullOrEmpty(parameters))
            {
                url = string.Format("{0}&{1}", url, parameters);
            }

            return url;
        }

        public static Guid GetInteractiveUserDefaultComputer()
        {

            // Guid.Empty is returned when neither the assignment lookup nor the logon lookup finds
            // a computer.
            var defaultAsset = Guid.Empty;
            var sdesk = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
            // "1 = 1" keeps the where clause valid when no states are configured for exclusion.
            var statusCheck = "1 = 1";
            if (sdesk.ExcludeComputersWhereStatusIn.Length > 0)
                statusCheck = string.Format("T(SPSCommonClassBase).State not in ({0})", sdesk.ExcludeComputersWhereStatusIn);
            var assetRequest = new FragmentRequestBase("SPSComputerClassBase", ColumnSelectOption.AllColumns, "T(SPSAssetClassBase).ID as AssetID");
            // A computer counts as the user's when it is assigned to the user or when one of its
            // assigned accounts is owned by the user. Only computer-typed objects are kept.
            assetRequest.Where = string.Format("(T(SPSAssetClassBase).AssignedUser.ID='{0}' OR AssignedAccounts.Owner.ID='{0}') AND ({1}) AND UsedInTypeSPSComputerType IS NOT NULL", SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, statusCheck);
            assetRequest.Load();
            var assets = assetRequest.DataSet.Tables[0].Rows;
            // A single match is taken directly. Zero or several matches fall through to the logon
            // history, so the most recent logon decides between them.
            if (assets.Count == 1)
                defaultAsset = (Guid)assets[0]["AssetID"];
            else
            {
                //load logged accounts
                var logonRequest = new FragmentRequestBase("SPSComputerClassLogon", ColumnSelectOption.AllColumns, "T(SPSAssetClassBase).ID as AssetID, LogonDate");
                // Logon records count when the logged account is owned by or bound to the user,
                // and the same state exclusion applies.
                logonRequest.Where = string.Format("(LoggedAccount.Owner.ID='{0}' OR LoggedAccount.BindedUser.ID='{0}') AND ({1})", SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, statusCheck);
                logonRequest.Load();
                var logons = logonRequest.DataSet.Tables[0];
                logons.DefaultView.RowFilter = "LogonDate IS NOT NULL";
                logons.DefaultView.Sort = "LogonDate DESC";
                // ToTable applies the row filter and sort, so row 0 is the most recent logon with
                // a known date, and rows without a LogonDate are never chosen.
                assets = logons.DefaultView.ToTable().Rows;
                if (assets.Count > 0)
                    defaultAsset = (Guid)assets[0]["AssetID"];
            }
            return defaultAsset;
        }

        internal static string GetChangeTitleAsTicketNumberSubject(Guid changeObjectId)
        {
            if (changeObjectId == Guid.Empty)
                throw new ArgumentNullException("changeObjectId");

            // Returns "TicketNumber - Subject" for the change. A null value is returned as null
            // because of the direct cast.
            return (string)ObjectReader.GetValue(SVMConst.ChangeRequestTypeId, changeObjectId, "RelatedSPSActivityClassBase.TicketNumber + ' - ' + RelatedSPSActivityClassBase.Subject");
        }

        internal static string GetIncidentTitleAsTicketNumberSubject(Guid incidentObjectId)
        {
            if (incidentObjectId == Guid.Empty)
                throw new ArgumentNullException("incidentObjectId");

            // Same as the change variant but reads through the incident type.
            return (string)ObjectReader.GetValue(SVMConst.IncidentTypeId, incidentObjectId, "RelatedSPSActivityClassBase.TicketNumber + ' - ' + RelatedSPSActivityClassBase.Subject");
        }

        internal static string GetTicketUploadAttachementScript(Guid ticketId, Guid ticketTypeId)
        {
            // Both the list ID and the container become empty strings, so the script receives ''
            // for each.
            return GetTicketUploadAttachementScript(ticketId, ticketTypeId, string.Empty, string.Empty);
        }

        internal static string GetTicketUploadAttachementScript(Guid ticketId, Guid ticketTypeId, string attachmentListId)
        {
            return GetTicketUploadAttachementScript(ticketId, ticketTypeId, attachmentListId, string.Empty);
        }

        /// <summary>
        /// Nulls are normalised to empty strings so each quoted script argument becomes '' rather
        /// than the text of a null. The sixth argument is the unquoted literal null, while
        /// onCloseCode is quoted. The trailing "return false;" cancels the element's default action
        /// when the string is used as an inline handler.
        /// </summary>
        internal static string GetTicketUploadAttachementScript(Guid ticketId, Guid ticketTypeId, string attachmentListId, string attachmentListContainer, string onCloseCode = null)
        {
            if (attachmentListId == null) attachmentListId = string.Empty;
            if (attachmentListContainer == null) attachmentListContainer = string.Empty;
            if (onCloseCode == null) onCloseCode = string.Empty;

            // The upload folder is derived from the ticket's type and ID.
            string folder = AttachmentList.GetFolderForSpsObject(ticketTypeId, ticketId);

            return string.Format("RunUploadAttachment('{0}', '{1}', '{2}', '{3}', '{4}', {5}, '{6}'); return false;", folder, attachmentListId, attachmentListContainer, ticketId, ticketTypeId, "null", onCloseCode);
        }


        internal static string GetTicketUploadAttachmentScript(string folder, string attachmentListId, string parentPopup)
        {
            // The ticket ID, type and container are all null, so the folder must be supplied by
            // the caller.
            return GetTicketUploadAttachmentScript(folder, null, null, attachmentListId, null, parentPopup);
        }

        internal static string GetTicketUploadAttachmentScript(string folder, Guid? ticketID, Guid? ticketTypeID, string attachmentListId, string attachmentListContainer, string parentPopup)
        {
            if (attachmentListId == null)
            {
                attachmentListId = string.Empty;
            }

            if (attachmentListContainer == null)
            {
                attachmentListContainer = string.Empty;
            }

            // The folder is looked up only when it is missing and both the ticket ID and the type
            // are present. Otherwise an empty folder is passed through.
            if (string.IsNullOrEmpty(folder) && ticketID.HasValue && ticketTypeID.HasValue)
            {
                folder = AttachmentList.GetFolderForSpsObject(ticketTypeID.Value, ticketID.Value);
            }
            if (string.IsNullOrEmpty(parentPopup))
            {
                // parentPopup is inserted unquoted, so it must be a script expression, and a
                // missing value becomes the literal null.
                parentPopup = "null";
            }
            // A null Guid? formats as an empty string, so '{3}' and '{4}' become '' when no ticket
            // is given.
            return string.Format("RunUploadAttachment('{0}', '{1}', '{2}', '{3}', '{4}', {5}); return false;", folder, attachmentListId, attachmentListContainer, ticketID, ticketTypeID, parentPopup);
        }

        internal static HtmlMeta GetMetaSectionIeEdge()
        {
            // Builds a meta element with http-equiv X-UA-Compatible and content
            // "IE=edge,chrome=1". This header asks Internet Explorer to use its newest document
            // mode, or the Chrome Frame renderer where it is installed.
            var result = new HtmlMeta();
            result.Attributes.Add("http-equiv", "X-UA-Compatible");
            result.Attributes.Add("content", "IE=edge,chrome=1");
            return result;
        }
    }
}
