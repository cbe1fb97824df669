using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using DataReader = talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Apart from the lazily filled class-ID and display-expression caches below, the class keeps
    /// no state. Once a cached value is resolved, every later call reuses it, and nothing in this
    /// class clears it.
    /// </summary>
    internal static class ServiceHelper
    {
        /// <summary>
        /// Name of the targeting class through which technical targets are loaded. It feeds
        /// TargetClassID, TargetDisplayExpression and GetTargetDisplayName, so changing it affects
        /// all three.
        /// </summary>
        private const string _targetClassName = "SPSTargetingClassTarget";
        /// <summary>
        /// Key column name, used both inside built filters, for example as the column of an IN
        /// condition, and when reading Guid values back from loaded rows.
        /// </summary>
        private const string _id = "ID";

        /// <summary>
        /// Column list passed through string.Format: {0} is the path prefix from the queried base
        /// class and {1} the alias prefix. With ("RelatedRequiredServices.", "") it yields columns
        /// such as "RelatedRequiredServices.ID As ServiceID". With the alias "InstallationService"
        /// the alias becomes InstallationServiceServiceID, which FillServiceInfoFromDataRow finds
        /// under that prefix. Any literal curly brace added here would need doubling. The
        /// HasRequiredServices subquery uses base.{0}ID, so the path prefix must start at the base
        /// class.
        /// </summary>
        public const string ServiceInfoColumnsWithPrefix = @"	{0}ID As {1}ServiceID,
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
	{0}ConsiderTarget AS {1}ConsiderTarget";

        /// <summary>
        /// Reduced variant with the same two placeholders. It keeps identifiers, booking and charge
        /// settings and the UsedInType markers, but has no names, display strings, descriptions,
        /// ratings or HasRequiredServices subquery. Its form type alias is spelled
        /// CustomFormTypeId.
        /// </summary>
        public const string ServiceInfoColumnsWithPrefixMin = @"	{0}ID As {1}ServiceID,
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
	{0}ConsiderTarget AS {1}ConsiderTarget";

        /// <summary>
        /// Backing field for TargetClassID; it stays null until the first read resolves the class
        /// name through the schema reader.
        /// </summary>
        private static Guid? _targetClassID;

        /// <summary>
        /// Lazily resolved ID of the targeting class. The account load, the mobile device load and
        /// the final computer check all query this class.
        /// </summary>
        private static Guid TargetClassID
        {
            get
            {
                if (!_targetClassID.HasValue)
                {
                    _targetClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(_targetClassName);
                }

                return _targetClassID.Value;
            }
        }

        /// <summary>
        /// Cached display expression of the targeting class. It is spliced into booking and
        /// cart-item loads as Target[...] to get readable target names.
        /// </summary>
        private static string _targetDisplayExpression;

        private static string TargetDisplayExpression
        {
            get
            {
                // The ?? assignment stores the expression on first use. If the reader returns
                // null, the lookup simply runs again on the next call.
                return _targetDisplayExpression ?? (_targetDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(_targetClassName, SPSClassMetaInfo.DisplayExpression));
            }
        }

        /// <summary>
        /// Cache for the class ID of the excluding-services relation, the name without the trailing
        /// 0; GetExcludingServices loads from this class.
        /// </summary>
        private static Guid? _excludedServiceRelationClassID;

        private static Guid ExcludedServiceRelationClassID
        {
            get
            {
                if (!_excludedServiceRelationClassID.HasValue)
                {
                    _excludedServiceRelationClassID =
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSArticleClassBase2SPSArticleClassBase");
                }

                return _excludedServiceRelationClassID.Value;
            }
        }

        /// <summary>
        /// Cache for the class ID of the required-services relation, the name ending in 0. It is
        /// the same relation that the HasRequiredServices subquery and
        /// GetRequiredServicesForService read, and GetDirectRequiredServices loads from it.
        /// </summary>
        private static Guid? _requiredServiceRelationClassID;

        private static Guid RequiredServiceRelationClassID
        {
            get
            {
                if (!_requiredServiceRelationClassID.HasValue)
                {
                    _requiredServiceRelationClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0");
                }

                return _requiredServiceRelationClassID.Value;
            }
        }

        /// <summary>
        /// Maps service ID to portal name (SSPName, or Name when that is null) for those given IDs
        /// whose OneFromOptionalRequired flag is set. IDs without the flag, or without a matching
        /// service, are absent from the dictionary.
        /// </summary>
        public static IDictionary<Guid, string> GetCombinedServicesWithRequiredChildren(IEnumerable<Guid> ids)
        {
            DataTable result = FragmentRequestBase.SimpleLoad(
                PortalConsts.ServiceClassBaseID,
                "ID, ISNULL(SSPName, Name) AS Name",
                AsqlHelper.BuildInCondition(_id, ids) +
                " AND OneFromOptionalRequired = 1");

            return result.Rows.Cast<DataRow>().ToDictionary(r => r.Field<Guid>(_id), r => r.Field<string>("Name"));
        }

        /// <summary>
        /// Legacy entry point that packs its arguments into a RequestTargetInfo and delegates.
        /// TargetType is not set here, so it keeps the RequestTargetInfo default, and that default
        /// decides the ManagementType term of the computer filters.
        /// </summary>
        [Obsolete]
        public static ComputerTargetInfo GetComputerTargetInfo(Guid serviceId, Guid currentOrderRecipient,
            bool ignoreAudienceSettings, Guid userId, Guid userComputerId = default(Guid),
            Guid topParentServiceId = default(Guid))
        {
            var info = new RequestTargetInfo() { ServiceId = serviceId, CurrentUser = userId,
                OrderRecipient = currentOrderRecipient, IngoreAudienceSettings = ignoreAudienceSettings, TopParentServiceId = topParentServiceId };
            return ServiceHelper.GetComputerTargetInfo(info, userComputerId);
        }
        /// <summary>
        /// Builds the where clauses for the computer picker and decides whether a computer can be
        /// preselected. It merges configuration and service filters, then loads the recipient's
        /// computers with and without the instance filter, then weighs the service's portfolios for
        /// environment rules. From these it derives FillTarget and the browse flags and composes
        /// both clauses. A computer is preselected only when exactly one candidate remains, and it
        /// is checked again against existing cart items and bookings when identical instances are
        /// not allowed.
        /// </summary>
        public static ComputerTargetInfo GetComputerTargetInfo(RequestTargetInfo info, Guid userComputerId = default(Guid))
        {
            Guid serviceId = info.ServiceId;
            Guid currentOrderRecipient = info.OrderRecipient;
            bool ignoreAudienceSettings = info.IngoreAudienceSettings;
            Guid userId = info.CurrentUser;
            ServiceTargetType targetType = info.TargetType;
            Guid topParentServiceId = info.TopParentServiceId;

            ComputerTargetInfo result = new ComputerTargetInfo();

            // An empty user falls back to the user fragment ID of the interactive principal.
            if (userId == Guid.Empty)
            {
                userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }

            Guid currentUser = userId;
            // True when the user orders for themselves; it widens FillTarget for computers in an
            // allowed environment and is one of the conditions for BrowseAllComputers.
            bool isSelfOrderForAssetManager = currentOrderRecipient == currentUser;
            // The configuration is reloaded before being read, so exclusion lists, restricted
            // environments and technical filters changed elsewhere apply to this call. The local
            // reference is taken after the reload.
            GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.Reload();
            Guid computerId;
            ServiceCatalogConfigurationAttributes config = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;

            // "1 = 1" is a neutral term, so the filter lists below can always be joined with AND.
            // With states configured it becomes a NOT IN over the configured state text, which is
            // inserted verbatim and so must already be a valid comma-separated list.
            string filterExcludedStates = "1 = 1";
            if (config.ExcludeComputersWhereStatusIn.Length > 0)
            {
                filterExcludedStates = $"T(SPSCommonClassBase).State not in ({config.ExcludeComputersWhereStatusIn})";
            }

            // Same neutral default. Otherwise a computer passes when it has no environment or an
            // environment outside RestrictedEnvironments, so computers without an environment are
            // never removed by this term.
            var filterRestrictedEnvrionments = "1 = 1";
            if (config.RestrictedEnvironments.Length > 0)
            {
                filterRestrictedEnvrionments =
                    $"(T(SPSAssetClassBase).Environment is null or {AsqlHelper.BuildInCondition("T(SPSAssetClassBase).Environment not", config.RestrictedEnvironments)})";
            }

            Guid assignedUserId = Guid.Empty;
            Guid environmentId = Guid.Empty;

            // Display expression of the computer class; it becomes the ComputerName column of the
            // detail load below.
            string model = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassBase", Valnonex.Contracts.Platform.DataContracts.SPSClassMetaInfo.DisplayExpression);

            // The service's technical filters are merged with the global ones by its combine mode.
            // The Computers pair limits the preselection and the initial list, and the
            // AllComputers pair limits the show-all list.
            var targetFilters = GetServiceTargetFilters(serviceId);
            string combinedFilterForExcluded = CombineTargetFilters(
                config.TechnicalTargetFilterComputers,
                targetFilters.TargetComputerFilter,
                targetFilters.CombineMode);
            string combinedFilterForShowAll = CombineTargetFilters(
                config.TechnicalTargetFilterAllComputers,
                targetFilters.TargetAllComputerFilter,
                targetFilters.CombineMode);

            // The {service} and {recipient} tokens are replaced here, so the merged strings depend
            // only on this service and recipient.
            string invariantToRecipientFilterForExcluded = ReplaceTargetFilterPlaceHolders(combinedFilterForExcluded, serviceId, currentOrderRecipient);
            string invariantToRecipientFilterForShowAll = ReplaceTargetFilterPlaceHolders(combinedFilterForShowAll, serviceId, currentOrderRecipient);

            // Base conditions for preselection. baseFilterStr is captured before the instance
            // filter is added, so the two loads below can be compared.
            var baseFilters = new List<string>
                {
                    "UsedInTypeSPSComputerType IS NOT NULL",
                };

            if (userComputerId != Guid.Empty)
            {
                //explicitly provided computer overrules all other filtering
                baseFilters.Add($"ID = '{userComputerId}'");
            }

            baseFilters.Add(filterExcludedStates);
            baseFilters.Add(filterRestrictedEnvrionments);

            // With a recipient, only computers assigned to that user are candidates. Without one,
            // any computer passing the other terms is a candidate, and a single match becomes the
            // target.
            if (currentOrderRecipient != Guid.Empty)
            {
                baseFilters.Add($"T(SPSAssetClassBase).AssignedUser = '{currentOrderRecipient}'");
            }

            // A blank merged filter is skipped rather than adding an empty AND term.
            if (!string.IsNullOrWhiteSpace(invariantToRecipientFilterForExcluded))
            {
                baseFilters.Add(invariantToRecipientFilterForExcluded);
            }

            // Snapshot without the instance filter: it finds the recipient's computers regardless
            // of existing cart items or bookings.
            var baseFilterStr = string.Join(" AND ", baseFilters);

            // Adds the instance filter for the computer class, with joinForTargetID true so the
            // comparison goes through the targeting fragment ID. It drops computers that already
            // have a cart item or an active booking of this service for the recipient.
            baseFilters.Add(GetTargetInstanceFilter(currentOrderRecipient, serviceId, "SPSComputerType", true));

            var showAllFilterStr = string.Join(" AND ", baseFilters);

            string computerFrgFields = @"	ID,
	T(SPSTargetingClassTarget).ID As TargetID,
	T(SPSAssetClassBase).AssignedUser As AssignedUser, 
	T(SPSAssetClassBase).Environment as Environment,
	T(SPSCommonClassBase).State As State,
	" + model + " AS ComputerName";

            // Only IDs are needed here; the row count is compared with the detail load to detect
            // computers hidden by the instance filter.
            var rows = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase"), _id, baseFilterStr);

            // Detail load with the instance filter. TargetID is the targeting fragment ID, which
            // becomes ComputerTargetID.
            var computerRows = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase"), computerFrgFields, showAllFilterStr);

            // Exactly one candidate is required. With zero or several, computerId stays empty and
            // environment and assigned user stay Guid.Empty, which feeds the portfolio subquery
            // and the flags below.
            if (computerRows.Rows.Count == 1)
            {
                var row = computerRows.Rows[0];
                result.ComputerTargetID = ConvertHelper.ParseGuid(row["TargetID"], Guid.Empty);
                result.ComputerName = row["ComputerName"].ToString();
                computerId = ConvertHelper.ParseGuid(row[_id], Guid.Empty);
                environmentId = ConvertHelper.ParseGuid(row["Environment"], Guid.Empty);
                assignedUserId = ConvertHelper.ParseGuid(row["AssignedUser"], Guid.Empty);
            }
            else
            {
                computerId = Guid.Empty;
            }

            // True when the recipient has matching computers but the instance filter removes every
            // one of them. For example, 2 rows in the base load and 0 in the detail load gives
            // true, while 1 and 1 gives false.
            result.ServiceIsAlreadyShoppedOrInstalled = rows.Rows.Count > 0 && computerRows.Rows.Count == 0;

            // Loads the service's portfolio items with three derived flags per row: unrestricted,
            // has authorized environments, and whether the found computer lies in one of them.
            // With no computer found, the last subquery compares against Guid.Empty.
            FragmentRequestBase portfolioRequest = new FragmentRequestBase("SVCPortfolioClassServiceItem",
                ColumnSelectOption.Specified,
                "T(SPSPortfolioClassBase).ID as PortfolioID,\r\nT(SPSPortfolioClassBase).IsUnrestricted as IsUnrestricted,\r\nService as ServiceID,\r\nCASE WHEN EXISTS(SubQuery(\r\n\t\t[SchemaRelation-SPSPortfolioClassbase2SPSEnvironmentClassBase] as env,\r\n\t\tenv.ID,\r\n\t\tenv.AuthorizedEnvironments=base.T(SPSPortfolioClassBase).ID)"
                + $"\r\n\t) THEN 1 ELSE 0 END as HasEnvironmentRestriction,\r\nCASE WHEN EXISTS(SubQuery(\r\n\t\tSPSAssetClassBase as ass,\r\n\t\tass.id,\r\n\t\tass.T(SPSComputerClassBase).ID='{computerId}'"
                + "\r\n\t\t\tAND ass.Environment in SubQuery(\r\n\t\t\t\t\t[SchemaRelation-SPSPortfolioClassbase2SPSEnvironmentClassBase] as allowedEnv,\r\n\t\t\t\t\tallowedEnv.AssignedToPortfolios,\r\n\t\t\t\t\tallowedEnv.AuthorizedEnvironments=base.T(SPSPortfolioClassBase).ID)"
                + "\r\n\t\t\t\t)"
                + "\r\n\t) THEN 1 ELSE 0 END as ComputerIsInEnvironement");

            StringBuilder portfolioRequestWhereExpr = new StringBuilder();
            // With a top parent, portfolios of both the service and the top parent are loaded, so
            // a child can inherit availability from the parent's portfolios.
            if (topParentServiceId != Guid.Empty)
            {
                portfolioRequestWhereExpr.Append(AsqlHelper.BuildInCondition("Service.ID", new[] { serviceId, topParentServiceId }));
            }
            else
            {
                portfolioRequestWhereExpr.AppendFormat("Service.ID = '{0}'", serviceId);
            }

            // Unless audience settings are ignored, a portfolio must also satisfy the audience
            // clause for the recipient, so portfolios the recipient may not see do not count.
            if (!ignoreAudienceSettings)
            {
                portfolioRequestWhereExpr.AppendFormat("AND T(SPSPortfolioClassBase)[{0}]",
                    CatalogExpressions.GetPortfolioAudienceWhereClause(currentOrderRecipient, false));
            }

            portfolioRequest.Where = portfolioRequestWhereExpr.ToString();

            portfolioRequest.Load();

            // These flags are aggregated over the chosen portfolios below; with no portfolio row
            // they all stay false.
            bool isServiceRestricted = false;
            bool isServiceRestrictedToEnviroment = false;
            result.ComputerBelongsToEnvironment = false;

            List<Guid> computerPortfolioIds = new List<Guid>();
            // Maps each requested service ID to its distinct portfolio IDs. The service and, when
            // given, the top parent are pre-seeded so lookups find a list even with no rows. The
            // ContainsKey check covers a top parent equal to the service.
            Dictionary<Guid, List<Guid>> serviceAndPortfolioIds = new Dictionary<Guid, List<Guid>>();
            serviceAndPortfolioIds.Add(serviceId, new List<Guid>());
            if (topParentServiceId != Guid.Empty && !serviceAndPortfolioIds.ContainsKey(topParentServiceId))
            {
                serviceAndPortfolioIds.Add(topParentServiceId, new List<Guid>());
            }

            // A portfolio can appear in several rows, so each ID is added once per service. The
            // row's ServiceID is one of the pre-seeded keys because the where clause limits
            // Service.ID to them.
            foreach (DataRow portfolioRow in portfolioRequest.DataSet.Tables[portfolioRequest.SelectTableName].Rows)
            {
                Guid serviceIdForPortfolio = ConvertHelper.ParseGuid(portfolioRow["ServiceID"], Guid.Empty);
                Guid portfolioId = ConvertHelper.ParseGuid(portfolioRow["PortfolioID"], Guid.Empty);
                if (!serviceAndPortfolioIds[serviceIdForPortfolio].Contains(portfolioId))
                {
                    serviceAndPortfolioIds[serviceIdForPortfolio].Add(portfolioId);
                }
            }

            // The service's own portfolios take priority; the top parent's are used only when one
            // is given and the service itself has none. For example, a service in no portfolio
            // with a parent in P1 is decided by P1.
            var portfolioIds = (topParentServiceId != Guid.Empty && serviceAndPortfolioIds[serviceId].Count == 0)
                ? serviceAndPortfolioIds[topParentServiceId]
                : serviceAndPortfolioIds[serviceId];

            // Second pass over the same rows, now keeping only rows of the chosen portfolios. A
            // row of the other service that has the same portfolio ID is evaluated too.
            foreach (DataRow row in portfolioRequest.DataSet.Tables[portfolioRequest.SelectTableName].Rows)
            {
                var portfolioId = ConvertHelper.ParseGuid(row["PortfolioID"], Guid.Empty);

                if (portfolioIds.Contains(portfolioId))
                {
                    var isUnrestricted = ConvertHelper.ParseBool(row["IsUnrestricted"]);
                    var hasEnvironmentRestriction = ConvertHelper.ParseBool(row["HasEnvironmentRestriction"]);
                    // isServiceRestricted turns true as soon as one chosen portfolio is
                    // unrestricted or lists no authorized environments; FillTarget treats this
                    // flag alone as enough.
                    if (!isServiceRestricted && (isUnrestricted || !hasEnvironmentRestriction))
                    {
                        isServiceRestricted = true;
                    }

                    // Set when a chosen portfolio is restricted and lists authorized environments.
                    // It later limits the initial computer list to those environments.
                    if (!isServiceRestrictedToEnviroment && !isUnrestricted && hasEnvironmentRestriction)
                    {
                        isServiceRestrictedToEnviroment = true;
                    }

                    // Reads ComputerIsInEnvironement from portfolios that are unrestricted or
                    // environment-bound and keeps the first true, so one portfolio that authorizes
                    // the computer's environment suffices.
                    if (!result.ComputerBelongsToEnvironment && (isUnrestricted || hasEnvironmentRestriction))
                    {
                        result.ComputerBelongsToEnvironment =
                            ConvertHelper.ParseBool(row["ComputerIsInEnvironement"]);
                    }

                    // Collects the chosen portfolio IDs for the environment subquery of the
                    // initial computer filter.
                    if (!computerPortfolioIds.Contains(portfolioId))
                    {
                        computerPortfolioIds.Add(portfolioId);
                    }
                }
            }

            // Without a preselected computer there is nothing to fill, whatever the portfolios
            // say.
            if (result.ComputerTargetID != Guid.Empty)
            {
                // FillTarget holds in four cases: audience settings are ignored; a portfolio
                // grants access without an environment condition; the user orders for themselves
                // and the computer is in an allowed environment; or, for another recipient, the
                // computer is in an allowed environment and assigned to that recipient.
                result.FillTarget = ignoreAudienceSettings || isServiceRestricted ||
                    (result.ComputerBelongsToEnvironment && isSelfOrderForAssetManager) ||
                    (
                        !isSelfOrderForAssetManager &&
                        result.ComputerBelongsToEnvironment &&
                        assignedUserId == currentOrderRecipient
                    );
            }
            else
            {
                result.FillTarget = false;
            }

            // Read as int and compared with 0 below. A value of 0 adds the instance filter to the
            // initial list and triggers the final target check.
            int allowIdenticalInstances = (int)DataReader.ClassReader.GetValue(PortalConsts.ServiceClassBaseID, serviceId, "AllowIdenticalInstances");
            // Uses the environment of the single found computer; when none was found this is
            // Guid.Empty.
            result.ComputerBelongsToRestrictedEnvironement = new List<Guid>(config.RestrictedEnvironments).Contains(environmentId);
            // Each chosen portfolio row sets one of the two flags (unrestricted or no environments
            // sets the first, restricted with environments the second), so this is true only when
            // no chosen portfolio row was found.
            result.AllPortfoliosHaveEnvironmentRestrictions = !isServiceRestricted &&
                                                              !isServiceRestrictedToEnviroment;

            // Browsing all computers is offered for self orders when configuration allows it and
            // the found computer is not assigned to the current user. This includes the case where
            // no computer was found, because assignedUserId is then Guid.Empty.
            result.BrowseAllComputers = isSelfOrderForAssetManager && assignedUserId != currentUser && config.AllowAllTargetSelection;

            // Shared terms for the initial and show-all lists. The ManagementType term selects
            // management type 20300 for the two user-with-computer target types and excludes it
            // for all others.
            var initialComputerFilters = new List<string>
                {
                    "UsedInTypeSPSComputerType IS NOT NULL",
                    filterExcludedStates,
                    filterRestrictedEnvrionments,
                    (targetType == ServiceTargetType.UserWithComputer || targetType == ServiceTargetType.UserWithDomainAccountAndComputer ? "T(SPSAssetClassBase).ManagementType = 20300" : "T(SPSAssetClassBase).ManagementType <> 20300")
                };

            // Narrowing by portfolio applies only when audience settings count and no portfolio
            // grants access without conditions.
            if (!ignoreAudienceSettings)
            {
                if (!isServiceRestricted)
                {
                    // Environment-bound portfolios limit the list to computers whose environment
                    // is authorized by one of the collected portfolios.
                    if (isServiceRestrictedToEnviroment)
                    {
                        initialComputerFilters.Add(
                            @"T(SPSAssetClassBase).Environment in SubQuery(
	[SchemaRelation-SPSPortfolioClassbase2SPSEnvironmentClassBase] as allowedEnv,
	allowedEnv.AssignedToPortfolios,
	" + AsqlHelper.BuildInCondition("allowedEnv.AuthorizedEnvironments", computerPortfolioIds) + @")");
                    }
                    else
                    {
                        // With no qualifying portfolio and the OnlyAssignedUserPortfolios setting,
                        // the always-false "1 = 2" empties the list.
                        if (GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowPortfolioSelection == PortfolioSelectionType.OnlyAssignedUserPortfolios)
                        {
                            initialComputerFilters.Add("1 = 2");
                        }
                    }
                }
            }

            // When identical instances are not allowed, targets that already have a cart item or
            // active booking of the service are hidden; here base.ID is compared directly, with
            // joinForTargetID false.
            if (allowIdenticalInstances == 0)
            {
                initialComputerFilters.Add(
                    GetTargetInstanceFilter(currentOrderRecipient, serviceId, "SPSComputerType", false));
            }
            var initialComputerFilterStr = string.Join(" AND ", initialComputerFilters);
            // The initial list adds assignment to the recipient and the merged computer filter.
            // The show-all list drops the assignment term and uses the show-all technical filter
            // instead.
            string initialUserFilter = $"(T(SPSAssetClassBase).AssignedUser = '{currentOrderRecipient}')";

            var initalWhereList = new List<string>
                {
                    initialComputerFilterStr,
                    initialUserFilter
                };

            if (!string.IsNullOrWhiteSpace(invariantToRecipientFilterForExcluded))
            {
                initalWhereList.Add(invariantToRecipientFilterForExcluded);
            }

            // Blank technical filters are left out, so the clause always holds at least the
            // computer terms and the assignment term.
            result.InitialWhereClause = string.Join(" AND ", initalWhereList);

            var showAllWhereList = new List<string>
                {
                    initialComputerFilterStr,
                };

            if (!string.IsNullOrWhiteSpace(invariantToRecipientFilterForShowAll))
            {
                showAllWhereList.Add(invariantToRecipientFilterForShowAll);
            }

            result.ShowAllWhereClause = string.Join(" AND ", showAllWhereList);

            // Runs only when FillTarget is already true. It queries the targeting class with the
            // same instance filter plus the preselected target ID, and an empty result turns
            // FillTarget off.
            if (result.FillTarget && allowIdenticalInstances == 0)
            {
                //if the target is not in this filter (existing INSTALLED booking prohibit to order another instance)
                result.FillTarget = FragmentRequestBase.SimpleLoad(
                    TargetClassID,
                    _id,
                    string.Format("({0} AND ID = '{1}')",
                    GetTargetInstanceFilter(currentOrderRecipient, serviceId, "SPSComputerType", false), result.ComputerTargetID)).Rows.Count > 0;
            }

            return result;
        }

        /// <summary>
        /// Replaces the literal tokens {service} and {recipient} with the GUIDs in default
        /// hyphenated form; null or blank filters are returned unchanged. For example, "Owner =
        /// '{recipient}'" becomes "Owner = '&lt;recipient GUID&gt;'".
        /// </summary>
        private static string ReplaceTargetFilterPlaceHolders(string filter, Guid serviceId, Guid recipientId)
        {
            var result = filter;
            if (!string.IsNullOrWhiteSpace(result))
            {
                result = result.Replace("{service}", serviceId.ToString());
                result = result.Replace("{recipient}", recipientId.ToString());
            }

            return result;
        }

        /// <summary>
        /// Builds the account picker clauses and picks a default account. It writes back into info:
        /// an empty CurrentUser becomes the interactive user, and an empty OrderRecipient becomes
        /// CurrentUser, so the caller sees both afterwards. The initial clause limits accounts to
        /// those owned by or bound to the recipient and adds the merged account filter; show-all
        /// keeps only the base terms.
        /// </summary>
        public static AccountTargetInfo GetAccountTargetInfo(RequestTargetInfo info)
        {

            AccountTargetInfo result = new AccountTargetInfo();

            var baseFilters = new List<string>();

            if (info.CurrentUser == Guid.Empty)
            {
                info.CurrentUser = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }

            if (info.OrderRecipient == Guid.Empty)
            {
                info.OrderRecipient = info.CurrentUser;
            }
            // From here on every filter refers to the recipient, not the ordering user.
            Guid currentUser = info.OrderRecipient;

            var config = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;
            baseFilters.Add("(UsedInTypeSPSAccountTypeAD IS NOT NULL)");

            // Domain-account target types accept only accounts whose domain has DirectoryType 1,
            // and every other type gets the opposite condition, so the two sets never overlap.
            switch (info.TargetType)
            {
                case ServiceTargetType.UserWithDomainAccount:
                case ServiceTargetType.UserWithDomainAccountAndComputer:
                    baseFilters.Add("(T(SPSAccountClassAD).Domain.DirectoryType = 1)");
                    break;
                default:
                    baseFilters.Add("(T(SPSAccountClassAD).Domain.DirectoryType <> 1)");
                    break;
            }

            if (config.ExcludeAccountsWhereStatusIn.Length > 0)
            {
                baseFilters.Add($"(T(SPSCommonClassBase).State not in ({config.ExcludeAccountsWhereStatusIn}))");
            }

            // Instance filter for the account type: it hides accounts that already have a cart
            // item or active booking of this service for the recipient, and it is part of both
            // clauses.
            baseFilters.Add(GetTargetInstanceFilter(currentUser, info.ServiceId, "SPSAccountTypeAD", false));
            var baseFilterStr = string.Join(" AND ", baseFilters);

            //Create Initial Filter
            var initialWhereList = new List<string>
                {
                    baseFilterStr,
                    AsqlHelper.BuildInCondition(
                    _id,
                    GetAccountTargetIDsForRecipient(currentUser))
                };

            // Unlike the computer path, the merged account filter goes into the initial clause
            // only, with its tokens replaced using the recipient.
            var targetFilters = GetServiceTargetFilters(info.ServiceId);
            var combinedFilterForInitial = CombineTargetFilters(
                config.TechnicalTargetFilterAccounts,
                targetFilters.TargetAccountFilter,
                targetFilters.CombineMode);

            if (!string.IsNullOrWhiteSpace(combinedFilterForInitial))
            {
                initialWhereList.Add(ReplaceTargetFilterPlaceHolders(combinedFilterForInitial, info.ServiceId, currentUser));
            }

            result.InitialWhereClause = string.Join(" AND ", initialWhereList);

            //Create ShowAll Filter
            var showAllWhereList = new List<string>
                {
                    baseFilterStr
                };

            // Show-all lists every account that matches type, state and instance filter, whoever
            // owns it.
            result.ShowAllWhereClause = string.Join(" AND ", showAllWhereList);

            // PrimaryAccount is the account's bound user and decides ownership below; AccountName
            // uses the display expression of the AD account class.
            var accountFrgFields = "ID, T(SPSAccountClassBase).ID AS BaseFragmentId, T(SPSAccountClassBase).BindedUser.ID as PrimaryAccount, T(SPSAccountClassAD)[" + SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAccountClassAD", Valnonex.Contracts.Platform.DataContracts.SPSClassMetaInfo.DisplayExpression) + "] As AccountName";

            //Calculate to find Default account
            var accountRows = FragmentRequestBase.SimpleLoad(TargetClassID, accountFrgFields, result.InitialWhereClause);
            // The first row becomes the default, and a later row whose bound user is the recipient
            // replaces it and ends the loop. For example, with rows A (other user), B (recipient),
            // C, A is taken first, then B, and C is never read.
            foreach (DataRow row in accountRows.Rows)
            {
                bool isAccountOwner = ConvertHelper.ParseGuid(row["PrimaryAccount"], Guid.Empty) == currentUser;
                if ((result.DefaultAccount == Guid.Empty) | isAccountOwner)
                {
                    result.DefaultAccount = ConvertHelper.ParseGuid(row[_id], Guid.Empty);
                    result.DefaultAccountBaseFragmentId = ConvertHelper.ParseGuid(row["BaseFragmentId"], Guid.Empty);
                    result.DefaultAccountName = row["AccountName"].ToString();
                }

                //if owner (prefered), then exit
                if (isAccountOwner)
                {
                    break;
                }
            }
            // FillTarget is true whenever at least one account passed the initial clause.
            result.FillTarget = result.DefaultAccount != Guid.Empty;
            return result;
        }

        /// <summary>
        /// Mobile counterpart. The instance filter uses the computer type name. The initial clause
        /// adds assignment to the recipient, the global mobile filter and the service's
        /// TargetAsqlFilter, and a default device is set only when exactly one device matches.
        /// Empty user and recipient fall back as in the account path, but only in local variables.
        /// </summary>
        internal static MobileTargetInfo GetMobileTargetInfo(Guid serviceId, Guid currentUserId, Guid orderRecipientUserId)
        {
            var result = new MobileTargetInfo();

            var baseFilters = new List<string>();

            if (currentUserId == Guid.Empty)
            {
                currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }

            if (orderRecipientUserId == Guid.Empty)
            {
                orderRecipientUserId = currentUserId;
            }

            var config = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;
            baseFilters.Add(GetTargetInstanceFilter(orderRecipientUserId, serviceId, "SPSComputerType", false));

            var baseFilterStr = string.Join(" AND ", baseFilters);

            //Create Initial Filter
            var initialWhereList = new List<string>
                {
                    baseFilterStr,
                    $"(T(SPSAssetClassBase).AssignedUser = '{orderRecipientUserId}')"
                };

            if (!string.IsNullOrWhiteSpace(config.TechnicalTargetFilterMobileDevices))
            {
                initialWhereList.Add(ReplaceTargetFilterPlaceHolders(config.TechnicalTargetFilterMobileDevices, serviceId, orderRecipientUserId));
            }

            // Reads the service's own TargetAsqlFilter from the article class; it is appended
            // verbatim, without token replacement.
            var serviceTypeFilter =
                FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
                    "TargetAsqlFilter as TargetAsqlFilter",
                    $"ID = '{serviceId}'");

            // The null-conditional keeps the test false for a null table; a missing service or a
            // blank filter adds nothing.
            if (serviceTypeFilter?.Rows.Count > 0)
            {
                string targetAsqlFilter = serviceTypeFilter.Rows[0]["TargetAsqlFilter"].ToString();
                if (!String.IsNullOrEmpty(targetAsqlFilter))
                {
                    initialWhereList.Add(targetAsqlFilter);
                }
            }

            result.InitialWhereClause = string.Join(" AND ", initialWhereList);

            //Create ShowAll Filter
            var showAllWhereList = new List<string>(1)
                {
                    baseFilterStr
                };

            // Show-all keeps only the instance filter, so it is not limited to the recipient's
            // devices.
            result.ShowAllWhereClause = string.Join(" AND ", showAllWhereList);

            // TargetID is the targeting row ID used as DefaultTarget, MobileID is the mobile asset
            // fragment ID, and MobileName comes from the mobile class display expression.
            var mobileDeviceFrgFields = "ID as TargetID, T(SPSAssetClassMobile).ID AS MobileID,\r\n" +
                                        "T(SPSAssetClassMobile)[" +
                                        SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassMobile", Valnonex.Contracts.Platform.DataContracts.SPSClassMetaInfo.DisplayExpression) +
                                        "] As MobileName";

            //Calculate to get Mobile Device
            var mobileDevices = FragmentRequestBase.SimpleLoad(TargetClassID,
                mobileDeviceFrgFields,
                result.InitialWhereClause);

            // Defaults are reset explicitly; with zero or several devices they stay empty, so no
            // device is preselected.
            result.DefaultMobileName = string.Empty;
            result.DefaultMobile = Guid.Empty;
            result.DefaultTarget = Guid.Empty;

            if (mobileDevices.Rows.Count == 1)
            {
                result.DefaultMobileName = mobileDevices.Rows[0]["MobileName"].ToString();
                result.DefaultMobile = ConvertHelper.ParseGuid(mobileDevices.Rows[0]["MobileID"], Guid.Empty);
                result.DefaultTarget = ConvertHelper.ParseGuid(mobileDevices.Rows[0]["TargetID"], Guid.Empty);
            }

            return result;
        }

        /// <summary>
        /// Returns the targeting IDs of all accounts whose Owner or BindedUser is the recipient;
        /// the result feeds the ID IN condition of the account initial clause.
        /// </summary>
        private static Guid[] GetAccountTargetIDsForRecipient(Guid recipientID)
        {
            DataTable ids = FragmentRequestBase.SimpleLoad(
                TargetClassID,
                _id,
                $"T(SPSAccountClassBase)['{recipientID:D}' IN (Owner.ID, BindedUser.ID)]");
            return ids.AsEnumerable().Select(row => row.Field<Guid>(_id)).ToArray();
        }

        /// <summary>
        /// Loads the four technical filter settings of one service; returns null when the ID
        /// matches no row.
        /// </summary>
        private static ServiceTargetFilters GetServiceTargetFilters(Guid serviceID)
        {
            DataTable filters =
                FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
                    "TechnicalTargetFilterAccounts, TechnicalTargetFilterAllComputers, TechnicalTargetFilterCombineMode, TechnicalTargetFilterComputers",
                    $"ID = '{serviceID:D}'");
            if (filters.Rows.Count > 0)
            {
                DataRow row = filters.Rows[0];
                // CombineMode is read as an int and cast, so a stored value outside the enum
                // reaches the default branch of CombineTargetFilters.
                var result = new ServiceTargetFilters
                {
                    CombineMode = (TargetFilterCombineMode) row.Field<int>("TechnicalTargetFilterCombineMode"),
                    TargetAccountFilter = row.Field<string>("TechnicalTargetFilterAccounts"),
                    TargetComputerFilter = row.Field<string>("TechnicalTargetFilterComputers"),
                    TargetAllComputerFilter = row.Field<string>("TechnicalTargetFilterAllComputers")
                };
                return result;
            }

            return null;
        }

        /// <summary>
        /// ReplaceGlobalFilter returns the service filter alone, even when it is blank, which then
        /// means no technical filter at all. The AND and OR modes delegate to
        /// CombineWhereExpressions, where a blank side drops out. Any other mode throws
        /// NotSupportedException.
        /// </summary>
        private static string CombineTargetFilters(string globalFilter, string serviceFilter,
            TargetFilterCombineMode mode)
        {
            switch (mode)
            {
                case TargetFilterCombineMode.ReplaceGlobalFilter:
                    return serviceFilter;
                case TargetFilterCombineMode.CombineFiltersWithAnd:
                    return CombineWhereExpressions(globalFilter, serviceFilter, "AND");
                case TargetFilterCombineMode.CombineFiltersWithOr:
                    return CombineWhereExpressions(globalFilter, serviceFilter, "OR");
                default:
                    throw new NotSupportedException($"Combining mode {mode} is not supported");
            }
        }

        /// <summary>
        /// Builds the condition that hides candidates already holding this service for the
        /// recipient. A candidate is hidden by a cart item of the service targeting it, or by a
        /// user-request booking that is not uninstalled and whose provisioning is not started or
        /// started. Both subqueries match only services that disallow identical instances. Pass
        /// joinForTargetID true when the base is the computer class, so the targeting fragment ID
        /// is compared, and false when the base is already the targeting class.
        /// </summary>
        private static string GetTargetInstanceFilter(Guid recipientUser, Guid serviceId, string targetTypeName, bool joinForTargetID)
        {
            // The template holds no literal braces besides the placeholders; string.Format would
            // reject an undoubled one.
            var template =
                @"(UsedInType{2} IS NOT NULL
	AND NOT EXISTS(SUBQUERY(
						SVCShoppingCartClassTarget As Target,
						Target.ID,
						Target.CartItem.Service[ID = '{0}' AND AllowIdenticalInstances = 0]
							AND Target.Target = base{6}.ID
							AND Target.CartItem.T(SVCShoppingCartClassBase).Recipients.ID = '{1}'
					))
	AND NOT EXISTS(SUBQUERY(
						SVCServiceBookingClassBase As Booking,
						Booking.Target,
						Booking.Service = '{0}'
						AND Booking.Service.AllowIdenticalInstances = 0
						AND Booking.Target = base{6}.ID
						AND Booking.Consumer = '{1}'
						AND Booking.OrderType = {5}
						AND Booking.Uninstalled = 0
						AND Booking.ProvisioningStatus IN ({3}, {4})
					))
)";

            // {0} = serviceId
            // {1} = orderRecipientUserId,
            // {2} = targetType
            // {3} = Provisioning.NotStarted
            // {4} = Provisioning.Started
            // {5} = ServiceBookingType.UserRequest
            // {6} = ".T(SPSTargetingClassTarget)" or string.Empty (both keys are possible!)

            return string.Format(
                    template,
                    serviceId,
                    recipientUser,
                    targetTypeName,
                    (int)ProvisioningStatus.NotStarted,
                    (int)ProvisioningStatus.Started,
                    (int)ServiceBookingType.UserRequest,
                    joinForTargetID ? ".T(SPSTargetingClassTarget)" : string.Empty);
        }

        /// <summary>
        /// Starts the recursive resolution: each ID begins with an empty info, and the empty
        /// collectedServices list marks the top level. Duplicate IDs are merged later, keeping the
        /// first entry.
        /// </summary>
        public static KeyValuePair<Guid, ServiceRequiredServicesInfo>[] GetRequiredServices(Guid[] serviceIDs, Guid[] orderRecipients, string additionalWhereClause, bool loadPrices = true, bool loadAll = true, bool includeAlreadyOrderedRequired = false)
        {
            KeyValuePair<Guid, ServiceRequiredServicesInfo>[] services = new KeyValuePair<Guid, ServiceRequiredServicesInfo>[serviceIDs.Length];
            for (int i = 0; i < serviceIDs.Length; i++)
            {
                services[i] = new KeyValuePair<Guid, ServiceRequiredServicesInfo>(serviceIDs[i], new ServiceRequiredServicesInfo());
            }

            return ServiceHelper.CollectRequiredServices(services, orderRecipients, additionalWhereClause, new List<Guid>(),
                loadPrices: loadPrices, loadAll: loadAll, includeAlreadyOrderedRequired: includeAlreadyOrderedRequired);
        }
        
        /// <summary>
        /// Returns, per given service that has any, the IDs of its direct required services. Loop
        /// references are kept, no extra clause is applied, and services without requirements do
        /// not appear.
        /// </summary>
        public static KeyValuePair<Guid, Guid[]>[] GetDirectRequiredServices(Guid[] serviceIDs, Guid orderRecipient)
        {
            DataTable requiredServicesTable = GetRequiredServicesForService(serviceIDs, new Guid[] { orderRecipient }, "", false);

            // Groups relation rows by parent; the first row of a parent creates its list.
            var reqestServices = new Dictionary<Guid, List<Guid>>();
            foreach (DataRow row in requiredServicesTable.Rows)
            {
                Guid parentID = ConvertHelper.ParseGuid(row["ParentServiceID"]);
                List<Guid> requiredServices;
                if (!reqestServices.TryGetValue(parentID, out requiredServices))
                {
                    requiredServices = new List<Guid>();
                    reqestServices.Add(parentID, requiredServices);
                }

                requiredServices.Add(ConvertHelper.ParseGuid(row["ServiceID"]));
            }

            KeyValuePair<Guid, Guid[]>[] result = new KeyValuePair<Guid, Guid[]>[reqestServices.Count];
            int i = 0;
            foreach (KeyValuePair<Guid, List<Guid>> kvp in reqestServices)
            {
                result[i] = new KeyValuePair<Guid, Guid[]>(kvp.Key, kvp.Value.ToArray());
                i++;
            }

            return result;
        }

        /// <summary>
        /// Copies dictionary entries into an array in enumeration order; the recursion feeds this
        /// array back in as its next input.
        /// </summary>
        private static KeyValuePair<Guid, ServiceRequiredServicesInfo>[] ConvertToArray(
            Dictionary<Guid, ServiceRequiredServicesInfo> value)
        {
            KeyValuePair<Guid, ServiceRequiredServicesInfo>[] result =
                new KeyValuePair<Guid, ServiceRequiredServicesInfo>[value.Count];
            int i = 0;
            foreach (KeyValuePair<Guid, ServiceRequiredServicesInfo> pair in value)
            {
                result[i] = pair;
                i++;
            }

            return result;
        }

        /// <summary>
        /// Resolves required services level by level and flattens them onto the top-level services.
        /// Each pass queries the top services plus known children that themselves have
        /// requirements. It attaches each returned service to every top service that lists its
        /// parent, then recurses with the queried IDs. Example: A requires B, B requires C. Pass 1
        /// queries [A], giving A [B]. Pass 2 queries [A,B]; A→B is skipped as a loop reference and
        /// B→C adds C, so A has [B,C]. Pass 3 finds nothing new and stops.
        /// </summary>
        private static KeyValuePair<Guid, ServiceRequiredServicesInfo>[] CollectRequiredServices(KeyValuePair<Guid, ServiceRequiredServicesInfo>[] services, Guid[] orderRecipients, string additionalWhereClause, List<Guid> collectedServices, bool loadPrices = true, bool loadAll = true, bool includeAlreadyOrderedRequired = false)
        {
            Dictionary<Guid, ServiceRequiredServicesInfo> requestServices = new Dictionary<Guid, ServiceRequiredServicesInfo>();
            // hasNewChilds turns true when a known child with requirements was not queried in the
            // previous pass, or, on the top level, when a service has no required list yet.
            bool hasNewChilds = false;
            // A null list is treated like the top level.
            if (collectedServices == null) collectedServices = new List<Guid>();

            List<Guid> requiredServicesIDs = new List<Guid>();
            foreach (KeyValuePair<Guid, ServiceRequiredServicesInfo> pair in services)
            {
                // Only top-level keys enter requestServices; children never become keys and are
                // only appended to the RequiredServices lists.
                if (!requestServices.ContainsKey(pair.Key))
                {
                    // Add this service to the list of allready added
                    requestServices.Add(pair.Key, pair.Value);
                    // and the request will be directed for it's direct childs
                    requiredServicesIDs.Add(pair.Key);
                    // When the service has required services
                    if (pair.Value.RequiredServices != null && pair.Value.RequiredServices.Any())
                    {
                        // we append the IDs for them
                        foreach (ServiceInfo requiredServiceInfo in pair.Value.RequiredServices)
                        {
                            // Children without requirements of their own are not queried again,
                            // which is what lets the recursion stop.
                            if (!requiredServicesIDs.Contains(requiredServiceInfo.ID) && requiredServiceInfo.HasRequiredServices)
                            {
                                requiredServicesIDs.Add(requiredServiceInfo.ID);
                                if (!hasNewChilds && !collectedServices.Contains(requiredServiceInfo.ID))
                                {
                                    hasNewChilds = true;
                                }
                            }
                        }
                    }
                    else if (collectedServices.Count == 0) // when the services has no childs and we on the topMostLevel (0)
                    {
                        hasNewChilds = true; // there are new childs and we need to do the next walk
                    }
                }
            }
            // Without new children the pass ends and returns the current state unchanged.
            if (requiredServicesIDs.Count > 0 && hasNewChilds)
            {
                // Get the required services of the new services
                DataTable requiredServicesTable = GetRequiredServicesForService(requiredServicesIDs, orderRecipients, additionalWhereClause, true, includeAlreadyOrderedRequired);
                // With skipLoopReferences true, relation rows whose required service is itself
                // among the queried IDs are excluded, so known levels are not returned again.
                if (requiredServicesTable != null && requiredServicesTable.Rows != null && requiredServicesTable.Rows.Count > 0)
                {
                    foreach (DataRow row in requiredServicesTable.Rows)
                    {
                        // Parse the direct parent which requiere the new service
                        Guid parentServiceId = ConvertHelper.ParseGuid(row["ParentServiceID"]);
                        // Create new info for it
                        ServiceInfo service = new ServiceInfo();
                        // The child is filled from the unprefixed columns; with loadPrices false
                        // all payment fields keep their defaults.
                        FillServiceInfoFromDataRow(service, row, string.Empty, loadPrices);

                        // if there is installservice for the service fill it's details
                        if (row["AdditionalInstallationService"] is Guid)
                        {
                            // The installation service's columns carry the InstallationService
                            // alias prefix from the second column list. A DBNull value fails the
                            // is Guid test and leaves the detail null.
                            service.InstallationService = new ServiceInfoDetail();
                            FillServiceInfoFromDataRow(service.InstallationService, row, "InstallationService", loadPrices);
                        }

                        // Iff there is uninstall service for the service fill it's details
                        if (row["AdditionalUnInstallationService"] is Guid)
                        {
                            service.UnInstallationService = new ServiceInfoDetail();
                            FillServiceInfoFromDataRow(service.UnInstallationService, row, "UninstallationService", loadPrices);
                        }

                        // The top services that receive the child: the parent itself when it is a
                        // key, otherwise every top service whose RequiredServices already lists
                        // the parent, which is the grandchild path.
                        List<Guid> topMostServicesForTheCurrentParent = null;
                        // if the direct parent is one of the services being resolved
                        if (requestServices.ContainsKey(parentServiceId))
                        {
                            // it can be only one the first time
                            topMostServicesForTheCurrentParent = new List<Guid>(1);
                            topMostServicesForTheCurrentParent.Add(parentServiceId);
                        }
                        else // find all the services that are requiring the current service
                        {
                            // Searches the input array for top services listing the parent; an
                            // empty result leaves the row unattached.
                            topMostServicesForTheCurrentParent = GetTopServiceByRequiredService(services,parentServiceId);
                        }

                        // for the services that require it
                        foreach (Guid topServiceID in topMostServicesForTheCurrentParent)
                        {
                            // there is no need to set the Service Name for the top most level services since they are names or SSPName from the service
                            if (String.IsNullOrEmpty(requestServices[topServiceID].ServiceName))
                            {
                                // An empty top-level name is filled from the row's parent name; on
                                // the first pass the parent is the top service itself.
                                requestServices[topServiceID].ServiceName =
                                    ConvertHelper.ParseString(row["ParentServiceName"], string.Empty);
                            }
                            // add this service to the childs of the direct parent
                            // and all the parents in the hierarchy
                            List<ServiceInfo> newRequiredServices = new List<ServiceInfo>();
                            // The list is rebuilt as a new array each time, and a service already
                            // present by ID is not added twice, so several parents requiring the
                            // same service yield one entry.
                            if (requestServices[topServiceID].RequiredServices != null)
                            {
                                newRequiredServices.AddRange(requestServices[topServiceID].RequiredServices);
                            }

                            if (!newRequiredServices.Select(r => r.ID).Contains(service.ID))
                            {
                                newRequiredServices.Add(service);
                            }

                            requestServices[topServiceID].RequiredServices = newRequiredServices.ToArray();
                        }
                    }

                    // The recursion passes this pass's queried IDs as collectedServices, so the
                    // next pass continues only if it meets a child with requirements outside them;
                    // with loadAll false only one level is resolved.
                    if (loadAll)
                    {
                        return CollectRequiredServices(ConvertToArray(requestServices), orderRecipients,
                            additionalWhereClause, requiredServicesIDs, loadPrices, true);
                    }
                }
            }

            // Reached when nothing new was found, when the query returned no rows, or when loadAll
            // is false.
            return ConvertToArray(requestServices);
        }
        /// <summary>
        /// Returns the keys of all services whose RequiredServices contain the given ID; entries
        /// with a null list are skipped, and a key is added once per matching entry.
        /// </summary>
        private static List<Guid> GetTopServiceByRequiredService(KeyValuePair<Guid, ServiceRequiredServicesInfo>[] services,
                                                  Guid requiredServiceID)
        {
            List<Guid> serviceIDs = new List<Guid>();
            foreach (KeyValuePair<Guid, ServiceRequiredServicesInfo> kvp in services)
            {
                if (kvp.Value.RequiredServices == null)
                {
                    continue;
                }
                foreach (ServiceInfo requiredServiceInfo in kvp.Value.RequiredServices)
                {
                    if (requiredServiceInfo.ID.Equals(requiredServiceID))
                    {
                        serviceIDs.Add(kvp.Key);
                    }
                }
            }

            return serviceIDs;
        }

        /// <summary>
        /// Loads relation rows whose parent (RequiredServices) is among serviceIds and whose
        /// required side is a service. It selects the required service's columns unprefixed, its
        /// installation service's columns under the InstallationService alias, and the parent's ID
        /// and name. With includeAlreadyOrderedRequired set, loop skipping, the booking term and
        /// additionalWhereClause are all left out.
        /// </summary>
        private static DataTable GetRequiredServicesForService(IEnumerable<Guid> serviceIds, Guid[] orderRecipients, string additionalWhereClause, bool skipLoopReferences, bool includeAlreadyOrderedRequired = false)
        {
            StringBuilder where = new StringBuilder();
            // The same IN condition is appended after RequiredServices and after
            // RelatedRequiredServices NOT, so it is built once with an empty column name.
            string serviceIdsCondition = AsqlHelper.BuildInCondition(String.Empty, serviceIds);
            where.AppendFormat("RelatedRequiredServices.UsedInTypeSPSArticleTypeService IS NOT NULL AND RequiredServices {0}", serviceIdsCondition);
            // except from the remove recursion set the service to service mapping must to be unique
            // however in this case we have additional conditions, checked before that result to be unique
            if (!includeAlreadyOrderedRequired)
            {
                // Loop skipping drops relations whose required service is itself among the queried
                // IDs.
                if (skipLoopReferences)
                {
                    where.AppendFormat(" AND RelatedRequiredServices NOT {0}", serviceIdsCondition);
                }
                where.AppendFormat(
            $@"AND (
	RequiredServices[TargetType > 0 AND ConsiderTarget = 1 AND (AllowIdenticalInstances = 0 OR CreateMultipleBookings = 1)]
	OR NOT EXISTS(SUBQUERY(SVCServiceBookingClassBase AS B,
	B.ID,
	{AsqlHelper.BuildInCondition("B.Consumer", orderRecipients)} AND B.ApprovalStatus = {(int)ApprovalStatus.Approved}
		AND B.ProvisioningStatus IN ({(int)ProvisioningStatus.NotStarted}, {(int)ProvisioningStatus.Started})
		AND B.Service = base.RelatedRequiredServices
		AND B.Uninstalled = 0 AND B.OrderType={(int)ServiceBookingType.UserRequest})
)");

                // The caller's extra clause is ANDed inside the group opened by the booking term,
                // so it applies together with that term.
                if (!String.IsNullOrEmpty(additionalWhereClause))
                {
                    where.Append(" AND ");
                    where.Append(additionalWhereClause);
                }

                where.Append(")");
            }

            // The booking term keeps a required service when the parent has a target type above 0,
            // ConsiderTarget 1, and either disallows identical instances or creates multiple
            // bookings. Otherwise it keeps the service only if no recipient has an approved, not
            // uninstalled user-request booking of it in provisioning state not started or started.
            // The appended closing parenthesis ends that group.
            String whereExpression = where.ToString();

            // Both column lists come from ServiceInfoColumnsWithPrefix, so their
            // HasRequiredServices subqueries start at base.RelatedRequiredServices;
            // FillServiceInfoFromDataRow separates the two sets by the empty and
            // InstallationService alias prefixes.
            var requiredServicesTable = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0"),
                String.Format(ServiceInfoColumnsWithPrefix, "RelatedRequiredServices.", String.Empty) + "," +
                String.Format(ServiceInfoColumnsWithPrefix, "RelatedRequiredServices.AdditionalInstallationService.", "InstallationService") + ", " +
                "RequiredServices As ParentServiceID, RequiredServices.Name as ParentServiceName",
                whereExpression);

            return requiredServicesTable;
        }

        /// <summary>
        /// Loads services matching whereExpr with the full column list and converts each row with
        /// prices included, in the order of the returned rows.
        /// </summary>
        internal static ServiceInfo[] GetServiceInfos(string whereExpr)
        {
            var serviceData = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, string.Format(ServiceInfoColumnsWithPrefix, string.Empty, string.Empty), whereExpr);
            List<ServiceInfo> result = new List<ServiceInfo>();
            foreach (DataRow row in serviceData.Rows)
            {
                var info = new ServiceInfo();
                FillServiceInfoFromDataRow(info, row);
                result.Add(info);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Copies each column present under prefix into info. Fields whose column is missing keep
        /// their current value, and null or unparsable values get the ConvertHelper defaults given
        /// here. It also derives TypeID, type and form names, CombinedServiceType,
        /// CustomFormIsAllowed and PricesHidden. Prices are read only when fillPrices is true.
        /// Columns are matched by alias, such as ServiceID or ChargeType, so renaming an alias in
        /// the column lists leaves the field unfilled without error.
        /// </summary>
        internal static void FillServiceInfoFromDataRow(ServiceInfo info, DataRow row, string prefix = "",
            bool fillPrices = true)
        {
            IfColumnExists(row, prefix, "ServiceID", val => info.ID = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "ServiceObjectID", val => info.ObjectID = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "ServiceNumber", val => info.ServiceID = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "PortalImagePath", val => info.ImagePath = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "PortalIconPath", val => info.IconPath = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "ServiceName", val => info.ServiceName = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "ServicePortalName", val => info.ServicePortalName = ConvertHelper.ParseString(val, string.Empty));
            // A missing or unparsable target type falls back to NoTargetSelection.
            IfColumnExists(row, prefix, "TargetType", val => info.TargetType = (ServiceTargetType)ConvertHelper.ParseInt(val, (int)ServiceTargetType.NoTargetSelection));
            IfColumnExists(row, prefix, "TargetTypeDisplayString", val => info.TargetTypeName = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "AllowIdenticalInstances", val => info.AllowIdenticalInstances = ConvertHelper.ParseBool(val, false));
            // CreateMultipleBookings defaults to true when unparsable; the other flags here
            // default to false.
            IfColumnExists(row, prefix, "CreateMultipleBookings", val => info.CreateMultipleBookings = ConvertHelper.ParseBool(val, true));
            IfColumnExists(row, prefix, "CustomFormTypeId", val => info.CustomFormTypeID = ConvertHelper.ParseGuid(val, Guid.Empty));
            if (fillPrices)
            {
                IfColumnExists(row, prefix, "PaymentAmount", val => info.Price = ConvertHelper.ParseDecimal(val, 0));
                IfColumnExists(row, prefix, "PaymentAmountCC", val => info.PriceCC = ConvertHelper.ParseString(val, string.Empty));
                IfColumnExists(row, prefix, "PaymentCycle", val => info.PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(val, (int)PaymentCycle.OneTimePayment));
                IfColumnExists(row, prefix, "PaymentMethod", val => info.PaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(val, (int)PaymentMethod.NoPayment));
                IfColumnExists(row, prefix, "PaymentCycleDisplayString", val => info.PaymentCycleDisplayString = ConvertHelper.ParseString(val, string.Empty));
                IfColumnExists(row, prefix, "PaymentMethodDisplayString", val => info.PaymentMethodDisplayString = ConvertHelper.ParseString(val, string.Empty));
                IfColumnExists(row, prefix, "AdditionalInstallationCharge", val => info.AdditionalInstallationCharge = ConvertHelper.ParseDecimal(val, 0));
                IfColumnExists(row, prefix, "AdditionalUnInstallationCharge", val => info.AdditionalUninstallationCharge = ConvertHelper.ParseDecimal(val, 0));
                IfColumnExists(row, prefix, "AdditionalRepairCharge", val => info.AdditionalRepairCharge = ConvertHelper.ParseDecimal(val,0));
            }
            IfColumnExists(row, prefix, "AdditionalServiceAmount", val => info.AdditionalServiceAmount = ConvertHelper.ParseDecimal(val, 0));
            IfColumnExists(row, prefix, "AdditionalInstallationService", val => info.AdditionalInstallationService = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "AdditionalUninstallationService", val => info.AdditionalUninstallationService = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "AdditionalRepairService", val => info.AdditionalRepairService = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "AmountInstallation", val => info.AmountInstallation = ConvertHelper.ParseInt(val, 0));
            IfColumnExists(row, prefix, "AmountUninstallation", val => info.AmountUnInstallation = ConvertHelper.ParseInt(val, 0));
            IfColumnExists(row, prefix, "AmountRepair", val => info.AmountRepair = ConvertHelper.ParseInt(val, 0));
            IfColumnExists(row, prefix, "ChargeType", val => info.ChargeType = (InstallationCharge)ConvertHelper.ParseInt(val, (int)InstallationCharge.NoCharge));
            IfColumnExists(row, prefix, "UninstallChargeType", val => info.UninstallationChargeType = (InstallationCharge)ConvertHelper.ParseInt(val, (int)InstallationCharge.NoCharge));
            IfColumnExists(row, prefix, "RepairChargeType", val => info.RepairChargeType = (InstallationCharge)ConvertHelper.ParseInt(val, (int)InstallationCharge.NoCharge));
            IfColumnExists(row, prefix, "InstallationChargeDisplayString", val => info.InstallationChargeTypeDisplayString  = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "RepairChargeDisplayString", val => info.RepairChargeTypeDisplayString  = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "UninstallationChargeDisplayString", val => info.UninstallationChargeTypeDisplayString  = ConvertHelper.ParseString(val, string.Empty));
            // Neither column list in this class has a ServiceTypeId column, so for their rows
            // TypeID stays empty here and is derived from the UsedInType columns just below.
            IfColumnExists(row, prefix, "ServiceTypeId", val => info.TypeID = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "ServiceFormMode", val => info.ServiceFormMode = (ServiceFormMode)ConvertHelper.ParseInt(val, (int)ServiceFormMode.Default));
            // True only when the raw value is a boxed int equal to 1; any other type, including
            // DBNull, gives false.
            IfColumnExists(row, prefix, "ConsiderTarget", val => info.ConsiderTarget = val is int && (int)val == 1);
            if (info.TypeID == Guid.Empty)
            {
                info.TypeID = GetServiceTypeByUsedInType(row, prefix);
            }
            // The type name comes from the schema's configuration items; an ID unknown there gives
            // an empty name rather than an error.
            info.TypeName = info.TypeID != Guid.Empty && SPSDataEngineSchemaReader.ConfigurationItems.Contains(info.TypeID) ? SPSDataEngineSchemaReader.ConfigurationItems[info.TypeID].Name : string.Empty;
            IfColumnExists(row, prefix, "CustomFormTypeID", val => info.CustomFormTypeID = ConvertHelper.ParseGuid(val, Guid.Empty));
            info.CustomFormTypeName = info.CustomFormTypeID != Guid.Empty &&
                                      SPSDataEngineSchemaReader.ConfigurationItems.Contains(info.CustomFormTypeID) ?
                                      SPSDataEngineSchemaReader.ConfigurationItems[info.CustomFormTypeID].Name :
                                      string.Empty;
            IfColumnExists(row, prefix, "ServiceState", val => info.State = ConvertHelper.ParseInt(val, 0));
            // Checks the current user's permission on the form type, so the result depends on who
            // calls, not only on the row.
            info.CustomFormIsAllowed = info.CustomFormTypeID != Guid.Empty &&
                                       PermissionHelper.CurrentUserHasPermissionsForCI(info.CustomFormTypeID);
            IfColumnExists(row, prefix, "SSPFormIsOptional", val => info.SSPFormIsOptional = ConvertHelper.ParseBool(val, false));
            IfColumnExists(row, prefix, "SoftwareId", val => info.SoftwareId = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "SkuId", val => info.SkuId = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "ServiceType", val => info.ServiceType = ConvertHelper.ParseInt(val, (int)EnumServiceType.Logical));
            IfColumnExists(row, prefix, "ServiceTypeDisplayString", val => info.ServiceTypeDisplayString = ConvertHelper.ParseString(val, string.Empty));
            IfColumnExists(row, prefix, "SSPDescriptionHTML", val => info.DescriptionHTML = ConvertHelper.ParseString(val, string.Empty));
            // Description is always regenerated from DescriptionHTML, even when the HTML column is
            // absent and DescriptionHTML keeps its earlier value.
            info.Description = HtmlConverter.ConvertHtmlToPlainText(info.DescriptionHTML);
            IfColumnExists(row, prefix, "AdjustmentBookingIgnoreInstallCharge", val =>
            info.AdjustmentBookingIgnoreInstallCharge = ConvertHelper.ParseBool(val, false));
            IfColumnExists(row, prefix, "AdjustmentBookingIgnoreUninstallCharge", val => info.AdjustmentBookingIgnoreUninstallCharge = ConvertHelper.ParseBool(val, false));
            IfColumnExists(row, prefix, "InstanceTypeId", val => info.InstanceTypeId = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "ProvisioningProcess", val => info.ProvisioningProcessID = ConvertHelper.ParseGuid(val, Guid.Empty));
            IfColumnExists(row, prefix, "MinDeliveryTime", val => info.MinDeliveryTime = ConvertHelper.ParseInt(val, 0));
            IfColumnExists(row, prefix, "MinDeliveryTimeUnit", val => info.MinDeliveryTimeUnit = (SLATimeUnit)ConvertHelper.ParseInt(val, (int)SLATimeUnit.Days));
            IfColumnExists(row, prefix, "MaxDeliveryTime", val => info.MaxDeliveryTime = ConvertHelper.ParseInt(val, 0));
            IfColumnExists(row, prefix, "MaxDeliveryTimeUnit", val => info.MaxDeliveryTimeUnit = (SLATimeUnit)ConvertHelper.ParseInt(val, (int)SLATimeUnit.Days));
            IfColumnExists(row, prefix, "PrerequisitesAsql", val => info.PrerequisitesAsql = ConvertHelper.ParseString(val, string.Empty));
            // Each known type ID sets CombinedServiceType, and an ID matching none leaves the
            // previous value. For example, a row with only UsedInTypeSVCServiceTypeBundle set
            // gives ServiceBundleTypeID and so ServiceBundleOrLegacyConfigurationGroup.
            if (info.TypeID == PortalConsts.ServiceTypeID)
            {
                info.CombinedServiceType = CombinedServiceType.Service;
            }

            if (info.TypeID == PortalConsts.ServiceBundleTypeID)
            {
                info.CombinedServiceType = CombinedServiceType.ServiceBundleOrLegacyConfigurationGroup;
            }

            if (info.TypeID == PortalConsts.ConfigurationGroupTypeID)
            {
                info.CombinedServiceType = CombinedServiceType.ConfigurationGroup;
            }

            if (info.TypeID == PortalConsts.ServiceSetTypeID)
            {
                info.CombinedServiceType = CombinedServiceType.ServiceSet;
            }
            IfColumnExists(row, prefix, "UninstallationMode", val => info.UninstallationMode = ConvertHelper.ParseInt(val, (int)UninstallationRepairMode.DeactivateProvisioningAndKeepLifeCycle));
            IfColumnExists(row, prefix, "HasRequiredServices", val => info.HasRequiredServices = ConvertHelper.ParseBool(val, false));
            IfColumnExists(row, prefix, "HasExcludingServices", val => info.HasExcludingServices = ConvertHelper.ParseBool(val, false));
            IfColumnExists(row, prefix, "Featured", val => info.Featured = ConvertHelper.ParseBool(val, false));
            IfColumnExists(row, prefix, "OneFromOptionalRequired", val => info.OneFromOptionalRequired = ConvertHelper.ParseBool(val, false));
            // Taken from the current configuration on every call, not from the row.
            info.PricesHidden = !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
        }

        /// <summary>
        /// Maps the first non-empty UsedInType column to a type ID, checking service, bundle,
        /// configuration group and set in that order; a null row, or a row with none set, gives the
        /// service type. For example, with bundle and group both set, bundle wins because it is
        /// checked first.
        /// </summary>
        internal static Guid GetServiceTypeByUsedInType(DataRow dataRow, string prefix = null)
        {
            Guid result = PortalConsts.ServiceTypeID;

            if (dataRow != null)
            {
                // usedInType is shared by the checks; each later check runs only while all earlier
                // ones left it empty.
                Guid usedInType = Guid.Empty;
                IfColumnExists(dataRow, prefix, "UsedInTypeSPSArticleTypeService", val => { usedInType = ConvertHelper.ParseGuid(val, Guid.Empty); });
                if (usedInType != Guid.Empty)
                {
                    result = PortalConsts.ServiceTypeID;
                }
                else
                {
                    IfColumnExists(dataRow, prefix, "UsedInTypeSVCServiceTypeBundle", val => { usedInType = ConvertHelper.ParseGuid(val, Guid.Empty); });
                    if (usedInType != Guid.Empty)
                    {
                        result = PortalConsts.ServiceBundleTypeID;
                    }
                    else
                    {
                        IfColumnExists(dataRow, prefix, "UsedInTypeSVCServiceTypeConfigGroup", val => { usedInType = ConvertHelper.ParseGuid(val, Guid.Empty); });
                        if (usedInType != Guid.Empty)
                        {
                            result = PortalConsts.ConfigurationGroupTypeID;
                        }
                        else
                        {
                            IfColumnExists(dataRow, prefix, "UsedInTypeSPSArticleTypeGroup", val => { usedInType = ConvertHelper.ParseGuid(val, Guid.Empty); });
                            if (usedInType != Guid.Empty)
                            {
                                result = PortalConsts.ServiceSetTypeID;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs action with the value of prefix + columnName when the row's table has that column;
        /// a null prefix concatenates as nothing. A null row, a blank name or a null action make it
        /// a no-op, so callers never check columns themselves.
        /// </summary>
        private static void IfColumnExists(DataRow row, string prefix, string columnName, Action<object> action)
        {
            if (row != null && !string.IsNullOrWhiteSpace(columnName) && action != null)
            {
                var column = prefix + columnName;
                if (row.Table.Columns.Contains(column))
                {
                    action(row[column]);
                }
            }
        }

        /// <summary>
        /// Clears charges that do not apply to the configured modes: no price without a payment
        /// method, no additional installation charge unless CompleteCatalogPrice, and no
        /// installation service or amount unless FlatFee. Null is ignored. For example, a FlatFee
        /// charge type keeps InstallationService but zeroes AdditionalInstallationCharge.
        /// </summary>
        internal static void InitServiceCharges(ServiceInfoDetail info)
        {
            if (info != null)
            {
                if (info.PaymentMethod == PaymentMethod.NoPayment)
                {
                    info.Price = 0;
                }

                if (info.ChargeType != InstallationCharge.CompleteCatalogPrice)
                {
                    info.AdditionalInstallationCharge = 0;
                }

                if (info.ChargeType != InstallationCharge.FlatFee)
                {
                    info.InstallationService = null;
                    info.AmountInstallation = 0;
                }
            }
        }

        public static Dictionary<Guid, string> GetUserServicesExcludingForService(Guid[] serviceIds, Guid[] orderRecipients)
        {
            return GetUserAssignedServicesExcludingForServices(serviceIds, orderRecipients)
                .ToDictionary(info => info.ID, info => info.ServiceName);
        }

        /// <summary>
        /// Loads the recipients' bookings chosen by the workplace where clause and turns each into
        /// a BookingTargetInfo with a single target entry. The name joins the booking's ServiceID
        /// value and the portal name with an en dash, and a booking without a target is keyed by
        /// Guid.Empty.
        /// </summary>
        private static BookingTargetInfo[] GetUserAssignedServicesExcludingForServices(Guid[] serviceIds, Guid[] orderRecipients)
        {
            string whereClauseOfUserServicesExcludingForService = WorkplaceExpressions.GetWhereClauseOfUserServicesExcludingForService(serviceIds, orderRecipients);

            var requestService = FragmentRequestBase.SimpleLoad(
                    PortalConsts.ServiceBookingClassBaseID, "Service, ServiceID, ISNULL(Service.SSPName, Service.Name) as ServiceName," +
                                  "Target, Target[" + TargetDisplayExpression + "] AS TargetDisplay", whereClauseOfUserServicesExcludingForService);

            return requestService.Rows.Cast<DataRow>().Select(r => new BookingTargetInfo
            {
                ServiceID = r.Field<Guid>("Service"),
                ServiceName = r.Field<string>("ServiceID") + " – " + r.Field<string>("ServiceName"),
                TargetDisplayNameByID = new Dictionary<Guid, string>
                {
                    {r.Field<Guid?>("Target").GetValueOrDefault(), r.Field<string>("TargetDisplay")}
                }
            }).ToArray();
        }

        /// <summary>
        /// For a cart, finds items whose service is excluded, through the excluding relation, by
        /// one of serviceIDs, then loads each item's targets in its own query. An empty cart ID
        /// returns an empty array without querying.
        /// </summary>
        private static BookingTargetInfo[] GetShoppingCartServicesExcludingForServices(Guid[] serviceIDs, Guid shoppingCartID)
        {
            if (shoppingCartID != Guid.Empty)
            {
                var requestService = FragmentRequestBase.SimpleLoad(
                    ShoppingCart.ItemClassId,
                    "\tID, Service, Service[ISNULL(SSPName, Name)] AS ServiceName, Service.ArticleID AS ServiceID",
                    $@"	[Expression-ObjectID] = '{shoppingCartID}' AND EXISTS(SUBQUERY(
											[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase] AS E,
											E.ID,
											{AsqlHelper.BuildInCondition("E.ExcludingServices", serviceIDs)}
												AND base.Service = E.RelatedExcludingServices
										))");

                var result = new List<BookingTargetInfo>();
                foreach (var cartItem in requestService.Rows.Cast<DataRow>())
                {
                    var cartItemTargetData =
                        FragmentRequestBase.SimpleLoad(ShoppingCart.ItemTargetClassId,
                            "Target, Target[" + TargetDisplayExpression + "] AS TargetDisplay",
                            $"CartItem = '{cartItem.Field<Guid>(_id)}'");

                    var targetDisplayNames = new Dictionary<Guid, string>();
                    if (cartItemTargetData.Rows.Count > 0)
                    {
                        // ToDictionary needs distinct targets per item; an item without targets
                        // keeps the empty dictionary created above.
                        targetDisplayNames = cartItemTargetData.Rows.Cast<DataRow>().ToDictionary(r => r.Field<Guid>("Target"), r => r.Field<string>("TargetDisplay"));
                    }

                    result.Add(new BookingTargetInfo
                    {
                        ServiceID = cartItem.Field<Guid>("Service"),
                        ServiceName = cartItem.Field<string>("ServiceID") + " – " + cartItem.Field<string>("ServiceName"),
                        TargetDisplayNameByID = targetDisplayNames
                    });
                }

                return result.ToArray();
            }

            return Array.Empty<BookingTargetInfo>();
        }

        /// <summary>
        /// Copies the catalog service's localized names into the booking's culture table for each
        /// language the booking lacks. The booking is loaded with all cultures and locked for
        /// update, then saved by Update. For example, a booking with LCID 1033 and a service with
        /// 1033 and 1031 gains one row for 1031.
        /// </summary>
        public static void ApplyServiceNameLocalization(Guid bookingObjID)
        {
            var load = new ObjectRequest(PortalConsts.ServiceBookingTypeName,
                bookingObjID, FragmentSelectOption.IncludeAllFragments);
            load.FragmentRequestList.Add(new FragmentRequestBase(
                PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.AllColumns,
                "ID, Service, ServiceName"));
            load.GetAllCultures = true;
            load.LockForUpdate = true;

            var bookingObj = ObjectBroker.GetObject(load);
            // The booking's culture rows are in the table named by the booking class name plus
            // -CI, mirroring the catalog's -CI class loaded below.
            var ciTable = bookingObj.ObjectDataSet.Tables[PortalConsts.ServiceBookingClassName + "-CI"];
            var bookingRow = bookingObj[PortalConsts.ServiceBookingClassName];

            var bookingID = bookingRow.Field<Guid>(_id);
            var serviceID = bookingRow.Field<Guid>("Service");

            // Existing LCIDs are excluded from the catalog query, so a second run adds nothing.
            var existingLCIDs = ciTable.AsEnumerable().Select(row => (int)row.Field<int>("LCID")).ToArray();

            var catalogCitable = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.ServiceClassName + "-CI"), "LCID, Name, SSPName", String.Format(
                "Owner = '{0}' AND NOT ({1})", serviceID, AsqlHelper.BuildInCondition("LCID", existingLCIDs)));

            foreach (DataRow ciRow in catalogCitable.Rows)
            {
                var newRow = ciTable.NewRow();
                // Each new row gets a sequential GUID and is owned by the ID read from the
                // booking's class row rather than by bookingObjID.
                newRow[_id] = SequentialGuid.NewSqlGuid();
                newRow["Owner"] = bookingID;
                newRow["LCID"] = ciRow["LCID"];
                // SSPName wins when present, the same precedence as ISNULL(SSPName, Name)
                // elsewhere.
                newRow["ServiceName"] = ciRow.IsNull("SSPName") ? ciRow["Name"] : ciRow["SSPName"];
                ciTable.Rows.Add(newRow);
            }

            bookingObj.Update();
        }

        /// <summary>
        /// Returns portal names of those given services whose form mode is CustomForm, in query
        /// order rather than the order of serviceIDs.
        /// </summary>
        public static string[] GetSspFormRestrictedServiceNames(Guid[] serviceIDs)
        {
            var servicesTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
                $"ID, ISNULL(SSPName, Name) AS Name", $"ServiceFormMode = {(int)ServiceFormMode.CustomForm} AND " +
                AsqlHelper.BuildInCondition(_id, serviceIDs));
            return servicesTable.Rows.Cast<DataRow>().Select(r => r.Field<string>("Name")).ToArray();
        }

        /// <summary>
        /// Joins two where expressions with op, wrapping each side in parentheses; a blank side is
        /// dropped. For example, ("A", "B", "OR") gives "((A) OR (B))", ("A", "", "AND") gives "A",
        /// and two blank sides return where2 unchanged.
        /// </summary>
        internal static string CombineWhereExpressions(string where1, string where2, string op)
        {
            if (string.IsNullOrWhiteSpace(where1) || string.IsNullOrWhiteSpace(where2))
            {
                return !string.IsNullOrWhiteSpace(where1) ? where1 : where2;
            }

            return $"(({where1}) {op} ({where2}))";
        }

        /// <summary>
        /// Used for both relation directions: for excluding relations ID is the excluding service
        /// and ExcludedServices the services it excludes, and for required relations ID is the
        /// requiring service and ExcludedServices what it requires. TargetDisplayNameByID is set
        /// only on the per-booking copies made in GetDirectRequiredServices.
        /// </summary>
        private class ExcludingServiceInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public bool ConsiderTarget { get; set; }
            public Dictionary<Guid, string> TargetDisplayNameByID { get; set; }
            public ExcludedServiceInfo[] ExcludedServices { get; set; }
        }

        /// <summary>
        /// The other side of a relation: service ID plus an "article number – name" label.
        /// </summary>
        private class ExcludedServiceInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Per-service technical target filters plus the mode for merging them with the global
        /// ones.
        /// </summary>
        private class ServiceTargetFilters
        {
            public TargetFilterCombineMode CombineMode { get; set; }
            public string TargetAccountFilter { get; set; }
            public string TargetComputerFilter { get; set; }
            public string TargetAllComputerFilter { get; set; }
        }

        /// <summary>
        /// Loads all excluding relation rows that touch any of serviceIDs on either side and groups
        /// them by RelatedExcludingServices, the excluding service. A group's ConsiderTarget is
        /// true only if every excluded side has a target type other than NoTargetSelection and
        /// ConsiderTarget 1. For example, rows S→X (considers) and S→Y (does not) give S with X and
        /// Y and ConsiderTarget false.
        /// </summary>
        private static IDictionary<Guid, ExcludingServiceInfo> GetExcludingServices(Guid[] serviceIDs)
        {
            var requestExceptions = FragmentRequestBase.SimpleLoad(
                ExcludedServiceRelationClassID,
                "ID, ExcludingServices, RelatedExcludingServices,ExcludingServices.ConsiderTarget AS ConsiderTarget,ExcludingServices.TargetType AS TargetType,ExcludingServices[ISNULL(SSPName, Name)] AS ExcludedServiceName,ExcludingServices.ArticleID AS ExcludedServiceID,RelatedExcludingServices[ISNULL(SSPName, Name)] AS ServiceName,RelatedExcludingServices.ArticleID AS ExcludingServiceID",
                $"({AsqlHelper.BuildInCondition("ExcludingServices", serviceIDs)} OR {AsqlHelper.BuildInCondition("RelatedExcludingServices", serviceIDs)})");

            return requestExceptions.Rows.Cast<DataRow>()
                .Select(r => new
                {
                    Excluding = r.Field<Guid>("RelatedExcludingServices"),
                    ExcludingName = $"{r.Field<string>("ExcludingServiceID")} – {r.Field<string>("ServiceName")}",
                    ConsiderTarget = r.Field<int>("TargetType") != (int)ServiceTargetType.NoTargetSelection && r.Field<int>("ConsiderTarget") == 1, // take account of the explicit setting only if there is target selection
                    Excluded = r.Field<Guid>("ExcludingServices"),
                    ExcludedName = $"{r.Field<string>("ExcludedServiceID")} – {r.Field<string>("ExcludedServiceName")}"
                }).GroupBy(o => o.Excluding).ToDictionary(gr => gr.Key, gr => new ExcludingServiceInfo
                {
                    ID = gr.Key,
                    Name = gr.FirstOrDefault()?.ExcludingName,
                    ConsiderTarget = gr.All(o => o.ConsiderTarget),
                    ExcludedServices = gr.Select(o => new ExcludedServiceInfo
                    {
                        ID = o.Excluded,
                        Name = o.ExcludedName
                    }).ToArray()
                });
        }

        /// <summary>
        /// Evaluates the targeting class display expression for one target; the as cast gives null
        /// when the value is not a string.
        /// </summary>
        internal static string GetTargetDisplayName(Guid targetID)
        {
            return DataReader.ClassReader.GetValue(_targetClassName, targetID, TargetDisplayExpression) as string;
        }

        ///<summary>
        /// Get dependent required (bookings and shoppingcart items) for the installed services bookings and service required in the shopping cart
        ///</summary>
        internal static DependentServiceResponse GetExcludedServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID, bool considerTargetOverride=false)
        {
            // Builds three result groups: conflicts of the given bookings with installed bookings,
            // the same with cart items, and conflicts among the given bookings themselves, one
            // entry per service pair. considerTargetOverride true makes every comparison ignore
            // targets. Service IDs are deduplicated before the loads.
            var serviceIds = serviceBookings.Select(b => b.ServiceID).Distinct().ToArray();
            var installedServicesBookings = GetUserAssignedServicesExcludingForServices(serviceIds, orderUserIDs);
            var serviceShoppingCartItems = GetShoppingCartServicesExcludingForServices(serviceIds, shoppingCartObjectID);
            var servicesExcludings = GetExcludingServices(serviceIds);
            var excludedsByInstalled = new List<MutualServicesInfo>();
            var excludedsByShoppingCart = new List<MutualServicesInfo>();
            var mutuals = new Dictionary<string,MutualServicesInfo>();

            // Each excluding service is checked against installed bookings and cart entries of
            // that same service; when it has none of those it adds nothing there, but it can still
            // form a mutual pair.
            foreach (Guid serviceID in servicesExcludings.Keys)
            {
                ExcludingServiceInfo excluding = servicesExcludings[serviceID];
                BookingTargetInfo[] installed = Array.FindAll(installedServicesBookings,
                    info => (info.ServiceID == serviceID));
                BookingTargetInfo[] shoppingCart =
                    Array.FindAll(serviceShoppingCartItems, info => (info.ServiceID == serviceID));

                // for installed bookings and the services in the shopping cart, just check the service excluding relation
                excludedsByInstalled.AddRange(GetExcludedServicesForService(excluding, serviceBookings, installed, considerTargetOverride));
                excludedsByShoppingCart.AddRange(GetExcludedServicesForService(excluding, serviceBookings, shoppingCart, considerTargetOverride));

                foreach (ExcludedServiceInfo excluded in excluding.ExcludedServices)
                {
                    // A service listed as excluding itself is skipped for the mutual check.
                    if (serviceID != excluded.ID)
                    {
                        // with this concept we keep unique relations between two services
                        // if there are two required services related to two services and their targets are the same
                        // the RelatedRequiredServices combinations
                        // s1-s2, s2-s1, s1-s3, s3-s2 would collapse to one only as we do not care which is excluding which as long as there are two services and 
                        // their targets are equal and each installed booking or service in the shopping cart is dependent
                        // provided, they are not already excluded
                        string uniqueexcludesrelation = $"{serviceID}|{excluded.ID}";
                        // Keys have the form excluding|excluded, so each ordered pair is recorded
                        // at most once.
                        if (!mutuals.ContainsKey(uniqueexcludesrelation))
                        {
                            var excludingServiceOperatedBookings = Array.FindAll(serviceBookings, b => (b.ServiceID == serviceID));
                            var excludedServiceOperatedBookings = Array.FindAll(serviceBookings, b => (b.ServiceID == excluded.ID));
                            
                            // With targets considered, an excluded booking counts only when all
                            // its targets are among the excluding booking's targets and it is a
                            // different booking; the first excluding booking with matches defines
                            // the pair's targets. A booking with no targets matches any excluding
                            // booking, since its key set is empty.
                            if (!considerTargetOverride && excluding.ConsiderTarget)
                            {
                                foreach (var excludingBooking in excludingServiceOperatedBookings)
                                {
                                    var depeendentBookings = Array.FindAll(excludedServiceOperatedBookings, b =>
                                        !b.TargetDisplayNameByID.Keys.Except(excludingBooking.TargetDisplayNameByID.Keys).Any()
                                        && (b.ID != excludingBooking.ID));
                                    if (depeendentBookings.Length > 0 && !mutuals.ContainsKey(uniqueexcludesrelation))
                                    {
                                        // special case when Targeting = target selection
                                        Dictionary<Guid, string> mutualTargetGuidToName = excludingBooking.TargetDisplayNameByID;
                                        mutuals.Add(uniqueexcludesrelation, new MutualServicesInfo
                                        {
                                            ExcludedServiceID = serviceID,
                                            ExcludedServiceName = excluding.Name,
                                            ExcludingServiceID = excluded.ID,
                                            ExcludingServiceName = excluded.Name,
                                            TargetDisplayNameByID = mutualTargetGuidToName,
                                            BookingIDs = depeendentBookings.Select(b => b.ID).ToArray()
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // when there is no target requirement (ConsiderTarget = 0) the condition for dependency between the bookings of the two services
                                // is that every service provisionned has ANY excluded service(s) provisioned, the decission to get the depenedent bookings 
                                // for those matching the excluding booking has to be done on instance level for more details, since within
                                // a service X there can be more than one instance (e.g. software X installed on PC01 and another software installed on PC02), in this
                                // simple concept we just check the relation, as this is sufficient to inform the customer that
                                // if he/she is uninstalls the service PC01 entirely, for 'all targets', there might be some services provisioned
                                // that will become orphans after that operation
                                if (excludingServiceOperatedBookings.Length > 0 && excludedServiceOperatedBookings.Length > 0)
                                {
                                    // Without target comparison, both services need at least one
                                    // booking each, and the IDs of all their bookings go into
                                    // BookingIDs.
                                    mutuals.Add(uniqueexcludesrelation, new MutualServicesInfo
                                    {
                                        ExcludedServiceID = serviceID,
                                        ExcludedServiceName = excluding.Name,
                                        ExcludingServiceID = excluded.ID,
                                        ExcludingServiceName = excluded.Name,
                                        BookingIDs = excludingServiceOperatedBookings.Concat(excludedServiceOperatedBookings).Select(b => b.ID).ToArray()
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // mutuals.Values holds one entry per ordered service pair.
            DependentServiceResponse result = new DependentServiceResponse()
            {
                DependedByInstalled = excludedsByInstalled.ToArray(),
                DependentByShoppingCart = excludedsByShoppingCart.ToArray(),
                DependentMutually = mutuals.Values.ToArray()
            };

            return result;
        }

        /// <summary>
        /// Lazy iterator that runs only when AddRange enumerates it. For each installed or cart
        /// entry and each excluded service, it collects the given bookings of that service,
        /// filtered by target subset when targets count, and yields one record when any match. For
        /// example, an entry on PC01 against a booking on PC01 and PC02 gives no match, because
        /// PC02 is not among the entry's targets.
        /// </summary>
        private static IEnumerable<MutualServicesInfo> GetExcludedServicesForService(ExcludingServiceInfo excludingInfo, BookingTargetInfo[] serviceBookings, BookingTargetInfo[] installed,bool considerTargetOverride)
        {
            // The override turns target comparison off even when the relation asks for it.
            bool considerTarget = !considerTargetOverride && excludingInfo.ConsiderTarget;
            // Now for all booking or service in shopping cart we walk all excluded services
            // and check the matches (in terms of target) for the existence of installed booking of the one required
            // via exsting or new in shopping cart
            foreach (BookingTargetInfo info in installed)
            {
                foreach (ExcludedServiceInfo excludedService in excludingInfo.ExcludedServices)
                {
                    BookingTargetInfo[] excludedBookings = Array.FindAll(serviceBookings, b =>
                        (b.ServiceID == excludedService.ID) && // for the excluded service
                        (considerTarget ? // when considering the target, among all the bookings for the service, check only those that have same target
                            !b.TargetDisplayNameByID.Keys.Except(info.TargetDisplayNameByID.Keys).Any() :
                            true) // when there is no target then any booking counts
                     );

                    if (excludedBookings.Length > 0)
                    {
                        // TargetDisplayNameByID is filled only when targets were compared,
                        // otherwise null.
                        yield return new MutualServicesInfo
                        {
                            ExcludedServiceID = excludedService.ID,
                            ExcludedServiceName = excludedService.Name,
                            ExcludingServiceID = excludingInfo.ID,
                            ExcludingServiceName = excludingInfo.Name,
                            TargetDisplayNameByID = considerTarget ? info.TargetDisplayNameByID : null,
                            BookingIDs = Array.ConvertAll(excludedBookings, b => b.ID)
                        };
                    }
                }
            }
        }

        ///<summary>
        /// Get dependent required (bookings and shoppingcart items) for the installed services bookings and service required in the shopping cart
        ///</summary>
        internal static DependentServiceResponse GetRequiredServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID)
        {
            // Grows requiringServiceBookings until a pass finds no new requirement key. Each pass
            // asks GetDirectRequiredServices for unmet direct requirements and records the new
            // keys. For each required service it adds a synthetic booking with a fresh GUID and
            // the requirement's targets, so the next pass resolves its requirements too.
            Dictionary<string, ExcludingServiceInfo> servicesRequiring = new Dictionary<string, ExcludingServiceInfo>();
            List<BookingTargetInfo> requiringServiceBookings = new List<BookingTargetInfo>(serviceBookings);
            int initialRequiringCount;
            do
            {
                // Every pass re-sends all bookings, including those added earlier; keys already
                // known are ignored, so only new keys add bookings.
                var requires = GetDirectRequiredServices(requiringServiceBookings.ToArray(), orderUserIDs, shoppingCartObjectID);
                initialRequiringCount = servicesRequiring.Count;

                foreach (string uniqueID in requires.Keys)
                {
                    if (!servicesRequiring.ContainsKey(uniqueID))
                    {
                        ExcludingServiceInfo requirement = requires[uniqueID];
                        servicesRequiring.Add(uniqueID, requirement);
                        // Synthetic bookings carry no TargetData, so GetRequiredWhereClause
                        // compares them using Guid.Empty as the technical target.
                        requiringServiceBookings.AddRange(requirement.ExcludedServices.Select(required => new BookingTargetInfo
                        {
                            ID = Guid.NewGuid(),
                            ServiceID = required.ID,
                            ServiceName = required.Name,
                            TargetDisplayNameByID = requirement.TargetDisplayNameByID
                        }));
                    }
                }
            }
            while (servicesRequiring.Count > initialRequiringCount);

            // Each requiring entry expands into one record per required service, carrying the
            // entry's targets, which are null for entries that ignore targets.
            var depedentMutuallyInCart = new DependentServiceResponse()
            {
                DependentMutually = servicesRequiring.Values.SelectMany(
                    ex => ex.ExcludedServices,
                    (excluding, excluded) => new MutualServicesInfo
                    {
                        ExcludingServiceID = excluding.ID,
                        ExcludingServiceName = excluding.Name,
                        ExcludedServiceID = excluded.ID,
                        ExcludedServiceName = excluded.Name,
                        TargetDisplayNameByID = excluding.TargetDisplayNameByID
                    }).ToArray()
            };


            return depedentMutuallyInCart;
        }

        ///<summary>
        /// Gets dependencies for each service relative to list of services provided which are installed or in shopping cart, taking into account also their targets
        ///</summary>
        private static IDictionary<string, ExcludingServiceInfo> GetDirectRequiredServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID)
        {
            // Sends one query whose where clause ORs one clause per booking. Rows are grouped by
            // requiring service, and ConsiderTarget comes from that service's target type and its
            // ConsiderTarget setting.
            var requestExceptions = FragmentRequestBase.SimpleLoad(
                RequiredServiceRelationClassID,
                "RequiredServices, RequiredServices[ISNULL(SSPName, Name)] AS RequiringName,RequiredServices.ConsiderTarget AS ConsiderTarget, " +
                "RequiredServices.TargetType AS TargetType," +
                "RelatedRequiredServices, RelatedRequiredServices[ISNULL(SSPName, Name)] AS RequiredName",
                string.Join(" OR ", Array.ConvertAll(serviceBookings, b => GetRequiredWhereClause(b, serviceBookings, orderUserIDs, shoppingCartObjectID)))
            );

            IDictionary<Guid, ExcludingServiceInfo> requiringServicesByID =
                requestExceptions.Rows.Cast<DataRow>()
                .Select(r => new
                {
                    Requiring = r.Field<Guid>("RequiredServices"),
                    RequiringName = r.Field<string>("RequiringName"),
                    ConsiderTarget = r.Field<int>("TargetType") != (int) ServiceTargetType.NoTargetSelection && r.Field<int>("ConsiderTarget") == 1, // take account of the explicit setting only if there is target selection
                    Required = r.Field<Guid>("RelatedRequiredServices"),
                    RequiredName = r.Field<string>("RequiredName")
                }).GroupBy(o => o.Requiring).ToDictionary(gr => gr.Key, gr => new ExcludingServiceInfo
                {
                    ID = gr.Key,
                    Name = gr.FirstOrDefault()?.RequiringName,
                    ConsiderTarget = gr.All(o => o.ConsiderTarget),
                    ExcludedServices = gr.Select(o => new ExcludedServiceInfo
                    {
                        ID = o.Required,
                        Name = o.RequiredName
                    }).ToArray()
                });

            // Re-keys requirements per booking. With targets considered, the key is the service
            // ID, '|', and the booking's target names joined by commas, otherwise just the service
            // ID. For example, S booked on PC01 and PC02 gives "S|PC01,PC02", while without
            // targets all bookings of S share the key "S".
            Dictionary<string, ExcludingServiceInfo> servicesTargets = new Dictionary<string, ExcludingServiceInfo>();
            foreach (Guid requiringID in requiringServicesByID.Keys)
            {
                ExcludingServiceInfo requirement = requiringServicesByID[requiringID];

                foreach (BookingTargetInfo bookingDisplayData in Array.FindAll(serviceBookings, b => (b.ServiceID == requiringID)))
                {
                    string uniqueRequiringID = string.Format(requirement.ConsiderTarget ? "{0}|{1}" : "{0}", requiringID,
                        string.Join(",", (bookingDisplayData.TargetDisplayNameByID != null ? bookingDisplayData.TargetDisplayNameByID.Values.ToArray() : new string[] { })));
                    if (!servicesTargets.ContainsKey(uniqueRequiringID))
                    {
                        // Entries that ignore targets reuse the grouped object, whose
                        // TargetDisplayNameByID stays unset.
                        ExcludingServiceInfo entry = requirement;
                        if (requirement.ConsiderTarget)
                        {
                            // Each key gets its own copy of the requirement, carrying the
                            // targets of its own booking.
                            entry = new ExcludingServiceInfo
                            {
                                ID = requirement.ID,
                                Name = requirement.Name,
                                ConsiderTarget = requirement.ConsiderTarget,
                                ExcludedServices = requirement.ExcludedServices,
                                TargetDisplayNameByID = bookingDisplayData.TargetDisplayNameByID
                            };
                        }

                        servicesTargets.Add(uniqueRequiringID, entry);
                    }
                }
            }

            return servicesTargets;
        }

        ///<summary>
        /// Compose where clause to get required services for a given service booking and all the boking or shoppingcart item by excluding them from the result
        ///</summary>
        private static string GetRequiredWhereClause(BookingTargetInfo booking, BookingTargetInfo[] bookings, Guid[] orderUserIDs, Guid shoppingCartObjectID)
        {
            // For each order user, builds an AND of terms that keep only unmet direct requirements
            // of this booking's service; the users are then joined with OR. The required side must
            // be a service, and no listed booking may already provide it (same service, plus same
            // target unless targets are ignored). The user must also have no active approved
            // user-request booking of it, and the cart, if given, must not hold it.
            List<string> inParamsNotUsed = new List<string>();
            foreach (Guid orderUserID in orderUserIDs)
            {
                // This booking's technical target for the user, or Guid.Empty without target data
                // for them; the other bookings are resolved the same way inside the NOT terms.
                Guid bookingTargetID = booking.TargetData?.FirstOrDefault(t => t.RecipientID == orderUserID)?.TechnicalTargetID ?? Guid.Empty;
                var filter = new[]
                {
                    "RelatedRequiredServices.UsedInTypeSPSArticleTypeService IS NOT NULL",
                    $"RequiredServices = '{booking.ServiceID}'",
                    string.Join(" AND ", Array.ConvertAll(bookings, b =>
                        $"NOT (RelatedRequiredServices = '{b.ServiceID}'\r\n\tAND (RequiredServices[TargetType = 0 OR ConsiderTarget = 0] OR '{bookingTargetID}' = '{b.TargetData?.FirstOrDefault(t => t.RecipientID == orderUserID)?.TechnicalTargetID ?? Guid.Empty}'))")),
		            $"NOT EXISTS(SUBQUERY({PortalConsts.ServiceBookingClassName} AS B, B.ID, B.Service = base.RelatedRequiredServices" +
                        $"\r\n\tAND B.Consumer = '{orderUserID}' AND B.OrderType = {(int) ServiceBookingType.UserRequest}" +
                        $"\r\n\tAND B.ApprovalStatus = {(int) ApprovalStatus.Approved} AND B.ProvisioningStatus IN ({(int) ProvisioningStatus.NotStarted}, {(int) ProvisioningStatus.Started}) AND B.Uninstalled = 0" +
                        $"\r\n\tAND (base.RequiredServices[TargetType = 0 OR ConsiderTarget = 0] OR B.Target = '{bookingTargetID}')))",
		            shoppingCartObjectID != Guid.Empty ? $"NOT EXISTS (SUBQUERY(SVCShoppingCartClassItem AS I, I.ID, I.UsedInTypeSVCShoppingCartType = '{shoppingCartObjectID}'" +
                        $"\r\nAND I.Service = base.RelatedRequiredServices AND (base.RequiredServices[TargetType = 0 OR ConsiderTarget = 0] OR EXISTS (SUBQUERY(SVCShoppingCartClassTarget AS T, T.ID, T.CartItem = '{booking.ID}' AND T.Target = '{bookingTargetID}')))))"
                        : "1=1" };
                // Each term is wrapped in its own parentheses before joining, so the OR between
                // users cannot bind into a term. For example, two users give "((…) OR (…))".
                inParamsNotUsed.Add($"({string.Join(" AND ", Array.ConvertAll(filter, str => $"({str})"))})"); // join with AND, combine with OR
            }
            return $"({string.Join(" OR ", inParamsNotUsed)})";
        }

        /// <summary>
        /// Returns, per requested service, the recipients' installed services that exclude it, as a
        /// map of excluding ID to display name. Target comparison is off because the synthetic
        /// bookings built from serviceIDs carry only a service ID.
        /// </summary>
        internal static IDictionary<Guid, IDictionary<Guid, string>> GetUserServicesExcludingForServices(Guid[] serviceIDs, Guid[] orderRecipients)
        {
            BookingTargetInfo[] installedServices = GetUserAssignedServicesExcludingForServices(serviceIDs, orderRecipients);
            IDictionary<Guid, ExcludingServiceInfo> services = GetExcludingServices(serviceIDs);
            var excludeds = new List<MutualServicesInfo>();
            foreach (Guid serviceID in services.Keys)
            {
                ExcludingServiceInfo excluding = services[serviceID];
                BookingTargetInfo[] installed = Array.FindAll(installedServices, info => (info.ServiceID == serviceID));
                excludeds.AddRange(GetExcludedServicesForService(excluding, Array.ConvertAll(serviceIDs, id => new BookingTargetInfo { ServiceID = id }), installed, true));
            }

            // The inner grouping keeps the first name per excluding service; requested services
            // that nothing excludes are absent.
            var result = excludeds.GroupBy(info => info.ExcludedServiceID)
                .ToDictionary(gr => gr.Key,
                    gr => (IDictionary<Guid, string>)gr.GroupBy(o => o.ExcludingServiceID, o => o.ExcludingServiceName)
                        .ToDictionary(ogr => ogr.Key, ogr => ogr.First())
                );
            return result;
        }
    }
}
