/*
 * Builds the data behind the portal's quick-start tiles. It collects the visible quick-start
 * tabulators under the home or support tabulator. It then turns each one into a QuickStart
 * control: the items are links to the tabulator's visible children, or activity counts for the
 * my-activity tabulator. Both activity builders batch several count queries into one
 * FragmentRequestList load and read each result back from the table named after its query. They
 * hand open/all pairs to GetActivityItem, which formats the localized text and links.
 * Announcements come from a separate fragment request, newest first. The class holds no mutable
 * state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataExpressions;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using Constants = talnerex.Portal.UI.Utility.Constants;
using talnerex.SPS.Security;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    ///     Helper for quick start controls
    /// </summary>
    public static class QuickStartHelper
    {
        /// <summary>
        ///     Gets the quick start tabulators.
        /// </summary>
        /// <returns></returns>
        public static TabulatorInfo[] GetQuickStartTabulators()
        {
            var quickStartTabulators = new List<TabulatorInfo>();

            var homeLocationID = Constants.TabulatorId_Homepage;

            var childrenOfHomeLocation = TabulatorManager.Instance.GetTabTree(homeLocationID, true);
            // A null tree gives an empty array, not null. Children are kept in the order
            // GetTabTree returns them. Only children that have the quick-start TypeID and are not
            // hidden from navigation are added.
            if (childrenOfHomeLocation != null)
            {
                foreach (var child in childrenOfHomeLocation)
                {
                    if (child.Tabulator.TypeID != Constants.TypeIdQuickStart ||
                        child.Tabulator.HideInNavigation) continue;
                    quickStartTabulators.Add(child.Tabulator);
                }
            }

            return quickStartTabulators.ToArray();
        }

        /// <summary>
        /// Uses the same filtering as GetQuickStartTabulators, but starts from the support
        /// tabulator instead of the home tabulator.
        /// </summary>
        public static TabulatorInfo[] GetSupportQuickStartTabulators()
        {
            var quickStartTabulators = new List<TabulatorInfo>();

            var homeLocationID = Constants.TabulatorId_Support;

            var childrenOfHomeLocation = TabulatorManager.Instance.GetTabTree(homeLocationID, true);
            if (childrenOfHomeLocation != null)
            {
                foreach (var child in childrenOfHomeLocation)
                {
                    if (child.Tabulator.TypeID != Constants.TypeIdQuickStart ||
                        child.Tabulator.HideInNavigation) continue;
                    quickStartTabulators.Add(child.Tabulator);
                }
            }

            return quickStartTabulators.ToArray();
        }

        /// <summary>
        /// GenerateQuickStartControl compares against this ID to choose count items instead of
        /// child links.
        /// </summary>
        public static readonly Guid QuickStartControlMyActivityId = Constants.TabulatorId_QuickStart_MyActivity;

        /// <summary>
        ///     Generates the quick start control.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="tabulatorInfo">The tabulator info.</param>
        /// <returns>A QuickstartControl</returns>
        public static QuickStart GenerateQuickStartControl(Page page, TabulatorInfo tabulatorInfo)
        {
            var quickStart = new QuickStart();
            var image = tabulatorInfo.Icon;
            if (!string.IsNullOrEmpty(image))
            {
                // Icon paths not rooted at /SPS/ and not already under Images get an "Images/"
                // prefix. For example, "home.png" becomes "Images/home.png" and then
                // ResolveUrl("~/Images/home.png"). A "/SPS/x.png" path is used unchanged. An empty
                // icon leaves ImageUrl unset.
                if (!image.StartsWith("/SPS/", StringComparison.CurrentCultureIgnoreCase) &&
                    !image.StartsWith("Images", StringComparison.CurrentCultureIgnoreCase))
                    image = "Images/" + image;
                quickStart.ImageUrl = image.StartsWith("/SPS/", StringComparison.CurrentCultureIgnoreCase)
                    ? image
                    : page.ResolveUrl("~/" + image);
            }

            quickStart.HeaderText = tabulatorInfo.Title;
            quickStart.Description = tabulatorInfo.ShortDescription;
            if (tabulatorInfo.TabulatorID != QuickStartControlMyActivityId)
            {
                var tabulators = TabulatorManager.Instance.GetTabTree(tabulatorInfo.TabulatorID, true);
                // A null or empty child tree leaves DataSource unset, so the control has no items.
                if (tabulators != null && tabulators.Length > 0)
                {
                    // Sorting uses the node type's own comparison, so link order follows that
                    // comparison rather than the order the tree returned.
                    Array.Sort(tabulators);
                    var quickStartItems = new List<QuickStartItem>();
                    foreach (var child in tabulators)
                    {
                        var childTabulator = child.Tabulator;
                        if (childTabulator.HideInNavigation)
                            continue;

                        var url = childTabulator.Url;
                        // The null-conditional comparison keeps a null URL as null and leaves
                        // javascript: URLs untouched. Only other URLs go through BuildUrl.
                        if (url?.StartsWith("javascript:", StringComparison.CurrentCultureIgnoreCase) == false)
                            url = Utility.UrlHelper.BuildUrl(url);

                        quickStartItems.Add(new QuickStartItem(childTabulator.Title, url));
                    }

                    quickStart.DataSource = quickStartItems;
                }
            }
            else
            {
                quickStart.DataSource = QuickStartHelper.GenerateQuickStartMyActivityItems(page);
            }
            return quickStart;
        }

        #region Announcements

        /// <summary>
        /// Loads announcements that match the shared support where-expression. Each row maps to an
        /// AnnouncementInfo with empty-string defaults, local time and a details link.
        /// </summary>
        public static AnnouncementInfo[] GetAnnouncements()
        {
            // Only the object ID, subject, message and creation date are selected. Reading
            // "Expression-ObjectID" later works because DataColumnCollection falls back to a
            // case-insensitive name match.
            var fragmentRequest = new FragmentRequestBase("SVMAnnouncementClassBase",
                ColumnSelectOption.IncludeSpecificProperties, "[Expression-ObjectId], Subject, MessageHTML, CreatedDate");
            
            fragmentRequest.Where = SupportHelper.GetAnnouncementBasicWhereExpression();
            
            // Orders by CreatedDate descending, so the array starts with the newest announcement.
            fragmentRequest.AddExtension(
                new FragmentRequestExtensionOrdered(-1, 0, "CreatedDate", "DESC"));
            fragmentRequest.Load();
            // Only the first table of the loaded set is read.
            var dataTable = fragmentRequest.DataSet.Tables[0];
            var announcements = new List<AnnouncementInfo>();
            foreach (var row in dataTable.Rows.Cast<DataRow>())
            {
                var announcementObjectID = row.Field<Guid?>("Expression-ObjectID");
                var announcementDate = row.Field<DateTime?>("CreatedDate");
                announcements.Add(new AnnouncementInfo
                {
                    Subject = row.Field<string>("Subject") ?? string.Empty,
                    Message = row.Field<string>("MessageHTML") ?? string.Empty,
                    CreatedOn = announcementDate == null ? (DateTime?) null : announcementDate.Value.UTCtoLocalTime(),
                    AnnouncementDetailsUrl = GetAnnouncementDetailsUrl(announcementObjectID)
                });
            }

            return announcements.ToArray();
        }

        private static string GetAnnouncementDetailsUrl(Guid? announcementObjectId)
        {
            var announcementDetailsUrl = string.Empty;
            // A missing or Guid.Empty ID yields an empty string. Otherwise the link carries the ID
            // and the support-announcements tabulator ID.
            if (announcementObjectId.HasValue && announcementObjectId.Value != Guid.Empty)
            {
                announcementDetailsUrl =
                    $"/SPS/Portal/Pages/Support/AnnouncementDetails.aspx?AnnouncementID={announcementObjectId.Value}&TabulatorId={Constants.TabulatorId_Support_Announcements}";
            }

            return announcementDetailsUrl;
        }
        #endregion Announcements

        /// <summary>
        /// Returns up to three items in fixed order: orders, approvals (only when showApprovals is
        /// true), then acceptances. Each query's Name is also the name of its result table, so the
        /// names used when reading counts must match those given here.
        /// </summary>
        public static List<QuickStartItem> GenerateQuickStartMyActivityItems(Page page, bool showApprovals = true)
        {
            var quickStartItems = new List<QuickStartItem>();

            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            var representatives = Utility.SessionHelper.CurrentUserRepresentatives;

            // The where clauses use @userId and @RepresentedUsers; both are bound to every query
            // in the loop below.
            var queries = new List<QuickStartCountQuery>
            {
                new QuickStartCountQuery("AllOrdersCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)", $"Requestor = @userId OR RequestFor = @userId"),
                new QuickStartCountQuery("OpenOrdersCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)",
                    MyActivityExpressions.QuickStartMyActivityMyOpenApprovedOrdersWhereExpression),
                new QuickStartCountQuery("AllAcceptenceCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)",
                    "T(SPSCommonClassBase).State in (1045, 1051, 1049) AND RequestFor = @userId"),
                new QuickStartCountQuery("OpenAcceptenceCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)",
                    MyActivityExpressions.QuickStartMyActivityMyOpenAcceptancesWhereExpression),
            };

            // With showApprovals false, neither the order-approval nor the change-approval queries
            // are added. The block that reads their tables is skipped for the same reason.
            if (showApprovals)
            {
                queries.Add(new QuickStartCountQuery("AllApprovalsCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)",
                    @"EXISTS(SUBQUERY(SVCApprovalTaskClassBase as appTask, appTask.ID,appTask.[Order]=base.ID AND
					(appTask.RecipientRole IN 
					SUBQUERY(SPSScRoleClassBase as sc, sc.ID, sc.=T(SPSSecurityClassRole).=Members.=ID in (@RepresentedUsers))
					OR appTask.Recipient IN (@RepresentedUsers))
					))"));
                queries.Add(new QuickStartCountQuery("OpenApprovalsCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)", MyActivityExpressions.QuickStartMyActivityMyOpenApprovalsWhereExpression));
                AddChangeApprovalsCountsQuery(queries);
            }

            var fragmentRequestList = new FragmentRequestList();

            foreach (var item in queries)
            {
                // Each query counts rows of the class named by DdName, aliased "c".
                // SelectTableName names the result table that the counts are read from.
                var query = new FragmentRequestReport(SPSDataEngineSchemaReader.ClassGetIDFromName(item.DdName), item.Column + " AS c")
                {
                    SelectTableName = item.Name,
                    Where = item.WhereClause
                };
                // Both parameters are added to every query, whether or not its where clause uses
                // them.
                query.AsqlParameters.Add("@userId", userId);
                query.AsqlParameters.Add("@RepresentedUsers", representatives);
                fragmentRequestList.Add(query);
            }

            // One load runs the whole batch, so each count is read from a separate named table
            // afterwards.
            fragmentRequestList.Load();

            // Each count is the first cell of the first row, with 0 as the fallback value for
            // ParseInt.
            var allOrdersCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllOrdersCount"].Rows[0][0], 0);
            var allAcceptenceCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllAcceptenceCount"].Rows[0][0], 0);
            var openOrdersCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenOrdersCount"].Rows[0][0], 0);
            var openAcceptenceCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenAcceptenceCount"].Rows[0][0], 0);

            var ordersPage = page.ResolveUrl("~/Portal/Pages/Workplace/Orders.aspx");
            var decidePage = page.ResolveUrl("~/Portal/Pages/HomePage/Decide.aspx");

            var onlyOpenQuery = "OpenOnly=1";

            quickStartItems.Add(GetActivityItem("ShowMyOrders", openOrdersCount, allOrdersCount,
                ordersPage, onlyOpenQuery));

            if (showApprovals)
            {
                var allApprovalsCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllApprovalsCount"].Rows[0][0], 0);
                var allChangesCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllChangeApprovals"].Rows[0][0], 0);
                var openApprovalsCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenApprovalsCount"].Rows[0][0], 0);
                var openChangesCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenChangeApprovals"].Rows[0][0], 0);

                // Order and change approvals are summed. For example, 2 open order approvals plus
                // 1 open change approval show as Open[3].
                quickStartItems.Add(GetActivityItem("ShowMyApprovals", openApprovalsCount + openChangesCount, allApprovalsCount + allChangesCount,
                    decidePage, onlyOpenQuery, "ShowAll=1"));
            }

            // Acceptances link to the orders page with their own open and all flags instead of
            // OpenOnly/ShowAll.
            quickStartItems.Add(GetActivityItem("ShowMyAcceptances", openAcceptenceCount, allAcceptenceCount,
                ordersPage, "OpenAccept=1", "AllAccept=1"));

            return quickStartItems;
        }

        /// <summary>
        /// Appends two count queries over change activities whose approval task goes to a
        /// represented user or to a role they belong to. The open variant also filters the task to
        /// a fixed state. Callers read them back as "AllChangeApprovals" and "OpenChangeApprovals".
        /// </summary>
        private static void AddChangeApprovalsCountsQuery(List<QuickStartCountQuery> queries)
        {
            queries.Add(new QuickStartCountQuery("AllChangeApprovals", "SVMActivityClassChange",
                "count(base.*)", @"EXISTS(
					SUBQUERY(SVMChangeApprovalClassBase as appTask, appTask.ID, appTask.Change = base.ID AND
						(appTask.Recipient IN (@RepresentedUsers) OR 
						(appTask.RecipientRole IN SUBQUERY(SPSScRoleClassBase as sc, sc.ID, 
							sc.=T(SPSSecurityClassRole).=Members.=ID in (@RepresentedUsers))))))"));

            queries.Add(new QuickStartCountQuery("OpenChangeApprovals", "SVMActivityClassChange",
                "count(base.*)", @"EXISTS(
					SUBQUERY(SVMChangeApprovalClassBase as appTask, appTask.ID, appTask.Change = base.ID AND
						appTask.T(SPSCommonClassBase).State=10022 AND
						(appTask.Recipient IN (@RepresentedUsers) OR 
						(appTask.RecipientRole IN SUBQUERY(SPSScRoleClassBase as sc, sc.ID, 
							sc.=T(SPSSecurityClassRole).=Members.=ID in (@RepresentedUsers))))))"));
        }

        /// <summary>
        /// Returns three items in this order: approvals (orders plus changes), this month's orders,
        /// and new bookings. The same batched-count pattern is used, plus a separate bookings load
        /// that is counted in memory.
        /// </summary>
        public static List<QuickStartItem> GenerateQuickStartActivityOverviewItems(Page page)
        {
            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            var userClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase");
            var representatives = Utility.SessionHelper.CurrentUserRepresentatives;

            var quickStartItems = new List<QuickStartItem>();

            // The template is formatted with an empty string and wrapped in EXISTS(...) to
            // restrict orders in both order queries.
            var orderApprovalsExpressionsTemplate = Order.GetOrderApprovalsExpressionsTemplate("base");
            var queries = new List<QuickStartCountQuery> {
                new QuickStartCountQuery("AllApprovalsCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)", @"EXISTS(
					SUBQUERY(SVCApprovalTaskClassBase as appTask, appTask.ID,appTask.[Order]=base.ID AND
				(appTask.RecipientRole IN 
					SUBQUERY(SPSScRoleClassBase as sc, sc.ID, sc.=T(SPSSecurityClassRole).=Members.=ID in (@RepresentedUsers))
					OR appTask.Recipient IN (@RepresentedUsers))))"),
                new QuickStartCountQuery("OpenApprovalsCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)", @"EXISTS(SUBQUERY(SVCApprovalTaskClassBase as appTask,appTask.ID,appTask.[Order]=base.ID AND
					appTask.T(SPSCommonClassBase).State=10022 AND 
					(appTask.RecipientRole IN SUBQUERY(SPSScRoleClassBase as sc, sc.ID, 
						sc.=T(SPSSecurityClassRole).=Members.=ID in (@RepresentedUsers))
					OR appTask.Recipient IN (@RepresentedUsers))))"),
                new QuickStartCountQuery("AllOrdersCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)", $@"EXISTS({string.Format(orderApprovalsExpressionsTemplate, string.Empty)}) AND SubmittedDate >= #{DateTime.UtcNow.Year:0000}-{DateTime.UtcNow.Month:00}-01 00:00:00#"),
                new QuickStartCountQuery("OpenOrdersCount", "SPSSelfServiceOrderItemClassBase", "count(base.*)", $@"T(SPSCommonClassBase).State not in (1049, 1048, 1043, 1052 ) AND 
					EXISTS({string.Format(orderApprovalsExpressionsTemplate, string.Empty)}) AND SubmittedDate >= #{DateTime.UtcNow.Year:0000}-{DateTime.UtcNow.Month:00}-01 00:00:00#"),
            };

            // Adds the change-approval queries that are read below as allChanges and openChanges.
            AddChangeApprovalsCountsQuery(queries);

            var fragmentRequestList = new FragmentRequestList();
            foreach (var item in queries)
            {
                var query = new FragmentRequestReport(SPSDataEngineSchemaReader.ClassGetIDFromName(item.DdName),
                    item.Column + " AS c") { SelectTableName = item.Name, Where = item.WhereClause };

                query.AsqlParameters.Add("@userId", userId);
                query.AsqlParameters.Add("@RepresentedUsers", representatives);

                fragmentRequestList.Add(query);
            }

            fragmentRequestList.Load();

            var allApprovalsCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllApprovalsCount"].Rows[0][0], 0);
            var openApprovalsCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenApprovalsCount"].Rows[0][0], 0);
            var allOrdersCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllOrdersCount"].Rows[0][0], 0);
            var openOrdersCount = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenOrdersCount"].Rows[0][0], 0);
            var allChanges = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["AllChangeApprovals"].Rows[0][0], 0);
            var openChanges = ConvertHelper.ParseInt(fragmentRequestList.ListDataSet.Tables["OpenChangeApprovals"].Rows[0][0], 0);

            // Bookings use the cost-center where-expression with the same month-start cutoff,
            // applied to ProvisionedDate.
            var servicesWhereClause = $"{HomePageHelper.GetCostCenterBasicServiceBookingWhereExpression()} AND ProvisionedDate >= #{DateTime.UtcNow.Year:0000}-{DateTime.UtcNow.Month:00}-01 00:00:00#";
            var servicesTable = FragmentRequestReport.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                "AccountingStatus as AccountingStatus", servicesWhereClause);

            // All bookings are the row count. New bookings are the rows whose AccountingStatus is
            // NotStarted, counted one by one below.
            var allServices = servicesTable.Rows.Count;
            var newBookings = 0;
            foreach (DataRow row in servicesTable.Rows)
            {
                var status = DataHelper.GetRowValue<BookingAccountingStatus>(row, "AccountingStatus");
                switch (status)
                {
                    case BookingAccountingStatus.NotStarted:
                        newBookings++;
                        break;
                }
            }

            var decidePageUrl = page.ResolveUrl("~/Portal/Pages/HomePage/Decide.aspx");
            var servicesOverviewPageUrl = page.ResolveUrl("~/Portal/Pages/HomePage/ServicesOverview.aspx");
            // "OpenThisMonth=1" is the open query for both orders and bookings. The bookings item
            // passes no all query, so its second link is the bare page URL.
            var thisMonthsOrdersQuery = "OpenThisMonth=1";
            var showAllQuery = "ShowAll=1";

            quickStartItems.Add(GetActivityItem("MyApprovals", openApprovalsCount + openChanges, allApprovalsCount + allChanges,
                decidePageUrl, "OpenOnly=1", showAllQuery));

            quickStartItems.Add(GetActivityItem("ThisMonthsOrders", openOrdersCount, allOrdersCount,
                decidePageUrl, thisMonthsOrdersQuery, showAllQuery));

            quickStartItems.Add(GetActivityItem("NewBookings", newBookings, allServices,
                servicesOverviewPageUrl, thisMonthsOrdersQuery));


            return quickStartItems;
        }

        /// <summary>
        /// Passes an empty allQuery, so a second link, when set, is the bare URL.
        /// </summary>
        private static QuickStartActivityItem GetActivityItem(string textResourceID, int openCount, int allCount, string url, string openQuery)
        {
            return GetActivityItem(textResourceID, openCount, allCount, url, openQuery, string.Empty);
        }

        /// <summary>
        /// Builds one activity row. The texts come from resources in the form "label[count]", for
        /// example "Open[3]". Each link is set only when the URL is non-empty and its count is
        /// above zero. For example, with openCount 2 and openQuery "OpenOnly=1", FirstLinkUrl is
        /// "url?OpenOnly=1"; with openCount 0 it stays unset.
        /// </summary>
        private static QuickStartActivityItem GetActivityItem(string textResourceID, int openCount, int allCount, string url, string openQuery, string allQuery)
        {
            var activityItem = new QuickStartActivityItem();
            string textTemplate = "{0}[{1}]";

            activityItem.Text = GRM.GetString(typeof(QuickStartHelper), textResourceID);
            activityItem.TextFirst = string.Format(textTemplate, GRM.GetString(typeof(QuickStartHelper), "Open"), openCount);
            activityItem.TextSecond = string.Format(textTemplate, GRM.GetString(typeof(QuickStartHelper), "All"), allCount);

            if (!string.IsNullOrEmpty(url))
            {
                string urlTemplate = "{0}?{1}";

                if (openCount > 0)
                    activityItem.FirstLinkUrl = !string.IsNullOrEmpty(openQuery) ? string.Format(urlTemplate, url, openQuery) : url;

                if (allCount > 0)
                    activityItem.SecondLinkUrl = !string.IsNullOrEmpty(allQuery) ? string.Format(urlTemplate, url, allQuery) : url;
            }

            return activityItem;
        }

        /// <summary>
        /// Describes one count query. Name is the result table name, DdName is the class name
        /// resolved to an ID, Column is the selected expression, and WhereClause is the filter.
        /// </summary>
        private class QuickStartCountQuery
        {
            public readonly string Name;
            public readonly string DdName;
            public readonly string Column;
            public readonly string WhereClause;

            public QuickStartCountQuery(string name, string ddName, string column, string whereClause)
            {
                Name = name;
                DdName = ddName;
                Column = column;
                WhereClause = whereClause;
            }
        }
    }
}
