/*
 * Turns cloud subscription accounts into license demands and deletes cloud-subscriber demands that
 * no longer hold. Creation first links accounts that have no subscriber to a person by mail
 * address. It then loads matching accounts in capped batches and hands each batch to
 * LicenseDemandManager until a batch comes back empty. Removal is a single delete query followed
 * by a sweep of demands left without sources. One shared instance is reached through Instance.
 */
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public class CloudSubscriptionDemandsManager : DemandsManager<InventoryEventArgs>
    {
        /// <summary>
        /// The private constructor forces callers to use Instance.
        /// </summary>
        private CloudSubscriptionDemandsManager()
        {
        }

        public static CloudSubscriptionDemandsManager Instance => SingletonProvider.Instance;

        /// <summary>
        /// Fixed names returned for the create and remove locks. This manager's pair differs from
        /// the rule manager's pair.
        /// </summary>
        protected override string CreateLockName => "Global\\4050979E-BBF2-4EF5-A0C0-F71C12EF4295";

        protected override string RemoveLockName => "Global\\2DB81A82-DE6D-4964-96DC-67D69685B406";

        /// <summary>
        /// The event's filter and IDs are passed through unchanged.
        /// </summary>
        protected override void CreateDemandsProcess(InventoryEventArgs args) => CreateDemands(args.Filter, args.Ids);

        /// <summary>
        /// A run without event data covers every account.
        /// </summary>
        protected override void CreateDemandsProcess() => CreateDemands(InventoryFilterType.All, new Guid[0]);

        /// <summary>
        /// Removal ignores the event data and always re-checks every cloud-subscriber demand.
        /// </summary>
        protected override void RemoveInvalidDemandsProcess(InventoryEventArgs args) => RemoveInvalidDemands();

        protected override void RemoveInvalidDemandsProcess() => RemoveInvalidDemands();

        /// <summary>
        /// Only an Ids filter with at least one ID narrows the accounts. For example, filterBy Ids
        /// with an empty array leaves whereInCondition empty, so all eligible accounts are
        /// processed, the same as All.
        /// </summary>
        public void CreateDemands(InventoryFilterType filterBy, Guid[] ids)
        {
            // This runs first so that accounts linked to a person here can already pass the
            // subscriber-state filter in this same run.
            ResolveUnknownCloudSubscribersByEmailAddress();
            var createdDemandIds = new List<Guid>();
            var whereInCondition = "";
            if (filterBy == InventoryFilterType.Ids && ids.Length > 0)
            {
                whereInCondition = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", ids);
            }
            var batchNumber = 1;
            int numOfActiveEntries;
            // Every pass runs the same query. The NOT EXISTS filter in GetDemandSources drops
            // accounts that already back a demand, so each pass returns the next rows. The loop
            // stops on the first empty batch.
            do
            {
                var relevantCloudSubscribersForDemands = GetDemandSources(whereInCondition);
                numOfActiveEntries = relevantCloudSubscribersForDemands.Count;
                if (numOfActiveEntries > 0)
                {
                    LogHelper.WriteLog($"Batch #{batchNumber}: {numOfActiveEntries} Cloud Subscribers records were found for creating demands.", LogType.INFO);
                    createdDemandIds.AddRange(LicenseDemandManager.Instance.CreateDemands(relevantCloudSubscribersForDemands));
                    batchNumber++;
                }
            } while (numOfActiveEntries > 0);
            LogHelper.WriteLog($"{createdDemandIds.Count} demands were created from Cloud Subscribers.", LogType.INFO);
        }

        public void RemoveInvalidDemands()
        {
            // A demand is deleted when the software differs between account and demand. It is also
            // deleted when it has outlived its entitlement period and the account is inactive, is
            // not license-relevant or points at a different person than the demand's target. A
            // missing period or create date counts as expired. For example, with a 30-day period,
            // a demand created 40 days ago for an inactive account is removed, but one created 10
            // days ago stays unless its software changed.
            var where = $@"Source = {(int)LicenseDemandSource.CloudSubscriber} 
					AND (
							(
								T(LCMLicenseDemandClassBase)[Software.EntitlementPeriod IS NULL 
															OR CreateDate IS NULL 
															OR DATEDIFF(day, CreateDate, getdate()) >= Software.EntitlementPeriod]
								AND (
									SourceCloudSubscriber.IsActive = 0
									OR SourceCloudSubscriber.T(LCMCloudSubscriptionClassBase).CapabilityStatus.IsLicenseRelevant = 0
									OR SourceCloudSubscriber.Subscriber.[Expression-ObjectID] <> T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID]
									)
							) OR SourceCloudSubscriber.T(SPSAssetClassLicense).Software <> T(LCMLicenseDemandClassBase).Software
						)";
            var removeCommand = new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId, where);
            removeCommand.Execute();
            // Deleting demand sources can leave demands with no source, so these are cleared
            // afterwards.
            RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
        }

        /// <summary>
        /// Reads at most BatchSize eligible accounts and maps each row to a LicenseDemandInfo
        /// tagged as CloudSubscriber.
        /// </summary>
        private LicenseDemandInfoCollection GetDemandSources(string baseWhereClause)
        {
            var selectColumns =
                @"ID as SourceID,
				T(SPSAssetClassLicense).Software as SoftwareID,
				T(SPSAssetClassLicense).Software.LicenseModel as LicenseModel,
				T(SPSAssetClassLicense).[Language] as [Language],
				T(SPSAssetClassLicense).Software.LicenseModel.CountExpression as CountExpression, 
				Subscriber.T(LCMDemandEntityClassBase).ID as TargetID,
				Subscriber.T(SPSCommonClassBase).CostCenter as CostCenter,
				Subscriber.T(SPSCommonClassBase).Location as Location,
				Subscriber.T(SPSCommonClassBase).OU as OrgUnit,
				LastSyncDate as ScanDate";

            // A caller's condition is joined to the fixed filters with AND; an empty one adds
            // nothing.
            baseWhereClause = !String.IsNullOrEmpty(baseWhereClause) ? baseWhereClause + " AND " : String.Empty;
            var where =
                baseWhereClause + $@"
					T(SPSAssetClassLicense).Software IS NOT NULL
					AND IsActive = 1
					AND T(LCMCloudSubscriptionClassBase).CapabilityStatus.IsLicenseRelevant = 1
					AND Subscriber.T(SPSCommonClassBase).State IN {RelevantForCompliancePersonStatuses}
					AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceCloudSubscriber = base.ID))
					AND ISNULL(T(SPSAssetClassLicense).Software.T(SPSCommonClassBase).State, {SoftwareState.Active}) IN {RelevantForSoftwareStatuses}";

            var fragmentRequestReport = new FragmentRequestReport(DataSchemaHelper.LCMCloudSubscriptionClassAccountId, selectColumns);
            fragmentRequestReport.TopClause = BatchSize;
            fragmentRequestReport.SuppressSecurityColumns = true;
            fragmentRequestReport.SuppressTypeIDHelperColumn = true;
            fragmentRequestReport.Where = where;
            fragmentRequestReport.Load();
            var result = new LicenseDemandInfoCollection();
            var underlyingTable = fragmentRequestReport.DataSet.Tables[fragmentRequestReport.SelectTableName];

            foreach (DataRow row in underlyingTable.Rows)
            {
                var demandInfo = new LicenseDemandInfo();
                // Null or unparseable columns fall back to Guid.Empty, 0, an empty string or
                // DateTime.MinValue.
                demandInfo.CostCenter = ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty);
                demandInfo.Location = ConvertHelper.ParseGuid(row["Location"], Guid.Empty);
                demandInfo.OU = ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty);
                demandInfo.Target = ConvertHelper.ParseGuid(row["TargetID"], Guid.Empty);
                demandInfo.SourceID = ConvertHelper.ParseGuid(row["SourceID"], Guid.Empty);
                demandInfo.Software = ConvertHelper.ParseGuid(row["SoftwareID"], Guid.Empty);
                demandInfo.LicenseModel = ConvertHelper.ParseGuid(row["LicenseModel"], Guid.Empty);
                demandInfo.Language = ConvertHelper.ParseInt(row["Language"], 0);
                demandInfo.Source = LicenseDemandSource.CloudSubscriber;
                demandInfo.CountExpression = ConvertHelper.ParseString(row["CountExpression"], string.Empty);
                // The account's last sync date becomes the demand's create date, which the removal
                // query's entitlement check later compares with today.
                demandInfo.CreateDate = ConvertHelper.ParseDateTime(row["ScanDate"], DateTime.MinValue);
                result.Add(demandInfo.ID, demandInfo);
            }
            return result;
        }
        private void ResolveUnknownCloudSubscribersByEmailAddress()
        {
            LogHelper.Log.Debug("Start processing of unresolved subscriber records (By Email Address)");
            // Distinct mail addresses of accounts that have no subscriber yet, so each address is
            // resolved only once.
            var fetchDataCommand = new FragmentRequestBase("LCMCloudSubscriptionClassAccount", ColumnSelectOption.MultiSelect, "MailAddress");
            fetchDataCommand.Where = "Subscriber IS NULL AND MailAddress IS NOT NULL";
            fetchDataCommand.AllowDistinct = true;
            fetchDataCommand.SuppressSecurityColumns = true;
            fetchDataCommand.SuppressTypeIDHelperColumn = true;
            fetchDataCommand.Load();
            var rows = fetchDataCommand.DataSet.Tables[0].Rows;
            foreach (DataRow row in rows)
            {
                var email = ConvertHelper.ParseString(row["MailAddress"]);
                var subscriberId = ResolveUserIdByEmail(email);
                // Unresolved addresses are left as they are and are tried again on the next run.
                if (subscriberId != Guid.Empty)
                {
                    // One update links every still-unlinked account that shares this address.
                    var updateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMCloudSubscriptionClassAccountId, "Subscriber", $"\'{subscriberId}\' AS Subscriber", "Subscriber IS NULL AND MailAddress = '" + ConvertHelper.EncodeDbString(email) + "'");
                    updateCommand.Execute();
                    LogHelper.Log.Debug("Resolved subscriber {0} ({1})", subscriberId, email);
                }
            }
        }

        private Guid ResolveUserIdByEmail(string emailList)
        {
            var activePersonStates = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses;
            var emailAddressList = emailList.Trim(new[] { '[', ']' }).Split(',').Select(email => email.Trim(new[] { ' ', '"' })).ToList();
            foreach (var emailAddress in emailAddressList)
            {
                var fetchData = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSUserClassBaseId, "ID, T(SPSCommonClassBase).State as PersonState", "MailAddress = '" + ConvertHelper.EncodeDbString(emailAddress) + "'");
                // A single user with this mail address is taken as is.
                if (fetchData.Rows.Count == 1)
                {
                    return ConvertHelper.ParseGuid(fetchData.Rows[0]["ID"]);
                }
                else if (fetchData.Rows.Count > 1)
                {
                    // With several matches, the address counts only if exactly one of them is in a
                    // compliance-relevant person state.
                    var activeIds = fetchData.Rows.Cast<DataRow>().Where(activeRow => activePersonStates.Contains(ConvertHelper.ParseInt(activeRow["PersonState"], 0))).Select(activeRow => ConvertHelper.ParseGuid(activeRow["ID"])).ToArray();
                    if (activeIds.Length == 1)
                    {
                        return activeIds[0];
                    }
                }
                // Fallback: the part before '@' is resolved as an account name, and that account's
                // Owner is returned. This is done even when Owner is empty, and later addresses
                // are then not tried.
                string username = emailAddress.Split('@')[0];
                var userId = HostHelper.ResolveUser(new IdentityInfo() { Name = username });
                if (userId != Guid.Empty)
                {
                    return ConvertHelper.ParseGuid(ClassReader.GetValue("SPSAccountClassBase", userId, "Owner"), Guid.Empty);
                }
            }
            // Guid.Empty means no address could be resolved.
            return Guid.Empty;
        }

        /// <summary>
        /// The nested class's static initializer creates the single instance on first access of
        /// Instance.
        /// </summary>
        private static class SingletonProvider
        {
            internal static readonly CloudSubscriptionDemandsManager Instance = new CloudSubscriptionDemandsManager();
        }
    }
}
