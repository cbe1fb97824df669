/*
 * Loads key and value pairs from the configuration class named by ConfigurationClassName into a
 * dictionary. Each Reload replaces Configurations and then sets IsInitialized.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common.Extensions;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class GlobalConfigurationAttributes : BaseConfigurationAttributes
    {
        private const string ConfigurationClassName = "PDRDwpConfigurationClass";

        public IDictionary<string, string> Configurations { get; private set; }

        public GlobalConfigurationAttributes()
            : base(ConfigurationClassName)
        {
        }

        public override void Reload()
        {
            DataTable dataTable = LoadDataTable(request =>
            {
                request.ColumnSelectOption = ColumnSelectOption.ManualyOnly;
                request.AdditionalColumns = "Key, Value";
            });

            // Repeated keys are removed before ToDictionary, which would otherwise throw
            // ArgumentException on a second row with the same key.
            Configurations = dataTable.Rows.Cast<DataRow>().Select(r => (Key: ConvertHelper.ParseString(r["Key"]), Value: ConvertHelper.ParseString(r["Value"])))
                .DistinctBy(r => r.Key).ToDictionary(r => r.Key, r => r.Value);

            IsInitialized = true;
        }
    }
}
