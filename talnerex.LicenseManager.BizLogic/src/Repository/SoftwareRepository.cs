/*
 * Loads software rows from the software class table with the caller's columns and filter, and maps
 * them to Software objects.
 */
namespace talnerex.LicenseManager.BizLogic.Repository
{
    using talnerex.LicenseManager.BizLogic.Common.DataContracts;
    using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
    using System.Collections.Generic;
    using System.Linq;
    using talnerex.LicenseManager.BizLogic.Components.Utility;
    using talnerex.SPS.DataLayer;

    public static class SoftwareRepository
    {
        public static IEnumerable<Software> GetSoftwares(string columns, string filter)
        {
            var rows = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, columns, filter).Rows;
            return DataRowEntityParser.Convert<Software>(rows);
        }

        public static Software GetSingleSoftwareOrDefault(string columns, string filter)
        {
            var softwares = GetSoftwares(columns, filter);
            // SingleOrDefault returns null when nothing matches and throws
            // InvalidOperationException when the filter matches two or more rows.
            return softwares.SingleOrDefault();
        }

    }
}
