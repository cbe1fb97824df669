namespace talnerex.SPS.Utility.GlobalConfiguration.ContractManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using Valnonex.Common;
    using talnerex.SPS.DataLayer;

    /// <summary>
    /// SPSGlobalConfigurationClassContractManagement
    /// </summary>
    public class ContractManagementConfigurationAttributes : BaseConfigurationAttributes
    {
        /// <summary>
        /// Configuration class name used both for the base constructor and to resolve the class ID
        /// in Reload.
        /// </summary>
        private const string SPSGlobalConfigurationClassContractManagement = "SPSGlobalConfigurationClassContractManagement";

        /// <summary>
        /// Gets the available contract item statuses.
        /// </summary>
        public ReadOnlyCollection<ContractItemStatus> AvailableContractItemStatuses { get; private set; }
        /// <summary>
        /// Gets the standart status filter for cost reports.
        /// </summary>
        /// <value>The cost reports default status filter.</value>
        public ReadOnlyCollection<ContractStatus> StandartStatusFilterForCostReports { get; private set; }
        /// <summary>
        /// Gets the available contract statuses.
        /// </summary>
        /// <value>The available contract statuses.</value>
        public ReadOnlyCollection<ContractStatus> AvailableContractStatuses { get; private set; }
        /// <summary>
        /// Gets the available master contract statuses.
        /// </summary>
        /// <value>The available master contract statuses.</value>
        public ReadOnlyCollection<ContractStatus> AvailableMasterContractStatuses { get; private set; }

        /// <summary>
        /// Gets the default documents root.
        /// </summary>
        /// <value>The default documents root.</value>
        public string DefaultDocumentsRoot { get; private set; }

        /// <summary>
        /// initializes the component
        /// </summary>
        public ContractManagementConfigurationAttributes()
            : base(SPSGlobalConfigurationClassContractManagement)
        {
        }

        /// <summary>
        /// reloads the global configuration from the database
        /// </summary>
        public override void Reload()
        {
            // Only these five columns are requested; any new setting read below must also be added
            // to this list.
            var settings = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(SPSGlobalConfigurationClassContractManagement), "StandartStatusFilterForCostReports, AvailableContractStatuses, AvailableContractItemStatuses, AvailableMasterContractStatuses, DocumentsDirectory", "");

            // Takes the first row without checking the count, unlike the service-desk reload, so
            // an empty result throws here and IsInitialized stays false.
            var setting = settings.Rows[0];

            AvailableMasterContractStatuses = GetContractStatusCollectionBySettingName(setting, "AvailableMasterContractStatuses");
            AvailableContractStatuses = GetContractStatusCollectionBySettingName(setting, "AvailableContractStatuses");
            // Parsed directly from the raw column rather than through the GetString helper used
            // for the other status lists.
            AvailableContractItemStatuses = GetStatusCollectionFromValue<ContractItemStatus>(ConvertHelper.ParseString(setting["AvailableContractItemStatuses"], null));
            // Empty string when the documents directory is not configured.
            DefaultDocumentsRoot = setting.GetString("DocumentsDirectory", string.Empty).Value;
            StandartStatusFilterForCostReports = GetContractStatusCollectionBySettingName(setting, "StandartStatusFilterForCostReports");
            // Reached only if every status list parsed; a bad status name throws before this line.
            IsInitialized = true;
        }

        private ReadOnlyCollection<ContractStatus> GetContractStatusCollectionBySettingName(DataRow settings, string settingName)
        {
            // Null fallback yields an empty collection in GetStatusCollectionFromValue.
            var statusValues = settings.GetString(settingName, null).Value;
            return GetStatusCollectionFromValue<ContractStatus>(statusValues);
        }

        /// <summary>
        /// gets the status collection from value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="statusesString">The statuses string.</param>
        /// <returns></returns>
        private ReadOnlyCollection<T> GetStatusCollectionFromValue<T>(string statusesString)
            where T : struct, IComparable, IFormattable, IConvertible
        {
            // Null or empty input returns an empty read-only collection, never null.
            List<T> collection = new List<T>();

            if (!String.IsNullOrEmpty(statusesString))
            {
                // Comma-separated enum names, matched case-insensitively. Example: "active,Closed"
                // gives two values. Spaces after commas are not trimmed here, and an unknown name
                // makes Enum.Parse throw.
                foreach (var statusString in statusesString.Split(','))
                    collection.Add((T)(Enum.Parse(typeof(T), statusString, true)));
            }
            // Wrapped read-only so callers cannot alter the configured lists.
            return new ReadOnlyCollection<T>(collection);
        }
    }
}
