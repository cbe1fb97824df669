/*
 * Loads service bookings for the self-service portal in two query passes and turns them into a
 * tree of ServiceBookingInfo objects with prices, allowed actions and cost totals. GetBookings
 * first runs a filtered, ordered query that returns only booking IDs and sort columns. It then
 * reloads those IDs with a full or minimal column set and, if asked, loads descendants up to four
 * levels below them. FillBookingsFromDataRows builds each booking and links it to a parent already
 * held in a shared dictionary, so parent rows must be filled before child rows. Approval data,
 * allowed actions, decline reasons, follow-up order checks and software usage are then layered
 * onto that tree, and CalcCosts walks it recursively to total costs per order type in a requested
 * currency.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using ApprovalInfo = talnerex.SPS.Contracts.Portal.DataContracts.ApprovalInfo;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// A static class with no instance state. The lazily built column dictionaries and the
    /// configuration snapshots below are shared by every call in the process, so anything captured
    /// in them at first use stays in effect until the process restarts.
    /// </summary>
    public static class BookingsRequest
    {

        #region .cs-Methods



        /// <summary>
        /// Backing field for the full column set. It stays null until BookingsColumnsDict is first
        /// read, and from then on the same dictionary instance is returned.
        /// </summary>
        private static Dictionary<string, string> _bookingsColumnsDict;

        /// <summary>
        /// Used in two roles: GetBookingsRequestColumns turns it into the second-pass select list,
        /// and GetBookings checks requested OrderBy names against its keys. A column must have a
        /// key here with a non-blank expression before callers can sort by it.
        /// </summary>
        private static Dictionary<string, string> BookingsColumnsDict
        {
            // The column sets are built once and cached. The full set reads schema display
            // expressions the first time it is used.
            get { return _bookingsColumnsDict ?? (_bookingsColumnsDict = GetBookingsColumnsDict()); }
        }

        /// <summary>
        /// Backing field for the minimal column set. Like the full set, it is built on the first
        /// read of its property and then reused.
        /// </summary>
        private static Dictionary<string, string> _bookingsColumnsDictMinimal;

        /// <summary>
        /// Chosen instead of the full set when a request sets MinimalResultSet. Rows built from it
        /// go through the same FillBookingsFromDataRows, which reads the columns missing from this
        /// set only inside its non-minimal branch.
        /// </summary>
        private static Dictionary<string, string> BookingsColumnsDictMinimal
        {
            // The ?? assignment builds the dictionary on the first read only. Later reads return
            // the cached instance without rebuilding it.
            get { return _bookingsColumnsDictMinimal ?? (_bookingsColumnsDictMinimal = GetBookingsColumnsDictMinimal()); }
        }

        /// <summary>
        /// Each simple entry maps a result alias (the key) to an expression (the value).
        /// GetColumnsString turns {"OrderID","Order.ID"} into "Order.ID as OrderID". The last four
        /// entries are whole select fragments stored as keys with empty values. This set carries
        /// every column FillBookingsFromDataRows reads outside its non-minimal branch, such as
        /// BookingCatalog, UninstallationMode and IsCombinedServiceChild. It omits columns like
        /// InstanceTypeID, which is why FillInstanceNames is run only for full result sets.
        /// </summary>
        private static Dictionary<string, string> GetBookingsColumnsDictMinimal()
        {
            // IsCombinedServiceChild yields 1 when the booking's service is an article of the
            // parent booking's service group, and 0 otherwise. The four String.Format blocks fill
            // one template with a path prefix ({0}) and an alias prefix ({1}). The main service
            // and its additional installation, uninstallation and repair services therefore get
            // parallel columns named ServiceServiceID, InstallationServiceServiceID,
            // UninstallationServiceServiceID and RepairServiceServiceID, and likewise for every
            // other field.
            return new Dictionary<string, string>
            {
                {"ID","ID"},
                {"ParentBooking","ParentBooking"},
                {"OrderID","Order.ID"},
                {"OrderType","OrderType"},
                {"AdditionalInstallationService","AdditionalInstallationService"},
                {"Service","Service"},
                {"OrderAmount","OrderAmount"},
                {"[Expression-ObjectID]","[Expression-ObjectID]"},
                {"ApprovalStatus","ApprovalStatus"},
                {"PaymentAmount","PaymentAmount"},
                {"PriceCurrencyCode","PaymentAmount__CC"},
                {"ApprovedDate","ApprovedDate"},
                {"PaymentAmount__CC","PaymentAmount__CC"},
                {"IsCombinedServiceChild", @"CASE WHEN EXISTS(SUBQUERY(SPSArticleGroupClassArticle AS SE, SE.ID, SE.Article = base.Service AND SE.[Expression-ObjectID] = base.ParentBooking.Service.[Expression-ObjectID])) THEN 1 ELSE 0 END"},
                {"ServiceElement","ServiceElement"},
                {"PaymentMethod","PaymentMethod"},
                {"PaymentCycle","PaymentCycle"},
                {"PriceType","PriceType"},
                {"AdditionalInstallationCharge","AdditionalInstallationCharge"},
                {"ChargeType","ChargeType"},
                {"ServiceInstallationCharge","Service.InstallationCharge"},
                {"ServiceRepairCharge","Service.RepairCharge"},
                {"ServiceUninstallationCharge","Service.UninstallationCharge"},
                {"AdditionalInstallationServiceId","Service.AdditionalInstallationService"},
                {"AdditionalUnInstallationServiceId","Service.AdditionalUnInstallationService"},
                {"AdditionalRepairServiceId","Service.AdditionalRepairService"},
                {"UninstallationMode","Service.UninstallationMode"},
                {"RepairMode","Service.RepairMode"},
                {"BookingCatalog","Catalog"},
                {"CatalogRanking","Catalog.Ranking"},
                {"ParentBookingUninstalled","ParentBooking.Uninstalled"},
                {"CatalogName","Catalog.Name"},
                {"CatalogCurrencyCode","Catalog.Currency.CurrencyCode"},
                {"CatalogCurrencySymbol","Catalog.Currency.CurrencySymbol"},
                {"ServiceName", "ServiceName"},
                {"CreatedDate", "CreatedDate"},
                {"Surcharge", "Surcharge"},
                {"ServiceStatus","Service.T(SPSCommonClassBase).State"},
                {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}Amount As {1}PaymentAmount,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}ServiceType as {1}ServiceType,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}SSPFormTypeId as {1}CustomFormTypeId,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.", "Service"), String.Empty },
                {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}Amount As {1}PaymentAmount,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}ServiceType as {1}ServiceType,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}SSPFormTypeId as {1}CustomFormTypeId,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.AdditionalInstallationService.", "InstallationService"), String.Empty },
                {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}Amount As {1}PaymentAmount,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}ServiceType as {1}ServiceType,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}SSPFormTypeId as {1}CustomFormTypeId,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.AdditionalUnInstallationService.", "UninstallationService"), String.Empty },
                {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}Amount As {1}PaymentAmount,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}ServiceType as {1}ServiceType,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}SSPFormTypeId as {1}CustomFormTypeId,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.AdditionalRepairService.", "RepairService"), String.Empty },
            };
        }

        /// <summary>
        /// Builds the full column set. Five display expressions are read from the schema first and
        /// spliced into bracketed paths, so a name column such as RecipientName follows the display
        /// expression configured for the consumer class. The result is cached by
        /// BookingsColumnsDict, so these schema values and the DisableOrderRating setting are
        /// captured at first use and not re-read later.
        /// </summary>
        private static Dictionary<string, string> GetBookingsColumnsDict()
        {
            // Each ClassGetMetaInfo call returns the DisplayExpression metadata of one class. The
            // value is inserted between square brackets after the related path, for example
            // Consumer[...] for RecipientName, Order.Requestor[...] for OrderRequestorName and
            // Instance.T(SPSAssetClassBase)[...] for InstanceName.
            var userClassDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
            var computerClassDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassBase", "DisplayExpression");
            var costCenterClassDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression");
            var accountClassDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAccountClassBase", "DisplayExpression");
            var assetClassDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassBase", "DisplayExpression");
            // Besides plain columns, this set adds computed ones. These include subqueries for
            // RequiredServicesCount and TargetBookingServiceName, COALESCE over the simple and
            // full service form, and several WorkplaceExpressions columns. Entries whose value is
            // String.Empty are complete select fragments that name their own aliases. When
            // DisableOrderRating is set, the IsRateAllowed entry becomes the constant "0 AS
            // IsRateAllowed", which FillBookingsFromDataRows reads as not allowed. The four
            // service blocks here carry more fields than the minimal ones, such as display
            // strings, delivery times, ratings and HasRequiredServices.
            return new Dictionary<string, string>
                   {
                       {"ID","ID"},
                       {"ParentBooking","ParentBooking"},
                       {"OrderType","OrderType"},
                       {"AdditionalInstallationService","AdditionalInstallationService"},
                       {"Service","Service"},
                       {"Comment","Comment"},
                       {"Target","Target"},
                       {"OrderAmount","OrderAmount"},
                       {"BookingID","BookingID"},
                       {"[Expression-ObjectID]","[Expression-ObjectID]"},
                       {"ServiceID","ServiceID"},
                       {"ApprovalStatus","ApprovalStatus"},
                       {"PaymentAmount","PaymentAmount"},
                       {"PriceCurrencyCode","PaymentAmount__CC"},
                       {"RecipientName", "Consumer[" + userClassDisplayExpression + "]"},
                       {"Instance","Instance"},
                       {"CostCenter","CostCenter"},
                       {"Consumer","Consumer"},
                       {"InstallationBooking","InstallationBooking"},
                       {"AdjustmentBooking","AdjustmentBooking"},
                       {"ApprovedDate","ApprovedDate"},
                       {"InstallationBookingUninstalled","InstallationBooking.Uninstalled"},
                       {"AdjustmentBookingService","AdjustmentBooking.Service"},
                       {"PaymentAmount__CC","PaymentAmount__CC"},
                       {"AdjustmentBookingObjectID","AdjustmentBooking.[Expression-ObjectId]"},
                       {"Uninstalled","Uninstalled"},
                       {"UninstallWithoutApproval","Service.UninstallWithoutApproval"},
                       {"ProvisioningStatus","ProvisioningStatus"},
                       {"ProvisionedDate","ProvisionedDate"},
                       {"RepairWithoutApproval","Service.RepairWithoutApproval"},
                       {"RequiredServicesCount","SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1, COUNT(R1.*), base.Service.ID = R1.RequiredServices)"},
                       {"IsCombinedServiceChild", @"CASE WHEN EXISTS(SUBQUERY(SPSArticleGroupClassArticle AS SE, SE.ID, SE.Article = base.Service AND SE.[Expression-ObjectID] = base.ParentBooking.Service.[Expression-ObjectID])) THEN 1 ELSE 0 END"},
                       {"ServiceElement","ServiceElement"},
                       {"ServiceForm","COALESCE(SimpleServiceForm, ServiceForm)"},
                       {"CustomFormTypeId","COALESCE(SimpleServiceForm.TypeId, ServiceForm.TypeId)"},
                       {"CustomFormObjectId","COALESCE(SimpleServiceForm, ServiceForm.[Expression-ObjectId])"},
                       {"PaymentMethod","PaymentMethod"},
                       {"PaymentMethodString","PaymentMethod.DisplayString"},
                       {"PaymentCycle","PaymentCycle"},
                       {"PaymentCycleString","PaymentCycle.DisplayString"},
                       {"PriceType","PriceType"},
                       {"AdditionalInstallationCharge","AdditionalInstallationCharge"},
                       {"ChargeType","ChargeType"},
                       {"OrderID","Order.ID"},
                       {"OrderObjectID", "Order.[Expression-ObjectID]"},
                       {"ServiceInstallationCharge","Service.InstallationCharge"},
                       {"ServiceRepairCharge","Service.RepairCharge"},
                       {"ServiceUninstallationCharge","Service.UninstallationCharge"},
                       {"AdditionalInstallationServiceId","Service.AdditionalInstallationService"},
                       {"AdditionalUnInstallationServiceId","Service.AdditionalUnInstallationService"},
                       {"AdditionalRepairServiceId","Service.AdditionalRepairService"},
                       {"UninstallationMode","Service.UninstallationMode"},
                       {"RepairMode","Service.RepairMode"},
                       {"BookingCatalog","Catalog"},
                       {"CatalogRanking","Catalog.Ranking"},
                       {"ParentBookingUninstalled","ParentBooking.Uninstalled"},
                       {"CatalogName","Catalog.Name"},
                       {"CatalogCurrencyCode","Catalog.Currency.CurrencyCode"},
                       {"CatalogCurrencySymbol","Catalog.Currency.CurrencySymbol"},
                       {"TargetComputerID","Target.T(SPSComputerClassBase).ID"},
                       {"TargetComputerName","Target.T(SPSComputerClassBase)[" + computerClassDisplayExpression +"]"},
                       {"TargetBookingId","TargetBookingId"},
                       {"TargetBookingServiceName","SUBQUERY(SVCServiceBookingClassBase AS B, B.Service.SSPName, B.ID = base.TargetBookingId)"},
                       {"ServiceName", "ServiceName"},
                       {"SoftwareID", "Service.Software"},
                       {"ServiceTypeValue", "Service.ServiceType.Value"},
                       {"ServiceTypeDisplayString", "Service.ServiceType.DisplayString"},
                       {"ServiceStatus", "Service.T(SPSCommonClassBase).State"},
                       {"CostCenterDisplay","CostCenter[" + costCenterClassDisplayExpression + "]"},
                       {"OrderTicketNumber", "Order.TicketNumber"},
                       {"OrderRequestorName", "Order.Requestor[" + userClassDisplayExpression + "]"},
                       {"TargetAccountName", "Target.T(SPSAccountClassBase)[" + accountClassDisplayExpression + "]"},
                       {"TargetTypeID","Target.T(SPSCommonClassBase).TypeId"},
                       {"TargetObjectID","Target.[Expression-ObjectId]"},
                       {"InstanceTypeID","Instance.TypeID"},
                       {"InstanceAssetID","Instance.T(SPSAssetClassBase).ID"},
                       {"TargetAssetID","Target.T(SPSAssetClassBase).ID"},
                       {"InstanceName","Instance.T(SPSAssetClassBase)[" + assetClassDisplayExpression + "]"},
                       {"ComputerLogonDate","Instance.T(SPSInventoryClassBase).LastScanDate"},
                       {"CreatedDate", "CreatedDate"},
                       {"AcceptanceStatus", "AcceptanceStatus"},
                       {"OrderState","Order.T(SPSCommonClassBase).State"},
                       {"Surcharge", "Surcharge"},
                       {"IsRebookAllowed", WorkplaceExpressions.GetBookingRebookAllowedExpression()},
                       {"IsRepairAllowed", WorkplaceExpressions.GetBookingRepairAllowedExpression()},
                       {GetTargetServiceIdExpression("TargetServiceId"), String.Empty},
                       {"RateAverage", "Service.T(SPSRatingSummaryClassBase).[Average]"},
                       {"RateCount", "Service.T(SPSRatingSummaryClassBase).[Count]"},
                       {WorkplaceExpressions.GetBookingServiceIsMandatoryInCombinedServiceExpression("IsMandatoryService"), String.Empty},
                       {_serviceCatalogConfigurationAttributes.DisableOrderRating ? "0 AS IsRateAllowed" : WorkplaceExpressions.GetBookingRateAllowedExpression("IsRateAllowed"), String.Empty},


                       {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}Name as {1}ServiceName,
	ISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,
	{0}ArticleID as {1}ServiceNumber,
	{0}SSPImagePath As {1}PortalImagePath,
	{0}SSPIconPath As {1}PortalIconPath,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}TargetType as {1}TargetType,
	{0}TargetType.DisplayString as {1}TargetTypeDisplayString,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,
	{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,
	{0}Amount As {1}PaymentAmount,
	{0}Amount__CC As {1}PaymentAmountCC,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}SSPFormTypeID As {1}CustomFormTypeID,
	{0}T(SPSCommonClassBase).State as {1}ServiceState,
	{0}SSPFormIsOptional as {1}SSPFormIsOptional,
	{0}Software as {1}SoftwareID,
	{0}SKU as {1}SkuID,
	{0}ServiceType as {1}ServiceType,
	{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}SSPDescription as {1}SSPDescription,
	{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,
	{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,
	{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,
	{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}MinDeliveryTime AS {1}MinDeliveryTime,
	{0}MinDeliveryTimeUnit AS {1}MinDeliveryTimeUnit,
	{0}MaxDeliveryTime AS {1}MaxDeliveryTime,
	{0}MaxDeliveryTimeUnit AS {1}MaxDeliveryTimeUnit,
	{0}PrerequisitesAsql AS {1}PrerequisitesAsql,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}T(SPSRatingSummaryClassBase).[Count] as {1}RateCount,
	{0}T(SPSRatingSummaryClassBase).[Average] as {1}RateAverage,
	CASE WHEN EXISTS(SUBQUERY(
						[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1,
						R1.id,
						base.{0}ID = R1.RequiredServices
					)) THEN 1 ELSE 0 END AS {1}HasRequiredServices,
	{0}Featured as {1}Featured,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.", "Service"), String.Empty},
                       {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}Name as {1}ServiceName,
	ISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,
	{0}ArticleID as {1}ServiceNumber,
	{0}SSPImagePath As {1}PortalImagePath,
	{0}SSPIconPath As {1}PortalIconPath,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}TargetType as {1}TargetType,
	{0}TargetType.DisplayString as {1}TargetTypeDisplayString,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,
	{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,
	{0}Amount As {1}PaymentAmount,
	{0}Amount__CC As {1}PaymentAmountCC,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}SSPFormTypeID As {1}CustomFormTypeID,
	{0}T(SPSCommonClassBase).State as {1}ServiceState,
	{0}SSPFormIsOptional as {1}SSPFormIsOptional,
	{0}Software as {1}SoftwareID,
	{0}SKU as {1}SkuID,
	{0}ServiceType as {1}ServiceType,
	{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}SSPDescription as {1}SSPDescription,
	{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,
	{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,
	{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,
	{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}MinDeliveryTime AS {1}MinDeliveryTime,
	{0}MinDeliveryTimeUnit AS {1}MinDeliveryTimeUnit,
	{0}MaxDeliveryTime AS {1}MaxDeliveryTime,
	{0}MaxDeliveryTimeUnit AS {1}MaxDeliveryTimeUnit,
	{0}PrerequisitesAsql AS {1}PrerequisitesAsql,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}T(SPSRatingSummaryClassBase).[Count] as {1}RateCount,
	{0}T(SPSRatingSummaryClassBase).[Average] as {1}RateAverage,
	CASE WHEN EXISTS(SUBQUERY(
						[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1,
						R1.id,
						base.{0}ID = R1.RequiredServices
					)) THEN 1 ELSE 0 END AS {1}HasRequiredServices,
	{0}Featured as {1}Featured,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.AdditionalInstallationService.", "InstallationService"), String.Empty},
                       {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}Name as {1}ServiceName,
	ISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,
	{0}ArticleID as {1}ServiceNumber,
	{0}SSPImagePath As {1}PortalImagePath,
	{0}SSPIconPath As {1}PortalIconPath,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}TargetType as {1}TargetType,
	{0}TargetType.DisplayString as {1}TargetTypeDisplayString,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,
	{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,
	{0}Amount As {1}PaymentAmount,
	{0}Amount__CC As {1}PaymentAmountCC,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}SSPFormTypeID As {1}CustomFormTypeID,
	{0}T(SPSCommonClassBase).State as {1}ServiceState,
	{0}SSPFormIsOptional as {1}SSPFormIsOptional,
	{0}Software as {1}SoftwareID,
	{0}SKU as {1}SkuID,
	{0}ServiceType as {1}ServiceType,
	{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}SSPDescription as {1}SSPDescription,
	{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,
	{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,
	{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,
	{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}MinDeliveryTime AS {1}MinDeliveryTime,
	{0}MinDeliveryTimeUnit AS {1}MinDeliveryTimeUnit,
	{0}MaxDeliveryTime AS {1}MaxDeliveryTime,
	{0}MaxDeliveryTimeUnit AS {1}MaxDeliveryTimeUnit,
	{0}PrerequisitesAsql AS {1}PrerequisitesAsql,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}T(SPSRatingSummaryClassBase).[Count] as {1}RateCount,
	{0}T(SPSRatingSummaryClassBase).[Average] as {1}RateAverage,
	CASE WHEN EXISTS(SUBQUERY(
						[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1,
						R1.id,
						base.{0}ID = R1.RequiredServices
					)) THEN 1 ELSE 0 END AS {1}HasRequiredServices,
	{0}Featured as {1}Featured,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.AdditionalUnInstallationService.", "UninstallationService"), String.Empty},
                       {String.Format(@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}Name as {1}ServiceName,
	ISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,
	{0}ArticleID as {1}ServiceNumber,
	{0}SSPImagePath As {1}PortalImagePath,
	{0}SSPIconPath As {1}PortalIconPath,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}TargetType as {1}TargetType,
	{0}TargetType.DisplayString as {1}TargetTypeDisplayString,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,
	{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,
	{0}Amount As {1}PaymentAmount,
	{0}Amount__CC As {1}PaymentAmountCC,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}SSPFormTypeID As {1}CustomFormTypeID,
	{0}T(SPSCommonClassBase).State as {1}ServiceState,
	{0}SSPFormIsOptional as {1}SSPFormIsOptional,
	{0}Software as {1}SoftwareID,
	{0}SKU as {1}SkuID,
	{0}ServiceType as {1}ServiceType,
	{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}SSPDescription as {1}SSPDescription,
	{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,
	{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,
	{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,
	{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}MinDeliveryTime AS {1}MinDeliveryTime,
	{0}MinDeliveryTimeUnit AS {1}MinDeliveryTimeUnit,
	{0}MaxDeliveryTime AS {1}MaxDeliveryTime,
	{0}MaxDeliveryTimeUnit AS {1}MaxDeliveryTimeUnit,
	{0}PrerequisitesAsql AS {1}PrerequisitesAsql,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}T(SPSRatingSummaryClassBase).[Count] as {1}RateCount,
	{0}T(SPSRatingSummaryClassBase).[Average] as {1}RateAverage,
	CASE WHEN EXISTS(SUBQUERY(
						[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1,
						R1.id,
						base.{0}ID = R1.RequiredServices
					)) THEN 1 ELSE 0 END AS {1}HasRequiredServices,
	{0}Featured as {1}Featured,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "Service.AdditionalRepairService.", "RepairService"), String.Empty}
                   };
        }

        /// <summary>
        /// Joins the dictionary into one comma-separated select list in the dictionary's
        /// enumeration order. For {"ID","ID"} and {"OrderID","Order.ID"} the result is "ID as
        /// ID,Order.ID as OrderID", while a fragment entry contributes its key unchanged.
        /// </summary>
        private static string GetColumnsString(Dictionary<string, string> columnsDictionary)
        {
            // Entries with an empty value are raw select fragments that already carry their own
            // aliases.
            return String.Join(",", columnsDictionary.Select(kv => String.IsNullOrWhiteSpace(kv.Value)
                ? kv.Key
                : kv.Value + " as " + kv.Key).ToArray());
        }

        /// <summary>
        /// Returns the select list for the second-pass and children loads. The string is rebuilt
        /// from the cached dictionary on every call, while the dictionary itself is built only
        /// once.
        /// </summary>
        private static string GetBookingsRequestColumns(bool minimalRequest)
        {
            return minimalRequest ? GetColumnsString(BookingsColumnsDictMinimal) : GetColumnsString(BookingsColumnsDict);
        }

        /// <summary>
        /// Builds a select fragment named by alias. It returns the service of the booking
        /// referenced by TargetBookingId, or a constant GUID literal when TargetBookingId is null,
        /// so the column itself is never null. FillBookingsFromDataRows parses the result into
        /// TargetServiceId.
        /// </summary>
        private static string GetTargetServiceIdExpression(string alias)
        {
            return "CASE WHEN TargetBookingId is null then '00000000-0000-0000-0000-000000000000' " +
                   "\r\n\t\t\t\t\t\t\t\tELSE SUBQUERY(SVCServiceBookingClassBase as booking, booking.Service, booking.id = base.TargetBookingId) END as " + alias;
        }

        /// <summary>
        /// Configuration snapshots taken once by the static constructor. Because they are static
        /// readonly, a configuration change after the type is initialised is not seen by this
        /// class. This one supplies the default currency used throughout filling and costing.
        /// </summary>
        private static readonly ConfigurationAttributes _instanceGlobalConfiguration;
        /// <summary>
        /// Supplies DisableOrderRating for the full column set and ShowRemindButton for
        /// RemindAllowed.
        /// </summary>
        private static readonly ServiceCatalogConfigurationAttributes _serviceCatalogConfigurationAttributes;
        /// <summary>
        /// Supplies TicketAndServiceRequestEnabled, which decides whether InitBookingAllowedActions
        /// offers incident reporting or ticket reporting.
        /// </summary>
        private static readonly ServiceDeskConfigurationAttributes _serviceDeskConfigurationAttributes;

        /// <summary>
        /// Runs before any static member of the class is used. The configuration fields are
        /// therefore set before BookingsColumnsDict reads DisableOrderRating.
        /// </summary>
        static BookingsRequest()
        {
            // The provider instance is read once, and its three configuration objects are kept by
            // reference in the fields above.
            var instance = GlobalConfigurationProvider.Instance;
            _instanceGlobalConfiguration = instance.GlobalConfiguration;
            _serviceCatalogConfigurationAttributes = instance.ServiceCatalogConfiguration;
            _serviceDeskConfigurationAttributes = instance.ServiceDeskConfiguration;
        }

        /// <summary>
        /// Public entry point. It wraps the plain request in BookingsRequestInfoExt and delegates
        /// to the internal overload, which holds all of the logic.
        /// </summary>
        public static BookingsResponseInfo GetBookings(BookingsRequestInfo bookingsRequest)
        {
            return GetBookings(new BookingsRequestInfoExt(bookingsRequest));
        }

        /// <summary>
        /// Runs the whole pipeline. It builds filters, runs an ordered query that returns only IDs
        /// and sort columns, reloads those IDs with the chosen column set, optionally loads
        /// descendants, links everything into a tree, and then adds approvals, allowed actions,
        /// decline reasons, software usage and cost totals. The response's Bookings holds only
        /// top-level bookings, and children hang off ChildServices. All filters are ANDed, so an
        /// empty filter list leaves Where empty and no condition is applied.
        /// </summary>
        internal static BookingsResponseInfo GetBookings(BookingsRequestInfoExt bookingsRequest)
        {
            // An empty UserId falls back to the interactive user.
            Guid userId = bookingsRequest.UserId == Guid.Empty
                ? SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
                : bookingsRequest.UserId;
            // Each condition added here goes into the first query's Where. That same string is
            // later reused for the total count, so count and page share one filter.
            List<string> whereExpressions = new List<string>();
            // Cleared by the approval-ID filter and the additional-service filter below. The
            // hidden-service and decider filters leave it set.
            bool singleTableQuery = true;
            // Set of booking FragmentIDs that await this user's decision. It stays null when no
            // lookup applies. Later code treats null as an empty set for DecideAllowed and
            // HasNotProceededApprovalTasks.
            HashSet<Guid> bookingsToApprove = null;
            // An order filter limits the result to bookings of one order, matched by the order's
            // object ID rather than its fragment ID.
            if ((bookingsRequest.OrderObjectId != Guid.Empty))
            {
                whereExpressions.Add(String.Format("Order.[Expression-ObjectId] = '{0}'", bookingsRequest.OrderObjectId));
                // The order-specific approval lookup runs only for a known user. With an empty
                // userId the set stays null and may still be filled by the general lookup below.
                if (userId != Guid.Empty)
                {
                    bookingsToApprove = ApprovalHelper.GetOrderBookingsWaitedForUserDecision(bookingsRequest.OrderObjectId, userId);
                }
            }

            // Decision permissions are loaded only when no order-specific set was found.
            if (bookingsRequest.LoadDecidePermissions && bookingsToApprove == null)
            {
                // The caller's own filter and parameters are passed on, so the lookup covers only
                // bookings the caller asked for. Only the keys of the returned dictionary are
                // kept, as the set of bookings to approve.
                var userBookingsWaitingForDecision = ApprovalHelper.GetUserBookingsWaitingForDecision(userId, bookingsRequest.WhereExpression, bookingsRequest.WhereParameters);
                if (userBookingsWaitingForDecision != null)
                {
                    bookingsToApprove = new HashSet<Guid>(userBookingsWaitingForDecision.Keys);
                }
            }

            // An empty set adds no condition at all, so in that case the request returns every
            // booking matching the other filters rather than none.
            if (bookingsRequest.ConsiderOnlyCurrentUserApprovals && bookingsToApprove != null && bookingsToApprove.Count > 0)
            {
                singleTableQuery = false;
                // AsqlHelper builds an IN condition on ID from the set. The same fragment is
                // reused below after the prefix "CB." so that it tests the child booking's ID
                // inside the subquery.
                var bookingsToApproveCondition = AsqlHelper.BuildInCondition("ID", bookingsToApprove);
                // With LoadChildren the IDs are matched directly, and descendants of the matched
                // bookings come in through the separate children pass.
                if (bookingsRequest.LoadChildren)
                {
                    whereExpressions.Add(bookingsToApproveCondition);
                }
                else
                {
                    // When children are not loaded separately, a parent booking is also matched if
                    // any descendant up to four levels down awaits this user's decision. Without
                    // this, such parents would drop out of the result.
                    whereExpressions.Add(String.Format("({0} OR \r\n\t\t\t\t\t\tEXISTS(SUBQUERY(SVCServiceBookingClassBase As CB, CB.ID, \r\n\t\t\t\t\t\t" +
                                                       "(CB.ParentBooking = base.ID OR CB.ParentBooking.ParentBooking = base.ID OR CB.ParentBooking.ParentBooking.ParentBooking = base.ID OR \r\n\t\t\t\t\t\t" +
                                                       "CB.ParentBooking.ParentBooking.ParentBooking.ParentBooking = base.ID) AND CB.{0})))", bookingsToApproveCondition));
                }
            }

            // The caller's expression is appended after the approval conditions. Its parameters
            // reach the query through WhereParameters further down.
            if (!String.IsNullOrEmpty(bookingsRequest.WhereExpression))
            {
                whereExpressions.Add(bookingsRequest.WhereExpression);
            }

            // Drops bookings flagged as additional-service bookings, treating both null and 0 as
            // not flagged. The same condition is repeated in the children pass so children are
            // filtered the same way.
            if (bookingsRequest.ExcludeAdditionalServices)
            {
                singleTableQuery = false;
                whereExpressions.Add("(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0)");
            }

            // Excludes a booking whose service is marked Hidden in the article group of its parent
            // booking's service. When IncludeHidded is set this filter is skipped, and a hidden
            // flag column is selected instead.
            if (!bookingsRequest.IncludeHidded)
            {
                whereExpressions.Add("NOT EXISTS(Subquery(SPSArticleGroupClassArticle as artg, artg.id, artg.Article = base.Service.ID AND artg.Hidden = 1 AND base.ParentBooking.Service = artg.T(SPSArticleClassBase).ID))");
            }

            // The first query selects only ID plus the columns needed for sorting. Full columns
            // are loaded afterwards, and only for the IDs this query returns.
            var selectColumnsDict = new Dictionary<string, string> {{"ID", BookingsColumnsDict["ID"]}};
            // Holds column names and directions in alternating order, ready for
            // FragmentRequestExtensionOrdered. A trailing column without a direction is added on
            // its own.
            var orderByColumnsList = new List<string>();
            if (!String.IsNullOrEmpty(bookingsRequest.OrderBy))
            {
                // RemoveEmptyEntries drops blank tokens, so "CreatedDate,,DESC" splits into two
                // tokens and pairs CreatedDate with DESC.
                string[] orderBy = bookingsRequest.OrderBy.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries);
                // OrderBy is read as alternating pairs of column name and direction, for example
                // "CreatedDate,DESC,ServiceName,ASC". The index therefore steps by two.
                for (int orderByIndex = 0; orderByIndex < orderBy.Length; orderByIndex += 2)
                {
                    var columnName = orderBy[orderByIndex].Trim();
                    string columnAlias;
                    // Only known booking columns with a non-blank expression are accepted, so a
                    // free-text column name never reaches the query. Blank values belong to
                    // multi-column blocks that have no single alias.
                    if (!BookingsColumnsDict.TryGetValue(columnName, out columnAlias) || String.IsNullOrWhiteSpace(columnAlias))
                    {
                        // Skipping an unknown column still keeps the name/direction alignment,
                        // because the index advances by two either way.
                        continue;
                    }

                    // Stays null when the list ends on a column name. For example, "ServiceName"
                    // alone adds ServiceName to the sort list with no direction token.
                    string direction = null;
                    if (orderByIndex + 1 < orderBy.Length)
                    {
                        direction = orderBy[orderByIndex + 1].Trim();
                        // If the direction token is neither ASC nor DESC, the whole pair is
                        // skipped rather than sorting in the default direction.
                        if (!String.Equals(direction, "ASC", StringComparison.OrdinalIgnoreCase) &&
                            !String.Equals(direction, "DESC", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }

                    // A column requested twice is selected once, but it appears twice in the sort
                    // list.
                    if (!selectColumnsDict.ContainsKey(columnName))
                    {
                        selectColumnsDict.Add(columnName, columnAlias);
                    }
                    orderByColumnsList.Add(columnName);
                    if (direction != null)
                    {
                        orderByColumnsList.Add(direction);
                    }
                }
            }

            // Paging always adds BookingPosition, so orderByColumnsList is never empty when
            // PageSize is positive. The ordered paging extension below is therefore always
            // attached in that case.
            if (bookingsRequest.PageSize > 0)
            {
                // This sorts top-level bookings (5) first, then by the type of combined service
                // the booking's service is used in. Any other child sorts last (0). It is sorted
                // descending below.
                selectColumnsDict.Add("BookingPosition", @"CASE WHEN ParentBooking IS NULL THEN 5  
						WHEN Service.UsedInTypeSPSArticleTypeService IS NOT NULL THEN 1
						WHEN Service.UsedInTypeSPSArticleTypeGroup IS NOT NULL THEN 4 
						WHEN Service.UsedInTypeSVCServiceTypeConfigGroup IS NOT NULL THEN 3 
						WHEN Service.UsedInTypeSVCServiceTypeBundle IS NOT NULL THEN 2						
						ELSE 0 END");
                // Appended after any requested pairs, so the requested columns come earlier in the
                // sort list than BookingPosition.
                orderByColumnsList.AddRange(new[] { "BookingPosition", "Desc" });
            }

            // Keeps a booking when the nearest level among itself, its parent, grandparent and
            // great-grandparent that has approval tasks has a task in the approvals subquery. Each
            // OR branch requires every closer level to have no task ID, so a booking's own tasks
            // take precedence over those of its ancestors.
            if (bookingsRequest.OnlyServicesRelatedToDecider)
            {
                // The user list from GetUserRepresentatives is turned into one approval condition,
                // which is reused in all four branches below.
                var userRepresentatives = Valnonex.BizLogic.Common.Components.ProxyPerson.GetUserRepresentatives(userId).ToArray();
                var approvalsCondition = WorkplaceExpressions.GetUsersApprovalsWhereExpressions(userRepresentatives, "Approval");
                whereExpressions.Add("((ApprovalTasks.ID in SUBQUERY(SVCApprovalTaskClassBase as Approval, Approval.ID," + approvalsCondition + ")) " +
                                     "OR(ApprovalTasks.ID IS NULL AND ParentBooking.ApprovalTasks.ID in SUBQUERY(SVCApprovalTaskClassBase as Approval, Approval.ID," + approvalsCondition + ")) " +
                                     "OR(ApprovalTasks.ID IS NULL AND ParentBooking.ApprovalTasks.ID IS NULL AND ParentBooking.ParentBooking.ApprovalTasks.ID in SUBQUERY(SVCApprovalTaskClassBase as Approval, Approval.ID," + approvalsCondition + ")) " +
                                     "OR(ApprovalTasks.ID IS NULL AND ParentBooking.ApprovalTasks.ID IS NULL AND ParentBooking.ParentBooking.ApprovalTasks.ID IS NULL AND ParentBooking.ParentBooking.ParentBooking.ApprovalTasks.ID in SUBQUERY(SVCApprovalTaskClassBase as Approval, Approval.ID," + approvalsCondition + ")))");
            }

            // This first loader only identifies which bookings belong to the result and in what
            // order. Its rows are reduced to foundIds further down.
            var fragmentBookingLoader = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, String.Empty);
            // Without any sort columns no ordered extension is attached. PageSize and PageIndex
            // then have no effect, and every matching booking is returned.
            if (orderByColumnsList.Count > 0)
            {
                // Requesting one row beyond the page size lets the caller tell whether a further
                // page exists without a separate count query. With PageSize 20 the query asks for
                // 21 rows; if 21 come back, the extra row is dropped and hasMoreRows is set.
                int pageSize = bookingsRequest.PageSize > 0 ? bookingsRequest.PageSize + 1 : bookingsRequest.PageSize; // one row more to find out, if there are more bookings and paging button for next page has to be displayed
                // Zero-based row offset. With PageSize 20 and PageIndex 2 the query starts at row
                // 40.
                int rowStartIndex = bookingsRequest.PageSize * bookingsRequest.PageIndex;
                fragmentBookingLoader.AddExtension(new FragmentRequestExtensionOrdered(pageSize, rowStartIndex, orderByColumnsList.ToArray()));
            }
            // Built from selectColumnsDict. When sorting by ServiceName with paging, this gives
            // "ID as ID,ServiceName as ServiceName," followed by the BookingPosition CASE
            // expression aliased as BookingPosition.
            fragmentBookingLoader.AdditionalColumns = GetColumnsString(selectColumnsDict);
            fragmentBookingLoader.Where = String.Join(" AND ", whereExpressions.ToArray());
            fragmentBookingLoader.SuppressSecurityColumns = true;
            // Recompile is suppressed only while no filter needing it was added.
            fragmentBookingLoader.SuppressRecompile = singleTableQuery;
            // The caller's parameters are needed here because its WhereExpression is part of
            // Where.
            fragmentBookingLoader.AsqlParameters.AddRange(bookingsRequest.WhereParameters);
            fragmentBookingLoader.Load();

            // Rows.Count only exceeds PageSize when the extra probe row came back. That row is
            // removed so the page keeps exactly PageSize bookings.
            var hasMoreRows = bookingsRequest.PageSize > 0 && bookingsRequest.PageIndex >= 0 && fragmentBookingLoader.DataSet.Tables[0].Rows.Count > bookingsRequest.PageSize;
            if (hasMoreRows)
            {
                fragmentBookingLoader.DataSet.Tables[0].Rows.RemoveAt(fragmentBookingLoader.DataSet.Tables[0].Rows.Count - 1);
            }

            // foundIds keeps the order of the first query. It later drives both the parameterised
            // second load and the final re-sort of the response.
            var foundIds = fragmentBookingLoader.DataSet.Tables[0].Rows.Cast<DataRow>().Select(row => (Guid)row["ID"]).ToArray();

            // Shared by both fill passes and keyed by booking ID, so a child can find its parent
            // and a repeated ID is stored only once.
            Dictionary<Guid, ServiceBookingInfo> allBookingInfos = new Dictionary<Guid, ServiceBookingInfo>();

            // Column list for both the second load and the children load. The hidden-flag
            // expression is appended only when hidden bookings are included, which is why
            // FillBookingsFromDataRows checks for that column before reading it.
            var bookingColumns = new List<string>
            {
                GetBookingsRequestColumns(bookingsRequest.MinimalResultSet)
            };
            if (bookingsRequest.IncludeHidded)
            {
                bookingColumns.Add(WorkplaceExpressions.GetBookingServiceIsHiddenInCombinedServiceExpression("BookingServiceIsHidden"));
            }

            // With no IDs the second load is skipped. allBookingInfos then stays empty, so the
            // children pass and the approval loading are skipped too.
            if (foundIds.Length > 0)
            {

                // Security columns are suppressed as in the first query. The ID list is passed as
                // the @IDs parameter rather than written into the condition text.
                var bookingsLoader = new FragmentRequestReport(PortalConsts.ServiceBookingClassBaseID,
                    String.Join(",", bookingColumns)) {Where = "ID in (@IDs)", SuppressSecurityColumns = true};

                bookingsLoader.AsqlParameters.Add("@IDs", foundIds);
                bookingsLoader.Load();

                var parents = bookingsLoader.DataSet.Tables[0];
                // FillInstanceNames must run before the fill, because it writes InstanceName into
                // the same rows that FillBookingsFromDataRows then reads.
                if (!bookingsRequest.MinimalResultSet)
                    FillInstanceNames(parents);
                // Parents are filled before children so that each child can find its parent in
                // allBookingInfos and attach itself to it.
                FillBookingsFromDataRows(parents.Rows, userId, bookingsRequest.UseCatalogFromBookingOrRecipient, allBookingInfos, bookingsRequest);
            }

            // Children are only looked for below bookings that survived the fill. A booking the
            // fill left out therefore has no children loaded through it.
            if (allBookingInfos.Count > 0 && bookingsRequest.LoadChildren)
            {
                // Children are matched up to four ParentBooking levels deep, the same depth as the
                // approval filter above. Bookings nested deeper are not loaded.
                var childrenWhereExpressions = new List<string> { String.Format("(ParentBooking {0} OR " +
                                                                               "ParentBooking.ParentBooking {0} OR " +
                                                                               "ParentBooking.ParentBooking.ParentBooking {0} OR " +
                    "ParentBooking.ParentBooking.ParentBooking.ParentBooking {0})", AsqlHelper.BuildInCondition("", allBookingInfos.Keys)) };
                // These conditions repeat the parent filters for children. The caller's
                // WhereExpression and the approval filters are not applied to children.
                if (bookingsRequest.ExcludeAdditionalServices)
                {
                    childrenWhereExpressions.Add("(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0)");
                }
                if (!bookingsRequest.IncludeHidded)
                {
                    childrenWhereExpressions.Add("NOT EXISTS(Subquery(SPSArticleGroupClassArticle as artg, artg.id, artg.Article = base.Service.ID AND artg.Hidden = 1 AND base.ParentBooking.Service = artg.T(SPSArticleClassBase).ID))");
                }
                // For uninstallation, only combined-service children that are still installed are
                // loaded. The test uses the same article-group subquery as the
                // IsCombinedServiceChild column.
                if (bookingsRequest.ForUninstallation)
                {
                    childrenWhereExpressions.Add("EXISTS(SUBQUERY(SPSArticleGroupClassArticle AS SE, SE.ID, SE.Article = base.Service AND " +
                        "SE.[Expression-ObjectID] = base.ParentBooking.Service.[Expression-ObjectID]))");
                    childrenWhereExpressions.Add("(Uninstalled is null OR Uninstalled = 0)");
                }

                // A lightweight load that selects only ID. Full columns are fetched in a second
                // step, and only for IDs not already filled.
                var childrenLoader = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID", String.Join(" AND ", childrenWhereExpressions.ToArray()));

                // Children already present in allBookingInfos are excluded so they are not loaded
                // or filled twice.
                var childrenIDs =
                childrenLoader.Rows.Cast<DataRow>().Select(row => (Guid)row["ID"]).Where(id => !allBookingInfos.ContainsKey(id)).ToArray();

                if (childrenIDs.Length > 0)
                {
                    // Unlike the parent load, this ID list is written into the condition text by
                    // AsqlHelper rather than passed as a parameter.
                    var childrenBookingsLoader = new FragmentRequestReport(
                        PortalConsts.ServiceBookingClassBaseID, String.Join(",", bookingColumns))
                        { Where = AsqlHelper.BuildInCondition("ID", childrenIDs), SuppressSecurityColumns = true };

                    childrenBookingsLoader.Load();

                    var children = childrenBookingsLoader.DataSet.Tables[0];
                    if (!bookingsRequest.MinimalResultSet)
                        FillInstanceNames(children);
                    // No sort order is requested for this table. A row is attached to its parent
                    // only if that parent was filled earlier, either in the parent pass or earlier
                    // in this table.
                    FillBookingsFromDataRows(children.Rows, userId, bookingsRequest.UseCatalogFromBookingOrRecipient, allBookingInfos, bookingsRequest);
                }
            }

            // Top bookings are the ones that have no Parent after linking. This call also sets
            // HasNotProceededApprovalTasks on every booking in the dictionary, children included.
            var topBookings = GetTopBookings(allBookingInfos, bookingsToApprove);

            // Approval data is loaded for every booking in the dictionary, not only for the top
            // ones, but only when at least one top booking exists.
            if (bookingsRequest.LoadApprovals && topBookings.Count > 0)
            {
                InitBookingsApprovalInfo(userId, allBookingInfos, bookingsToApprove);
            }
            
            // For each top booking this computes costs for the booking's own order type and its
            // uninstallation charge, both in the booking's currency.
            foreach (var booking in topBookings)
            {
                var orderType = (OrderType) booking.OrderType;
                // Costs are computed per top booking in its own currency, while the response
                // totals use the requested cost currency.
                var costs = GetBookingsCosts(new[] {booking}, orderType, booking.CurrencyCode);
                // Allowed actions are set through ChildServices for every booking in the tree.
                // DecideAllowed reads Parent, so this relies on the linking done during the fill.
                topBookings.PassThrougHierarchy(b => b.ChildServices, b =>
                {
                    InitBookingAllowedActions(b, bookingsToApprove);
                });
                // TotalRecurringCostsInOneYear comes from the costs computed for the booking's own
                // order type.
                booking.TotalRecurringCostsInOneYear = costs.TotalRecurringCostsInOneYear;
                // The uninstallation charge is read from TotalInstallationCosts of a calculation
                // run with OrderType.Unstallation, in the booking's own currency.
                booking.TotalUninstallationCharge = GetBookingsCosts(new[] { booking }, OrderType.Unstallation, booking.CurrencyCode).TotalInstallationCosts;
            }


            // The full count query only runs when another page exists. Otherwise the total is
            // derived: with PageSize 20, PageIndex 2 and 7 top bookings it is 7 + 40 = 47.
            var totalCount = hasMoreRows ? DataLayerHelper.GetTotalCount(PortalConsts.ServiceBookingClassBaseID, fragmentBookingLoader.Where, bookingsRequest.WhereParameters)
                : topBookings.Count + bookingsRequest.PageSize * bookingsRequest.PageIndex;

            // The extra data below is loaded only for full result sets, since it reads fields that
            // are filled only from full-set columns.
            if (topBookings.Count > 0 && !bookingsRequest.MinimalResultSet)
            {
                // SetBookingsActions receives only the top bookings, so children keep the return
                // and repair flags set during the fill.
                SetBookingsActions(topBookings);
                if (bookingsRequest.LoadDeclineReasons)
                {
                    GetBookingsDeclineReason(topBookings);
                }

                if (bookingsRequest.LoadSoftwareUsage)
                {
                    // Usage is matched by both SoftwareId and TargetComputerId. A booking without
                    // a match keeps its usage fields unchanged.
                    SoftwareUsage[] softwareUsages = SoftwareUsageHelper.GetBookingsSoftwareInfo(topBookings.ToArray());
                    if (softwareUsages != null && softwareUsages.Length > 0)
                    {
                        topBookings.ForEach(booking =>
                        {
                            // If several usage records match, only the first one is used.
                            SoftwareUsage bookingSoftwareUsage = softwareUsages.FirstOrDefault(usage => usage.SoftwareId == booking.SoftwareId && usage.ComputerId == booking.TargetComputerId);
                            if (bookingSoftwareUsage != null)
                            {
                                booking.SoftwareLastUsage = bookingSoftwareUsage.LastUsage;
                                booking.SoftwareEffectiveUsage = bookingSoftwareUsage.EffectiveUsage;
                                booking.SoftwareOverallUsage = bookingSoftwareUsage.OverallUsage;
                            }
                        });
                    }
                }
            }
            // The second load uses an ID IN (...) filter, which loses the sort order. Re-sorting
            // by each booking's position in foundIds restores the order produced by the first,
            // ordered query.
            ServiceBookingInfo[] bookings = orderByColumnsList.Count > 0 ? topBookings.OrderBy(item => Array.IndexOf(foundIds, item.FragmentID)).ToArray() : topBookings.ToArray();
            // The four totals are computed from the top bookings, and CalcCosts recurses into
            // their ChildServices. RebookCosts uses OrderType.FaultyInstallation, and all four
            // totals are converted to the requested cost currency.
            var bookingResponse = new BookingsResponseInfo
                      {
                          Bookings = bookings,
                          InstallCosts = GetBookingsCosts(bookings, OrderType.Installation, bookingsRequest.CostsCurrencyCode),
                          UninstallCosts = GetBookingsCosts(bookings, OrderType.Unstallation, bookingsRequest.CostsCurrencyCode),
                          RepairCosts = GetBookingsCosts(bookings, OrderType.Repair, bookingsRequest.CostsCurrencyCode),
                          RebookCosts = GetBookingsCosts(bookings, OrderType.FaultyInstallation, bookingsRequest.CostsCurrencyCode),
                          TotalCount = totalCount
                      };
            return bookingResponse;
        }

        /// <summary>
        /// Collects the bookings whose Parent is null, in dictionary enumeration order. On every
        /// booking it also sets HasNotProceededApprovalTasks when the booking is InApproval and its
        /// ID is in bookingsToApprove. A null set marks none.
        /// </summary>
        private static List<ServiceBookingInfo> GetTopBookings(Dictionary<Guid, ServiceBookingInfo> allBookingInfos, HashSet<Guid> bookingsToApprove)
        {
            List<ServiceBookingInfo> topBookings = new List<ServiceBookingInfo>();
            foreach (ServiceBookingInfo booking in allBookingInfos.Values)
            {
                if (booking.Parent == null)
                {
                    topBookings.Add(booking);
                }
                booking.HasNotProceededApprovalTasks = booking.ApprovalStatus == BookingApprovalStatus.InApproval &&
                                                       bookingsToApprove != null && bookingsToApprove.Contains(booking.FragmentID);
            }
            return topBookings;
        }

        /// <summary>
        /// Attaches approval lists to every booking in the tree and flags the ones that concern the
        /// current user. It reads the booking-to-approval map twice: once limited to the user's
        /// representatives, giving the approval object IDs that concern the user, and once
        /// unfiltered, giving every booking's approvals. Each approval in the full map whose
        /// ObjectId is in the user's list gets CurrentUserApproval set.
        /// </summary>
        private static void InitBookingsApprovalInfo(Guid userId, Dictionary<Guid, ServiceBookingInfo> allBookingInfos, HashSet<Guid> bookingsToApprove)
        {
            // The top bookings are derived again from allBookingInfos, which gives the same list
            // GetBookings holds.
            List<ServiceBookingInfo> topBookings = GetTopBookings(allBookingInfos, bookingsToApprove);
            var userRepr = Valnonex.BizLogic.Common.Components.ProxyPerson.GetUserRepresentatives(userId).ToArray();
            var allBookingsToApprovalMap = Order.GetBookingsToApprovalMap(
                allBookingInfos.Select(b => b.Value.ObjectID).ToArray(), false, userRepr);

            // Distinct approval object IDs across all bookings. An approval shared by several
            // bookings is added only once.
            List<Guid> userApprovals = new List<Guid>();
            foreach (var approvalInfos in allBookingsToApprovalMap.Values)
            {
                foreach (var approvalInfo in approvalInfos)
                {
                    if (!userApprovals.Contains(approvalInfo.ObjectId))
                    {
                        userApprovals.Add(approvalInfo.ObjectId);
                    }
                }
            }

            //load all bookings
            var allBookingsApprovalMap = Order.GetBookingsToApprovalMap(
                allBookingInfos.Select(b => b.Value.ObjectID).ToArray(), false, null);

            topBookings.PassThrougHierarchy(b => b.ChildServices, b =>
            {
                // A booking missing from the full map keeps whatever Approvals it already had.
                if (allBookingsApprovalMap.ContainsKey(b.ObjectID))
                {
                    var bookingApprovals = allBookingsApprovalMap[b.ObjectID];

                    foreach (var info in bookingApprovals)
                    {
                        if (userApprovals.Contains(info.ObjectId))
                        {
                            info.CurrentUserApproval = true;
                        }
                    }

                    b.Approvals = bookingApprovals;
                }
            });
        }

        /// <summary>
        /// Asks the licensing provider whether the required license is present.
        /// InitBookingAllowedActions calls it twice for each booking.
        /// </summary>
        private static bool IsSvmCertificateValid()
        {
            return Provider.Instance.IsLicensed(Provider.m42ServiceDesk);
        }

        /// <summary>
        /// Sets the report, accept, remind and decide flags on one booking. A null booking is
        /// ignored.
        /// </summary>
        private static void InitBookingAllowedActions(ServiceBookingInfo bookingInfo, HashSet<Guid> bookingWithActiveApprovals)
        {
            if (bookingInfo != null)
            {
                // The current user here is always the interactive principal, even when the request
                // named a different UserId.
                Guid currentUser = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                var cfgServiceCatalog = _serviceCatalogConfigurationAttributes;
                var cfgServiceDesk = _serviceDeskConfigurationAttributes;

                //Hide report incidents and tickets if no valid SVM license is installed
                bookingInfo.ReportIncidentAllowed = (IsSvmCertificateValid() && !cfgServiceDesk.TicketAndServiceRequestEnabled);
                bookingInfo.ReportTicketAllowed = (IsSvmCertificateValid() && cfgServiceDesk.TicketAndServiceRequestEnabled);

                // Accept is offered only to the recipient, and only while the order is pending
                // approval or pending acceptance.
                bookingInfo.AcceptAllowed = currentUser == bookingInfo.Recipient && (bookingInfo.OrderState == OrderState.PendingApproval ||
                                                                                     bookingInfo.OrderState == OrderState.PendingAcceptance);
                // Remind requires the recipient, an InProgress order and the ShowRemindButton
                // setting.
                bookingInfo.RemindAllowed = currentUser == bookingInfo.Recipient && bookingInfo.OrderState == OrderState.InProgress && cfgServiceCatalog.ShowRemindButton;
                // A mandatory child can only be decided when its parent cannot be. This reads
                // Parent, so it must run after the hierarchy has been linked.
                bookingInfo.DecideAllowed = bookingWithActiveApprovals != null && bookingWithActiveApprovals.Contains(bookingInfo.FragmentID) &&
                                            bookingInfo.ApprovalStatus == BookingApprovalStatus.InApproval &&
                                            (bookingInfo.Service?.IsMandatory != true ||
                                             (bookingInfo.Service.IsMandatory && !bookingInfo.Parent.DecideAllowed));

            }
        }

        /// <summary>
        /// For each row whose instance has a type but is not an asset, it looks up a name through
        /// BookingsHelper and overwrites InstanceName. An empty lookup result leaves the query's
        /// value in place. It reads InstanceTypeID, InstanceAssetId and Instance, which only the
        /// full column set provides.
        /// </summary>
        private static void FillInstanceNames(DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                var instanceTypeId = ConvertHelper.ParseGuid(row["InstanceTypeID"], Guid.Empty);
                var instanceAssetIdIsEmpty = ConvertHelper.ParseGuid(row["InstanceAssetId"], Guid.Empty) == Guid.Empty;
                // Names are resolved separately only for instances that are not assets. Asset
                // names already come from the query.
                if (instanceTypeId != Guid.Empty && instanceAssetIdIsEmpty)
                {
                    var instanceId = ConvertHelper.ParseGuid(row["Instance"], Guid.Empty);
                    var instanceName = BookingsHelper.GetBookingInstanceName(instanceTypeId, instanceId);
                    if (!String.IsNullOrEmpty(instanceName))
                    {
                        row["InstanceName"] = instanceName;
                    }
                }
            }
        }

        /// <summary>
        /// Reads decline reasons for every declined booking in the tree with one relation query,
        /// then writes each reason onto the matching booking. If several rows match one booking,
        /// the last row processed wins, because each row overwrites DeclineReason.
        /// </summary>
        private static void GetBookingsDeclineReason(List<ServiceBookingInfo> bookings)
        {
            // The tree is flattened first, so that declined children count both in the early-exit
            // test and in the ID list.
            List<ServiceBookingInfo> flatBookings = new List<ServiceBookingInfo>();
            bookings.PassThrougHierarchy(b => b.ChildServices, flatBookings.Add);
            // This returns early when nothing was declined, which avoids the relation query.
            if (flatBookings.All(b => b.ApprovalStatus != BookingApprovalStatus.Declined))
                return;
            // Only reasons from tasks in the DecidedUniqDecider state are read. Pairs where the
            // booking was also approved by that task are excluded.
            var whereExpr = String.Format(
                @"{0} AND Bookings.Reason IS NOT NULL AND Bookings.T(SPSCommonClassBase).State = {1} AND NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0] AS AB, AB.ID, AB.ApprovedByTasks = base.ApprovalTasks AND AB.ApprovedBookings = base.Bookings))",
                AsqlHelper.BuildInCondition("ApprovalTasks", flatBookings.Where(b => b.ApprovalStatus == BookingApprovalStatus.Declined).Select(b => b.FragmentID)),
                (int)ApprovalTaskState.DecidedUniqDecider);
            // ApprovalTasks is read back under the alias BookingId and matched against booking
            // FragmentIDs. These are the same IDs used in the IN condition above.
            var columns = "Bookings.Reason as Reason, ApprovalTasks as BookingId";
            // The relation class ID is looked up from the schema by name on every call.
            var bookingTypeId = SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase");
            FragmentRequestBase.SimpleLoad(bookingTypeId, columns, whereExpr).Rows.Cast<DataRow>().ToList().ForEach(row =>
            {
                var bookingId = row.Field<Guid>("BookingId");
                var reason = row.Field<string>("Reason");
                // Each result row walks the whole tree to find the booking it belongs to.
                bookings.PassThrougHierarchy(b => b.ChildServices, b =>
                {
                    if (b.FragmentID == bookingId)
                    {
                        b.DeclineReason = reason;
                    }
                });
            });
        }

        /// <summary>
        /// Clears IsReturnAllowed and IsRepairAllowed where a follow-up order already blocks them.
        /// It loads uninstallation and repair bookings that are not processed or successful and
        /// that point to one of the candidates through InstallationBooking, grouped by that booking
        /// ID. IsRebookAllowed only selects candidates and is never changed here.
        /// </summary>
        private static void SetBookingsActions(List<ServiceBookingInfo> bookings)
        {
            // Only bookings that currently allow repair, return or rebook need to be checked
            // against existing uninstallation or repair orders.
            var uninstalOrders = bookings.Where(b => b.IsRepairAllowed == 1 || b.IsReturnAllowed == 1 || b.IsRebookAllowed == 1).ToList();
            if (uninstalOrders.Count == 0)
                return;

            var typeId = PortalConsts.ServiceBookingClassBaseID;
            var columns = "OrderType, ProvisioningStatus, ID, InstallationBooking";
            // Enum values are written into the condition as integers. The candidate IDs are turned
            // into an IN condition on InstallationBooking.
            var where = String.Format(@"OrderType IN ({0}, {1})
							AND ProvisioningStatus IN ({2}, {3})
							AND ({4})",
                (int) OrderType.Unstallation, (int) OrderType.Repair, (int) BookingProvisioningStatus.NotProcessed,
                (int) BookingProvisioningStatus.Successfull,
                AsqlHelper.BuildInCondition("InstallationBooking", uninstalOrders.Select(b => b.FragmentID)));
            // Maps an installation booking ID to the follow-up rows that reference it. A booking
            // with no entry has no such orders.
            var uninstallBooking = new Dictionary<Guid, List<DataRow>>();
            var loadResult = FragmentRequestBase.SimpleLoad(typeId, columns, where);
            loadResult.Rows.Cast<DataRow>().ToList().ForEach(row =>
            {
                var installationBooking = (Guid) row["InstallationBooking"];
                List<DataRow> bookingRows;
                if (!uninstallBooking.TryGetValue(installationBooking, out bookingRows))
                {
                    bookingRows = new List<DataRow>();
                    uninstallBooking.Add(installationBooking, bookingRows);
                }
                bookingRows.Add(row);
            });

            foreach (var booking in uninstalOrders)
            {
                // installationBookings stays null when no follow-up exists, and each check below
                // treats null as having no blocking order.
                List<DataRow> installationBookings = null;
                uninstallBooking.TryGetValue(booking.FragmentID, out installationBookings);
                //	if booking does not have any installationBooking, no further action allowed
                if (booking.IsReturnAllowed == 1)
                {
                    var parent = booking.Parent;
                    // A child cannot be returned on its own while its parent is still installed.
                    if (parent != null && parent.Uninstalled == false)
                    {
                        booking.IsReturnAllowed = 0;
                    }
                    else
                    {
                        //check if uninstallation order already exists
                        //if yes currently no further action is allowed for booking
                        if (installationBookings != null && installationBookings.Any((row) => (int) row["OrderType"] == (int) OrderType.Unstallation))
                        { 
                            booking.IsReturnAllowed = 0;
                        }
                    }
                }
                //	if booking has successfull or not processed installation booking, repair is allowed
                //		but only if there is no running installation/uninstallation/repair order
                if (booking.IsRepairAllowed == 1)
                {
                    // Repair is blocked while an uninstallation exists or while any related order
                    // is not yet processed.
                    if (installationBookings != null && installationBookings.Any((row) => (int) row["OrderType"] == (int) OrderType.Unstallation || (int) row["ProvisioningStatus"] == (int) BookingProvisioningStatus.NotProcessed))
                    {
                        booking.IsRepairAllowed = 0;
                    }
                }

                if (booking.IsRepairAllowed == 1)
                {
                    if (installationBookings != null && installationBookings.Any((row) => (int) row["OrderType"] == (int) OrderType.Unstallation))
                    {
                        booking.IsRepairAllowed = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Turns rows into ServiceBookingInfo objects, links each one to its parent from
        /// allBookingInfos, and adjusts service prices against catalogs. Rows whose service is not
        /// Active are left out. For full uninstallation loads, bookings that cannot be returned are
        /// left out too. userId selects the catalogs used when prices are not taken from the
        /// booking or its recipient.
        /// </summary>
        private static void FillBookingsFromDataRows(DataRowCollection rows, Guid userId, bool useCatalogFromBookingOrRecipient, Dictionary<Guid, ServiceBookingInfo> allBookingInfos, BookingsRequestInfoExt bookingRequest)
        {
            IServiceCatalogPortfolio serviceCatalog = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
            // The requesting user's catalogs are fetched once for all rows. They are used when
            // useCatalogFromBookingOrRecipient is false.
            var userCatalogIDs = serviceCatalog.GetUserCatalogIDs(new[] { userId });
            foreach (DataRow bookingRow in rows)
            {
                // Bookings whose service is not Active are skipped, and so are never returned or
                // linked to a parent.
                var entryServiceStatus = ConvertHelper.ParseInt(bookingRow["ServiceStatus"], 0);
                if (entryServiceStatus != (int)SPSCommonState.Active)
                    continue;

                // serviceID holds the booking's own ID column and is used as the dictionary key.
                var serviceID = (Guid)bookingRow["ID"];
                // Guid.Empty when ParentBooking is null. The PaymentString call below treats that
                // value as having no parent.
                var parentID = ConvertHelper.ParseGuid(bookingRow["ParentBooking"], Guid.Empty);
                // The Unix epoch is the fallback for missing dates, so callers can recognise "no
                // date" without a nullable value.
                DateTime unixEpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Fields set here exist in both column sets, while those in the block below exist
                // only in the full set. CurrencyCode falls back to the configured default currency
                // when PaymentAmount__CC is null.
                var bookingInfo = new ServiceBookingInfo
                {
                    FragmentID = ConvertHelper.ParseGuid(bookingRow["ID"], Guid.Empty),
                    ObjectID = ConvertHelper.ParseGuid(bookingRow["Expression-ObjectID"], Guid.Empty),
                    ServiceName = ConvertHelper.ParseString(bookingRow["ServiceName"], String.Empty),
                    OrderAmount = ConvertHelper.ParseInt(bookingRow["OrderAmount"], 0),
                    ServiceID = ConvertHelper.ParseGuid(bookingRow["Service"], Guid.Empty),
                    ApprovalStatus = (BookingApprovalStatus)ConvertHelper.ParseInt(bookingRow["ApprovalStatus"], 0),
                    AdditionalInstallationService = ConvertHelper.ParseInt(bookingRow["AdditionalInstallationService"], 0) == 1,
                    AdditionalInstallationCharge = ConvertHelper.ParseDecimal(bookingRow["AdditionalInstallationCharge"], 0.0M),
                    OrderType = ConvertHelper.ParseInt(bookingRow["OrderType"], 0),
                    Price = ConvertHelper.ParseDecimal(bookingRow["PaymentAmount"], 0.0M),
                    Surcharge = ConvertHelper.ParseDecimal(bookingRow["Surcharge"], 0.0M),
                    CurrencyCode = ConvertHelper.ParseString(bookingRow["PaymentAmount__CC"], _instanceGlobalConfiguration.DefaultCurrency.CurrencyCode),
                    PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(bookingRow["PaymentCycle"], 0),
                    PaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(bookingRow["PaymentMethod"], (int)PaymentMethod.NoPayment),
                    ChargeType = (InstallationCharge)ConvertHelper.ParseInt(bookingRow["ChargeType"], 0),
                    ParentBookingId = parentID,
                    OrderID = ConvertHelper.ParseGuid(bookingRow["OrderID"], Guid.Empty),
                    ServiceState = ConvertHelper.ParseInt(bookingRow["ServiceStatus"], 0),
                    Service = new ServiceInfo()
                };
                // Fills the service from the column block with the Service prefix, for example
                // ServiceServiceID and ServicePaymentAmount.
                ServiceHelper.FillServiceInfoFromDataRow(bookingInfo.Service, bookingRow, "Service", true);

                if (!bookingRequest.MinimalResultSet)
                {
                    bookingInfo.Service.RequiredServicesCount = ConvertHelper.ParseInt(bookingRow["RequiredServicesCount"], 0);
                    bookingInfo.Service.IsMandatory = ConvertHelper.ParseInt(bookingRow["IsMandatoryService"], 0) == 1;
                    bookingInfo.Service.RatingsCount = ConvertHelper.ParseInt(bookingRow["RateCount"], 0);
                    bookingInfo.Service.AverageRate = ConvertHelper.ParseInt(bookingRow["RateAverage"], 0);
                    bookingInfo.ServiceImagePath = bookingInfo.Service.ImagePath;

                    // Uninstalled and ProvisioningStatus are read only for full results. Both feed
                    // IsReturnAllowed below.
                    var boolUninstalled = ConvertHelper.ParseInt(bookingRow["Uninstalled"], 0) == 1;
                    var provStatus = (BookingProvisioningStatus)ConvertHelper.ParseInt(bookingRow["ProvisioningStatus"], 0);

                    bookingInfo.Uninstalled = boolUninstalled;
                    bookingInfo.ProvisioningStatus = provStatus;

                    // Both flags are 0/1 integers from WorkplaceExpressions columns.
                    // SetBookingsActions may later clear IsRepairAllowed on top bookings.
                    bookingInfo.IsRebookAllowed = ConvertHelper.ParseInt(bookingRow["IsRebookAllowed"], 0);
                    bookingInfo.IsRepairAllowed = ConvertHelper.ParseInt(bookingRow["IsRepairAllowed"], 0);
                    bookingInfo.Recipient = ConvertHelper.ParseGuid(bookingRow["Consumer"], Guid.Empty);
                    // RecipientName uses ToString on the raw value instead of a ConvertHelper
                    // parse with a default.
                    bookingInfo.RecipientName = bookingRow["RecipientName"].ToString();
                    bookingInfo.ServiceIDString = ConvertHelper.ParseString(bookingRow["ServiceID"], String.Empty);
                    bookingInfo.BookingID = ConvertHelper.ParseString(bookingRow["BookingID"], String.Empty);
                    bookingInfo.ProvisionedDate = ConvertHelper.ParseDateTime(bookingRow["ProvisionedDate"], unixEpochStart);
                    bookingInfo.Comment = ConvertHelper.ParseString(bookingRow["Comment"], String.Empty);
                    bookingInfo.CustomFormID = ConvertHelper.ParseGuid(bookingRow["ServiceForm"], Guid.Empty);
                    bookingInfo.CustomFormObjectId = ConvertHelper.ParseGuid(bookingRow["CustomFormObjectId"], Guid.Empty);
                    bookingInfo.CustomFormTypeId = ConvertHelper.ParseGuid(bookingRow["CustomFormTypeId"], Guid.Empty);
                    bookingInfo.TargetID = ConvertHelper.ParseGuid(bookingRow["Target"], Guid.Empty);
                    bookingInfo.InstanceID = ConvertHelper.ParseGuid(bookingRow["Instance"], Guid.Empty);
                    bookingInfo.AcceptanceStatus = (BookingAcceptanceStatus)ConvertHelper.ParseInt(bookingRow["AcceptanceStatus"], 0);
                    bookingInfo.CostCenter = ConvertHelper.ParseGuid(bookingRow["CostCenter"], Guid.Empty);
                    bookingInfo.RepairWithoutApproval = ConvertHelper.ParseBool(bookingRow["RepairWithoutApproval"], false);
                    bookingInfo.UninstallWithoutApproval = ConvertHelper.ParseBool(bookingRow["UninstallWithoutApproval"], false);
                    bookingInfo.OrderObjectId = ConvertHelper.ParseGuid(bookingRow["OrderObjectID"], Guid.Empty);
                    // CustomFormTypeName stays null when the type ID is not known to the schema.
                    bookingInfo.CustomFormTypeName = SPSDataEngineSchemaReader.TypeExists(bookingInfo.CustomFormTypeId) ? SPSDataEngineSchemaReader.TypeGetNameFromID(bookingInfo.CustomFormTypeId) : null;
                    // The currency symbol comes from the active currency that matches the
                    // booking's code.
                    bookingInfo.CurrencySymbol = CurrencyHelper.GetActiveCurrencyByCode(bookingInfo.CurrencyCode).CurrencySymbol;
                    bookingInfo.PaymentCycleDisplayString = ConvertHelper.ParseString(bookingRow["PaymentCycleString"], String.Empty);
                    bookingInfo.PaymentMethodDisplayString = ConvertHelper.ParseString(bookingRow["PaymentMethodString"], String.Empty);
                    // Any value other than 1 is stored as 0.
                    bookingInfo.IsRateAllowed = ConvertHelper.ParseInt(bookingRow["IsRateAllowed"], 0) == 1 ? 1 : 0;
                    bookingInfo.CostCenterName = ConvertHelper.ParseString(bookingRow["CostCenterDisplay"], String.Empty);
                    bookingInfo.TargetComputerId = ConvertHelper.ParseGuid(bookingRow["TargetComputerId"], Guid.Empty);
                    bookingInfo.SoftwareId = ConvertHelper.ParseGuid(bookingRow["SoftwareID"], Guid.Empty);
                    bookingInfo.TargetComputerName = ConvertHelper.ParseString(bookingRow["TargetComputerName"], String.Empty);
                    bookingInfo.OrderTicketNumber = ConvertHelper.ParseString(bookingRow["OrderTicketNumber"], String.Empty);
                    bookingInfo.OrderRequestorName = ConvertHelper.ParseString(bookingRow["OrderRequestorName"], String.Empty);
                    bookingInfo.TargetAccountName = ConvertHelper.ParseString(bookingRow["TargetAccountName"], String.Empty);
                    bookingInfo.TargetTypeId = ConvertHelper.ParseGuid(bookingRow["TargetTypeID"], Guid.Empty);
                    bookingInfo.TargetObjectId = ConvertHelper.ParseGuid(bookingRow["TargetObjectID"], Guid.Empty);
                    bookingInfo.InstanceTypeId = ConvertHelper.ParseGuid(bookingRow["InstanceTypeID"], Guid.Empty);
                    bookingInfo.InstanceAssetId = ConvertHelper.ParseGuid(bookingRow["InstanceAssetId"], Guid.Empty);
                    bookingInfo.TargetAssetId = ConvertHelper.ParseGuid(bookingRow["TargetAssetId"], Guid.Empty);
                    bookingInfo.InstanceName = ConvertHelper.ParseString(bookingRow["InstanceName"], String.Empty);
                    bookingInfo.InstanceComputerLogonDate = ConvertHelper.ParseDateTime(bookingRow["ComputerLogonDate"], unixEpochStart);
                    bookingInfo.CreatedDate = ConvertHelper.ParseDateTime(bookingRow["CreatedDate"], unixEpochStart);
                    // A missing order state counts as InProgress, which is one of the states
                    // RemindAllowed checks.
                    bookingInfo.OrderState = (OrderState)ConvertHelper.ParseInt(bookingRow["OrderState"], (int)OrderState.InProgress);
                    bookingInfo.TargetServiceId = ConvertHelper.ParseGuid(bookingRow["TargetServiceId"], Guid.Empty);
                    // Field<string> gives null for a database null, unlike the ParseString calls
                    // here, which default to an empty string.
                    bookingInfo.TargetServiceName = bookingRow.Field<string>("TargetBookingServiceName");

                    bookingInfo.ServiceElementID = ConvertHelper.ParseGuid(bookingRow["ServiceElement"], Guid.Empty);

                    // InstallationBooking and AdjustmentBooking are stub objects that carry only
                    // the IDs and flags available in this row.
                    var installationBookingID = ConvertHelper.ParseGuid(bookingRow["InstallationBooking"], Guid.Empty);
                    if (installationBookingID != Guid.Empty)
                        bookingInfo.InstallationBooking = new ServiceBookingInfo
                        {
                            FragmentID = installationBookingID,
                            Uninstalled = ConvertHelper.ParseInt(bookingRow["InstallationBookingUninstalled"], 0) == 1,
                        };
                    var adjustmentBookingID = ConvertHelper.ParseGuid(bookingRow["AdjustmentBooking"], Guid.Empty);
                    if (adjustmentBookingID != Guid.Empty)
                        bookingInfo.AdjustmentBooking = new ServiceBookingInfo
                        {
                            FragmentID = adjustmentBookingID,
                            ObjectID = ConvertHelper.ParseGuid(bookingRow["AdjustmentBookingObjectID"], Guid.Empty),
                            ServiceID = ConvertHelper.ParseGuid(bookingRow["AdjustmentBookingService"], Guid.Empty)
                        };
                }

                // A catalog is attached only when the booking names one. It then takes priority
                // for price adjustment when useCatalogFromBookingOrRecipient is set.
                var catalogID = ConvertHelper.ParseGuid(bookingRow["BookingCatalog"], Guid.Empty);
                if (catalogID != Guid.Empty)
                {
                    bookingInfo.Catalog = new CatalogInfo()
                    {
                        Id = catalogID,
                        Name = ConvertHelper.ParseString(bookingRow["CatalogName"], String.Empty),
                        CurrencyCode = ConvertHelper.ParseString(bookingRow["CatalogCurrencyCode"], String.Empty),
                        CurrencySymbol = ConvertHelper.ParseString(bookingRow["CatalogCurrencySymbol"], String.Empty),
                        Ranking = ConvertHelper.ParseInt(bookingRow["CatalogRanking"], 0)
                    };
                }

                // Each additional-service detail is filled only when the main service references
                // one, using the column block with the matching alias prefix. A detail left null
                // causes its service ID to be cleared further down.
                var additionalInstallationServiceId = ConvertHelper.ParseGuid(bookingRow["AdditionalInstallationServiceId"], Guid.Empty);
                if (additionalInstallationServiceId != Guid.Empty)
                {
                    bookingInfo.Service.InstallationService = new ServiceInfoDetail();
                    ServiceHelper.FillServiceInfoFromDataRow(bookingInfo.Service.InstallationService, bookingRow, "InstallationService", true);
                }
                var additionalUninstallationServiceId = ConvertHelper.ParseGuid(bookingRow["AdditionalUnInstallationServiceId"], Guid.Empty);
                if (additionalUninstallationServiceId != Guid.Empty)
                {
                    bookingInfo.Service.UnInstallationService = new ServiceInfoDetail();
                    ServiceHelper.FillServiceInfoFromDataRow(bookingInfo.Service.UnInstallationService, bookingRow, "UnInstallationService", true);
                }
                var additionalRepairServiceId = ConvertHelper.ParseGuid(bookingRow["AdditionalRepairServiceId"], Guid.Empty);
                if (additionalRepairServiceId != Guid.Empty)
                {
                    bookingInfo.Service.RepairService = new ServiceInfoDetail();
                    ServiceHelper.FillServiceInfoFromDataRow(bookingInfo.Service.RepairService, bookingRow, "RepairService", true);
                }

                // DecidedDate is left untouched when ApprovedDate is null.
                if (!bookingRow.IsNull("ApprovedDate"))
                {
                    bookingInfo.DecidedDate = ConvertHelper.ParseDateTime(bookingRow["ApprovedDate"]);
                }
                // This column exists only when IncludeHidded added it to the select list.
                if (bookingRow.Table.Columns.Contains("BookingServiceIsHidden"))
                {
                    bookingInfo.IsHidden = ConvertHelper.ParseBool(bookingRow["BookingServiceIsHidden"], false);
                }
                // These defaults apply when a column is null: Installation, NoPayment, Permanent
                // and Free respectively.
                var orderType = (SelfServiceOrderType)ConvertHelper.ParseInt(bookingRow["OrderType"], (int)SelfServiceOrderType.Installation);
                var paymentMethod = (PaymentMethod)ConvertHelper.ParseInt(bookingRow["PaymentMethod"], (int)PaymentMethod.NoPayment);
                var paymentCycle = (PaymentCycle)ConvertHelper.ParseInt(bookingRow["PaymentCycle"], (int)PaymentCycle.Permanent);
                var priceType = (ServicePriceType)ConvertHelper.ParseInt(bookingRow["PriceType"], (int)ServicePriceType.Free);
                // parentID != Guid.Empty tells GetBookingPaymentString whether the booking is a
                // child.
                bookingInfo.PaymentString = GetBookingPaymentString(orderType, paymentMethod, paymentCycle, bookingInfo.AdditionalInstallationService, parentID != Guid.Empty, priceType);
                bookingInfo.PriceType = priceType;

                var isCombinedServiceChild = false;
                ServiceBookingInfo parentBooking;
                // This relies on the parent row having been processed earlier. A child whose
                // parent is not yet in the dictionary is treated as top-level and is not attached.
                if (allBookingInfos.TryGetValue(parentID, out parentBooking))
                {
                    if (parentBooking.Service != null)
                    {
                        // A booking also counts as a combined-service child when its service is
                        // one of the parent service's additional services. The parent was filled
                        // earlier, so its IDs may already have been cleared to Guid.Empty where it
                        // lacked that detail.
                        isCombinedServiceChild = parentBooking.Service.AdditionalInstallationService == bookingInfo.ServiceID ||
                                                 parentBooking.Service.AdditionalUninstallationService == bookingInfo.ServiceID ||
                                                 parentBooking.Service.AdditionalRepairService == bookingInfo.ServiceID;
                    }
                }
                // Either source is enough: the query's 1/0 column or the in-memory comparison
                // above.
                bookingInfo.IsCombinedServiceChild = bookingRow.Field<int?>("IsCombinedServiceChild").GetValueOrDefault() != 0 ||
                                                     isCombinedServiceChild;

                // The mode is read from the service columns and is 0 when null, so every booking
                // of the same service gets the same result here.
                var usegMode = (ServiceProvisioningMode)ConvertHelper.ParseInt(bookingRow["UninstallationMode"], 0);
                // Catalog requests allow any non-zero uninstallation mode. Other requests require
                // the Automatic mode.
                var notRfC = bookingRequest.CatalogRequest ? (usegMode != 0) : (usegMode == ServiceProvisioningMode.Automatic);

                // Return is only allowed when the parent also allows it, so a child of a
                // non-returnable parent is never returnable. This depends on the parent being
                // filled first.
                bookingInfo.IsReturnAllowed = (bookingInfo.ProvisioningStatus == BookingProvisioningStatus.Successfull) &&
                                              notRfC && !bookingInfo.Uninstalled &&
                    (parentBooking == null || parentBooking.IsReturnAllowed == 1) ? 1 : 0;

                // When loading for uninstallation with a full result set, bookings that cannot be
                // returned are skipped entirely. They are never added to allBookingInfos or to
                // their parent.
                if (!(bookingRequest.ForUninstallation && !bookingRequest.MinimalResultSet && bookingInfo.IsReturnAllowed == 0))
                {
                    Guid[] catalogIds;

                    // Attaching happens only for bookings that passed the uninstallation filter. A
                    // child left out there never appears in its parent's ChildServices.
                    if (parentBooking != null)
                    {
                        var siblings = new List<ServiceBookingInfo>();
                        if (parentBooking.ChildServices != null)
                        {
                            siblings.AddRange(parentBooking.ChildServices);
                        }

                        // Children are added to a copy of ChildServices and the array is replaced.
                        // The same booking is never added twice.
                        if (siblings.ToList().Find(b => b.FragmentID == bookingInfo.FragmentID) == null)
                        {
                            siblings.Add(bookingInfo);
                        }
                        foreach (var sibling in siblings)
                        {
                            // Every sibling is re-pointed, not just the new one, so Parent and
                            // ParentBookingId stay consistent across the whole array.
                            sibling.Parent = parentBooking;
                            sibling.ParentBookingId = parentBooking.FragmentID;
                        }

                        // The array is replaced rather than modified, so a reference taken earlier
                        // to the old ChildServices array does not see the new child.
                        parentBooking.ChildServices = siblings.ToArray();
                    }

                    // The first booking stored for an ID is kept. A later row with the same ID
                    // still has its prices adjusted below, but on an object that is not stored.
                    if (!allBookingInfos.ContainsKey(serviceID))
                    {
                        allBookingInfos.Add(serviceID, bookingInfo);
                    }

                    // Catalog priority: the booking's own catalog, else the recipient's catalogs.
                    // When the flag is off, the requesting user's catalogs are used.
                    if (useCatalogFromBookingOrRecipient)
                    {
                        catalogIds = bookingInfo.Catalog != null
                            ? new[] { bookingInfo.Catalog.Id }
                            : serviceCatalog.GetUserCatalogIDs(new[] { bookingInfo.Recipient });
                    }
                    else
                    {
                        catalogIds = userCatalogIDs;
                    }

                    // The parent's service is passed for price adjustment only when the booking
                    // already has a Parent, which means after it was attached above.
                    serviceCatalog.AdjustServicePrices(bookingInfo.Service, catalogIds, bookingInfo.Parent?.Service);
                    if (bookingInfo.Service.InstallationService != null)
                    {
                        // Additional services are adjusted against the same catalogs, but without
                        // a parent service.
                        serviceCatalog.AdjustServicePrices(bookingInfo.Service.InstallationService, catalogIds);
                    }
                    else
                    {
                        // When no additional service detail was filled, the matching service id is
                        // cleared. This stops cost calculation from referring to a service that
                        // has no price data.
                        bookingInfo.Service.AdditionalInstallationService = Guid.Empty;
                    }
                    if (bookingInfo.Service.UnInstallationService != null)
                    {
                        serviceCatalog.AdjustServicePrices(bookingInfo.Service.UnInstallationService, catalogIds);
                    }
                    else
                    {
                        bookingInfo.Service.AdditionalUninstallationService = Guid.Empty;
                    }
                    if (bookingInfo.Service.RepairService != null)
                    {
                        serviceCatalog.AdjustServicePrices(bookingInfo.Service.RepairService, catalogIds);
                    }
                    else
                    {
                        bookingInfo.Service.AdditionalRepairService = Guid.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Public cost entry point. It builds one CalculationInfo per costed booking, recursing
        /// into children, lets Order.CalculateCosts aggregate them, and records the currency used
        /// and whether every rate was usable. With costsCurrencyCode "EUR" the result's
        /// CurrencyCode is "EUR", even when individual bookings were priced in other currencies.
        /// </summary>
        public static OrderCostsInfo GetBookingsCosts(IServiceBookingCostInfo[] bookings, OrderType orderType, string costsCurrencyCode)
        {
            // Keyed by booking ObjectID. CalcCosts looks up a parent's calculation here when it
            // handles a variable-price child.
            var calculationsDictionary = new Dictionary<Guid, CalculationInfo>();
            // Starts true, and CalcCosts sets it to false only when it meets a conversion rate of
            // zero.
            var valuesConverted = true;
            CalcCosts(calculationsDictionary, bookings, orderType, costsCurrencyCode, ref valuesConverted);
            var bookingsCosts = Order.CalculateCosts(calculationsDictionary.Values.ToArray());
            bookingsCosts.ValuesConverted = valuesConverted;
            // The result falls back to the default currency when no cost currency was requested,
            // matching the rate-of-1 path in CalcCosts.
            bookingsCosts.CurrencyCode = !String.IsNullOrWhiteSpace(costsCurrencyCode) ? costsCurrencyCode : _instanceGlobalConfiguration.DefaultCurrency.CurrencyCode;
            return bookingsCosts;
        }

        /// <summary>
        /// Recursive worker for GetBookingsCosts. For each qualifying booking it picks the service
        /// and additional-service currencies, fetches conversion rates to the cost currency, and
        /// fills a CalculationInfo from the order type and the booking's price type within its
        /// parent. It then converts the amounts, stores the result and recurses into ChildServices.
        /// A skipped booking is not recursed into, so its children are not costed either.
        /// </summary>
        private static void CalcCosts(IDictionary<Guid, CalculationInfo> calculationsDictionary, IEnumerable<IServiceBookingCostInfo> bookings, OrderType orderType,
                                     string costsCurrencyCode, ref bool valuesConverted)
        {
            // Default currency used whenever a booking or catalog supplies none.
            var currencyCodeDefault = _instanceGlobalConfiguration.DefaultCurrency.CurrencyCode;
            foreach (var booking in bookings)
            {
                // Only bookings in approval or approved count toward costs.
                if (booking.ApprovalStatus != BookingApprovalStatus.InApproval && booking.ApprovalStatus != BookingApprovalStatus.Approved)
                    continue;
                // Additional-service bookings are costed through their parent's calculation.
                // Counting them here would charge them twice.
                if (booking.AdditionalInstallationService) //additionalServices will be calculated duriong calculation of parent services
                    continue;
                // isMainBooking is true when the booking itself has the requested order type. An
                // installation booking costed for uninstallation is therefore not main, and it
                // takes its charges from the service's uninstallation data instead.
                string serviceCurrency, additionalCurrency;
                // A main booking already has order-type-specific values. For other order types,
                // charges are taken from the service definition.
                var isMainBooking = booking.OrderType == (int)orderType;
                // The additional-service booking is searched among the direct children only. The
                // first matching child is used.
                var additionalServiceBooking =
                    booking.ChildServices?.FirstOrDefault(b => b.AdditionalInstallationService);
                IServiceCostInfo additionalService = null;
                int serviceRequestedOccurrences = 0;
                decimal serviceAdditionalInstallationCharge = 0.0M;
                // Defaults to the service's installation charge type. The non-main switch below
                // may replace it.
                InstallationCharge serviceChargeType = booking.Service.InstallationChargeType;
                if (isMainBooking)
                {
                    //no serviceinfo in additional bookings,
                    serviceCurrency = !String.IsNullOrEmpty(booking.CurrencyCode) ? booking.CurrencyCode : currencyCodeDefault;
                    //if booking doesn't have an additional service assigned, currency is not used
                    additionalCurrency = (additionalServiceBooking != null && !String.IsNullOrEmpty(additionalServiceBooking.CurrencyCode))
                        ? additionalServiceBooking.CurrencyCode : currencyCodeDefault;
                }
                else
                {
                    // A non-main booking uses its catalog currency only when its prices were
                    // adjusted against a catalog. Otherwise it uses the default currency.
                    serviceCurrency = booking.Service.PriceAdjusted && booking.Service.Catalog != null ? booking.Service.Catalog.CurrencyCode : currencyCodeDefault;
                    // FaultyInstallation has no case here, so for that order type
                    // additionalService stays null and the occurrences and charge stay 0.
                    switch (orderType) //additionalServices for additional bookings have to be be loaded from Service
                    {
                        case OrderType.Installation:
                            additionalService = booking.Service.InstallationService;
                            serviceRequestedOccurrences = booking.Service.AmountInstallation;
                            serviceAdditionalInstallationCharge = booking.Service.AdditionalInstallationCharge;
                            serviceChargeType = booking.Service.InstallationChargeType;
                            break;
                        case OrderType.Unstallation:
                            additionalService = booking.Service.UnInstallationService;
                            serviceRequestedOccurrences = booking.Service.AmountUnInstallation;
                            serviceAdditionalInstallationCharge = booking.Service.AdditionalUninstallationCharge;
                            serviceChargeType = booking.Service.UninstallationChargeType;
                            break;
                        case OrderType.Repair:
                            additionalService = booking.Service.RepairService;
                            serviceRequestedOccurrences = booking.Service.AmountRepair;
                            serviceAdditionalInstallationCharge = booking.Service.AdditionalRepairCharge;
                            serviceChargeType = booking.Service.RepairChargeType;
                            break;
                    }
                    additionalCurrency = additionalService != null && additionalService.PriceAdjusted && additionalService.Catalog != null
                        ? additionalService.Catalog.CurrencyCode : currencyCodeDefault;
                }
                // Rate from the service currency to the cost currency. It stays 1 when no cost
                // currency was requested or no rate was found. With a rate of 1.1, a price of 100
                // becomes 110 when it is applied below.
                decimal rateBaseToCostsCurrency = 1.0M;
                if (!String.IsNullOrEmpty(costsCurrencyCode) && !String.IsNullOrEmpty(serviceCurrency))
                {
                    var currencyRateInfo = CurrencyHelper.GetCurrencyRate(costsCurrencyCode, serviceCurrency);
                    if (currencyRateInfo != null)
                    {
                        rateBaseToCostsCurrency = currencyRateInfo.Rate;
                        // A rate of zero marks the totals as not converted, but calculation still
                        // proceeds with the zero rate.
                        if (rateBaseToCostsCurrency == 0)
                        {
                            valuesConverted = false;
                        }
                    }
                }
                // A separate rate for the additional-service currency, which can differ from the
                // main service's currency.
                decimal rateBaseToAdditioanlCurrency = 1.0M;
                if (!String.IsNullOrEmpty(costsCurrencyCode) && !String.IsNullOrEmpty(additionalCurrency))
                {
                    var currencyRateInfo = CurrencyHelper.GetCurrencyRate(costsCurrencyCode, additionalCurrency);
                    if (currencyRateInfo != null)
                    {
                        rateBaseToAdditioanlCurrency = currencyRateInfo.Rate;
                        if (rateBaseToAdditioanlCurrency == 0)
                        {
                            valuesConverted = false;
                        }
                    }
                }


                // OrderAmount is set up front, so every order type carries it, including ones
                // without a case below.
                var calculation = new CalculationInfo() { OrderAmount = booking.OrderAmount};
                // Only Installation, Unstallation and Repair fill payment fields. Other order
                // types, such as FaultyInstallation used for RebookCosts, keep CalculationInfo's
                // initial values apart from OrderAmount.
                switch (orderType)
                {
                    case OrderType.Installation:
                        // Installation uses the booking's own price, cycle, method and charge
                        // type.
                        calculation.PaymentAmount = booking.Price;
                        calculation.CalculationPaymentCycle = booking.PaymentCycle;
                        calculation.CalculationPaymentMethod = booking.PaymentMethod;
                        calculation.OrderAmount = booking.OrderAmount;
                        calculation.AdditionalInstallationCharge = booking.AdditionalInstallationCharge;
                        calculation.IsAdditionalService = booking.AdditionalInstallationService;
                        calculation.ChargeType = booking.ChargeType;
                        // Defaults for the case with no additional-service booking: a permanent,
                        // no-payment additional service.
                        calculation.AdditionalServicePaymentCycle = PaymentCycle.Permanent;
                        calculation.AdditionalServicePaymentMethod = PaymentMethod.NoPayment;
                        if (additionalServiceBooking != null)
                        {
                            calculation.AdditionalServiceAmount = additionalServiceBooking.Price;
                            calculation.AdditionaAmount = additionalServiceBooking.OrderAmount;
                            calculation.AdditionalServicePaymentCycle = additionalServiceBooking.PaymentCycle;
                            calculation.AdditionalServicePaymentMethod = additionalServiceBooking.PaymentMethod;
                        }
                        if (calculation.OrderAmount > 0)
                        {
                            // The additional amount is converted to a per-unit figure. With 6
                            // additional units for an order amount of 3, the result is 2.
                            calculation.AdditionaAmount = calculation.AdditionaAmount / calculation.OrderAmount;
                        }
                        calculation.AdditionalServiceAmount *= rateBaseToAdditioanlCurrency;
                        break;
                    case OrderType.Unstallation:
                    case OrderType.Repair:
                        // Uninstallation and repair always treat the main amount as permanent and
                        // without a payment method.
                        calculation.CalculationPaymentCycle = PaymentCycle.Permanent;
                        calculation.CalculationPaymentMethod = PaymentMethod.NoPayment;
                        
                        calculation.AdditionalInstallationCharge = isMainBooking ?
                            booking.AdditionalInstallationCharge : serviceAdditionalInstallationCharge; // info from additionalInstallationService not necessary, because chargetype depends on the mainService
                        // For a main booking this is the booking's order amount, unless an
                        // additional-service booking replaces it below. Otherwise it is the
                        // occurrence count from the service definition.
                        calculation.AdditionaAmount = isMainBooking ? booking.OrderAmount : serviceRequestedOccurrences;

                        if (isMainBooking)
                        {
                            if (additionalServiceBooking != null)
                            {
                                calculation.AdditionalServiceAmount = additionalServiceBooking.Price;
                                calculation.AdditionaAmount = additionalServiceBooking.OrderAmount;
                                calculation.AdditionalServicePaymentCycle = additionalServiceBooking.PaymentCycle;
                                calculation.AdditionalServicePaymentMethod = additionalServiceBooking.PaymentMethod;
                            }
                        }
                        else
                        {
                            if (additionalService != null)
                            {
                                calculation.AdditionalServiceAmount = additionalService.Price;
                                calculation.AdditionalServicePaymentCycle = additionalService.PaymentCycle;
                                calculation.AdditionalServicePaymentMethod = additionalService.PaymentMethod;
                            }
                        }
                        // A main booking keeps its own charge type. Otherwise the service's charge
                        // type for this order type is used.
                        calculation.ChargeType = isMainBooking ? booking.ChargeType : serviceChargeType;
                        // Only the additional-service amount is converted here. The main amounts
                        // are converted after the price-type rules.
                        calculation.AdditionalServiceAmount *= rateBaseToAdditioanlCurrency;
                        break;
                }

                // Price-type rules apply only to children that are not additional services, and
                // only when the parent's service type differs from PortalConsts.ServiceTypeID.
                if (!booking.AdditionalInstallationService && booking.Parent != null)
                {
                    var parentService = booking.Parent.Service;
                    if (parentService.TypeID != PortalConsts.ServiceTypeID)
                    {
                        switch (booking.PriceType)
                        {
                            case ServicePriceType.Variable: //VariablePrice renders additional price to parents price only, changes of chargeType not allowed
                                CalculationInfo parentCalculation;
                                // This requires the parent's calculation to exist already, which
                                // holds because parents are added before recursing into their
                                // children. A missing parent would give a null reference here.
                                calculationsDictionary.TryGetValue(booking.Parent.ObjectID, out parentCalculation);
                                // A variable-price child only adds its surcharge to the parent and
                                // contributes no payment of its own.
                                parentCalculation.Surcharge += booking.Surcharge;
                                break;
                            // RfC children are billed with the parent's payment method and cycle,
                            // and without additional installation costs.
                            case ServicePriceType.RfC:
                                var parentPaymentMethod = booking.Parent.PaymentMethod;
                                var parentPaymentCycle = booking.Parent.PaymentCycle;
                                // When the parent is free, an RfC child is still charged once, in
                                // money.
                                if (parentPaymentMethod == PaymentMethod.NoPayment)
                                {
                                    parentPaymentMethod = PaymentMethod.InMoney;
                                    parentPaymentCycle = PaymentCycle.Permanent;
                                }
                                calculation.CalculationPaymentMethod = parentPaymentMethod;
                                calculation.CalculationPaymentCycle = parentPaymentCycle;
                                calculation.ConsiderAdditionalInstallationCosts = false;
                                break;
                            // Free children cost nothing and ignore additional installation costs,
                            // whatever their own price fields hold.
                            case ServicePriceType.Free:
                                calculation.PaymentAmount = 0.0M;
                                calculation.CalculationPaymentMethod = PaymentMethod.NoPayment;
                                calculation.CalculationPaymentCycle = PaymentCycle.Permanent;
                                calculation.ConsiderAdditionalInstallationCosts = false;
                                break;
                        }
                    }
                }

                // The currency rate is applied last, after the price-type rules have possibly set
                // the payment to zero.
                calculation.PaymentAmount *= rateBaseToCostsCurrency;
                calculation.AdditionalInstallationCharge *= rateBaseToCostsCurrency;
                // Add throws if the same ObjectID is reached twice within one call, for example
                // the same booking listed both at top level and as a child.
                calculationsDictionary.Add(booking.ObjectID, calculation);
                if (booking.ChildServices != null)
                {
                    // Children are costed after the parent's calculation is stored, which is what
                    // the variable-price lookup above relies on.
                    CalcCosts(calculationsDictionary, booking.ChildServices, orderType, costsCurrencyCode, ref valuesConverted);
                }
            }
        }

        /// <summary>
        /// Builds the display text for how a booking is paid, joining pickup display strings with
        /// ", ". A reoccurring booking yields two parts, method and cycle, while any other method
        /// yields one. Children of a combined service with a non-Normal price type show their price
        /// type's set label at installation and the no-payment label otherwise.
        /// </summary>
        private static string GetBookingPaymentString(SelfServiceOrderType orderType, PaymentMethod paymentMethod, PaymentCycle paymentCycle, bool isAdditional, bool hasParent, ServicePriceType priceType)
        {
            // Pickup and column names used to look up display strings by integer value.
            const string paymentMethodPickupName = "SVCServicePickupPaymentMethod";
            const string paymentCyclePickupName = "SVCServicePickupPaymentCycle";
            const string setPaymentMethodPickupName = "SVCServiceSetPickupPaymentMethod";
            const string displayStringName = "DisplayString";
            const string valueStringName = "Value";

            var paymentStrings = new List<string>();
            // Own payment terms are shown for top-level, additional or normal-priced bookings.
            // Other children show how their set's price type applies, or no payment outside
            // installation.
            if (!hasParent || isAdditional || priceType == ServicePriceType.Normal)
            {
                paymentStrings.Add(PickupBroker.Instance.GetPickupValueString(paymentMethodPickupName, displayStringName, valueStringName, (int)paymentMethod));
                if (paymentMethod == PaymentMethod.Reoccuring)
                {
                    paymentStrings.Add(PickupBroker.Instance.GetPickupValueString(paymentCyclePickupName, displayStringName, valueStringName, (int)paymentCycle));
                }
            }
            else
            {
                if (orderType == SelfServiceOrderType.Installation)
                {
                    // The price type value is looked up in the set-payment pickup list, not in the
                    // payment-method list.
                    paymentStrings.Add(PickupBroker.Instance.GetPickupValueString(setPaymentMethodPickupName, displayStringName, valueStringName, (int)priceType));
                }
                else
                {
                    paymentStrings.Add(PickupBroker.Instance.GetPickupValueString(paymentMethodPickupName, displayStringName, valueStringName, (int)PaymentMethod.NoPayment));
                }
            }

            return String.Join(", ", paymentStrings.ToArray());

        }
        #endregion
    }
}
