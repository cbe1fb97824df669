/*
 * Read helpers for license model rows. Each call loads from the license model class table through
 * FragmentRequestBase.SimpleLoad, using a caller-chosen column list and a filter string.
 * DataRowEntityParser maps the rows to LicenseModel objects for the list methods.
 */
namespace talnerex.LicenseManager.BizLogic.Repository
{
    using talnerex.LicenseManager.BizLogic.Common.DataContracts;
    using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
    using Valnonex.Common;
    using Valnonex.DataLayer.Common;
    using Valnonex.WorkProcess.Core.Components;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using talnerex.LicenseManager.BizLogic.Components.Utility;
    using talnerex.SPS.DataLayer;

    internal static class LicenseModelRepository
    {
        public static string GetCountExpression(Guid licenseModelId)
        {
            // The filter is built by formatting the GUID into the text, and only the
            // CountExpression column is requested.
            var table = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseModelClassBaseId, "CountExpression",
                                                 string.Format("ID = '{0}'", licenseModelId));
            // Reads only the first row, so no matching row makes Rows[0] throw. "1" is the default
            // passed to ParseString for the stored value.
            return ConvertHelper.ParseString(table.Rows[0]["CountExpression"], "1");
        }

        public static IEnumerable<LicenseModel> GetLicenseModels(string columns, string filter)
        {
            var rows = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseModelClassBaseId, columns, filter).Rows;
            return DataRowEntityParser.Convert<LicenseModel>(rows);
        }

        public static LicenseModel GetLicenseModelById(string columns, Guid id)
        {
            var licenses = GetLicenseModels(columns, string.Format("ID = '{0}'", id)).ToList();
            // No match throws an ArgumentException that names the id. Two or more matches make
            // Single throw InvalidOperationException.
            if (!(licenses.Any()))
            {
                throw new ArgumentException(string.Format("No license models found for Id = {0}", id));
            }
            return licenses.Single();
        }

    }
}
