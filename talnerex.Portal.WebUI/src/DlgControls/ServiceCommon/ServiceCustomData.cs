/*
 * Validates and normalizes a service record before a dialog commit, and tracks whether the record
 * is new and what its last committed state was. On a refresh or commit-button event, PreActions
 * runs a fixed chain of checks over the object's SPSArticleClassBase row and related tables. Each
 * check either rewrites columns into a consistent form or throws an exception whose message comes
 * from this type's resources, and a throw stops the rest of the chain. Several checks query stored
 * data: combined services that contain this service, provisioning form details, device
 * configuration groups and approval workflow descriptors. OnCommit records the committed state of
 * a new record, and the blocking check later compares the edited state against that value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.DlgControls.Common;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Security;
using talnerex.Portal.BizLayer.Provisioning;
using ServiceDetectionMode = talnerex.SPS.Contracts.Portal.DataContracts.DemandDetectionType;
using ServiceUninstallationMode = talnerex.SPS.Contracts.Portal.DataContracts.ServiceUninstallation;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
    /// <summary>
    /// Holds data of the service dialog to check, if saved or has unsaved changes.
    /// </summary>
    public class ServiceCustomData : ICustomData
    {
        #region Constants

        public const string CustomKey = "PortalDisplayCustomData";

        /// <summary>
        /// Each entry is the stem from which ValidateCharges builds four column names; for example,
        /// "Repair" gives RepairCharge, AdditionalRepairCharge, AdditionalRepairService and
        /// AmountRepair.
        /// </summary>
        private static readonly string[] PricingModes = {"Installation","Repair","Uninstallation"};

        #endregion

        #region Private Static Fields

        /// <summary>
        /// Resource helper scoped to this type; every validation message below is looked up through
        /// it by key.
        /// </summary>
        private static readonly ResHelper Res = GRM.GetHelper(typeof(ServiceCustomData));

        #endregion
        #region Private Fields
        /// <summary>
        /// True until the first commit of a new record. While it is true,
        /// ValidateServiceBlockability treats the state as unchanged, and OnCommit still has to
        /// capture the committed state.
        /// </summary>
        private bool _isNew;
        #endregion
        /// <summary>
        /// Current state of the controller.
        /// </summary>
        /// <value>The state.</value>
        public int CurrentState { get; set; }

        /// <summary>
        /// Use custom detection rule (true) or use auto created expression depending on dependencies (null or false)
        /// </summary>
        /// <value>The state.</value>
        public bool? UseCustomDetectionRule { get; set; }

        /// <summary>
        /// A new record starts with CurrentState -1 and ignores the passed state. No state
        /// comparison can succeed until OnCommit stores the real value.
        /// </summary>
        public ServiceCustomData(bool isNew, int currentState)
        {
            _isNew = isNew;
            CurrentState = isNew ? -1 : currentState;
        }


        /// <summary>
        /// Finds into  the where services where the service with Id serviceObjectId is used in.
        /// </summary>
        /// <param name="serviceObjectId">The unique identifier.</param>
        /// <returns>Collection of ObjectId,Service Name pairs</returns>
        private static Dictionary<Guid, string> CombinedServicesWhereServiceIsUsed(Guid serviceObjectId)
        {
            // Keys are combined-service IDs and values are their names; an empty dictionary means
            // there is nothing to report.
            Dictionary<Guid, string> resultHash = new Dictionary<Guid, string>();

            // An unsaved object has no ID yet, so no element row can reference it.
            if (serviceObjectId == Guid.Empty)
                return resultHash;

            FragmentRequestBase request = new FragmentRequestBase(
                "SPSArticleGroupClassArticle",
                ColumnSelectOption.CoreTables,
                "ID, T(SPSArticleClassBase).Name as ServiceName");
            // Keeps only element rows whose Article is this service and whose
            // T(SPSCommonClassBase).State equals BvActive, so rows in any other state never
            // contribute to a blocking error.
            request.Where = string.Format("Article.[Expression-ObjectId]= '{0}' and T(SPSCommonClassBase).State = {1}", serviceObjectId, (int)ArticleState.BvActive);
            request.Load();

            foreach (DataRow dr in request.DataSet.Tables[0].Rows)
            {
                // When a service lists this one in several element rows, the query returns the
                // same ID more than once; the check below keeps the first name only. An
                // unparseable ID falls back to Guid.Empty.
                Guid serviceId = ConvertHelper.ParseGuid(dr["ID"], Guid.Empty);
                string name = dr["ServiceName"].ToString();

                if (!resultHash.ContainsKey(serviceId))
                    resultHash.Add(serviceId, name);
            }

            return resultHash;
        }

        #region ICustomData Members

        /// <summary>
        /// Validation runs only for RefreshAll and UserClicksNormalCommitButton; every other event
        /// passes through untouched. The checks run in a fixed order, and the first one that throws
        /// stops the rest. Later checks therefore rely on earlier ones, for example on
        /// ApplyCostCenterFrom being non-null by the time GetServiceDemandSettings reads it.
        /// </summary>
        public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
            switch (eventInfo.FireEvent)
            {
                /* fall through can be applied here*/
                case ControlEvent.RefreshAll:
                case ControlEvent.UserClicksNormalCommitButton:
                    SPSObject spsObject = eventInfo.SpsObject;
                    // Most checks below read and write this row in place, so their changes stay on
                    // the object being committed.
                    DataRow mainFragment =  spsObject["SPSArticleClassBase"];

                    // Runs first. It rejects a missing name or cost-center source, fills SSPName,
                    // AllowIdenticalInstances and CreateMultipleBookings, and normalizes
                    // SKU/Software before ValidateUsageDetection reads Software.
                    ValidateBaseAttributes(spsObject);
                    ValidateSccmProvisioningForm(spsObject);
                    ValidateUsageDetection(spsObject);
                    // Normalizes the base amount and the three charge-mode column groups after the
                    // base payment checks have passed.
                    ValidateCharges(mainFragment);
                    ValidateDawConfiguration(spsObject);

                    #region validate service elements assignments and dependencies
                    // Acts only on objects whose type is not the plain service type.
                    ValidateServiceElementDependencies(spsObject);
                    #endregion
                    // Runs last: it clears delivery-time bounds that come out zero, or rejects a
                    // minimum that is not below the maximum.
                    ValidateDeliveryTime(mainFragment);
                    break;
            }
        }

        public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
        }

        public void OnRollback(ControlEventInfo eventInfo)
        {
        }

        /// <summary>
        /// Only the first commit of a new record is captured. Later commits, and every commit of a
        /// record that was not new, leave CurrentState unchanged.
        /// </summary>
        public void OnCommit(ControlEventInfo eventInfo)
        {
            if (!_isNew)
                return;

            _isNew = false;
            // An unreadable State yields -1, which keeps the blocking check off because that check
            // requires a positive stored state.
            CurrentState = ConvertHelper.ParseInt(eventInfo.SpsObject["SPSCommonClassBase"]["State"], -1);
        }

    #endregion

        #region Config object helper methods

        /// <summary>
        /// Validates the base attributes.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        private void ValidateBaseAttributes(SPSObject dataObject)
        {
            // Get some special values
            int targetType = ConvertHelper.ParseInt(dataObject["SPSArticleClassBase"]["TargetType"], 0);
            // targetType above defaults to 0 when TargetType is null, and 0 is the value that
            // enables the AllowIdenticalInstances forcing below.
            DataRow baseFragment = dataObject["SPSArticleClassBase"];

            // Check name
            string name = ConvertHelper.ParseString(baseFragment["Name"], String.Empty);

            // Whitespace-only names count as missing.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new Exception(Res.GetTypeString("Error.Name.Required"));
            }

            // Required here because GetServiceDemandSettings later parses this column without a
            // default.
            if (baseFragment["ApplyCostCenterFrom"] is DBNull)
            {
                throw new Exception(Res.GetTypeString("Error.ApplyCostCenterFrom.Required"));
            }

            // Set SSP Name if empty;
            if (baseFragment["SSPName"] is DBNull) baseFragment["SSPName"] = baseFragment["Name"];

            // Validate pricing configuration
            ValidatePriceSettings(baseFragment);

            // force enumerable option for manual decisions.
            var process = ConvertHelper.ParseGuid(baseFragment["ProvisioningProcess"], Guid.Empty);
            // Workflow descriptor class of the chosen provisioning process; it drives both the
            // AllowIdenticalInstances rule and the SKU rule below.
            var descClassId = PortalConsts.GetWorkflowDescriptorClassId(process);
            // With TargetType 0, every provisioning process except MDM enrollment forces
            // AllowIdenticalInstances to 1.
            if (targetType == 0 && descClassId != PortalConsts.ProvisioningWorkflow_MDMEnrollment)
            {
                baseFragment["AllowIdenticalInstances"] = 1;
            }

            // A null value parses to -1. Only an explicit 0, or an object type other than
            // ServiceTypeID, sets CreateMultipleBookings to 1, and nothing here ever sets it back
            // to 0.
            int canBeBookedMultipleTimes = ConvertHelper.ParseInt(baseFragment["AllowIdenticalInstances"], -1);
            var targetIsPeriod = dataObject.TypeID != PortalConsts.ServiceTypeID;
            if (canBeBookedMultipleTimes == 0 || targetIsPeriod)
            {
                baseFragment["CreateMultipleBookings"] = 1;
            }

            Guid skuId = ConvertHelper.ParseGuid(baseFragment["SKU"], Guid.Empty);
            Guid softwareId = ConvertHelper.ParseGuid(baseFragment["Software"], Guid.Empty);
            // Asset-assignment workflows, matched by descriptor class or by one specific process
            // ID, require a SKU. They also drop any Software value, so only the SKU survives
            // below.
            if (descClassId == PortalConsts.ProvisioningWorkflow_AssignAsset
                || process == PortalConsts.ProvisioningWorkflow_AssignAssetNewCommonId)
            {
                if (skuId == Guid.Empty)
                    throw new Exception(Res.GetTypeString("Error.SKU.Required"));

                softwareId = Guid.Empty;
            }

            // A set SKU clears the Software column.
            if (skuId != Guid.Empty)
                baseFragment["Software"] = DBNull.Value;

            if (softwareId != Guid.Empty)
                baseFragment["SKU"] = DBNull.Value;

            // These run after the SKU/Software normalization; ValidateServiceBlockability may also
            // query the database.
            ValidateServiceBlockability(dataObject, baseFragment);
            ValidateDates(baseFragment);
            ValidatePaymentMethod(baseFragment);
            ValidateTechnicalOwner(baseFragment);
        }

        /// <summary>
        /// The as-cast yields null both for DBNull and for any value not boxed as int; in both
        /// cases nothing is checked.
        /// </summary>
        private static void ValidatePriceSettings(DataRow baseFragment)
        {
            int? paymentMethod = baseFragment["PaymentMethod"] as int?;
            switch (paymentMethod)
            {
                // DoNotSet leaves the switch after defaulting the cycle to Single, so it still
                // goes through the Amount check. Any other non-null value goes straight to that
                // check.
                case (int)PaymentMethod.DoNotSet:
                    // Set default value
                    baseFragment["PaymentCycle"] = PaymentCycle.Single;
                    break;
                case null:
                    return;
            }

            // PackageCount is exempt because ValidateCharges later sets its Amount to 0.
            if (paymentMethod != (int)PaymentMethod.PackageCount
                && baseFragment.IsNull("Amount"))
            {
                throw new Exception(Res.GetTypeString("Error.Amount.Required"));
            }
        }

        /// <summary>
        /// Prevents a type-assigned existing service from moving out of BvActive into another state
        /// while active combined services still contain it.
        /// </summary>
        private void ValidateServiceBlockability(SPSObject dataObject, DataRow baseFragment)
        {
            int currentState = ConvertHelper.ParseInt(dataObject["SPSCommonClassBase"]["State"], -1);
            // True only for an existing record whose stored and current states are both positive
            // and differ. For example, stored CurrentState 5 and edited State 7 give true, while a
            // new record (CurrentState -1) never does.
            bool stateChanged = !_isNew
                && CurrentState > 0
                && currentState > 0
                && (currentState != CurrentState);

            Guid usedInTypeGuid = ConvertHelper.ParseGuid(baseFragment["UsedInTypeSPSArticleTypeService"], Guid.Empty);
            bool isUsedInType = (usedInTypeGuid != Guid.Empty);

            // Nothing to check unless the service has a UsedInType assignment and its state
            // changed.
            if (!(isUsedInType && stateChanged))
                return;

            // Changing into BvActive is always allowed; only changes into other states are
            // checked.
            if (currentState == (int)ArticleState.BvActive)
                return;

            Dictionary<Guid, string> serviceDictionary = CombinedServicesWhereServiceIsUsed(dataObject.ObjectID);

            if (serviceDictionary.Count == 0)
                return;

            // With the two empty entries, the joined list begins with two line breaks before the
            // first service name.
            List<string> services = new List<string>
                {
                    string.Empty,
                    string.Empty
                };
            services.AddRange(serviceDictionary.Values);

            // Display text of the new state, which fills the message's second placeholder.
            string serviceStatus = PickupBroker.Instance.GetPickupValueString(
                "SPSCommonPickupObjectStatus", "DisplayString", "Value", currentState);

            string errorMessageFormat = Res.GetTypeString("Error.ServiceCannotBeBlocked.Error");
            var errorMessage = string.Format(errorMessageFormat,
                                             string.Join(Environment.NewLine, services.ToArray()),
                                             serviceStatus);

            throw new Exception(errorMessage);
        }

        /// <summary>
        /// A technical owner is required only when the approval process equals the fixed GUID
        /// below. Any other process, or none, passes.
        /// </summary>
        private static void ValidateTechnicalOwner(DataRow baseFragment)
        {
            //Process Workflow
            Guid processWorkflow = new Guid("0E1C2572-F1FB-E111-C786-002556CC0845");

            //Get approval process
            var approvalProcess = ConvertHelper.ParseGuid(baseFragment["ApprovalProcess"], Guid.Empty);

            //Get Technical Owner
            var technicalOwner = ConvertHelper.ParseGuid(baseFragment["TechnicalOwner"], Guid.Empty); 

            // Check is Technical Owner required or not. If the technical owner value is empty in process workflow, then throw exception
            if (approvalProcess == processWorkflow && technicalOwner == Guid.Empty)
            {
                throw new Exception(Res.GetTypeString("Error.TechnicalOwner.Required"));
            }
        }

        private static void ValidatePaymentMethod(DataRow baseFragment)
        {
            if (baseFragment.IsNull("PaymentMethod"))
                return;

            // Repeats the Amount requirement after the other base checks. A null method returned
            // just above, so only non-PackageCount methods with no Amount throw.
            PaymentMethod paymentMethod = (PaymentMethod) ConvertHelper.ParseInt(baseFragment["PaymentMethod"]);

            if (paymentMethod != PaymentMethod.PackageCount
                && baseFragment.IsNull("Amount"))
            {
                throw new Exception(Res.GetTypeString("Error.Amount.Required"));
            }
        }

        /// <summary>
        /// Values not stored as DateTime, including DBNull, are treated as open-ended and skip the
        /// check.
        /// </summary>
        private static void ValidateDates(DataRow baseFragment)
        {
            DateTime? fromDate = baseFragment["ActiveFrom"] is DateTime
                ? ConvertHelper.ParseDateTime(baseFragment["ActiveFrom"]) : (DateTime?)null;

            DateTime? toDate = baseFragment["ActiveUntil"] is DateTime
                ? ConvertHelper.ParseDateTime(baseFragment["ActiveUntil"]) : (DateTime?)null;

            // The range must be strictly increasing, so equal from and until dates are rejected.
            if (fromDate.HasValue && toDate.HasValue && (fromDate.Value >= toDate.Value))
            {
                throw new Exception(Res.GetTypeString("Error.ValidityRange.Error"));
            }
        }

        /// <summary>
        /// Regenerates the stored detection SQL from the current settings on every validation run.
        /// </summary>
        private void ValidateUsageDetection(SPSObject dataObject)
        {
            DataRow baseFragment = dataObject["SPSArticleClassBase"];
            // Both SQL columns are cleared first, so a service whose settings no longer yield an
            // expression keeps no stale SQL.
            baseFragment["UsageDetectionSQL"] = DBNull.Value;
            baseFragment["ObsoleteDetectionSQL"] = DBNull.Value;

            // UseCustomDetectionRule comes from the dialog state held on this instance, not from
            // the row.
            UsageDetectionData prerequisities = new UsageDetectionData
                                                 {
                                                     UsageDetectionMode = (ServiceDetectionMode)ConvertHelper.ParseInt(baseFragment["UsageDetectionMode"], -1),
                                                     Software = ConvertHelper.ParseGuid(baseFragment["Software"], Guid.Empty),
                                                     TargetType = (ServiceTargetType)ConvertHelper.ParseInt(baseFragment["TargetType"], 0),
                                                     ObjectTypeId = dataObject.TypeID,
                                                     UseCustomDetectionRule = UseCustomDetectionRule
                                                 };

            DemandDetectionExpressionSettings demandSettings = GetServiceDemandSettings(baseFragment);
            // A null result means no detection expression applies, and both SQL columns stay
            // empty.
            DemandDetectionExpression expression = DemandDetectionValidator.ValidateUsageDetection(prerequisities, demandSettings);

            if (expression == null)
                return;

            // Only an AutoCreateUninstallationBookings value of 1 adds the obsolete-detection SQL;
            // null counts as 0.
            var createObsoleteExpression = ConvertHelper.ParseInt(baseFragment["AutoCreateUninstallationBookings"], 0) == 1;

            var expressionBuilder = new DemandDetectionExpressionBuilder(demandSettings, true);

            // SQL generation runs inside this security context, and the early return below still
            // disposes it.
            using (new SpsBizLogicSecurityContext())
            {
                baseFragment["UsageDetectionSQL"] = DemandDetectionValidator.GetQuerySql(expression);

                if (!createObsoleteExpression)
                    return;

                // The obsolete expression comes from the builder, which uses the same demand
                // settings, not from the validated expression.
                DemandDetectionExpression obsoleteExpression = expressionBuilder.GetDetectionExpression(true);
                baseFragment["ObsoleteDetectionSQL"] = DemandDetectionValidator.GetQuerySql(obsoleteExpression);
            }
        }

        /// <summary>
        /// Reads provisioning form details either from this object's open provisioning dialog
        /// session or, if there is none, from the stored service form. It then checks the uninstall
        /// setup and, for MDM forms, the device configuration group.
        /// </summary>
        private static void ValidateSccmProvisioningForm(SPSObject dataObject)
        {
            Guid serviceFormGuid = ConvertHelper.ParseGuid(dataObject["SPSArticleClassBase"]["ServiceForm"], Guid.Empty);
            // An empty ID means no provisioning dialog session is open for this object.
            var provisioniongSessionId = ProvisioningDialog.GetProvisioniongSessionId(dataObject.ObjectID);
            Guid installProgramId = Guid.Empty, uninstallProgramId = Guid.Empty;
            string packageId = null;
            bool isSccm = false, isMdm = false;
            Guid mdmConfigurationGroup = Guid.Empty;

            // Session data is used in preference to the stored form when both exist.
            if (provisioniongSessionId != Guid.Empty)
            {
                // Load from session
                SPSObject sessionData = ObjectWriter.Instance.GetSessionObject(provisioniongSessionId, 10000);
                // The SCCM table is checked first; a session with neither table leaves both flags
                // false.
                if (sessionData.ObjectDataSet.Tables.Contains("SVCServiceProvisioningSCCMClassBase"))
                {
                    installProgramId = ConvertHelper.ParseGuid(sessionData["SVCServiceProvisioningSCCMClassBase"]["ProgramID"], Guid.Empty);
                    uninstallProgramId = ConvertHelper.ParseGuid(sessionData["SVCServiceProvisioningSCCMClassBase"]["UninstallProgramID"], Guid.Empty);
                    packageId = ConvertHelper.ParseString(sessionData["SVCServiceProvisioningSCCMClassBase"]["PackageID"], "");
                    isSccm = true;
                }
                else if (sessionData.ObjectDataSet.Tables.Contains("SVCServiceProvisioningClassBaseMDMEnrollment"))
                {
                    isMdm = true;
                    mdmConfigurationGroup = ConvertHelper.ParseGuid(sessionData["SVCServiceProvisioningClassBaseMDMEnrollment"]["DeviceConfigurationGroup"], Guid.Empty);
                }

                //Release Session
                ObjectWriter.Instance.ReleaseSession(provisioniongSessionId);
            }
            else if (serviceFormGuid != Guid.Empty)
            {
                // One request reads both form kinds; the SCCMID and MDMID columns tell which kind
                // the stored form is.
                FragmentRequest csrCtrl = new FragmentRequest(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
                    serviceFormGuid,
                    ColumnSelectOption.CoreTables,
                    "T(SVCServiceProvisioningSCCMClassBase).ID as SCCMID, " +
                    "T(SVCServiceProvisioningSCCMClassBase).UninstallProgramID as UninstallProgramID, " +
                    "T(SVCServiceProvisioningSCCMClassBase).ProgramID as ProgramID, " +
                    "T(SVCServiceProvisioningSCCMClassBase).PackageID as PackageID, " +
                    "T(SVCServiceProvisioningClassBaseMDMEnrollment).ID as MDMID, " +
                    "T(SVCServiceProvisioningClassBaseMDMEnrollment).DeviceConfigurationGroup as DeviceConfigurationGroup");

                csrCtrl.Load();

                // A non-empty SCCMID marks an SCCM form; absent columns parse to Guid.Empty or an
                // empty string.
                isSccm = ConvertHelper.ParseGuid(csrCtrl.SpsFragment["SCCMID"], Guid.Empty) != Guid.Empty;
                installProgramId = ConvertHelper.ParseGuid(csrCtrl.SpsFragment["ProgramID"], Guid.Empty);
                uninstallProgramId = ConvertHelper.ParseGuid(csrCtrl.SpsFragment["UninstallProgramID"], Guid.Empty);
                packageId = ConvertHelper.ParseString(csrCtrl.SpsFragment["PackageID"], "");
                isMdm = ConvertHelper.ParseGuid(csrCtrl.SpsFragment["MDMID"], Guid.Empty) != Guid.Empty;
                mdmConfigurationGroup = ConvertHelper.ParseGuid(csrCtrl.SpsFragment["DeviceConfigurationGroup"], Guid.Empty);
            }

            //Check valid setting of uninstallprogram when canrequestremoval is true
            if (isSccm && dataObject["SPSArticleClassBase"]["UninstallationMode"] != DBNull.Value && Convert.ToInt16(dataObject["SPSArticleClassBase"]["UninstallationMode"]) != (int)ServiceUninstallationMode.NeverUninstalled
                    && uninstallProgramId == Guid.Empty && !string.IsNullOrEmpty(packageId))
            {
                // Thrown when an SCCM form with a package allows uninstallation (any
                // UninstallationMode other than NeverUninstalled) but names no uninstall program.
                // A null mode skips the check.
                throw new ApplicationException(Res.GetTypeString("Error.CanRequestRemovalSetError"));
            }

            if (isMdm)
            {
                // Failures there also set the service state before throwing.
                CheckMdmConfigurationGroup(dataObject, mdmConfigurationGroup);
            }
        }

        /// <summary>
        /// Validates the delivery time.
        /// </summary>
        /// <param name="baseFragment">The base fragment.</param>
        private static void ValidateDeliveryTime(DataRow baseFragment)
        {
            //minimum time
            int? minDeliveryDuration = baseFragment.Field<int?>("MinDeliveryTime");
            int? minDeliveryDurationUnit = baseFragment.Field<int?>("MinDeliveryTimeUnit");

            //max time
            int? maxDeliveryDuration = baseFragment.Field<int?>("MaxDeliveryTime");
            int? maxDeliveryDurationUnit = baseFragment.Field<int?>("MaxDeliveryTimeUnit");

            // Null durations and units default to 0 before conversion.
            TimeSpan minSpan = OrderProgressHelper.GetDeliveryTime(
                minDeliveryDuration.GetValueOrDefault(),
                (SLATimeUnit)minDeliveryDurationUnit.GetValueOrDefault());

            TimeSpan maxSpan = OrderProgressHelper.GetDeliveryTime(
                maxDeliveryDuration.GetValueOrDefault(),
                (SLATimeUnit)maxDeliveryDurationUnit.GetValueOrDefault());

            // When both spans are set, the minimum must be strictly shorter. For example, a
            // 48-hour minimum with a 24-hour maximum throws, and equal spans throw too.
            if (minSpan != TimeSpan.Zero && maxSpan != TimeSpan.Zero)
            {
                if (minSpan >= maxSpan)
                {
                    throw new Exception(Res.GetTypeString("Error.DeliveryTimeReverted"));
                }
            }
            else
            {
                // A bound whose span comes out zero has its value and unit cleared together, so
                // the row never keeps half of a bound.
                if (minSpan == TimeSpan.Zero)
                {
                    baseFragment["MinDeliveryTime"] = DBNull.Value;
                    baseFragment["MinDeliveryTimeUnit"] = DBNull.Value;
                }

                if (maxSpan == TimeSpan.Zero)
                {
                    baseFragment["MaxDeliveryTime"] = DBNull.Value;
                    baseFragment["MaxDeliveryTimeUnit"] = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Checks the paymentmethod and installation charge related fragments for completeness and correct settings 
        /// </summary>
        /// <param name="baseFragment">The base fragment.</param>
        private static void ValidateCharges(DataRow baseFragment)
        {
            // PackageCount services carry no base amount, so Amount is reset to 0.
            if (!baseFragment.IsNull("PaymentMethod"))
            {
                PaymentMethod method = (PaymentMethod)ConvertHelper.ParseInt(baseFragment["PaymentMethod"]);
                if (method == PaymentMethod.PackageCount)
                {
                    baseFragment["Amount"] = 0;
                }
            }

            // Each pricing mode is handled independently under the same rules. A null mode column
            // leaves that mode's other columns untouched.
            foreach (var pricingMode in PricingModes)
            {
                string modeAttribute = $"{pricingMode}Charge";
                string additionalInstallationChargeAttribute = $"Additional{pricingMode}Charge";
                string additonalInstallationServiceAttribute = $"Additional{pricingMode}Service";
                string amountAttribute = $"Amount{pricingMode}";

                if (baseFragment.IsNull(modeAttribute))
                // if no mode setting is set, proceed with next mode setting
                {
                    continue;
                }

                // Trace for "Installation" set to FixedInstallationCharge:
                // AdditionalInstallationCharge must be set, AdditionalInstallationService is
                // cleared, and AmountInstallation becomes 0.
                InstallationCharge installaionChargeMode = (InstallationCharge)ConvertHelper.ParseInt(baseFragment[modeAttribute]);
                if (installaionChargeMode == InstallationCharge.FixedInstallationCharge)
                {
                    if (baseFragment.IsNull(additionalInstallationChargeAttribute))
                    {
                        // The message key is built from the column name, for example
                        // Missing.AdditionalRepairCharge.
                        throw new Exception(Res.GetTypeString("Missing." + additionalInstallationChargeAttribute));
                    }
                }
                else
                    baseFragment[additionalInstallationChargeAttribute] = 0.00M;

                // ServicePackageCharge needs both the service and a positive amount. Any other
                // mode clears the service and zeroes the amount.
                if (installaionChargeMode == InstallationCharge.ServicePackageCharge)
                {
                    if (baseFragment.IsNull(additonalInstallationServiceAttribute) || baseFragment.IsNull(amountAttribute))
                    {
                        throw new Exception(Res.GetTypeString("Missing." + additonalInstallationServiceAttribute));
                    }
                }
                else
                {
                    baseFragment[additonalInstallationServiceAttribute] = DBNull.Value;
                    baseFragment[amountAttribute] = 0;
                }

                // Catches an amount that is set but zero or negative; the cast unboxes the stored
                // value as int.
                if (installaionChargeMode == InstallationCharge.ServicePackageCharge && (int)baseFragment[amountAttribute] <= 0)
                {
                    throw new Exception(Res.GetTypeString("Missing." + additonalInstallationServiceAttribute));
                }
            }
        }

        /// <summary>
        /// Service objects are skipped. For other object types, each live element row needs a valid
        /// target provider, and the target-to-element edges must not form a cycle.
        /// </summary>
        private static void ValidateServiceElementDependencies(SPSObject serviceObject)
        {
            if (serviceObject.TypeID == PortalConsts.ServiceTypeID)
                return;

            // build graph only for service elements
            Digraph graph = new Digraph();

            // A missing element table means there is nothing to validate.
            var serviceElementsTable = serviceObject.ObjectDataSet.Tables["SPSArticleGroupClassArticle"];

            if (serviceElementsTable == null)
                return;

            // Deleted and detached rows are excluded because reading their current values would
            // throw.
            var serviceElements =
                from DataRow r in serviceElementsTable.Rows
                where r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached
                select r;

            foreach (var serviceElement in serviceElements)
            {
                var serviceElementId = serviceElement.Field<Guid>("ID");
                var serviceElementService = serviceElement.Field<Guid>("Article");

                // Target references of this element, read from the related
                // TargetSubscribersServices list and keyed by the element ID.
                var elementTargetsRef = serviceObject.Related["SPSArticleGroupClassArticle", "TargetSubscribersServices"].GetRef(serviceElementId);

                var targetsProvided = from Guid id in elementTargetsRef select id;

                // example: ServiceA contains required ElementA. ElementA is required by ServiceB and at least one 
                // targetreference of ElementA should also be provided by ServiceA, so ServiceA would be able to 
                // offer ElementB

                bool useRequiredElements = serviceElement.Field<int>("TargetSourceType") != (int)ServiceSetTargetSourceType.Dependency;

                // Elements whose TargetSourceType is not Dependency are accepted outright. A
                // Dependency element needs at least one target for which IsValidTargetProvider
                // succeeds. Every target still adds an edge from target to element, so the cycle
                // check sees all references.
                foreach (var target in targetsProvided)
                {
                    if (!useRequiredElements && ServiceSetHelper.IsValidTargetProvider(serviceObject, target, serviceElementService))
                    {
                        useRequiredElements = true;
                    }

                    graph.AddEdge(target, serviceElementId);
                }

                if (useRequiredElements)
                    continue;

                // Reached only for an unsatisfied Dependency element; the service name and the
                // element's Order position go into the message.
                var serviceName = talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(PortalConsts.ServiceClassName, serviceElementService, "Name") as string;
                var elementPosition = serviceElement.Field<int?>("Order");

                throw new Exception(Res.GetTypeString("Error.NoValidTargetProvider", serviceName, elementPosition));
            }

            // Runs only after every element has passed, so a missing provider is reported before a
            // cycle.
            if (!graph.IsAcyclic)
                throw new Exception(Res.GetTypeString("Error.ChildrenCyclicDependencies"));
        }

        /// <summary>
        /// Skipped when no group is set or the service state is already 1014. Every failure below
        /// sets the service state to 1014 before throwing.
        /// </summary>
        private static void CheckMdmConfigurationGroup(SPSObject serviceObject, Guid configGroupId)
        {
            int serviceState = ConvertHelper.ParseInt(serviceObject["SPSCommonClassBase"]["State"], -1);

            if (configGroupId == Guid.Empty || serviceState == 1014)
                return;

            FragmentRequestBase csrCtrl = new FragmentRequestBase(
                "SPSDeviceConfigurationGroupClassBase",
                ColumnSelectOption.CoreTables,
                "Name, GroupID, TokenRequired, ActivationCode, T(SPSCommonClassBase).State as GroupState, MDMID");

            csrCtrl.Where = string.Format("ID = '{0}'", configGroupId);
            csrCtrl.Load();

            // A group ID that no longer loads is not treated as an error.
            if (csrCtrl.DataSet.Tables["SPSDeviceConfigurationGroupClassBase"].Rows.Count <= 0)
                return;

            var fragment = csrCtrl.DataSet.Tables[0].Rows[0];
            var configGroupName = ConvertHelper.ParseString(fragment["Name"], string.Empty);
            var activationCode = ConvertHelper.ParseString(fragment["ActivationCode"], string.Empty);
            var groupID = ConvertHelper.ParseString(fragment["GroupID"], string.Empty);
            // Only a stored 1 counts as token required; null parses to -1.
            var tokenRequired = ConvertHelper.ParseInt(fragment["TokenRequired"], -1) == 1;
            var groupState = ConvertHelper.ParseInt(fragment["GroupState"], -1);
            var mdmId = ConvertHelper.ParseInt(fragment["MDMID"], 0);

            // Group state 8002 fails before any content check.
            if (groupState == 8002)
            {
                serviceObject["SPSCommonClassBase"]["State"] = 1014;
                throw new Exception(string.Format(Res.GetTypeString("Error.MDM.InactiveDeviceConfigurationGroup"), configGroupName));
            }

            // A nonzero numeric value parsed from MDMID skips the token, group ID and activation
            // code checks.
            if (mdmId != 0)
                return; // no check for incomplete office 365 or wifi group

            // Token, group ID and activation code are checked in that order, each with its own
            // message.
            if (!tokenRequired)
            {
                serviceObject["SPSCommonClassBase"]["State"] = 1014;
                throw new Exception(string.Format(Res.GetTypeString("Error.MDM.TokenRequiredNotSet"), configGroupName));
            }

            if (string.IsNullOrEmpty(groupID))
            {
                serviceObject["SPSCommonClassBase"]["State"] = 1014;
                throw new Exception(string.Format(Res.GetTypeString("Error.MDM.GroupIdIsEmpty"), configGroupName));
            }

            // A non-empty activation code completes the group.
            if (!string.IsNullOrEmpty(activationCode) || ConvertHelper.ParseInt(serviceObject["SPSCommonClassBase"]["State"], -1) == 1014)
                return;

            serviceObject["SPSCommonClassBase"]["State"] = 1014;
            throw new Exception(string.Format(Res.GetTypeString("Error.MDM.GroupActivationCode"), configGroupName));
        }

        /// <summary>
        /// Only approval processes recognized as dynamic approval workflows need defined steps; any
        /// other process passes.
        /// </summary>
        private static void ValidateDawConfiguration(SPSObject serviceObject)
        {
            var approvalProcessId = ConvertHelper.ParseGuid(serviceObject["SPSArticleClassBase"]["ApprovalProcess"], Guid.Empty);
            Guid wfDescriptorType = Guid.Empty;

            // The out value is the descriptor type under which the steps are stored.
            if (approvalProcessId != Guid.Empty && CheckApprovalProcessIsDaw(approvalProcessId, out wfDescriptorType))
            {
                if (!DawStepsAreDefined(wfDescriptorType))
                    throw new Exception(string.Format(Res.GetTypeString("Error.DAW.ApprovalStepsNotDefined")));
            }
        }

        private static bool CheckApprovalProcessIsDaw(Guid approvalProcessId, out Guid wfDescriptorType)
        {
            wfDescriptorType = Guid.Empty;

            // Loads the workflow descriptor of the approval process by its component ID.
            var wfDescriptors = FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("PLWEWorkflowDescriptorClassBase"),
                        "CodeAssembly as CodeAssembly, UsedInTypePLWEWorkflowDescriptorType as UsedInTypePLWEWorkflowDescriptorType",
                        String.Format("T(PLSLWorkflowComponentClassCommon).ID='{0}'", approvalProcessId));

            // Zero matching descriptors and several matching descriptors both count as not a
            // dynamic approval workflow.
            if (wfDescriptors.Rows.Count == 0 || wfDescriptors.Rows.Count > 1)
                return false;

            // The out parameter is set before the assembly test, so it can be non-empty even when
            // false is returned; the caller uses it only on true.
            wfDescriptorType = ConvertHelper.ParseGuid(wfDescriptors.Rows[0]["UsedInTypePLWEWorkflowDescriptorType"], Guid.Empty);

            var codeAssembly = wfDescriptors.Rows[0].GetRowValue<string>("CodeAssembly");
            // Recognition is an exact, case-sensitive comparison with one fixed assembly name.
            return !String.IsNullOrEmpty(codeAssembly) && codeAssembly == "Valnonex.CUST.Workflows.DynamicApprovalWorkflow";
        }

        private static bool DawStepsAreDefined(Guid approvalProcessTypeId)
        {
            // An empty descriptor type counts as no steps, which makes the caller throw.
            if (approvalProcessTypeId == Guid.Empty)
                return false;

            var steps = FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("CUSTM42DynamicApprovalWorkflowConfigClassStep"),
                        "ApprovalUserControlName as ApprovalUserControlName",
                        String.Format("UsedInTypePLWEWorkflowDescriptorType='{0}'", approvalProcessTypeId));

            // A single step row is enough.
            return steps.Rows.Count > 0;
        }

        /// <summary>
        /// Builds the demand settings from the service row; ValidateUsageDetection passes them both
        /// to validation and to the expression builder.
        /// </summary>
        private static DemandDetectionExpressionSettings GetServiceDemandSettings(DataRow serviceRow)
        {
            Guid provisioningProcessId = ConvertHelper.ParseGuid(serviceRow["ProvisioningProcess"], Guid.Empty);
            // When the process's descriptor class resolves, that class ID becomes
            // ProvisioningProcessID; when it resolves to Guid.Empty, the raw process ID is used
            // instead.
            var provWorkflowType = PortalConsts.GetWorkflowDescriptorClassId(provisioningProcessId);

            var demandSettings = new DemandDetectionExpressionSettings
            {
                ServiceID = ConvertHelper.ParseGuid(serviceRow["ID"]),
                ProvisioningProcessID = (provWorkflowType != Guid.Empty ? provWorkflowType : provisioningProcessId),

                AsqlFilterStatement = ConvertHelper.ParseString(serviceRow["ASQLFilterStatement"], String.Empty),
                AsqlInstanceStatement = ConvertHelper.ParseString(serviceRow["ASQLInstanceStatement"], String.Empty),
                AsqlTargetStatement = ConvertHelper.ParseString(serviceRow["ASQLTargetStatement"], String.Empty),
                AsqlBookingConsumerStatement = ConvertHelper.ParseString(serviceRow["ASQLBookingConsumerStatement"], String.Empty),
                AsqlCustomCommentStatement = ConvertHelper.ParseString(serviceRow["ASQLCustomCommentStatement"], String.Empty),
                AsqlCustomPriceStatement = ConvertHelper.ParseString(serviceRow["ASQLCustomPriceStatement"], String.Empty),

                ApplyCostCenterFrom = (ServiceApplyCostCenterFrom)ConvertHelper.ParseInt(serviceRow["ApplyCostCenterFrom"])
            };

            return demandSettings;
        }

        #endregion

    }
}
