/*
 * Shows the bookings of an existing uninstallation order, reusing OrderServicesList to load them
 * by order ID and to calculate costs. Overriding OrderType to Uninstall makes the inherited
 * TotalCosts pick the response's uninstall costs. The constructor changes the inherited protected
 * flags so the list reports an uninstallation process and hides additional forms.
 * SelectAdditionalColumns replaces the base column list with one that maps the child booking
 * flagged as additional installation service onto uninstallation column names.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.Portal.Common.DataContracts;
using System.Collections.Specialized;

using talnerex.SPS.Utility;
using talnerex.Portal.Client.Common;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Uninstallation service for Miete ITIL/Asset
    /// </summary>
    public class UninstallOrderServicesList : OrderServicesList
    {
        #region [Constructor]
        /// <summary>
        /// Constructor
        /// </summary>
        public UninstallOrderServicesList()
        {
            // These are set here because ShowAdditionalForms has no setter. The base defaults are
            // false and true, and this constructor is where this type changes them.
            _isUninstallationProcess = true;
            _showAdditionalForms = false;
        }
        #endregion

        #region [Class overrides from OrderServicesList]
        /// <summary>
        /// Recipient changing.
        /// In uninstallation process it's not possible to change recipient.
        /// </summary>
        public override bool ShowRecipient
        {
            // Returns the same value as the base; the recipient cannot be changed in an
            // uninstallation.
            get { return false; }
        }

        /// <summary>
        /// Type of Self-service order.
        /// Here it's an uninstallation order
        /// </summary>
        public override SelfServiceOrderType OrderType
        {
            // Drives the inherited TotalCosts switch, so once GetDataSource has run, the costs
            // come from UninstallCosts of the bookings response.
            get { return SelfServiceOrderType.Uninstall; }
        }
        #endregion

        #region [class overrides from OrderServicesList]
        /// <summary>
        /// Returns Services data source.
        /// </summary>
        /// <returns>Services data source</returns>
        public override DataTable GetDataSource(NameValueCollection parameters)
        {
            // Only delegates. Loading matches the base: the order ID comes from the request
            // parameters, the bookings are fetched in the current user's currency, and null is
            // returned when no order ID is found.
            DataTable dataSource = base.GetDataSource(parameters);
            return dataSource;
        }

        /// <summary>
        /// Select additional columns description
        /// </summary>
        /// <returns>Additional columns description</returns>
        protected override string SelectAdditionalColumns()
        {
            // Child bookings with AdditionalInstallationService = 1 feed the UnInstallation*
            // columns. InstallationServiceAmount, InstallationServiceArticleID and the
            // AdditionalInstallationService* payment columns come from the service definition
            // instead. Compared with the base list, there are no currency symbol or DeclineReason
            // columns. SetPaymentMethod and SetPaymentCycle are read from the article group entry
            // that links the parent booking's service to this service.
            string columns =
"BookingID, ServiceName, AdditionalInstallationService," +
"ID as ID," +
"[Expression-ObjectID] as ItemID," +
"ParentBooking as ParentItem," +
"OrderAmount as OrderAmount," +
"ServiceID as ServiceArticleID," +
"AdditionalInstallationCharge as ServiceInstallationCharge," +
"Service.AdditionalInstallationService.Amount as InstallationServiceAmount," +
"Service.AdditionalInstallationService.ArticleID as InstallationServiceArticleID," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentMethod, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalUnInstallationServicePaymentMethod," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentMethod.DisplayString, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalUnInstallationServicePaymentMethodString," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentCycle.DisplayString, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalUnInstallationServicePaymentCycleString," +
"Subquery(SVCServiceBookingClassBase as bok, bok.OrderAmount, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalServiceOrderAmount," +
"1 as AmountUnInstallation," +
"Service.AdditionalInstallationService.PaymentMethod as AdditionalInstallationServicePaymentMethod," +
"Service.AdditionalInstallationService.PaymentMethod.DisplayString as AdditionalInstallationServicePaymentMethodString," +
"Service.AdditionalInstallationService.PaymentCycle.DisplayString as AdditionalInstallationServicePaymentCycleString," +
"Service.AmountInstallation as AmountInstallation," +
"Service.AllowIdenticalInstances as AllowIdenticalInstances," +
"Service.CreateMultipleBookings as CreateMultipleBookings," +
"Subquery(SVCServiceBookingClassBase as bok, bok.ServiceID, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as UnInstallationServiceArticleID," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentAmount, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as UnInstallationServiceAmount," +
"Service.UninstallationCharge as UninstallationCharge," +
"AdditionalInstallationCharge as AdditionalUninstallationCharge," +
"Service.UninstallationCharge.DisplayString as UnInstallationChargeDisplay," +
"ChargeType as UninstallationChargeType," +
"Subquery(SVCServiceBookingClassBase as bok, bok.[Expression-ObjectID], base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as UnInstallationServiceID," +
"Subquery(SVCServiceBookingClassBase as bok, bok.ServiceName, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as UnInstallationServiceName," +
"Service.InstallationCharge as InstallationCharge," +
"Service.InstallationCharge.DisplayString as InstallationChargeDisplay," +
"Service.AdditionalInstallationCharge as AdditionalInstallationCharge," +
"Service.ID as ServiceID," +
"COALESCE(SimpleServiceForm.ID, ServiceForm.UsedInType) as ServiceFormObjectID," +
"COALESCE(SimpleServiceForm.TypeID, ServiceForm.TypeID) as ServiceFormTypeID," +
"Service.TargetType as ServiceTargetType," +
"Target as TechnicalTarget," +
"Service.UsedInTypeSPSArticleTypeGroup as UsedInTypeSPSArticleTypeGroup," +
"Service.UsedInTypeSVCServiceTypeBundle as UsedInTypeSVCServiceTypeBundle," +
"Service.UsedInTypeSVCServiceTypeConfigGroup as UsedInTypeSVCServiceTypeConfigGroup," +
"PaymentAmount as ServiceAmount," +
"PaymentMethod as PaymentMethod," +
"PaymentMethod.DisplayString as PaymentMethodDisplay," +
"Subquery(SPSArticleGroupClassArticle as artg, artg.AdditionalCharge, artg.Article = base.Service.ID And base.ParentBooking.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetAdditionalCharge," +
"Subquery(SPSArticleGroupClassArticle as artg, artg.PriceType.DisplayString, artg.Article = base.Service.ID And base.ParentBooking.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetPriceTypeDisplay," +
"PriceType as ServiceSetPriceType," +
"PaymentCycle.DisplayString as PaymentCycleDisplay," +
"ParentBooking.PaymentCycle.DisplayString as SetPaymentCycleDisplay," +
"ParentBooking.PaymentMethod.DisplayString as SetPaymentMethodDisplay," +
"Subquery(SPSArticleGroupClassArticle as art, art.T(SPSArticleClassBase).PaymentMethod, art.[Expression-ObjectID] = base.ParentBooking.Service.[Expression-ObjectID] AND art.Article=base.Service) as SetPaymentMethod," +
"Subquery(SPSArticleGroupClassArticle as art, art.T(SPSArticleClassBase).PaymentCycle, art.[Expression-ObjectID] = base.ParentBooking.Service.[Expression-ObjectID] AND art.Article=base.Service) as SetPaymentCycle";

            // The ShowCheckbox column is added only when approval task IDs were supplied; a null
            // or empty array leaves it out. The order type is passed explicitly as Uninstall.
            if (ApprovalTaskIds != null && ApprovalTaskIds.Length > 0)
            {
                columns += GetShowDecideCheckBoxQuery(SelfServiceOrderType.Uninstall);
            }

            return columns;
        }
        #endregion
    }
}
