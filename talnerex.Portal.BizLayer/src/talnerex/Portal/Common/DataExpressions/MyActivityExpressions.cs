using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// Where expressions on orders (SPSSelfServiceOrderItemClassBase) for the "my activity" counts of
    /// the quick start page. They take the query parameters @userId (the interactive user) and
    /// @RepresentedUsers (that user and the users he stands in for).
    /// </summary>
    public static class MyActivityExpressions
    {
        /// <summary>
        /// Orders the user requested or receives that are not finished yet: every state but the
        /// closed ones (1043, 1048, 1049, 1052), as the "Open" order filter of the workplace.
        /// </summary>
        public const string QuickStartMyActivityMyOpenApprovedOrdersWhereExpression =
            "(Requestor = @userId OR RequestFor = @userId) AND T(SPSCommonClassBase).State NOT IN (1043, 1048, 1049, 1052)";

        /// <summary>
        /// Orders delivered to the user that still wait for his acceptance (state 1045).
        /// </summary>
        public const string QuickStartMyActivityMyOpenAcceptancesWhereExpression =
            "T(SPSCommonClassBase).State = 1045 AND RequestFor = @userId";

        /// <summary>
        /// Orders with an open approval task assigned to one of the represented users, directly or
        /// through one of their roles.
        /// </summary>
        public static readonly string QuickStartMyActivityMyOpenApprovalsWhereExpression =
            @"EXISTS(SUBQUERY(SVCApprovalTaskClassBase as appTask, appTask.ID, appTask.[Order] = base.ID AND appTask.T(SPSCommonClassBase).State = " + (int)ApprovalTaskState.Open + @" AND
					(appTask.RecipientRole IN 
					SUBQUERY(SPSScRoleClassBase as sc, sc.ID, sc.=T(SPSSecurityClassRole).=Members.=ID in (@RepresentedUsers))
					OR appTask.Recipient IN (@RepresentedUsers))
					))";
    }
}
