/*
 * Loads front-end configuration entries from the configuration class named by
 * ConfigurationClassName and exposes them as an array of key, value and type triples. Reload asks
 * the base class for a table with only the listed columns, turns each row into a
 * FrontEndConfiguration, and then sets IsInitialized.
 */
using System.Data;
using System.Linq;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class FrontEndConfigurationAttributes : BaseConfigurationAttributes
    {
        private const string ConfigurationClassName = "PDRDwpFrontendConfigurationClass";

        public FrontEndConfiguration[] Configurations { get; private set; }

        public FrontEndConfigurationAttributes()
            : base(ConfigurationClassName) {}

        public override void Reload()
        {
            // Only the three named columns are fetched, and the type comes from the related
            // DisplayString aliased as Type, so each row can be indexed as "Type".
            DataTable dataTable = LoadDataTable(request =>
                                                    {
                                                        request.ColumnSelectOption = DataLayer.ColumnSelectOption.ManualyOnly;
                                                        request.AdditionalColumns = "Key, Value, Type.DisplayString as Type";
                                                    });
            // Rows keep their table order, and repeated keys stay as separate entries. Value and
            // Type fall back to an empty string, while Key is parsed with no fallback.
            Configurations = dataTable.Rows.Cast<DataRow>()
                .Select(row => (row, key: ConvertHelper.ParseString(row["Key"])))
                .Select(a => (a.row, a.key, value: ConvertHelper.ParseString(a.row["Value"], string.Empty)))
                .Select(a => (a.row, a.key, a.value, type: ConvertHelper.ParseString(a.row["Type"], string.Empty)))
                .Select(a => new FrontEndConfiguration {Key = a.key, Value = a.value, Type = a.type})
                .ToArray();
                                                        
            IsInitialized = true;
        }
    }
}
