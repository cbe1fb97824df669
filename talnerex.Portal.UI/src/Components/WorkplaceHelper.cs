/*
 * Builds query-expression fragments for the portal's workplace views of the signed-in user's
 * orders, hardware, service bookings and changes. It also offers a few object lookups and
 * client-script strings. Display columns are resolved on each call by reading a class's
 * DisplayExpression from the schema reader and splicing it into a bracketed projection such as
 * CostCenter[...]. User filters embed the interactive principal's user fragment ID as a quoted
 * literal. FillInstanceDisplay and GetBookingsSoftwareInfo post-process DataTables returned by
 * booking queries, so they depend on the column aliases defined in the builders here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Web.UI.Controls;
using talnerex.Portal.Client;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Pages;
using talnerex.SPS.BizLayer;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Stateless helper: every member is static and reads configuration, schema metadata or the
    /// current principal on each call, so no results are cached between calls.
    /// </summary>
    public static class WorkplaceHelper
    {

        /// <summary>
        /// Limits orders to those the current user requested or receives. The list holds a single
        /// condition, so the join returns it unchanged; any condition added to args would be ANDed
        /// with it.
        /// </summary>
        public static string GetBasicOrderWhereExpression()
        {
            List<string> args = new List<string>();
            args.Add(String.Format(@"(Requestor.ID = '{0}' OR RequestFor.ID = '{0}')",
                SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID));
            return string.Join(" AND ", args.ToArray());
        }

        public static string GetHardwareListAdditionalColumns()
        {
            // The six placeholders take display expressions in the order of the arguments below.
            // {5}, the computer display expression, is used three times: in both ConnectedToName
            // branches and in AssetName. AssetTypeOrder takes the first CASE branch that matches.
            // A row marked as both computer and generic peripheral gets 0, and a row matching no
            // listed type gets 9. ISNULL and COALESCE fall back to the asset's own manufacturer,
            // model or Name when the SKU or computer value is null.
            string additionalColumns = string.Format(@"T(SPSAssetClassMobile).MDMActivationCode as MDMActivationCode,T(SPSAssetClassMobile).IsEnrolled as IsEnrolled,T(SPSComputerClassBase).ProvisioningLocation as AssetLocation,T(SPSAssetClassMobile).MDMDeviceId as MDMDeviceId,T(SPSAssetClassMobile).MDMSilverbackDeviceID as MDMSilverbackDeviceID,T(SPSComputerClassBase).Name as MobileDeviceName,T(SPSComputerClassBase).ProvisioningLocation as MDMLocation,T(SPSAssetClassBase).ManagementType as ManagementTypeInComputer,T(SPSCommonClassBase).TypeID as TypeID,T(SPSCommonClassBase).State.DisplayString as HardwareState,ISNULL(SKU.Manufacturer.Name,T(SPSAssetClassBase).ManufacturerName) as ManufacturerDisplayName, T(SpsCommonClassBase).OU[{0}] as OrgUnit,T(SPSCommonClassBase).CostCenter[{1}] as CostCenter,T(SPSCommonClassBase).Location[{2}] as LocationName,Workplace[{3}] as WorkplaceDisplayString,T(SPSComputerClassOS)[{4}] as OSDisplayString,SUBQUERY(BasicSchemaObjectType as sot, sot.DisplayName, sot.id = base.T(SPSCommonClassBase).TypeID) as AssetType,ISNULL(SKU.Model,T(SPSAssetClassBase).Model) as SKUModel,SKU.Type.DisplayString as AssetSubType,SKU.Image as AssetSubTypeImage,ISNULL(T(SPSPeripheralClassBase).ConnectedTo.T(SPSComputerClassBase)[{5}],T(SPSAssetClassSIMCard).Device.T(SPSComputerClassBase)[{5}])  As ConnectedToName,CASE WHEN UsedInTypeSPSComputerType IS NOT NULL THEN 0
					 WHEN UsedInTypeSPSMonitorType IS NOT NULL THEN 1
					 WHEN UsedInTypeSPSPrinterType IS NOT NULL THEN 2
					 WHEN UsedInTypeSPSAssetTypeGenericPeripheralDevice IS NOT NULL THEN 3
					 WHEN UsedInTypeSPSAssetTypeSpecialDevice IS NOT NULL THEN 4
                     WHEN UsedInTypeSPSAssetTypeMobile IS NOT NULL THEN 5
					 WHEN UsedInTypeSPSAssetTypeSIM IS NOT NULL THEN 6
					 WHEN UsedInTypeSPSAssetTypeNetworkDevice IS NOT NULL THEN 7
					 WHEN UsedInTypeSPSAssetType IS NOT NULL THEN 8
					 ELSE 9 END AS AssetTypeOrder,
                 COALESCE(T(SPSComputerClassBase)[{5}], Name) As AssetName"
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSOrgUnitClassBase", "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("ASMWorkplaceClassBase", "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassOS", "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassBase", "DisplayExpression"));
            return additionalColumns;
        }

        public static string GetServiceBookingsListAdditionalColumns()
        {
            // Every fragment ends with a comma except the final SUBQUERY, so the result is a
            // comma-separated column list with no trailing comma. A column appended after the
            // subquery needs a leading comma.
            StringBuilder additionalColumns = new StringBuilder();
            additionalColumns.Append("Service.ServiceType.Value as ServiceTypeValue,");
            additionalColumns.Append("Service.ServiceType.DisplayString as ServiceTypeDisplayString,");
            additionalColumns.Append("PaymentMethod.DisplayString as PaymentMethodDisplay,");
            additionalColumns.Append("PaymentCycle.DisplayString as PaymentCycleDisplay,");
            additionalColumns.Append("Service.RepairMode as RepairMode,");
            additionalColumns.Append("Service.SSPImagePath as ServiceImageURL,");
            // Each AppendFormat that takes ClassGetMetaInfo inserts that class's display
            // expression inside the brackets, so the alias returns readable text instead of an ID.
            additionalColumns.AppendFormat("CostCenter[{0}] as CostCenterDisplay,",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase",
                    "DisplayExpression"));
            additionalColumns.Append("Order.TicketNumber as OrderID,");
            additionalColumns.AppendFormat("Order.Requestor[{0}] as RequestorDisplay,",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase",
                    "DisplayExpression"));
            additionalColumns.Append("Consumer as RecipientID,");
            additionalColumns.AppendFormat("Consumer[{0}] as RecipientDisplay,",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase",
                    "DisplayExpression"));
            additionalColumns.AppendFormat("Target.T(SPSAccountClassBase)[{0}] as TargetAccount,",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAccountClassBase",
                    "DisplayExpression"));
            additionalColumns.Append("Target.T(SPSCommonClassBase).TypeId as TargetTypeID,");
            additionalColumns.Append("Target.[Expression-ObjectId] as TargetObjectID,");
            additionalColumns.Append("Target.T(SPSComputerClassBase).ID as TargetComputerID,");
            additionalColumns.AppendFormat("Target.T(SPSComputerClassBase)[{0}] as TargetComputer,",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassBase",
                    "DisplayExpression"));
            additionalColumns.Append("Service.Software as SoftwareID,");
            additionalColumns.Append("Service.UninstallationCharge as UninstallationCharge,");
            additionalColumns.Append("Service.AdditionalUnInstallationCharge as AdditionalUnInstallationCharge,");
            additionalColumns.Append("Service.AmountUninstallation as AmountUninstallation,");
            additionalColumns.Append("Service.AdditionalUninstallationService.ID as UninstallationService,");
            additionalColumns.Append("Service.AdditionalUninstallationService.Amount as UninstallationServicePrice,");
            additionalColumns.Append("Service.AdditionalUninstallationService.SSPName as UninstallationServiceName,");
            additionalColumns.Append(
                "Service.AdditionalUninstallationService.PaymentMethod.DisplayString as UninstallationServicePaymentMethodDisplay,");
            additionalColumns.Append("Service.UsedInTypeSVCServiceTypeBundle as UsedInTypeSVCServiceTypeBundle,");
            additionalColumns.Append(
                "Service.UsedInTypeSVCServiceTypeConfigGroup as UsedInTypeSVCServiceTypeConfigGroup,");
            additionalColumns.Append("Service.UsedInTypeSPSArticleTypeGroup as UsedInTypeSPSArticleTypeGroup,");
            // In this list the three permission columns are the constant 0 for every row.
            // GetBookingDetailsAdditionalColumns computes return and repair permission with
            // WorkplaceExpressions instead.
            additionalColumns.AppendFormat("{0} as IsReturnAllowed,", 0);
            additionalColumns.AppendFormat("{0} as IsRepairAllowed,", 0);
            additionalColumns.AppendFormat("{0} as IsRebookAllowed,", 0);
            // The alias InstanceTypeID is one of the columns FillInstanceDisplay reads, together
            // with the instance asset ID and InstanceDisplay.
            additionalColumns.Append("Instance.T(SPSCommonClassBase).TypeID as InstanceTypeID,");
            additionalColumns.Append("Instance.T(SPSAssetClassBase).ID as InstanceAssetID,");
            additionalColumns.Append("Target.T(SPSAssetClassBase).ID as TargetAssetID,");
            additionalColumns.AppendFormat("Instance.T(SPSAssetClassBase)[{0}] as InstanceDisplay,",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassBase",
                    "DisplayExpression"));
            additionalColumns.Append("Instance.T(SPSInventoryClassBase).LastScanDate as ComputerLogonDate,");
            // IsServiceSet is 1 when the booked service belongs to an article type group, and 0
            // otherwise.
            additionalColumns.Append("Case When Service.UsedInTypeSPSArticleTypeGroup IS NULL THEN 0 ELSE 1 END as IsServiceSet,");
            // Counts relation rows whose RequiredServices equals this booking's service ID. With
            // three such rows, RequiredServicesCount is 3.
            additionalColumns.Append(
                @"SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1, 
					COUNT(R1.*), base.Service.ID = R1.RequiredServices)  As RequiredServicesCount");
            return additionalColumns.ToString();
        }

        public static string GetBookingDetailsAdditionalColumns()
        {
            // Placeholder {0}, the user display expression, serves both Recipient and Requestor.
            // {9} is the last column and has no trailing comma. It becomes the literal "0 AS
            // IsRateAllowed" when DisableOrderRating is set, and otherwise the rate-allowed
            // expression under the same alias. This keeps the column set the same either way.
            return string.Format(@"Consumer[{0}] as Recipient,
                Consumer as RecipientID,
                Order.Requestor[{0}] as Requestor,
				Order.Requestor as RequestorID,
                CostCenter[{1}] as CostCenter,
				CostCenter.Administrator as CostCenterAdministrator,
                Order.SubmittedDate as Submitted, Consumer, CreatedDate,
                Order[{2}] as Order,
                OrderType.DisplayString as OrderType,
                Order.[Expression-ObjectID] as OrderObjectID,
                Target.T(SPSComputerClassBase)[{3}] as TargetComputer,
                Target.T(SPSAccountClassAD)[{4}] as TargetAccount,
				SUBQUERY(SVCServiceBookingClassBase AS B, B.Service.SSPName, B.ID = base.TargetBookingID) AS TargetService,
                AcceptanceStatus.DisplayString as AcceptanceStatusString,
                ApprovalStatus.DisplayString as ApprovalStatusString,
                AccountingStatus.DisplayString as AccountingStatusString,
                ProvisioningStatus.DisplayString as ProvisioningStatusString,
                ProvisioningStatus as ProvisioningStatus,
                AcceptanceStatus as AcceptanceStatus,
                ApprovalStatus as ApprovalStatus,
                Service.ID as ServiceID,
				Uninstalled As Uninstalled,
                ISNULL(Service.SSPName, Service.Name) as ServicePortalName,
                BookingID as BookingID,
                ServiceName as BookingServiceName,
                [Expression-ObjectID] as [Expression-ObjectID],
				Comment,
                {5} as Booking,
				{6} as IsReturnAllowed,
				{7} as IsRepairAllowed,
                Instance,
                Instance.T(SPSCommonClassBase).TypeId as InstanceTypeID,
                Instance.T(SPSAssetClassBase).ID as InstanceAssetID,
				Instance.T(SPSAssetClassBase)[{8}] as InstanceDisplay, 
				Target.T(SPSCommonClassBase).TypeId as TargetTypeID, 
				Target.[Expression-ObjectId] as TargetObjectID,
				{9}"
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase",
                    "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase",
                    "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSSelfServiceOrderItemClassBase",
                    "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassBase",
                    "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAccountClassAD",
                    "DisplayExpression")
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SVCServiceBookingClassBase", "DisplayExpression")
                , WorkplaceExpressions.GetBookingReturnAllowedExpression()
                , WorkplaceExpressions.GetBookingRepairAllowedExpression()
                , SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassBase", "DisplayExpression")
				, GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating ? "0 AS IsRateAllowed" : WorkplaceExpressions.GetBookingRateAllowedExpression("IsRateAllowed")
                );
        }

        /// <summary>
        /// Fills in display text for booking instances that are not assets, whose InstanceDisplay
        /// the query leaves without an asset display value. The table must contain InstanceTypeID,
        /// InstanceAssetId, Instance and InstanceDisplay columns. Name lookup falls back to a
        /// case-insensitive match, so "InstanceAssetId" finds the InstanceAssetID alias. Values
        /// that cannot be parsed count as Guid.Empty.
        /// </summary>
        public static void FillInstanceDisplay(DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                Guid instanceTypeId = ConvertHelper.ParseGuid(row["InstanceTypeID"], Guid.Empty);
                bool hasNoInstanceAsset = ConvertHelper.ParseGuid(row["InstanceAssetId"], Guid.Empty) == Guid.Empty;
                // Rows qualify only when the instance has a type but no asset ID. Using a
                // non-short-circuit & makes no difference here, because both operands are plain
                // booleans already computed.
                if (instanceTypeId != Guid.Empty &
                    hasNoInstanceAsset)
                {
                    Guid instanceId = ConvertHelper.ParseGuid(row["Instance"], Guid.Empty);
                    string instanceDisplayString = BookingsHelper.GetBookingInstanceName(instanceTypeId, instanceId);
                    // An empty name from the lookup leaves the value returned by the query in
                    // place instead of blanking it.
                    if (!string.IsNullOrEmpty(instanceDisplayString))
                    {
                        row["InstanceDisplay"] = instanceDisplayString;
                    }
                }
            }
        }

        public static string GetBookingTitle(Guid bookingID)
        {
            // Passes a type name, not a class name, because GetObjectDisplayString reads type
            // metadata.
            return GetObjectDisplayString("SVCServiceBookingType", bookingID);
        }

        /// <summary>
        /// Returns string.Empty without querying when either argument is empty. Otherwise it reads
        /// the type's DisplayExpression and evaluates it against the object, then casts the result
        /// to string.
        /// </summary>
        public static string GetObjectDisplayString(string typeName, Guid objectId)
        {
            string title = string.Empty;
            if (!string.IsNullOrEmpty(typeName) && objectId != Guid.Empty)
            {
                string displayExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(typeName,
                    "DisplayExpression");
                title = (string)ObjectReader.GetValue(typeName, objectId, displayExpression);
            }
            return title;
        }

        /// <summary>
        /// COALESCE is non-null when at least one of the ten type markers is set, which limits rows
        /// to hardware assets. PortableStorageType appears here but has no AssetTypeOrder branch,
        /// so a row carrying only that marker sorts as 9.
        /// </summary>
        public static string GetBasicHardwareWhereExpression()
        {
            return @"(
					COALESCE(UsedInTypeSPSAssetTypeMobile, UsedInTypeSPSAssetTypeSIM, 
						UsedInTypeSPSAssetTypeNetworkDevice, UsedInTypeSPSAssetTypeSpecialDevice,
						UsedInTypeSPSComputerType, UsedInTypeSPSMonitorType,
						UsedInTypeSPSPrinterType, UsedInTypeSPSAssetTypeGenericPeripheralDevice,
                        UsedInTypeSPSAssetType, UsedInTypeSPSPortableStorageType) IS NOT NULL
					)";
        }

        public static SoftwareUsage[] GetBookingsSoftwareInfo(DataTable bookings)
        {
            // An empty table yields null rather than an empty array, so callers must check for
            // null.
            if (bookings.Rows.Count == 0)
                return null;
            // Needs TargetComputerID and SoftwareID columns, which the service bookings list
            // builder defines. Missing or unparseable values become Guid.Empty, and one info
            // object is produced per row, in row order.
            ServiceBookingInfo[] serviceBookingInfos =
                bookings.Rows.Cast<DataRow>().Select(
                    r =>
                        new ServiceBookingInfo()
                        {
                            TargetComputerId = ConvertHelper.ParseGuid(r["TargetComputerID"], Guid.Empty),
                            SoftwareId = ConvertHelper.ParseGuid(r["SoftwareID"], Guid.Empty)
                        }).ToArray();
            return SoftwareUsageHelper.GetBookingsSoftwareInfo(serviceBookingInfos);
        }

        internal static string GetRepairBookingScript(Guid bookingID)
        {
            // Produces a JavaScript call with the GUID in its default hyphenated form inside
            // single quotes, for example RepairService('xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx');.
            return String.Format("RepairService('{0}');", bookingID);
        }

        internal static string GetRateBookingScript(Guid bookingId)
        {
            // Uses the same format as the repair script, calling RateBooking with the quoted
            // booking GUID.
            return String.Format("RateBooking('{0}');", bookingId);
        }

        public static string GetChangesCurrentUserIsRequestorOrRecipientWhereExpression()
        {
            Guid userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // A change matches when the user initiated it, is its recipient, or is a member of its
            // recipient role. The same ID fills all three {0} slots.
            return string.Format(@"(Initiator = '{0}' OR Recipient = '{0}' OR RecipientRole.T(SPSSecurityClassRole).Members.ID = '{0}')", userId);
        }

        internal static bool IsNewConnectorLocation(Guid locationId)
        {
            // An empty ID returns false without a lookup. Otherwise the result is true only when
            // reading ID from SPSConnectorClassMDMLocation for this location yields nothing
            // parseable, meaning no such connector location object is found.
            return locationId != Guid.Empty && ConvertHelper.ParseGuid(ClassReader.GetValue("SPSConnectorClassMDMLocation", locationId, "ID"), Guid.Empty) == Guid.Empty;
        }
    }
}
