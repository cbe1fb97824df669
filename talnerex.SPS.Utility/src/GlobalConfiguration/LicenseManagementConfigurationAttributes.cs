/*
 * Holds the license-management settings of the global configuration, filled from one data row by
 * Reload. Reload loads a fragment request named by the class constant and reads the first row of
 * the matching table. It converts each column into a property, passing a second argument to each
 * conversion helper, and finally sets IsInitialized. The three integer-list properties are built
 * from comma-separated text, and their getters turn a null field into an empty list, so they never
 * return null. Many properties have private setters, so they change only through Reload.
 */
using System.Collections.Generic;
using Valnonex.Common;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
  public sealed class LicenseManagementConfigurationAttributes
      : BaseConfigurationAttributes
  {
    /// <summary>
    /// This one string names the configuration class for the base constructor, the fragment request
    /// and the table read in Reload, so all three uses must match.
    /// </summary>
    internal static string SPSGlobalConfigurationClassLicenseManagement = "SPSGlobalConfigurationClassLicenseManagement";

    /// <summary>
    /// Null until Reload or a setter assigns it; the matching getter replaces null with a new empty
    /// list and stores it.
    /// </summary>
    private List<int> _eligibleDetectionTypes = null;
    private List<int> _relevantForCompliancePersonStatuses = null;
    private List<int> _relevantForSoftwareStatuses = null;

    public bool EnableConfirmationMode { get; set; }

    public bool EnableLISSynchronization { get; set; }

    public bool LISSendUnclassifiedFingerprints { get; set; }

    public bool LISSendUnclassifiedLicenses { get; set; }

    /// <summary>
    /// Setting null is allowed: the next get stores and returns a fresh empty list instead.
    /// </summary>
    public List<int> LISEligibleDetectionTypes
    {
      get
      {
        if (_eligibleDetectionTypes == null)
          _eligibleDetectionTypes = new List<int>();

        return _eligibleDetectionTypes;
      }
      set { _eligibleDetectionTypes = value; }
    }

public List<int> RelevantForCompliancePersonStatuses
    {
      get
      {
        if (_relevantForCompliancePersonStatuses == null)
          _relevantForCompliancePersonStatuses = new List<int>();

        return _relevantForCompliancePersonStatuses;
      }
      set { _relevantForCompliancePersonStatuses = value; }
    }

    public List<int> RelevantForSoftwareStatuses
    {
      get
      {
        if (_relevantForSoftwareStatuses == null)
          _relevantForSoftwareStatuses = new List<int>();

        return _relevantForSoftwareStatuses;
      }
      set { _relevantForSoftwareStatuses = value; }
    }

    public bool UseComplianceReconciliationWorkflow { get; private set; }

    public int RemovedApplicationLatency { get; set; }

    public int RemoteUsageExpirationDays { get; set; }

    public bool EnableAutomaticChangeOfLicenseModel { get; set; }

    public bool RemoteUsageEnabled { get; private set; }

    public bool RemoteUsageUseProcessCredentials { get; private set; }

    public bool RemoteUsageUseNetworkSharing { get; private set; }

    public bool RemoteUsageMigrated { get; private set; }

    public string RemoteUsageTargetFolder { get; private set; }

    public string RemoteUsageServiceUrl { get; private set; }

    public string RemoteUsageConfigPath { get; private set; }

    public string RemoteUsageComputerList { get; private set; }

    public string RemoteUsageNetworkCredentialsUser { get; private set; }
    public string RemoteUsageNetworkCredentialsDomain { get; private set; }
    public string RemoteUsageNetworkCredentialsPassword { get; private set; }

    public int RemoteUsageScanInterval { get; private set; }

    public int RemoteUsageReportInterval { get; private set; }

    public int RemoteUsageConfigReloadInterval { get; private set; }

    public LicenseManagementConfigurationAttributes() : base(SPSGlobalConfigurationClassLicenseManagement)
    {
    }

    public override void Reload()
    {
      // Requests the single configuration fragment with the default column selection; Load fills
      // ListDataSet.
      var reqList = new FragmentRequestList();
      reqList.Add(new FragmentRequestBase(SPSGlobalConfigurationClassLicenseManagement, ColumnSelectOption.DEFAULT_SELECT, null));      
      reqList.Load();
      // Only row 0 is used; if the table is absent or empty, this indexing throws before any
      // property changes.
      var configRow = reqList.ListDataSet.Tables[SPSGlobalConfigurationClassLicenseManagement].Rows[0];

      EnableConfirmationMode = ConvertHelper.ParseBool(configRow["EnableConfirmationMode"]);
      EnableLISSynchronization = ConvertHelper.ParseBool(configRow["EnableLISSynchronization"]);
      LISSendUnclassifiedFingerprints = ConvertHelper.ParseBool(configRow["LISSendUnclassifiedFingerprints"]);
      LISSendUnclassifiedLicenses = ConvertHelper.ParseBool(configRow["LISSendUnclassifiedLicenses"]);
      // ParseInt takes a second argument; these two columns pass 0.
      RemovedApplicationLatency = ConvertHelper.ParseInt(configRow["RemovedApplicationLatency"], 0);
      RemoteUsageExpirationDays = ConvertHelper.ParseInt(configRow["RemoteUsageExpirationDays"], 0);
      EnableAutomaticChangeOfLicenseModel = ConvertHelper.ParseBool(configRow["EnableAutomaticChangeOfLicenseModel"]);
      // The fields are assigned directly, so each Reload swaps in new lists; a list taken earlier
      // from a getter keeps its old contents.
      _eligibleDetectionTypes = ParseStringData(configRow, "LISEligibleDetectionTypes");
      _relevantForCompliancePersonStatuses = ParseStringData(configRow, "RelevantForCompliancePersonStatuses");
      _relevantForSoftwareStatuses = ParseStringData(configRow, "RelevantForSoftwareStatuses");
      // Value unwraps the result of GetBoolean, which is given false here as its second argument.
      UseComplianceReconciliationWorkflow = configRow.GetBoolean("UseComplianceReconciliationWorkflow", false).Value;


      RemoteUsageEnabled = configRow.GetBoolean("RemoteUsageEnabled", false).Value;
      // This is the only GetBoolean call that passes true as its second argument; the other flags
      // pass false.
      RemoteUsageUseProcessCredentials = configRow.GetBoolean("RemoteUsageUseProcessCredentials", true).Value;
      RemoteUsageMigrated = configRow.GetBoolean("RemoteUsageMigrated", false).Value;
      RemoteUsageUseNetworkSharing = configRow.GetBoolean("RemoteUsageUseNetworkSharing", false).Value;
      // The three intervals pass different second arguments to ParseInt: 1, 360 and 60.
      RemoteUsageScanInterval = ConvertHelper.ParseInt(configRow["RemoteUsageScanInterval"], 1);
      RemoteUsageReportInterval = ConvertHelper.ParseInt(configRow["RemoteUsageReportInterval"], 360);
      RemoteUsageConfigReloadInterval = ConvertHelper.ParseInt(configRow["RemoteUsageConfigReloadInterval"], 60);

      RemoteUsageTargetFolder = configRow.GetString("RemoteUsageTargetFolder", string.Empty).Value;
      RemoteUsageServiceUrl = configRow.GetString("RemoteUsageServiceUrl", string.Empty).Value;
      RemoteUsageConfigPath = configRow.GetString("RemoteUsageConfigPath", string.Empty).Value;
      RemoteUsageComputerList = configRow.GetString("RemoteUsageComputerList", string.Empty).Value;
      RemoteUsageNetworkCredentialsUser = configRow.GetString("RemoteUsageNetworkCredentialsUser", string.Empty).Value;
      RemoteUsageNetworkCredentialsDomain = configRow.GetString("RemoteUsageNetworkCredentialsDomain", string.Empty).Value;
      RemoteUsageNetworkCredentialsPassword = configRow.GetString("RemoteUsageNetworkCredentialsPassword", string.Empty).Value;

      // Set last, so it becomes true only after every column above was read without throwing.
      IsInitialized = true;
    }

    /// <summary>
    /// Splits the column text on commas and keeps each piece that int.TryParse accepts, once, in
    /// first-seen order. For example, "3,,7,x,3" gives [3, 7]. If ParseString returns its
    /// string.Empty fallback, Split yields one empty piece, which is skipped, so the result is an
    /// empty list.
    /// </summary>
    private List<int> ParseStringData(System.Data.DataRow settings, string attrName)
    {
      var eligibleDetections = ConvertHelper.ParseString(settings[attrName], string.Empty).Split(',');

      var retValue = new List<int>();
      foreach (var eligibleDetection in eligibleDetections)
      {
        if (!string.IsNullOrEmpty(eligibleDetection))
        {
          int eligibleDetectionType;
          // int.TryParse with default styles accepts surrounding spaces, so "3, 7" also yields 3
          // and 7.
          if (int.TryParse(eligibleDetection, out eligibleDetectionType))
          {
            // Contains drops repeated values, so each number appears only once.
            if (!retValue.Contains(eligibleDetectionType))
              retValue.Add(eligibleDetectionType);
          }
        }
      }

      return retValue;
    }
  }
}
