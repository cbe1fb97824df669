/*
 * Creates license demand objects in three ways: a single demand from a prepared LicenseDemandInfo,
 * manual demands for each software and target pair, and anonymous demands for each software. Every
 * path writes fields through SetDemandProperties, which marks the demand New/RecalculatePending,
 * then saves the object and, when automatic recalculation is on, saves again if the count
 * expression yields a different count. CreateDemand completes its transaction only when the
 * repository reports no other demand for the same target and software. Manual registration reuses
 * an existing demand for a pair and clears its assignments. Both register methods return the
 * requested count summed over each demand they handle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;
using Valnonex.Common;
using System.Diagnostics.CodeAnalysis;
using LicenseTransfer = talnerex.LicenseManager.BizLogic.Components.LicenseTransfer;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
    [ExcludeFromCodeCoverage]
    internal static class LicenseDemandFactory
    {
        /// <summary>
        /// Creates one demand inside its own process context and transaction, and activates its
        /// license requirement only when no duplicate was found.
        /// </summary>
        public static void CreateDemand(Guid newDemandObjId, LicenseDemandInfo demandInfo)
        {
            LogHelper.Log.Debug($"Creating demand: '{newDemandObjId}', software '{demandInfo.Software}', target '{demandInfo.Target}', source '{demandInfo.Source}'");

            Guid duplicateDemandId;
            using (var context = ProcessManager.Instance.CreateContext("Create demand", ProcessHelper.RegisterManualDemandProcess, newDemandObjId))
            {
                var demandObj = ObjectRequest.CreateObject(DataSchemaHelper.LCMLicenseDemandTypeId, newDemandObjId);
                using (var ta = context.CreateTransactionScope())
                {
                    SetDemandProperties(demandObj, demandInfo);
                    // The object is saved before the count is recalculated, because the
                    // recalculation is given only the demand id.
                    demandObj.Update();

                    int recalculatedCount;
                    // The second update runs only when the expression result differs from the
                    // requested count.
                    if (demandInfo.RecalculateCountAutomatically && IsRecalculatedCountDiffers(newDemandObjId, demandInfo, out recalculatedCount))
                    {
                        demandInfo.Count = recalculatedCount;
                        demandObj["LCMLicenseDemandClassBase"]["Count"] = recalculatedCount;
                        demandObj.Update();
                    }

                    var duplicateFound = DuplicatedDemandExists(demandInfo, demandObj.ID, out duplicateDemandId);
                    // When a duplicate exists, Complete is skipped, so the transaction scope ends
                    // without being completed.
                    if (!duplicateFound)
                        ta.Complete();
                }
            }

            // duplicateDemandId is always assigned inside the transaction block, and an empty
            // value means no duplicate was found.
            if (duplicateDemandId == Guid.Empty)
            {
                BizLogicStateManager.Instance.ActivateLicenseRequirement(newDemandObjId, false);
            }
        }

        /// <summary>
        /// Регистрация манульной потребности
        /// </summary>
        public static int RegisterManualDemands(RegisterDemandsInfo registerDemandsInfo)
        {
            // Registers a manual demand for every pair of requested software and requested target,
            // and returns Count times the number of pairs handled. For example, 2 software items
            // and 3 targets with Count 4 give 24.
            var registerCount = 0;
            // Loads the id, license model and language of each requested software item, filtered
            // by SoftwareIDs.
            FragmentRequestBase slRequest = new FragmentRequestBase("SPSSoftwareClassBase", ColumnSelectOption.AllSelectable, "ID AS SoftwareID, LicenseModel, Language");
            slRequest.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", registerDemandsInfo.SoftwareIDs);
            slRequest.SuppressSecurityColumns = true;
            slRequest.SuppressTypeIDHelperColumn = true;
            slRequest.Load();

            // Loads each requested target together with its cost center, location and OU.
            FragmentRequestBase soRequest = new FragmentRequestBase("LCMDemandEntityClassBase", ColumnSelectOption.AllSelectable, "ID, T(SPSCommonClassBase).CostCenter as CostCenter, T(SPSCommonClassBase).Location as Location, T(SPSCommonClassBase).OU as OU");
            soRequest.Where = DataLayerHelper.BuildInCondition("ID", registerDemandsInfo.TargetIDs);
            soRequest.SuppressSecurityColumns = true;
            soRequest.SuppressTypeIDHelperColumn = true;
            soRequest.Load();

            // Holds the software ids already handled, so that a software row returned twice
            // registers its demands only once.
            var processedSWIds = new List<Guid>();
            foreach (DataRow sRow in slRequest.DataSet.Tables[0].Rows)
            {
                var softwareId = ConvertHelper.ParseGuid(sRow["SoftwareID"]);
                // An override model applies to all software, and otherwise each software's own
                // model is used, falling back to DefaultLicenseModel when that is missing.
                var licenseModel = registerDemandsInfo.OverridedLicenseModel == Guid.Empty
                    ? ConvertHelper.ParseGuid(sRow["LicenseModel"], DataSchemaHelper.DefaultLicenseModel)
                    : registerDemandsInfo.OverridedLicenseModel;

                //NOTE: Дополнительная защита от регистрации дубликатов (Для подстраховки, для случая с некорректным триггером СПС)
                if (processedSWIds.Contains(softwareId)) continue;

                foreach (DataRow oRow in soRequest.DataSet.Tables[0].Rows)
                {
                    var soId = ConvertHelper.ParseGuid(oRow["ID"]);
                    // Missing ownership values fall back to the global cost center, location and
                    // org unit ids.
                    var ccId = ConvertHelper.ParseGuid(oRow["CostCenter"], LicenseTransfer.GlobalCostCenterID);
                    var locId = ConvertHelper.ParseGuid(oRow["Location"], LicenseTransfer.GlobalLocationID);
                    var ouId = ConvertHelper.ParseGuid(oRow["OU"], LicenseTransfer.GlobalOrgUnitID);

                    var demandInfo = new LicenseDemandInfo
                    {
                        Software = softwareId,
                        Target = soId,
                        OU = ouId,
                        Location = locId,
                        CostCenter = ccId,
                        Count = registerDemandsInfo.Count,
                        LicenseModel = licenseModel,
                        Source = LicenseDemandSource.Manual,
                        RecalculateCountAutomatically = registerDemandsInfo.RecalculateCountAutomatically
                    };

                    // An empty id means no demand exists yet for this target and software, so a
                    // new one is created.
                    var demandObjId = LicenseDemandRepository.GetDemandObjId(demandInfo.Target, demandInfo.Software);
                    var createNewDemand = demandObjId == Guid.Empty;
                    // Each pair gets its own process context, which is closed before assignments
                    // are removed and the requirement is activated.
                    using (ProcessManager.Instance.CreateContext("Register manual demand", ProcessHelper.RegisterManualDemandProcess))
                    {
                        SPSObject demandObj;
                        if (createNewDemand)
                        {
                            demandObjId = SequentialGuid.NewSqlGuid();
                            demandObj = ObjectRequest.CreateObject(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId);
                        }
                        else
                        {
                            demandObj = ObjectRequest.GetSPSObject(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId);
                        }

                        InitManualDemand(demandObj, demandInfo, registerDemandsInfo.RequestorID, registerDemandsInfo.Reason);
                    }

                    // An existing demand is re-initialised as manual, so its previous assignments
                    // are removed.
                    if (!createNewDemand)
                    {
                        UnAssignmentLicenseDemandManager.Instance.RemoveAllDemandAssignments(demandObjId);
                    }

                    BizLogicStateManager.Instance.ActivateLicenseRequirement(demandObjId, false);

                    registerCount += registerDemandsInfo.Count;
                }

                // The software id is recorded only after all targets for it have been processed.
                processedSWIds.Add(softwareId);
            }

            return registerCount;
        }

        /// <summary>
        /// Регистрация анонимной потребности
        /// </summary>
        public static int RegisterAnonymousDemand(RegisterDemandsInfo registerDemandsInfo)
        {
            var registerCount = 0;
            FragmentRequestBase slRequest = new FragmentRequestBase("SPSSoftwareClassBase", ColumnSelectOption.AllSelectable, "ID AS SoftwareID, LicenseModel, Language");
            slRequest.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", registerDemandsInfo.SoftwareIDs);
            slRequest.SuppressSecurityColumns = true;
            slRequest.SuppressTypeIDHelperColumn = true;
            slRequest.Load();

            var processedSWIds = new List<Guid>();
            var anonymousDemandIds = new List<Guid>();
            foreach (DataRow sRow in slRequest.DataSet.Tables[0].Rows)
            {
                var softwareId = ConvertHelper.ParseGuid(sRow["SoftwareID"]);
                var licenseModel = registerDemandsInfo.OverridedLicenseModel == Guid.Empty ? ConvertHelper.ParseGuid(sRow["LicenseModel"], DataSchemaHelper.DefaultLicenseModel) : registerDemandsInfo.OverridedLicenseModel;

                //NOTE: Дополнительная защита от регистрации дубликатов (Для подстраховки, для случая с некорректным триггером СПС)
                if (processedSWIds.Contains(softwareId)) continue;

                // An empty Target marks the demand as anonymous for SetTargetOrAnonymous.
                var demandInfo = new LicenseDemandInfo
                {
                    Software = softwareId,
                    Target = Guid.Empty,
                    OU = registerDemandsInfo.AnonumousOU,
                    Location = registerDemandsInfo.AnonumousLocation,
                    CostCenter = registerDemandsInfo.AnonumousCC,
                    Count = registerDemandsInfo.Count,
                    LicenseModel = licenseModel,
                    Source = LicenseDemandSource.Manual,
                    RecalculateCountAutomatically = registerDemandsInfo.RecalculateCountAutomatically
                };

                // A new demand is created on every call, and no lookup for an existing demand is
                // made.
                var demandObjId = CreateAnonymousDemand(demandInfo, registerDemandsInfo.RequestorID, registerDemandsInfo.Reason);
                BizLogicStateManager.Instance.ActivateLicenseRequirement(demandObjId, false);
                registerCount += registerDemandsInfo.Count;

                processedSWIds.Add(softwareId);
                if (!anonymousDemandIds.Contains(demandObjId))
                {
                    anonymousDemandIds.Add(demandObjId);
                }
            }
            return registerCount;
        }

        /// <summary>
        /// Creates a demand under a new random id in its own process context, initialises it as
        /// manual and activates its requirement.
        /// </summary>
        private static Guid CreateAnonymousDemand(LicenseDemandInfo demandInfo, Guid requestorId, String reason)
        {
            var anonymousDemandId = Guid.NewGuid();
            using (ProcessManager.Instance.CreateContext("Register anonymous demand", ProcessHelper.RegisterManualDemandProcess))
            {
                var demandObj = ObjectRequest.CreateObject(DataSchemaHelper.LCMLicenseDemandTypeId, anonymousDemandId);
                InitManualDemand(demandObj, demandInfo, requestorId, reason);
            }

            BizLogicStateManager.Instance.ActivateLicenseRequirement(anonymousDemandId, false);

            return anonymousDemandId;
        }

        private static void InitManualDemand(SPSObject demandObj,
                                             LicenseDemandInfo demandInfo, Guid requestorId, string reason)
        {
            var demandClass = demandObj["LCMLicenseDemandClassBase"];
            var stateRow = demandObj["LCMLicenseDemandClassState"];

            // The previous state is read before SetDemandProperties overwrites it. A new object
            // without values reads as New/RecalculatePending.
            var oldState = (LicenseDemandState)ConvertHelper.ParseInt(stateRow["State"], (int)LicenseDemandState.New);
            var oldReason = (LicenseDemandStateReason)ConvertHelper.ParseInt(stateRow["Reason"], (int)LicenseDemandStateReason.RecalculatePending);

            // These values are forced on every demand initialised here, and they change the
            // caller's demandInfo.
            demandInfo.Source = LicenseDemandSource.Manual; //Манульная потребность
            demandInfo.Qualification = DemandQualification.Undefined;
            demandInfo.Language = 1;

            SetDemandProperties(demandObj, demandInfo);
            // The requestor is stored only when one is given, while the reason is always written.
            if (requestorId != Guid.Empty)
            {
                demandClass["Requestor"] = requestorId;
            }
            demandClass["Reason"] = reason;

            demandObj.Update();
            // Passes the state change from the previous state to New/RecalculatePending to the
            // software's demand count.
            Software.Instance.UpdateSoftwareDemandCount(demandObj.ObjectID, new ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason>(oldState, oldReason),
                    new ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason>(LicenseDemandState.New, LicenseDemandStateReason.RecalculatePending));

            if (demandInfo.RecalculateCountAutomatically)
            {
                // The count expression comes from the license model, and Count is compared against
                // 1 instead of the stored value. With stored 4 and an expression yielding 1, the
                // first test fails but 1 differs from 4, so 1 is written. With an empty expression
                // both tests fail and the stored 4 stays on the object, while demandInfo.Count
                // remains 1.
                demandInfo.CountExpression = LicenseModelRepository.GetCountExpression(demandInfo.LicenseModel);
                var storedCount = demandInfo.Count;
                demandInfo.Count = 1;
                int recalculatedCount;
                if (IsRecalculatedCountDiffers(demandObj.ObjectID, demandInfo, out recalculatedCount)
                    || (!string.IsNullOrEmpty(demandInfo.CountExpression) && recalculatedCount != storedCount))
                {
                    demandObj["LCMLicenseDemandClassBase"]["Count"] = recalculatedCount;
                    demandObj.Update();
                }
            }
            LogHelper.Log.Debug($"Create Demand: DemandID = {demandObj.ID}, Software = {demandInfo.Software}, TargetID = {demandInfo.Target}, Source = {LicenseDemandSource.Manual}");
        }

        /// <summary>
        /// Writes all base fields, target, model, notes, ownership and create date onto a new or
        /// reused demand object, without saving it.
        /// </summary>
        internal static void SetDemandProperties(SPSObject demandObj, LicenseDemandInfo demandInfo)
        {
            //NOTE: Устанавливаем статус "Ожидает пересчета" до того как браться рассчитать число
            //Поскольку триггер пересчета числа смотрит на состояние потребности
            var demandState = demandObj["LCMLicenseDemandClassState"];
            demandState["State"] = (int)LicenseDemandState.New;
            demandState["Reason"] = (int)LicenseDemandStateReason.RecalculatePending;

            //Свойства потребности
            var demandClass = demandObj["LCMLicenseDemandClassBase"];
            demandClass["Count"] = demandInfo.Count;
            demandClass["Software"] = demandInfo.Software;
            demandClass["Language"] = demandInfo.Language;
            demandClass["RecalculateCountAutomatically"] = demandInfo.RecalculateCountAutomatically;
            demandClass["Manual"] = demandInfo.IsManualSource;
            demandClass["Qualification"] = (int)demandInfo.Qualification;

            var demandSpsObjectHelper = new LicenseDemandSpsObjectHelper(demandObj);
            demandSpsObjectHelper.SetTargetOrAnonymous(demandInfo.Target);

            var modelSetManually = false;
            demandSpsObjectHelper.SetLicenseModel(demandInfo.LicenseModel, out modelSetManually);
            demandSpsObjectHelper.SetNotes(demandInfo.Notes);
            demandSpsObjectHelper.SetOwnership(demandInfo.OU, demandInfo.CostCenter, demandInfo.Location);

            var createDate = DateTime.Now.ToUniversalTime();
            // A provided CreateDate is stored, and otherwise the current UTC time is stored.
            demandClass["CreateDate"] = demandInfo.CreateDate != DateTime.MinValue ? demandInfo.CreateDate : createDate;

            if (!demandInfo.IsManualSource)
            {
                // Only non-manual sources get a source entry, and it is stamped with the current
                // time even when a CreateDate was given.
                demandSpsObjectHelper.AddNewSource(demandInfo, createDate);
            }
            else
            {
                demandClass["LicenseModelSetManually"] = true;
            }
        }

        /// <summary>
        /// Returns false with the unchanged count when there is no expression. Otherwise it
        /// evaluates the expression for the demand and reports whether the result differs from
        /// demandInfo.Count.
        /// </summary>
        private static bool IsRecalculatedCountDiffers(Guid demandObjId,
            LicenseDemandInfo demandInfo, out int recalculatedCount)
        {
            recalculatedCount = demandInfo.Count;

            if (string.IsNullOrEmpty(demandInfo.CountExpression))
                return false;

            recalculatedCount = LicenseDemandManager.Instance.GetDemandCountByExpression(demandObjId, demandInfo.CountExpression, true);
            return recalculatedCount != demandInfo.Count;
        }

        /// <summary>
        /// Treats any non-empty id returned for this target and software, looked up with the new
        /// demand's id, as a duplicate.
        /// </summary>
        private static bool DuplicatedDemandExists(LicenseDemandInfo demandInfo, Guid demandObjId, out Guid duplicateDemandId)
        {
            duplicateDemandId = LicenseDemandRepository.GetDemandObjId(demandInfo.Target, demandInfo.Software, demandObjId);
            if (duplicateDemandId == Guid.Empty)
            {
                LogHelper.LogDebug(
                    $"Create demand: '{demandObjId}', software '{demandInfo.Software}', target '{demandInfo.Target}', source '{demandInfo.Source}', count {demandInfo.Count}");
                return false;
            }

            LogHelper.LogDebug(
                $"Creating demand was skipped because duplicate demand already exists: \r\n" +
                $"                                    duplicate demand id '{duplicateDemandId}', software '{demandInfo.Software}', target '{demandInfo.Target}', source '{demandInfo.Source}', count {demandInfo.Count}");
            return true;

        }
    }
}
