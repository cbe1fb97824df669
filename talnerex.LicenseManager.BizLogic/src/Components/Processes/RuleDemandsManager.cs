/*
 * Creates and removes demands driven by demand rules. Full creation runs a RuleDemandsFactory for
 * each enabled rule, and full removal asks RuleDemandsRemoveManager to check each rule, enabled or
 * not. Event-driven calls target one rule when the event carries a non-empty rule ID and otherwise
 * fall back to the full run. One shared instance is reached through Instance.
 */
using Valnonex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule;
using talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule.DemandsCreation;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public class RuleDemandsManager : DemandsManager<RuleDemandsEventArgs>
    {
        private RuleDemandsManager()
        {
        }

        public static RuleDemandsManager Instance => SingletonProvider.Instance;

        /// <summary>
        /// Fixed lock names that differ from the cloud subscription manager's pair.
        /// </summary>
        protected override string CreateLockName => "Global\\74DA19B3-816B-4CDD-A097-13F4540D3800";

        protected override string RemoveLockName => "Global\\B44C2EC7-39BB-4325-BC6B-BCCA74FA48B1";

        protected override void RemoveInvalidDemandsProcess()
        {
            LogHelper.Log.Info("Removing invalid demands for software dependencies.");
            // Removal also covers disabled rules, so demands left over from a rule that was
            // switched off still get checked.
            var allDemandRuleObjIds = GetAllDemandRuleObjIds(false);
            LogHelper.Log.Info($"{allDemandRuleObjIds.Length} software dependencies were found.");
            foreach (var demandRuleObjId in allDemandRuleObjIds)
            {
                RuleDemandsRemoveManager.RemoveInvalidDemands(demandRuleObjId);
            }
        }

        protected override void CreateDemandsProcess()
        {
            LogHelper.LogInfo("Creating demands from demand rules.");

            // Only enabled rules produce new demands.
            var allDemandRuleObjIds = GetAllDemandRuleObjIds(true);
            LogHelper.LogInfo($"{allDemandRuleObjIds.Length} demand rules were found.");

            foreach (var demandRuleObjId in allDemandRuleObjIds)
            {
                var demandsFactory = new RuleDemandsFactory(demandRuleObjId);
                demandsFactory.CreateDemandsFromDemandRule();
            }
        }

        protected override void RemoveInvalidDemandsProcess(RuleDemandsEventArgs args)
        {
            // An empty rule ID means no single rule is targeted, so every rule is re-checked.
            if (args.DemandRuleObjId != Guid.Empty)
                RuleDemandsRemoveManager.RemoveInvalidDemands(args.DemandRuleObjId);
            else
                RemoveInvalidDemands();
        }

        protected override void CreateDemandsProcess(RuleDemandsEventArgs args)
        {
            // Same choice as removal: one rule when an ID is given, otherwise all enabled rules.
            if (args.DemandRuleObjId != Guid.Empty)
            {
                var demandsFactory = new RuleDemandsFactory(args.DemandRuleObjId);
                demandsFactory.CreateDemandsFromDemandRule();
            }
            else
            {
                CreateDemands();
            }
        }

        /// <summary>
        /// Runs a single rule directly and does not check whether that rule is enabled.
        /// </summary>
        public void CreateDemands(Guid demandRuleObjId)
        {
            var demandsFactory = new RuleDemandsFactory(demandRuleObjId);
            demandsFactory.CreateDemandsFromDemandRule();
        }

        /// <summary>
        /// Returns the object IDs of demand rules. Passing true limits them to enabled rules, and
        /// passing false returns all of them.
        /// </summary>
        private Guid[] GetAllDemandRuleObjIds(bool onlyEnabled)
        {
            var result = new List<Guid>();
            var fetchDataCommand = new FragmentRequestBase("LCMLicenseDemandRuleClassBase", ColumnSelectOption.MultiSelect, "[Expression-ObjectID] AS DemandRuleID");

            if (onlyEnabled)
                fetchDataCommand.Where = "Enabled = 1";

            fetchDataCommand.SuppressSecurityColumns = true;
            fetchDataCommand.SuppressTypeIDHelperColumn = true;

            fetchDataCommand.Load();

            var underlyingTable = fetchDataCommand.DataSet.Tables[fetchDataCommand.SelectTableName];
            foreach (DataRow row in underlyingTable.Rows)
            {
                result.Add(ConvertHelper.ParseGuid(row["DemandRuleID"]));
            }

            return result.ToArray();
        }

        /// <summary>
        /// The nested class's static initializer creates the single instance on first access of
        /// Instance.
        /// </summary>
        private static class SingletonProvider
        {
            internal static readonly RuleDemandsManager Instance = new RuleDemandsManager();
        }
    }
}
