using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Components
{
    using Convert = talnerex.SPS.Utility.ConvertHelper;

    /// <summary>
    /// Provides some helper methods for the home page (Default.aspx) entities
    /// </summary>
    public static class HomePageHelper
    {
        /// <summary>
        /// Get where expression for basic cost centers service booking query
        /// </summary>
        /// <param name="costCenterDeciders">represents list of cost center ids for with which should to calculate managed cost center decider array</param>
        /// <returns></returns>
        public static string GetCostCenterBasicServiceBookingWhereExpression(Guid[] costCenterDeciders)
        {
            return GetCostCenterBasicServiceBookingWhereExpression(costCenterDeciders, false);
        }

        /// <summary>
        /// Get where expression for basic cost centers service booking query
        /// </summary>
        /// <param name="costCenterDeciders">represents list of cost center ids for with which should to calculate managed cost center decider array</param>
        /// <param name="withAdditionalServices">shows were to select additional services as well</param>
        /// <returns></returns>
        public static string GetCostCenterBasicServiceBookingWhereExpression(Guid[] costCenterDeciders, bool withAdditionalServices)
        {
            List<string> whereClauses = new List<string>();

            // The base booking filter always comes first and is combined with the cost-center
            // filter by AND.
            whereClauses.Add(OrderHelper.GetServiceBookingBaseWhereExpression(false, withAdditionalServices, false));

            // Show orders or change related to defined cost centers
            string costCenterWhere = string.Format("(CostCenter[{0}])", GetManagedCostCentersWhereExpression(costCenterDeciders));
            whereClauses.Add(costCenterWhere);

            return string.Join(" AND ", whereClauses.ToArray());
        }

        /// <summary>
        /// Get the where expression for the managed cost centers.
        /// </summary>
        /// <param name="costCenterDeciders">represents list of cost center ids for with which should to calculate managed cost center decider array</param>
        /// <returns></returns>
        public static string GetManagedCostCentersWhereExpression(Guid[] costCenterDeciders)
        {
            // A null or empty array falls back to the current user's representatives, so the
            // filter is never built from an empty list.
            if (costCenterDeciders == null || costCenterDeciders.Length == 0)
            {
                costCenterDeciders = SessionHelper.CurrentUserRepresentatives;
            }

            // {0} is used twice, so the same IN condition applies to both the administrator and
            // the delegators.
            return string.Format("Administrator.{0} OR Delegators.{0}", AsqlHelper.BuildInCondition("ID", costCenterDeciders));
        }

        /// <summary>
        /// Get where expression for basic cost centers service booking query
        /// </summary>
        /// <returns></returns>
        public static string GetCostCenterBasicServiceBookingWhereExpression()
        {
            return GetCostCenterBasicServiceBookingWhereExpression(false);
        }

        /// <summary>
        /// Get where expression for basic cost centers service booking query
        /// </summary>
        /// <param name="withAdditionalServices">shows were to select additional services as well</param>
        /// <returns></returns>
        public static string GetCostCenterBasicServiceBookingWhereExpression(bool withAdditionalServices)
        {
            // Passing null makes the deciders default to the session representatives.
            return GetCostCenterBasicServiceBookingWhereExpression(null, withAdditionalServices);
        }

        /// <summary>
        /// Get where expression for current user cost center deciders
        /// </summary>
        /// <returns></returns>
        public static string GetCostCenterDecidersOrderWhereExpression()
        {
            Guid[] reps = SessionHelper.CurrentUserRepresentatives;

            return string.Format("(T(SPSCommonClassBase).CostCenter[Administrator.{0} OR Delegators.{0}])", AsqlHelper.BuildInCondition("ID", reps));
        }

        /// <summary>
        /// Gets the openned approval tasks count.
        /// </summary>
        /// <returns></returns>
        public static int GetCurrentUserAprovalTasksCount()
        {
            List<string> whereClauses = new List<string>();

            whereClauses.Add(GetCurrentUserApprovalTasksWhereExpression());

            // One COUNT row is expected. A value that does not parse counts as 0.
            DataTable orderApprovalCountTable = FragmentRequestReport.SimpleLoad(PortalConsts.ApprovalClassBaseID, "COUNT(ALL, base.*) as number" , string.Join(" AND ", whereClauses.ToArray()));
            int count = Convert.ParseInt(orderApprovalCountTable.Rows[0][0], 0);

            // The same where clause is applied to change approvals, and their count is added to
            // the order approval count.
            DataTable changeApprovalCountTable = FragmentRequestReport.SimpleLoad(PortalConsts.ChangeApprovalClassBaseId, "COUNT(ALL, base.*) as number", string.Join(" AND ", whereClauses.ToArray()));
            count += Convert.ParseInt(changeApprovalCountTable.Rows[0][0], 0);

            return count;
        }

        /// <summary>
        /// Gets the where expressions for openned approval tasks.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserApprovalTasksWhereExpression()
        {
            // Matches tasks sent directly to a representative or to any role that a representative
            // belongs to.
            Guid[] reps = SessionHelper.CurrentUserRepresentatives;

            return string.Format(
              @"
Recipient IN ({0})
	OR RecipientRole IN SUBQUERY(
							[SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] as sc,
							sc.=Members.=T(SPSScRoleClassBase).=ID,
							sc.=MemberOf IN ({0})
						)
", DataHelper.GetInSubquery(reps));
        }

        /// <summary>
        /// Get the change-approvals where expression template. The template should be used only for SqLFragmentRequest with change approvals
        /// </summary>
        /// <param name="orderAlias">Outer change alias name (Use "base" if no custom alias specified in the initial query)</param>
        /// <param name="withClosed">Shows whether to include ready/closed channge approvals</param>
        /// <returns></returns>
        public static string GetChangeApprovalsExpressionsTemplate(string orderAlias, bool withClosed = false)
        {
            Guid[] reps = SessionHelper.CurrentUserRepresentatives;

            string repsSubquery = DataHelper.GetInSubquery(reps);

            // {1} is the outer change alias and {2} is the optional open-state filter, which is
            // empty when withClosed is true.
            string template = string.Format(
                @"SUBQUERY(SVMChangeApprovalClassBase AS ChangeApproval, ChangeApproval.UsedInTypeSVMChangeApprovalType,
				ChangeApproval.[Change] = {1}.T(SVMActivityClassChange).ID {2} AND  (
	ChangeApproval.UsedInTypeSVMChangeApprovalType IN
		SUBQUERY(SVMChangeApprovalClassBase as Activity, Activity.UsedInTypeSVMChangeApprovalType, Activity.Recipient IN ({0})) OR
	ChangeApproval.UsedInTypeSVMChangeApprovalType IN
		SUBQUERY(SVMChangeApprovalClassBase as Activity, Activity.UsedInTypeSVMChangeApprovalType, Activity.RecipientRole IN
			SUBQUERY([SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] as sc,
						sc.=Members.=T(SPSScRoleClassBase).=ID, sc.=MemberOf IN ({0})))
				))",
                repsSubquery, orderAlias, !withClosed ? " AND ChangeApproval.T(SPSCommonClassBase).State = " + (int)talnerex.SPS.Contracts.Portal.DataContracts.ApprovalTaskState.Openned : "");

            return template;

        }

        /// <summary>
        /// Get the change-approvals expressions. They should be used only for SqLFragmentRequest with change approvals
        /// </summary>
        /// <returns></returns>
        public static string GetChangeOpennedApprovalsExpressions()
        {
            return GetChangeApprovalsExpressionsTemplate("base", false);
        }

        /// <summary>
        /// Get where expression for basic cost centers change query
        /// </summary>
        /// <param name="costCenterDeciders">represents list of cost center ids for with which should to calculate managed cost center decider array</param>
        /// <returns></returns>
        public static string GetCostCenterBasicChangeWhereExpression(Guid[] costCenterDeciders)
        {
            List<string> whereClauses = new List<string>();

            // Show changes related to current user
            whereClauses.Add(SupportHelper.GetUserChangeBasicWhereExpression());

            // Show changes which are not triggered by order - but directly from requestor
            whereClauses.Add(string.Format("(T(SVMActivityClassChange).EntryBy <> {0})", (int)ChangeActivitySource.OwnRequest));

            // Show orders or change related to defined cost centers
            whereClauses.Add(string.Format("(T(SPSCommonClassBase).CostCenter[{0}])", GetManagedCostCentersWhereExpression(costCenterDeciders)));

            return string.Join(" AND ", whereClauses.ToArray());
        }

        /// <summary>
        /// Gets url value to default portal page.
        /// </summary>
        /// <value>Url value to default portal page</value>
        public static string DefaultPortalPage
        {
            get
            {
                TabulatorInfo[] Workspaces = TabulatorManager.Instance.GetTopLevelTabs(Constants.SelfServiceWorkspaceID);

                if (Workspaces != null && Workspaces.Length > 0)
                {
                    // Sorting relies on TabulatorInfo's own ordering. The first workspace after
                    // sorting supplies the tab tree.
                    Array.Sort(Workspaces);

                    TabulatorTreeInfo[] tabs = TabulatorManager.Instance.GetTabTree(Workspaces[0].TabulatorID, true);

                    if (tabs != null && tabs.Length > 0)
                    {
                        Array.Sort(tabs);

                        string defPage;
                        if (!string.IsNullOrEmpty(tabs[0].Tabulator.Url))
                        {
                            defPage = tabs[0].Tabulator.Url.Trim();

                            // && binds tighter than ||. Quick start is used either when
                            // Default.aspx was requested with a tabulatorid query, or when the
                            // first tab's URL is Default.aspx itself.
                            if (string.Compare(HttpContext.Current.Request.Url.AbsolutePath, "/SPS/Portal/Default.aspx", true, CultureInfo.InvariantCulture)==0 &&
                                HttpContext.Current.Request.Url.Query.ToLower().Contains("tabulatorid") ||
                                string.Compare(defPage, "Default.aspx", true, CultureInfo.InvariantCulture) == 0)
                            {
                                defPage = "/SPS/Portal/Pages/HomepageQuickStart.aspx";
                            }
                            return defPage;
                        }
                    }
                }

                // No workspaces, no tabs or an empty first URL all yield an empty string.
                return string.Empty;
            }
        }
    }
}
