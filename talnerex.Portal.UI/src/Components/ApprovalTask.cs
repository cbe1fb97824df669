/*
 * Builds the HTML text that shows through which delegates an approval task reached the current
 * user. GetApprovalTasksData loads task rows with recipient, role and a ProxyUser column that
 * picks out which of the current user's representatives is the task's recipient or a member of its
 * role. GetDelegationChain reads one such row and loads those representatives with their proxy and
 * their proxy's proxy through GetProxyUsersData. It then uses CurrentUserIsDelegatedDecider to
 * decide whether a proxy path must be shown. Names are HTML-encoded and joined by a grey,
 * localized "DelegatedTo" divider.
 */
namespace talnerex.Portal.UI.Components
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using talnerex.Portal.UI.Utility;
    using talnerex.SPS.BizLayer;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.Security;
    using talnerex.SPS.Utility;
    using talnerex.SPS.WebUI.Components;
    using talnerex.SPS.WebUI.Resources;

    public static class ApprovalTask
    {
        /// <summary>
        /// Returns null when no IDs are given; otherwise it returns one row per matching
        /// SVCApprovalTaskClassBase object. proxyUserColumn chooses which user column the ProxyUser
        /// subquery returns and falls back to the user class display expression when empty, so
        /// passing "ID" yields a GUID instead of a name.
        /// </summary>
        public static DataTable GetApprovalTasksData(Guid[] aprpovalTasksId, string proxyUserColumn)
        {
            DataTable approvalTasksData = null;
            if (aprpovalTasksId != null && aprpovalTasksId.Length > 0)
            {
                Guid[] currentUserRepresentatives = SessionHelper.CurrentUserRepresentatives;
                // Stays the literal NULL when the current user has no representatives, so the
                // ProxyUser column is then empty in every row.
                string proxyUserAQL = "NULL";
                string displayStringProperty = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
                if (string.IsNullOrEmpty(proxyUserColumn)) proxyUserColumn = displayStringProperty;
                if (currentUserRepresentatives.Length > 0)
                {
                    // Selects the representative U that is either the task's direct recipient or a
                    // member of its recipient role; the IN condition keeps U within the current
                    // user's representatives.
                    proxyUserAQL = string.Format("SUBQUERY(SPSUserClassBase As U, U[{0}], {1} AND (base.Recipient = U.ID OR  base.RecipientRole.T(SPSSecurityClassRole).Members.ID = U.ID))",
                        proxyUserColumn, AsqlHelper.BuildInCondition("U.ID", currentUserRepresentatives));
                }

                // {0} in the column list is replaced by the display expression to give
                // RecipientName. ObjID is the task ID, and StepName takes the workflow step name,
                // or the approval step display string when that is null.
                approvalTasksData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCApprovalTaskClassBase"),
					string.Format("Recipient, Recipient[{0}] As RecipientName, RecipientRole.T(SPSSecurityClassRole).ID As RecipientRole, RecipientRole.T(SPSSecurityClassRole).Name As RoleName, \r\n\t\t\t\t\t\t\t[Expression-ObjectID] As ObjID, ISNULL(WorkflowStep.Name, ApprovalStep.DisplayString) As StepName, " + proxyUserAQL + " AS ProxyUser", displayStringProperty), AsqlHelper.BuildInCondition("[Expression-ObjectID]", aprpovalTasksId));
            }
            return approvalTasksData;
        }

        /// <summary>
        /// Returns the delegation chain of the approval tasks
        /// </summary>
        /// <returns> the delegation chain of the approval tasks </returns>
        /// <param name="approvalTaskId"> the id of the approval task </param>
        /// <param name="approvalTaskData"> the data of the approval task </param>
        public static string GetDelegationChain(Guid approvalTaskId, out DataRow approvalTaskData)
        {
            // Stays empty when the ID is Guid.Empty or no task row is found; approvalTaskData is
            // then left null.
            string chain = string.Empty;
            approvalTaskData = null;

            // constructing the string
            string delegatedToString = BuildDelegatedToString();
            // adding tags to the delegation chain string
            string divider = string.Format(" {0} ", delegatedToString);

            if (approvalTaskId != Guid.Empty)
            {
                // Passing "ID" makes ProxyUser hold the representative's GUID, which is parsed
                // below and matched against the proxy lists.
                DataTable dtApprovalTasksData = GetApprovalTasksData(new Guid[] { approvalTaskId }, "ID");

                if (dtApprovalTasksData != null && dtApprovalTasksData.Rows.Count > 0)
                {
                    approvalTaskData = dtApprovalTasksData.Rows[0];

                    Guid taskRecipient = ConvertHelper.ParseGuid(approvalTaskData["Recipient"], Guid.Empty);
                    Guid taskRecipientRole = ConvertHelper.ParseGuid(approvalTaskData["RecipientRole"], Guid.Empty);
                    string roleName = WebUtility.HtmlEncode(approvalTaskData["RoleName"] as string);
                    Guid proxyUser = ConvertHelper.ParseGuid(approvalTaskData["ProxyUser"], Guid.Empty);

                    // loading all users' display strings that may take place in the chain string (dtApprovalTasksData does not hold such information)
                    // and proxy users data
                    Dictionary<Guid, string> userNames;
                    // Keys are the current user's representatives; each value holds [ProxyPerson,
                    // ProxyPerson of ProxyPerson], with Guid.Empty used as the ParseGuid fallback
                    // where a value is missing.
                    Dictionary<Guid, List<Guid>> proxyUsersData = GetProxyUsersData(out userNames);


                    // loading current user and his proxies
                    Guid currentUserID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

                    List<string> splitted = new List<string>();

                    // True when the current user is neither the direct recipient nor in the
                    // recipient role, so the task can only have reached them through a proxy.
                    bool currentUserIsDelegatedDecider = CurrentUserIsDelegatedDecider(taskRecipient, taskRecipientRole);

                    // if current user is not a delegate of user to whom approval task is assigned
                    // or the task is assigned directly to the current user
                    if (currentUserIsDelegatedDecider)
                    {
                        // collect all current user's proxies
                        List<Guid> proxyUsers = new List<Guid>();
                        List<Guid> reversProxyUsers = new List<Guid>();
                        // proxyUsers gets representatives whose own proxy is the current user (one
                        // hop); reversProxyUsers gets those whose proxy's proxy is the current
                        // user (two hops). A representative can land in both lists.
                        foreach (var proxyDataPair in proxyUsersData)
                        {
                            Guid user1ID = proxyDataPair.Value[0];
                            Guid user2ID = proxyDataPair.Value[1];

                            if (user1ID == currentUserID)
                            {
                                if (!proxyUsers.Contains(proxyDataPair.Key))
                                {
                                    proxyUsers.Add(proxyDataPair.Key);
                                }
                            }
                            if (user2ID == currentUserID)
                            {
                                if (!reversProxyUsers.Contains(proxyDataPair.Key))
                                {
                                    reversProxyUsers.Add(proxyDataPair.Key);
                                }
                            }
                        }

                        // if ProxyUser column is present in approval task data
                        if (proxyUser != Guid.Empty)
                        {
                            bool proxyUserIsReversProxy = reversProxyUsers.Contains(proxyUser);
                            bool proxyUserIsUser = proxyUsers.Contains(proxyUser);
                            // Example: the task recipient is A, A's proxy is B, and B's proxy is
                            // C, the current user. A's entry is [B, C], so A is in
                            // reversProxyUsers and the chain becomes A, B, C. If A's proxy were C
                            // directly, A would be only in proxyUsers and the chain would be A, C.
                            if (proxyUserIsReversProxy || proxyUserIsUser)
                            {
                                string proxyUserName = userNames[proxyUser];
                                // For a role task the first name in the chain is shown as a member
                                // of the role.
                                if ((taskRecipientRole != Guid.Empty))
                                {
                                    proxyUserName = BuildUserNameWithRole(roleName, proxyUserName);
                                }
                                splitted.Add(proxyUserName);
                                if (proxyUserIsReversProxy)
                                {
                                    // Inserts the intermediate proxy. The indexer needs that user
                                    // among the names loaded for the representatives and throws
                                    // otherwise.
                                    splitted.Add(userNames[proxyUsersData[proxyUser][0]]);
                                }
                            }
                        }
                    }

                    // add current user's display string to collection         
                    string currentUserName = userNames[currentUserID];
                    // The current user's name always ends the chain and must be in userNames.
                    // Without delegation the chain is that name alone, labelled with the role when
                    // the task has one; with delegation the role label is carried by the first
                    // name instead.
                    if (!currentUserIsDelegatedDecider && (taskRecipientRole != Guid.Empty))
                    {
                        currentUserName = BuildUserNameWithRole(roleName, currentUserName);
                    }

                    splitted.Add(currentUserName);

                    // создание переменной chain
                    chain = string.Join(divider, splitted.ToArray());

                }

            }
            return chain;
        }

        /// <summary>
        /// Wraps connector words in a grey span. Null or empty text gives an empty string, so an
        /// empty resource leaves no empty span.
        /// </summary>
        private static String GetChainGreyText(String text)
        {
            String greyText = "<span style='color:#878787;'>" + "{0}" + "</span>";
            String result = String.Empty;
            if (!string.IsNullOrEmpty(text))
            {
                result = String.Format(greyText, text);
            }
            return result;
        }


        /// <summary>
        /// Produces "role Member user", with the localized Member word greyed, for example
        /// "Approvers member A".
        /// </summary>
        private static string BuildUserNameWithRole(string roleName, string userName)
        {
            return string.Format("{0} {1} {2}", roleName, GetChainGreyText(GRM.GetString(typeof(ApprovalTask), "Member")), userName);
        }

        /// <summary>
        /// The divider text placed between chain names; GetDelegationChain pads it with a space on
        /// each side.
        /// </summary>
        private static string BuildDelegatedToString()
        {
            return GetChainGreyText(GRM.GetString(typeof(ApprovalTask), "DelegatedTo"));
        }

        /// <summary>
        /// Gets wheather the current user is a delegate of the recipient.
        /// </summary>
        /// <returns> is true if the current user is a delegate of the recipient, otherwise false </returns>
        /// <param name="taskRecipient"> the recipient of the approval task (can be null) </param>
        /// <param name="taskRecipientRole"> the recipient role of the approval task (can be null)</param>
        public static bool CurrentUserIsDelegatedDecider(Guid taskRecipient, Guid taskRecipientRole)
        {
            // loading current user and his proxies
            Guid currentUserID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            bool result = false;

            // A direct recipient match returns false at once. An empty recipient counts as not
            // matching, so role-only tasks go on to the role check.
            if (taskRecipient == Guid.Empty || taskRecipient != currentUserID)
            {
                bool userIsInRole = false;
                if (taskRecipientRole != Guid.Empty)
                {
                    string roleID = taskRecipientRole.ToString();
                    // Role IDs are compared as strings, ignoring case, against the GUID's default
                    // hyphenated format.
                    foreach (string currentUserRoleID in SpsPrincipal.Current.InteractivePrincipal.Roles)
                    {
                        if (string.Compare(currentUserRoleID, roleID, true) == 0)
                        {
                            userIsInRole = true;
                            break;
                        }
                    }
                }

                // With no recipient role, userIsInRole stays false, so a task assigned to another
                // user without a role yields true.
                result = !userIsInRole;
            }

            return result;
        }

        /// <summary>
        /// Loads the current user's representatives with their display names and first- and
        /// second-level proxies. It fills userNames with HTML-encoded names keyed by user ID, which
        /// is the only source GetDelegationChain uses for the names it shows.
        /// </summary>
        private static Dictionary<Guid, List<Guid>> GetProxyUsersData(out Dictionary<Guid, string> userNames)
        {
            Dictionary<Guid, List<Guid>> data = new Dictionary<Guid, List<Guid>>();
            userNames = new Dictionary<Guid, string>();
            // loading current user and his proxies
            Guid[] currentUserRepresentatives = SessionHelper.CurrentUserRepresentatives;
            FragmentRequestBase request = new FragmentRequestBase(
                "SPSUserClassBase",
                ColumnSelectOption.FirstDepthColumns,
                string.Format("ID, {0} as UserDisplayName, ProxyPerson, ProxyPerson.ProxyPerson As ProxyPerson2", SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")));
            // Limits the load to the representatives, so users outside that set appear in neither
            // dictionary.
            request.Where = AsqlHelper.BuildInCondition("ID", currentUserRepresentatives);
            request.Load();
            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                Guid userID = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
                Guid proxyPersonID = ConvertHelper.ParseGuid(row["ProxyPerson"], Guid.Empty);
                Guid proxyPerson2ID = ConvertHelper.ParseGuid(row["ProxyPerson2"], Guid.Empty);

                string userDisplayName = row["UserDisplayName"] as string;

                List<Guid> proxyUsers = new List<Guid>();
                // Position 0 is the direct proxy and position 1 is the proxy's proxy;
                // GetDelegationChain reads them by these indexes.
                proxyUsers.Add(proxyPersonID);
                proxyUsers.Add(proxyPerson2ID);

                data.Add(userID, proxyUsers);

                if (!userNames.ContainsKey(userID))
                {
                    userNames.Add(userID, WebUtility.HtmlEncode(userDisplayName));
                }
            }

            return data;
        }

    }
}
