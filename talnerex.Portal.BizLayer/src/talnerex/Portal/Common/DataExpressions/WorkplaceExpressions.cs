using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using OrderType = Valnonex.ServiceCatalog.Contracts.DataContracts.OrderType;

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

        /// <summary>
        /// A booking whose service is a mandatory element of its combined service.
        /// </summary>
        public const string BookingIsMandatoryExpression = "ServiceElement.IsMandatory = 1";

        // An installation booking that was provisioned and is still in use.
        private static readonly string InstalledBookingCondition = string.Format("OrderType = {0} AND ProvisioningStatus = {1} AND Uninstalled = 0",
            (int)OrderType.Installation, (int)BookingProvisioningStatus.Successfull);

        /// <summary>
        /// The bookings a recipient uses: his installation bookings that are not uninstalled. alias
        /// names the booking in the query; empty means the base class of the query.
        /// </summary>
        public static string BasicServiceBookingWhereExpression(string alias, Guid recipient)
        {
            string prefix = string.IsNullOrEmpty(alias) ? string.Empty : alias + ".";
            return string.Format("{0}Consumer = '{1}' AND {0}OrderType = {2} AND {0}Uninstalled = 0", prefix, recipient, (int)OrderType.Installation);
        }

        /// <summary>
        /// The installed bookings of the recipients whose service excludes one of the given services
        /// or is excluded by one of them (two such services cannot be used together).
        /// </summary>
        public static string GetWhereClauseOfUserServicesExcludingForService(Guid[] serviceIds, params Guid[] orderRecipients)
        {
            string services = Valnonex.Common.AsqlHelper.BuildInCondition(string.Empty, serviceIds ?? new Guid[0]) ?? "IN (NULL)";
            string recipients = Valnonex.Common.AsqlHelper.BuildInCondition(string.Empty, orderRecipients ?? new Guid[0]) ?? "IN (NULL)";
            return string.Format("Consumer {0} AND {1} AND (Service.ExcludedServices.ID {2} OR Service.ExcludingServices.ID {2})",
                recipients, InstalledBookingCondition, services);
        }

        /// <summary>
        /// 1 when the booking may be returned (uninstalled): it is installed and its service
        /// supports uninstallation; else 0.
        /// </summary>
        public static string GetBookingReturnAllowedExpression()
        {
            return string.Format("CASE WHEN {0} AND Service.UninstallationMode <> {1} THEN 1 ELSE 0 END", InstalledBookingCondition, (int)ServiceProvisioningMode.NotSupported);
        }

        /// <summary>
        /// 1 when the booking may be repaired: it is installed and its service supports repair;
        /// else 0.
        /// </summary>
        public static string GetBookingRepairAllowedExpression()
        {
            return string.Format("CASE WHEN {0} AND Service.RepairMode <> {1} THEN 1 ELSE 0 END", InstalledBookingCondition, (int)ServiceProvisioningMode.NotSupported);
        }

        /// <summary>
        /// 1 when the booking may be rebooked (to another cost center or user): it is installed;
        /// else 0.
        /// </summary>
        public static string GetBookingRebookAllowedExpression()
        {
            return string.Format("CASE WHEN {0} THEN 1 ELSE 0 END", InstalledBookingCondition);
        }

        /// <summary>
        /// Column alias: 1 when the booking may be rated: it was provisioned and has no rating yet.
        /// </summary>
        public static string GetBookingRateAllowedExpression(string alias)
        {
            return string.Format("CASE WHEN ProvisioningStatus = {0} AND T(SPSRatingClassBase).Rate IS NULL THEN 1 ELSE 0 END AS {1}", (int)BookingProvisioningStatus.Successfull, alias);
        }

        /// <summary>
        /// Column alias: 1 when the booking's service is a mandatory element of its combined service.
        /// </summary>
        public static string GetBookingServiceIsMandatoryInCombinedServiceExpression(string alias)
        {
            return string.Format("CASE WHEN {0} THEN 1 ELSE 0 END AS {1}", BookingIsMandatoryExpression, alias);
        }

        /// <summary>
        /// Column alias: 1 when the booking's service is a hidden element of its combined service.
        /// </summary>
        public static string GetBookingServiceIsHiddenInCombinedServiceExpression(string alias)
        {
            return string.Format("CASE WHEN ServiceElement.Hidden = 1 THEN 1 ELSE 0 END AS {0}", alias);
        }

        /// <summary>
        /// Subquery on the approval tasks of an order (base) assigned to one of the users; used in
        /// EXISTS(...).
        /// </summary>
        public static string GetOrdersWithCurrentUserAssignedApprovalsExpression(Guid[] userRepresentatives)
        {
            return "SUBQUERY(SVCApprovalTaskClassBase AS appTask, appTask.ID, appTask.[Order] = base.ID AND " +
                   GetUsersApprovalsWhereExpressions(userRepresentatives, "appTask") + ")";
        }

        /// <summary>
        /// Like GetOrdersWithCurrentUserAssignedApprovalsExpression for the order named orderAlias,
        /// as a format template: {0} takes a further condition on appTask (or an empty string).
        /// </summary>
        public static string GetOrderApprovalsExpressionsTemplate(string orderAlias, Guid[] userRepresentatives)
        {
            return "SUBQUERY(SVCApprovalTaskClassBase AS appTask, appTask.ID, appTask.[Order] = " + orderAlias + ".ID AND " +
                   GetUsersApprovalsWhereExpressions(userRepresentatives, "appTask") + "{0})";
        }

        /// <summary>
        /// Subquery giving the object id of the open approval task of an order (base) assigned to
        /// one of the users; used as a column and in EXISTS(...).
        /// </summary>
        public static string GetOrderOpennedApprovalsExpressions(Guid[] userRepresentatives)
        {
            return string.Format("SUBQUERY(SVCApprovalTaskClassBase AS appTask, appTask.[Expression-ObjectID], appTask.[Order] = base.ID AND appTask.T(SPSCommonClassBase).State = {0} AND {1})",
                (int)ApprovalTaskState.Open, GetUsersApprovalsWhereExpressions(userRepresentatives, "appTask"));
        }
    }
}
