using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// Builds the queries that detect the demand of one service. The missing-bookings query reads
    /// the objects the service's rule selects (its custom ASQL statements, or the members of the
    /// service's group when the rule is predefined by the provisioning process) that hold no open
    /// booking of the service; the obsolete-bookings query reads the service's bookings whose
    /// recipient no longer meets the rule. Report columns: Consumer, Service, CostCenter, Target,
    /// Instance, CustomComment (and CustomPrice); obsolete rows add BookingID, Catalog(Name),
    /// PaymentAmount, CurrencyCode, PaymentMethod, PaymentCycle; display strings add ConsumerName,
    /// TargetName, InstanceName, InstanceTypeID, CostCenterName.
    /// </summary>
    public class DemandDetectionExpressionBuilder
    {
        public DemandDetectionExpressionSettings Settings { get; }

        public bool WithDisplayStrings { get; }

        /// <summary>
        /// True when the service has no custom filter, so its provisioning process decides the demand.
        /// </summary>
        public bool IsPredefinedRule => string.IsNullOrEmpty(Settings.AsqlFilterStatement);

        public DemandDetectionExpressionBuilder(DemandDetectionExpressionSettings settings, bool withDisplayStrings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            WithDisplayStrings = withDisplayStrings;
        }

        public DemandDetectionExpression GetDetectionExpression(bool obsoleteBookings = false)
        {
            return obsoleteBookings ? GetObsoleteBookingsExpression() : GetMissingBookingsExpression();
        }

        private DemandDetectionExpression GetMissingBookingsExpression()
        {
            string consumer = ConsumerPath;
            string target = TargetPath;
            string instance = InstancePath;
            var columns = new List<string>
            {
                consumer + " AS Consumer",
                $"'{Settings.ServiceID}' AS Service",
                CostCenterPath(consumer, target) + " AS CostCenter",
                target + " AS Target",
                instance + " AS Instance"
            };
            if (!string.IsNullOrEmpty(Settings.AsqlCustomPriceStatement))
            {
                columns.Add($"({Settings.AsqlCustomPriceStatement}) AS CustomPrice");
            }
            if (!string.IsNullOrEmpty(Settings.AsqlCustomCommentStatement))
            {
                columns.Add($"({Settings.AsqlCustomCommentStatement}) AS CustomComment");
            }
            AddDisplayColumns(columns, consumer, target, instance);

            // Objects that already hold a booking of this service for the same recipient and
            // target are no demand.
            string where = $"{RuleWhere} AND {consumer} IS NOT NULL AND NOT EXISTS(SUBQUERY({PortalConsts.ServiceBookingClassName} AS booking, booking.ID, " +
                           $"booking.Service = '{Settings.ServiceID}' AND booking.Consumer = {consumer} AND (booking.Target = {target} OR booking.Target IS NULL) AND " +
                           $"booking.ProvisioningStatus <> {(int)BookingProvisioningStatus.Cancelled}))";
            return new DemandDetectionExpression { ClassID = IsPredefinedRule ? PortalConsts.UserClassBaseID : PortalConsts.CommonClassBaseID, Columns = string.Join(", ", columns), Where = where };
        }

        private DemandDetectionExpression GetObsoleteBookingsExpression()
        {
            var columns = new List<string>
            {
                "ID AS BookingID",
                "Consumer",
                "Service",
                "CostCenter",
                "Target",
                "Instance",
                "Comment AS CustomComment",
                "Catalog",
                "Catalog.Name AS CatalogName",
                "PaymentAmount",
                "Catalog.Currency.CurrencyCode AS CurrencyCode",
                "PaymentMethod.DisplayString AS PaymentMethod",
                "PaymentCycle.DisplayString AS PaymentCycle"
            };
            AddDisplayColumns(columns, "Consumer", "Target", "Instance");

            // An installed booking is obsolete when its recipient is no longer selected by the rule.
            string where = $"Service = '{Settings.ServiceID}' AND ProvisioningStatus = {(int)BookingProvisioningStatus.Provisioned} AND " +
                           $"Consumer NOT IN SUBQUERY({RuleClassName} AS rule, rule.{ConsumerPath}, {RuleWhere})";
            return new DemandDetectionExpression { ClassID = PortalConsts.ServiceBookingClassBaseID, Columns = string.Join(", ", columns), Where = where };
        }

        private void AddDisplayColumns(List<string> columns, string consumer, string target, string instance)
        {
            if (!WithDisplayStrings)
            {
                return;
            }
            columns.Add(consumer + ".DisplayString AS ConsumerName");
            columns.Add(target + ".DisplayString AS TargetName");
            columns.Add(instance + ".DisplayString AS InstanceName");
            columns.Add(instance + ".[Expression-TypeID] AS InstanceTypeID");
            columns.Add("CostCenter.DisplayString AS CostCenterName");
        }

        /// <summary>
        /// A custom rule reads any object (its filter names the class); a predefined rule reads users.
        /// </summary>
        private string RuleClassName => IsPredefinedRule ? PortalConsts.UserClassBase : PortalConsts.CommonClassBase;

        private string RuleWhere
        {
            get
            {
                if (!IsPredefinedRule)
                {
                    return $"({Settings.AsqlFilterStatement})";
                }
                // Without a group every active user is a recipient of the provisioned service.
                return Settings.GroupID == Guid.Empty
                    ? $"T({PortalConsts.CommonClassBase}).State = {(int)ArticleState.BvActive}"
                    : $"EXISTS(SUBQUERY(SPSAccountClassBase AS acc, acc.ID, acc.Person = ID AND acc.ID IN SUBQUERY(SPSSecurityGroupClassAD AS grp, grp.Members, grp.ID = '{Settings.GroupID}')))";
            }
        }

        private string ConsumerPath => IsPredefinedRule || string.IsNullOrEmpty(Settings.AsqlBookingConsumerStatement) ? "ID" : Settings.AsqlBookingConsumerStatement;

        private string TargetPath => string.IsNullOrEmpty(Settings.AsqlTargetStatement) ? ConsumerPath : Settings.AsqlTargetStatement;

        private string InstancePath => string.IsNullOrEmpty(Settings.AsqlInstanceStatement) ? (IsPredefinedRule ? TargetPath : "ID") : Settings.AsqlInstanceStatement;

        private string CostCenterPath(string consumer, string target)
        {
            string from = Settings.ApplyCostCenterFrom == ServiceApplyCostCenterFrom.Target ? target : consumer;
            return from == "ID" ? $"T({PortalConsts.CommonClassBase}).CostCenter" : $"{from}.T({PortalConsts.CommonClassBase}).CostCenter";
        }
    }
}
