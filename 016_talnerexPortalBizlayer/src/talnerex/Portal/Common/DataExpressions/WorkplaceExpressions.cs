using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// Where and column expressions of the workplace: approvals of a user, orders to decide, and the
    /// actions allowed on a booking.
    /// </summary>
    public static class WorkplaceExpressions
    {
        /// <summary>
        /// Approval tasks (SVCApprovalTaskClassBase) assigned to one of the users, directly or through
        /// a role one of them is member of. alias names the approval task in the query; empty means
        /// the base class of the query.
        /// </summary>
        public static string GetUsersApprovalsWhereExpressions(IEnumerable<Guid> users, string alias)
        {
            string prefix = string.IsNullOrEmpty(alias) ? string.Empty : alias + ".";
            string usersCondition = Valnonex.Common.AsqlHelper.BuildInCondition(string.Empty, users) ?? "IN (NULL)";
            return string.Format("({0}Recipient {1} OR ({0}RecipientRole IS NOT NULL AND {0}RecipientRole IN SUBQUERY([SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] as sc, sc.members.T(SPSScRoleClassBase).ID, sc.memberof {1})))",
                prefix, usersCondition);
        }
    }
}
