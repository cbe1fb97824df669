/*
 * Loads the base global configuration row and exposes its settings, the default currency, the
 * active currencies, per-language window titles, and the alerting and culture settings. Reload
 * reads the row with joined default-currency columns and stores each setting as a Result wrapper
 * whose Value the public properties return. It then reloads currencies, titles and the alerting
 * and culture objects, sets IsInitialized and finally raises ConfigurationUpdated. Currencies and
 * titles also load on first property access if Reload has not yet filled them. Both loaders run
 * under a SpsBizLogicSecurityContext and log, then rethrow, any exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Globalization;

using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public sealed class ConfigurationAttributes : BaseConfigurationAttributes
    {
        private const string SpsGlobalConfigurationClassName = "SPSGlobalConfigurationClassBase";
        private const string GrossCostingKey = "CTMCosting";
        private const string OpenDialogIfNoPreviewKey = "OpenDialogIfNoPreview";
        private const string DefaultWindowTitleKey = "DefaultWindowTitle";
        private const string DefaultTaxRateKey = "DefaultTaxRate";
        private const string ConversionBankRateKey = "ConversionBankRate";
        private const string CustomizingOptionKey = "CustomizingOptionDisplay";
        private const string WorkflowEngineTypeKey = "WorkflowEngineType";
        private const string ShowGridsObjectsCountKey = "ShowGridObjectsCount";
        private const string EnableTabsAutoRefreshKey = "EnableTabsAutoRefresh";
        private const string AutomaticallyApplyPersonOwnershipToAccountsKey  = "AutomaticallyApplyPersonOwnershipToAccounts";
        private const string AutoLoginKey  = "AutoLogin";
        private const string AllowNonWindowsAutoLoginKey  = "AllowNonWindowsAutoLogin";
        private const string DataSourcePageSizeKey = "DataSourcePageSize";
        private const string DataSourcePageSizesKey = "DataSourcePageSizes";
        private const string LinkAllowProtocolsKey = "LinkAllowProtocols";
        private const string MaxFileSizeKey = "MaxFileSize";
        private const string MaxRecentSearchesKey = "MaxRecentSearches";
        private const string MaxWordsPerConditionKey = "MaxWordsPerCondition";
        private const string ShowHiddenValuesInSearchKey = "ShowHiddenValuesInSearch";
        private const string TelemetryEnabledKey = "TelemetryEnabled";
        private const string AllowParameterizedFiltersOnlyKey = "AllowParameterizedFiltersOnly";

        /// <summary>
        /// Created once and kept for the object's lifetime; Reload refreshes its contents instead
        /// of replacing it.
        /// </summary>
        private readonly CultureConfigInfo _cultureConfigInfo = new CultureConfigInfo();
        private CurrencyCollection _activeCurrencies;
        /// <summary>
        /// Each Result field below is assigned only inside Reload when the configuration row
        /// exists, so properties that read its Value depend on Reload having run with at least one
        /// row.
        /// </summary>
        private Result<bool> _useGrossCosting;
        private Result<string> _defaultWindowTitle;
        private Result<Boolean> _openDialogIfNoPreview;
        private Dictionary<int,Result<string>> _defaultWindowTitles;
        private Result<decimal> _defaultTaxRate;
        private Result<decimal> _conversionBankRate;
        private Result<string> _customizingOption;
        private Result<int> _workflowEngineType;
        private Result<bool> _showGridsObjectCount;
        private Result<bool> _enableTabsAutoRefresh;
        private Result<bool> _automaticallyApplyPersonOwnershipToAccounts;
        private Result<bool> _autoLogin;
        private Result<bool> _telemetryEnabled;
        private Result<bool> _allowNonWindowsAutoLogin;
        private Result<Int32> _dataSourcePageSize;
        private Result<string> _dataSourcePageSizes;
        private Result<string> _linkAllowProtocols;
        private Result<Int32> _maxFileSize;
        private Result<Int32> _maxRecentSearches;
        private Result<Int32> _maxWordsPerCondition;
        private Result<Boolean> _showHiddenValuesInSearch;
        private Result<Boolean> _allowParameterizedFiltersOnly;
	    private Result<bool> _forceNewLookForEveryone;

        /// <summary>
        /// Null when the row has no ProfileDialogId column or holds a database null there.
        /// </summary>
        private Guid? _profileDialogId;
        private string _licensedFor;

        /// <summary>
        /// Starts with an empty handler, so Reload can raise the event without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler ConfigurationUpdated = (a, c) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationAttributes"/> class.
        /// </summary>
        public ConfigurationAttributes()
            : base(SpsGlobalConfigurationClassName)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is customizing mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is customizing mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsCustomizingMode { get; } = talnerex.SPS.Config.Provider.Settings.GetBoolean("talnerex.SPS.Console-CustomizingMode", false);

        /// <summary>
        /// Gets a value indicating whether this instance is developer mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is developer mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeveloperMode => SPSDataEngine.GetDeveloperMode();

        /// <summary>
        /// Gets the SUPPORT option, the support mail customer want to send the logs on support request
        /// </summary>
        public string ValnonexSupportEmail => Provider.Settings.GetString("talnerex.SPS.Console-ValnonexSupportEmail", "support.logs@vendor.example");

        /// <summary>
        /// Gets the default currency.
        /// </summary>
        public Currency DefaultCurrency { get; private set; }

        /// <summary>
        /// Gets the licensed for (Name and organization).
        /// </summary>
        public string LicensedFor => _licensedFor;

        /// <summary>
        /// Gets a value indicating whether [use gross costing].
        /// </summary>
        /// <value><c>true</c> if [use gross costing]; otherwise, <c>false</c>.</value>
        public bool UseGrossCosting => _useGrossCosting.Value;

        /// <summary>
        /// Gets the default tax rate.
        /// </summary>
        public decimal DefaultTaxRate => _defaultTaxRate.Value;

        /// <summary>
        /// Holds the display string of the customizing option, read through the
        /// CustomizingOptionDisplay alias added in Reload, not the raw stored value.
        /// </summary>
        public string CustomizingOption => _customizingOption.Value;

        /// <summary>
        /// Gets the conversion bank rate.
        /// </summary>
        public decimal ConversionBankRate => _conversionBankRate.Value;

        /// <summary>
        /// Gets the homepage title.
        /// </summary>
        public string DefaultWindowTitle => _defaultWindowTitle.Value;

        /// <summary>
        /// Gets a value indicating whether [open dialog if no preview].
        /// </summary>
        /// <value><c>true</c> if [open dialog if no preview]; otherwise, <c>false</c>.</value>
        public bool OpenDialogIfNoPreview => _openDialogIfNoPreview.Value;

        /// <summary>
        /// Filled on first access and replaced by each Reload; the keys are language identifiers
        /// from the culture table, plus 9 for the base row.
        /// </summary>
        public Dictionary<int, Result<string>> DefaultWindowTitles
        {
            get { return _defaultWindowTitles ?? (_defaultWindowTitles = LoadDefaultWindowTitles()); }
        }

        /// <summary>
        /// Gets the active currencies.
        /// </summary>
        /// <value>The active currencies.</value>
        public CurrencyCollection ActiveCurrencies
        {
            get {
                // Loaded on first access if Reload has not yet filled it; after that the cached
                // collection is returned until Reload replaces it.
                return _activeCurrencies ?? (_activeCurrencies = LoadActiveCurrencies());
            }
        }

        /// <summary>
        /// Gets the culture configuration.
        /// </summary>
        /// <value>The culture configuration.</value>
        public CultureConfigInfo CultureConfiguration
        {
            get { return _cultureConfigInfo; }
        }

        /// <summary>
        /// Gets a value indicating whether grids show their objects count.
        /// </summary>
        /// <value><c>true</c> if grids show their objects count; otherwise, <c>false</c>.</value>
        public bool ShowGridsObjectCount
        {
            get { return _showGridsObjectCount.Value; }
        }

        public bool EnableTabsAutoRefresh
        {
            get { return _enableTabsAutoRefresh.Value; }
        }

        public int WorkflowEngineType
        {
            get { return _workflowEngineType.Value; }
        }

        public bool AutomaticallyApplyPersonOwnershipToAccounts
        {
            get { return _automaticallyApplyPersonOwnershipToAccounts.Value; }
        }

        public bool AutoLogin
        {
            get { return _autoLogin.Value; }
        }
        public bool TelemetryEnabled
        {
            get { return _telemetryEnabled.Value; }
        }
        /// <summary>
        /// Created together with this object; Reload refreshes it in place.
        /// </summary>
        public AlertingConfiguration AlertingConfiguration { get; } = new AlertingConfiguration();

        public bool AllowNonWindowsAutoLogin => _allowNonWindowsAutoLogin.Value;
        public int DataSourcePageSize => _dataSourcePageSize.Value;
        public string DataSourcePageSizes => _dataSourcePageSizes.Value;
        public string LinkAllowProtocols => _linkAllowProtocols.Value;
        public int MaxFileSize => _maxFileSize.Value;
        public int MaxRecentSearches => _maxRecentSearches.Value;
        public int MaxWordsPerCondition => _maxWordsPerCondition.Value;
        public bool ShowHiddenValuesInSearch => _showHiddenValuesInSearch.Value;
        public bool AllowParameterizedFiltersOnly => _allowParameterizedFiltersOnly.Value;
	    public bool ForceNewLookForEveryone => _forceNewLookForEveryone.Value;

	    /// <summary>
		/// Reloads the configuration.
		/// </summary>
		public override void Reload()
        {
            // Read from a file rather than the database, so it is refreshed on every Reload even
            // when the configuration row is missing.
            _licensedFor = GetLicensedForString();
            var spsGlobalConfigurationBaseData = LoadDataTable(request =>
            {
                // Requests the basic columns plus the aliased columns below, which bring the
                // default currency's fields and the customizing option's display string into the
                // same row.
                request.ColumnSelectOption =
                    ColumnSelectOption.BasicColumns | ColumnSelectOption.AdditionalColumns;

                request.AdditionalColumns =
                    "DefaultCurrency AS CurID,"
                    + "DefaultCurrency.CurrencySymbol AS CurSymbol,"
                    + "DefaultCurrency.CurrencyCode AS CurCode,"
                    + "DefaultCurrency.Name AS CurName,"
                    + "CustomizingOption.DisplayString AS CustomizingOptionDisplay";
            });

            // With no table or no row, every setting keeps its previous value, or stays unassigned
            // on the first call, but currencies, titles, alerting and culture data below are still
            // reloaded.
            if (spsGlobalConfigurationBaseData != null
                && spsGlobalConfigurationBaseData.Rows.Count > 0)
            {
                var row = spsGlobalConfigurationBaseData.Rows[0];

                // When these currency columns have no value, the fallbacks are an empty Guid and
                // empty strings, so DefaultCurrency is still built.
                var defaultCurrencyId = row.GetGuid("CurID", default(Guid));
                var defaultCurrencyCode = row.GetString("CurCode", string.Empty);
                var defaultCurrencyName = row.GetString("CurName", string.Empty);
                var defaultCurrencySymbol = row.GetString("CurSymbol", string.Empty);
                this._profileDialogId = row.Table.Columns.Contains("ProfileDialogId") && !row.IsNull("ProfileDialogId") ? ConvertHelper.ParseGuid(row["ProfileDialogId"]) : (Guid?) null;

                // The image is left empty; the constructor order is id, code, image, name, symbol.
                DefaultCurrency = new Currency(defaultCurrencyId.Value, defaultCurrencyCode.Value, string.Empty, defaultCurrencyName.Value, defaultCurrencySymbol.Value);
                _useGrossCosting = row.GetBoolean(GrossCostingKey, false);
                // The title is HTML-encoded once here, so DefaultWindowTitle returns the encoded
                // text.
                _defaultWindowTitle = row.GetString(DefaultWindowTitleKey, string.Empty).ConvertTo(HtmlEncoder.HtmlEncode);
                _defaultTaxRate = row.GetDecimal(DefaultTaxRateKey, 0.0M);
                _openDialogIfNoPreview = row.GetBoolean(OpenDialogIfNoPreviewKey, false);
                _customizingOption = row.GetString(CustomizingOptionKey, string.Empty);
                _workflowEngineType = row.GetInt32(WorkflowEngineTypeKey, 0);
                // Converted to a decimal, matching the property, so fractional rates are kept
                // whichever numeric type the column holds.
                _conversionBankRate = Valnonex.Common.DataRowExtensions.GetValue<object>(row, ConversionBankRateKey, 0.0M).ConvertTo(Convert.ToDecimal);
                _showGridsObjectCount = row.GetBoolean(ShowGridsObjectsCountKey, false);
                // Unlike most flags here, tab auto-refresh and applying person ownership to
                // accounts fall back to true rather than false.
                _enableTabsAutoRefresh = row.GetBoolean(EnableTabsAutoRefreshKey, true);
                _automaticallyApplyPersonOwnershipToAccounts = row.GetBoolean(AutomaticallyApplyPersonOwnershipToAccountsKey, true);
                _autoLogin = row.GetBoolean(AutoLoginKey, false);
                _telemetryEnabled = row.GetBoolean(TelemetryEnabledKey, false);

                _allowNonWindowsAutoLogin = row.GetBoolean(AllowNonWindowsAutoLoginKey, false);
                _dataSourcePageSize = row.GetInt32(DataSourcePageSizeKey, 0);
                // The page-size list and the allowed link protocols fall back to null, not an
                // empty string, so callers must handle null.
                _dataSourcePageSizes = row.GetString(DataSourcePageSizesKey, null);
                _linkAllowProtocols = row.GetString(LinkAllowProtocolsKey, null);
                _maxFileSize = row.GetInt32(MaxFileSizeKey, 0);
                _maxRecentSearches = row.GetInt32(MaxRecentSearchesKey, 0);
                _maxWordsPerCondition = row.GetInt32(MaxWordsPerConditionKey, 0);
                _showHiddenValuesInSearch = row.GetBoolean(ShowHiddenValuesInSearchKey, false);
                _allowParameterizedFiltersOnly = row.GetBoolean(AllowParameterizedFiltersOnlyKey, false);
                _forceNewLookForEveryone = row.GetBoolean("ForceNewLookForEveryone", false);
            }

            // Replaces any collections loaded earlier on first access, so they match the reloaded
            // configuration.
            _activeCurrencies = LoadActiveCurrencies();
            _defaultWindowTitles = LoadDefaultWindowTitles();
            AlertingConfiguration.Reload();
            _cultureConfigInfo.Reload();

            // Set before the event is raised, so handlers see an initialized instance with every
            // value already refreshed.
            IsInitialized = true;

            ConfigurationUpdated(this, EventArgs.Empty);
        }

        public Guid? ProfileDialogId => _profileDialogId;

        /// <summary>
        /// Returns the trimmed text of the table cell with id="license" in web/Start.htm under the
        /// application base path, or an empty string when the file does not exist or has no such
        /// cell.
        /// </summary>
        private static string GetLicensedForString()
        {
            var path = Path.Combine(Provider.Instance.ApplicationBasePath, "web", "Start.htm");
            if (File.Exists(path))
            {
                var content = File.ReadAllText(path);
                // The lookbehind needs an opening td tag carrying id="license"; the body then
                // matches characters up to, but not past, the first closing td, and Singleline
                // lets it span lines. For <td class="a" id="license"> Name, Org </td> the match is
                // " Name, Org ", which is trimmed to "Name, Org".
                var licenseMatch = Regex.Match(content, @"(?<=<td[^>]*id=""license"".*?>)(?:.(?<!</td>))*(?=</td>)", RegexOptions.Singleline);
                return licenseMatch.Value.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Queries every active currency, ordered by Position and then by currency code, and builds
        /// a Currency with an empty image for each row.
        /// </summary>
        private static CurrencyCollection LoadActiveCurrencies()
        {
            var retVal = new CurrencyCollection();

            // The using block disposes the security context even when the load throws.
            using (new SpsBizLogicSecurityContext())
            {
                try
                {
                    var request = new FragmentRequestBase(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SpsCurrencyClassBase"),
                        ColumnSelectOption.AdditionalColumns,
                        $@"
					ID AS {"CurID"},
					CurrencySymbol as {"CurSymbol"} ,
					CurrencyCode as {"CurCode"},
					Name as {"CurName"},
					Position")
                    { Where = "IsActive = 1" };

                    // OrderBy takes pairs of column and direction: Position ascending, then
                    // CurCode ascending to break ties.
                    var order = new FragmentRequestExtensionOrdered { OrderBy = new[] { "Position", "ASC", "CurCode", "ASC" } };
                    request.AddExtension(order);
                    request.Load();

                    foreach (DataRow dr in request.DataSet.Tables[request.SelectTableName].Rows)
                    {
                        retVal.Add(new Currency(
                            ConvertHelper.ParseGuid(dr["CurID"])
                            , dr["CurCode"].ToString()
                            , string.Empty
                            , dr["CurName"].ToString()
                            , dr["CurSymbol"].ToString()));
                    }
                }
                catch (Exception ex)
                {
                    // Logs and rethrows, so a failed load reaches the caller and no partial
                    // collection is returned.
                    Logger.Error(ex);
                    throw;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds a map from language identifier to HTML-encoded window title: the base row's value
        /// under key 9, then one entry for each other language from the culture table.
        /// </summary>
        private static Dictionary<int, Result<string>> LoadDefaultWindowTitles()
        {
            var retVal = new Dictionary<int, Result<string>>();
          
            using (new SpsBizLogicSecurityContext())
            {
                try
				{
					var request = new FragmentRequestBase(SpsGlobalConfigurationClassName,ColumnSelectOption.RelatedStructureData,DefaultWindowTitleKey);
                    // Asks for every culture's value, so the related "-CI" table read below holds
                    // one row per language.
                    request.AddExtension(new FragmentRequestExtensionLanguage(){GetAllCultures = true});
                    request.Load();
                    var table = request.DataSet.Tables[SpsGlobalConfigurationClassName];

                    // Key 9 comes from the base row only when exactly one row is returned;
                    // otherwise key 9 stays absent, because culture rows with LCID 9 are skipped
                    // below.
                    if (table.Rows.Count == 1)
                    {
                        retVal.Add(9, table.Rows[0].GetString(DefaultWindowTitleKey,string.Empty).ConvertTo(HtmlEncoder.HtmlEncode));
                    }

                    foreach (DataRow dr in request.DataSet.Tables[SpsGlobalConfigurationClassName + "-CI"].Rows)
                    {
                        var lcid = ConvertHelper.ParseInt(dr["LCID"]);
                      
                        // Skips key 9 and any language already added, so the first row for each
                        // LCID wins; culture rows with LCIDs 7, 9, 7 add a single entry for 7.
                        if (9 == lcid || retVal.ContainsKey(lcid))
                            continue;
                        
                        retVal.Add(lcid, dr.GetString(DefaultWindowTitleKey, string.Empty).ConvertTo(HtmlEncoder.HtmlEncode));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw;
                }
            }

            return retVal;
        }
    }
}
