/*
 * Reads the software links of one license demand rule, found by its ID in the rule class: the
 * DerivedSoftware value and the software reached through the BaseSoftware relation.
 */
namespace talnerex.LicenseManager.BizLogic.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using talnerex.SPS.DataLayer;
    using talnerex.LicenseManager.BizLogic.Components.Utility;
    using Valnonex.Common;

    internal static class LicenseDemandRuleRepository
    {
        public static Guid GetTargetSoftware(Guid ruleId)
        {
            var result = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandRuleClassBaseId, "DerivedSoftware", string.Format("ID = '{0}'", ruleId));
            return ConvertHelper.ParseGuid(result.Rows[0]["DerivedSoftware"], Guid.Empty);
        }

        public static List<Guid> GetSourceSoftwareList(Guid ruleId)
        {
            var result = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandRuleClassBaseId, "BaseSoftware.ID as SourceSoftwareId", string.Format("ID = '{0}'", ruleId));
            // Yields one Guid per returned row, so a rule with several base software entries gives
            // several items; Guid.Empty is passed to ParseGuid as the default.
            return result.Rows.Cast<System.Data.DataRow>().Select(x => ConvertHelper.ParseGuid(x["SourceSoftwareId"], Guid.Empty)).ToList();
        }
    }
}
