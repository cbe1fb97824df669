/*
 * Loads the service-catalog portal settings from one configuration row and exposes them as
 * read-only properties. Reload sends two fragment requests in one load: the configuration class,
 * with extra computed columns for workflow names and the legacy flag, and the relation table that
 * lists restricted environments. It then copies each column of the first configuration row into a
 * private field, with a fallback where one is given. It also builds the environment array from the
 * relation rows and finally marks the instance as initialized. Until Reload has run, every
 * property returns its type's default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.Common;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
	/// <summary>
	/// Service-catalog portal settings, read by Reload from the single configuration row plus its
	/// restricted-environment relation rows.
	/// </summary>
	public sealed class ServiceCatalogConfigurationAttributes
			: BaseConfigurationAttributes
	{
		/// <summary>
		/// Used three ways: it is passed to the base constructor, it names the first fragment
		/// request, and it is the key for that request's table in ListDataSet. All three must stay
		/// the same.
		/// </summary>
		public const string ServiceCatalogConfigurationClassName = "SPSGlobalConfigurationClassServiceCatalog";
		/// <summary>
		/// Relation table whose rows give the environments stored in RestrictedEnvironments.
		/// </summary>
		public const string RestrictedEnvironmentsRelationTable = "SchemaRelation-SPSGlobalConfigurationClassServiceCatalog2SPSEnvironmentClassBase";

		/// <summary>
		/// The name and legacy flag are not stored columns. They come from the computed SQL aliases
		/// in Reload, while the Guid is the stored reference.
		/// </summary>
		private string _generalApprovalWorkflowName;
		private bool _generalApprovalWorkflowIsLegacy;
		private Guid _generalApprovalWorkflow;

		/// <summary>
		/// Guid fields fall back to Guid.Empty when their column gives no usable value.
		/// </summary>
		private Guid _orderSpecificObjectTypeID;
		private Guid _deciderRoleForOneStepApprovement;
		/// <summary>
		/// Parsed with ParseInt and no fallback. Its value for an empty column depends on that
		/// overload.
		/// </summary>
		private int _gridPageSize;
		private string _applicationServerName;
		private bool _showSaveUserDataButton;
		private bool _showRemindButton;
		private bool _unorderedServicesRemind;
		private bool _showWithdrawButton;
		private bool _showPrices;
		/// <summary>
		/// Stays null until the first Reload; after that it is always an array, empty when there
		/// are no relation rows.
		/// </summary>
		private Guid[] _restrictedEnvironments;
		private string _excludeComputersWhereStatusIn;
		private string _excludeAccountsWhereStatusIn;
		private string _excludeUsersWhereStatusIn;
		/// <summary>
		/// Kept as an int rather than a bool, because Reload reads it with ParseInt. Callers
		/// receive the raw number.
		/// </summary>
		private int _allowPortfolioSelection;
		private bool _disableTicketReopening;
		private bool _allowCostCenterSelection;
		private bool _directlyShowServices;
		private string _portalWindowTitle;
		private string _portalTheme;
		private int _announcementDisplayDuration;
		private bool _allowSkippingApproval;
		private bool _askDeliveryInformation;
		private bool _allowLanguageSelection;
		private bool _allowGlobalSearch;
		private bool _showInventoryDetails;
		private bool _showUsageInformation;
		private bool _skipSameDeciderApprovals;
		private string _portalDefaultLanguage;
		private bool _allowAllTargetSelection;
		/// <summary>
		/// Paired with the field below. The name is resolved by the same ISNULL rule as the general
		/// workflow name, from the descriptor class first and otherwise from the component class.
		/// </summary>
		private Guid _rebookingApprovalWorkflow;
		private string _rebookingAppovalWorkflowName;
		private bool _announcementTickerVisible;
		private bool _useCurrencyCodeForPrices;
		private bool _disableOrderRating;
		private bool _askApprovalReason;
		private bool _allowWithdrawIncident;
		private bool _sendEmailRecipientsSplitting;
		/// <summary>
		/// Filter strings read straight from the configuration row. They fall back to string.Empty,
		/// not null, after Reload.
		/// </summary>
		private string _technicalTargetFilterAccounts;
		private string  _technicalTargetFilterComputers;
		private string _technicalTargetFilterAllComputers;
		private string _technicalTargetFilterMobileDevices;
		private string _orderRecipientFilter;

		/// <summary>
		/// Only records the class name with the base class. No data is read here, so strings stay
		/// null, flags false, numbers zero and Guids empty until Reload runs.
		/// </summary>
		public ServiceCatalogConfigurationAttributes() : base(ServiceCatalogConfigurationClassName) { }

		/// <summary>
		/// Every property below only returns its field. Reload is the only place the values change.
		/// </summary>
		public string RebookingApprovalWorkflowName
		{
			get { return _rebookingAppovalWorkflowName; }
		}

		public Guid RebookingApprovalWorkflow
		{
			get { return _rebookingApprovalWorkflow; }
		}

		public bool AllowAllTargetSelection
		{
			get { return _allowAllTargetSelection; }
		}

		public bool AllowGlobalSearch
		{
			get { return _allowGlobalSearch; }
		}

		public bool AllowLanguageSelection
		{
			get { return _allowLanguageSelection; }
		}

		public bool AskDeliveryInformation
		{
			get { return _askDeliveryInformation; }
		}

		public bool AllowSkippingApproval
		{
			get { return _allowSkippingApproval; }
		}

		public int AnnouncementDisplayDuration
		{
			get { return _announcementDisplayDuration; }
		}

		public string GeneralApprovalWorkflowName
		{
			get { return _generalApprovalWorkflowName; }
		}

        public bool GeneralApprovalWorkflowIsLegacy
        {
            get { return _generalApprovalWorkflowIsLegacy; }
        }

        /// <summary>
        /// Guid.Empty when no general approval workflow is referenced. In that case
        /// GeneralApprovalWorkflowName takes its string.Empty fallback.
        /// </summary>
        public Guid GeneralApprovalWorkflow
		{
			get { return _generalApprovalWorkflow; }
		}

		public bool AllowCostCenterSelection
		{
			get { return _allowCostCenterSelection; }
		}

		public string PortalWindowTitle
		{
			get { return _portalWindowTitle; }
		}

		public bool DisableTicketReopening
		{
			get { return _disableTicketReopening; }
		}

		public Guid DeciderRoleForOneStepApprovement
		{
			get { return _deciderRoleForOneStepApprovement; }
		}

        public Guid OrderSpecificObjectTypeID
		{
			get { return _orderSpecificObjectTypeID; }
		}

		public int GridPageSize
		{
			get { return _gridPageSize; }
		}

		public string ApplicationServerName
		{
			get { return _applicationServerName; }
		}

		public bool ShowSaveUserDataButton
		{
			get { return _showSaveUserDataButton; }
		}

		public bool ShowRemindButton
		{
			get { return _showRemindButton; }
		}

		/// <summary>
		/// Whether requesters are reminded of services left in their shopping carts.
		/// </summary>
		public bool UnorderedServicesRemind
		{
			get { return _unorderedServicesRemind; }
		}

		public bool ShowWithdrawButton
		{
			get { return _showWithdrawButton; }
		}

		public bool ShowPrices
		{
			get { return _showPrices; }
		}

		/// <summary>
		/// Returns the field's array itself, not a copy. Each Reload assigns a fresh array instead
		/// of refilling this one.
		/// </summary>
		public Guid[] RestrictedEnvironments
		{
			get { return _restrictedEnvironments; }
		}

		public string ExcludeComputersWhereStatusIn
		{
			get { return _excludeComputersWhereStatusIn; }
		}

		public string ExcludeAccountsWhereStatusIn
		{
			get { return _excludeAccountsWhereStatusIn; }
		}

		public string ExcludeUsersWhereStatusIn
		{
			get { return _excludeUsersWhereStatusIn; }
		}

		/// <summary>
		/// Raw integer setting taken from the AllowPortfolioSelection column. It is not converted
		/// to a bool.
		/// </summary>
		public int AllowPortfolioSelection
		{
			get { return _allowPortfolioSelection; }
		}

		public string PortalTheme
		{
			get { return _portalTheme; }
		}

		public bool DirectlyShowServices
		{
			get { return _directlyShowServices; }
		}

		public bool ShowInventoryDetails
		{
			get { return _showInventoryDetails; }
		}

		public bool ShowUsageInformation
		{
			get { return _showUsageInformation; }
		}

		public bool SkipSameDeciderApprovals
		{
			get { return _skipSameDeciderApprovals; }
		}

		public string PortalDefaultLanguage
		{
			get { return _portalDefaultLanguage; }
		}

		public bool AnnouncementTickerVisible
		{
			get { return _announcementTickerVisible; }
		}

		public bool UseCurrencyCodeForPrices
		{
			get { return _useCurrencyCodeForPrices; }
		}

		public bool DisableOrderRating
		{
			get { return _disableOrderRating; }
		}

		public bool AskApprovalReason
		{
			get { return _askApprovalReason; }
		}

		public bool AllowWithdrawIncident
		{
			get { return _allowWithdrawIncident; }
		}

		public bool SendEmailRecipientsSplitting
		{
			get { return _sendEmailRecipientsSplitting; }
		}

		public string TechnicalTargetFilterAccounts
		{
			get { return _technicalTargetFilterAccounts; }
		}

		public string TechnicalTargetFilterComputers
		{
			get { return _technicalTargetFilterComputers; }
		}

		public string TechnicalTargetFilterAllComputers
		{
			get { return _technicalTargetFilterAllComputers; }
		}

		public string TechnicalTargetFilterMobileDevices
		{
			get { return _technicalTargetFilterMobileDevices; }
		}

		public string OrderRecipientFilter
		{
			get { return _orderRecipientFilter; }
		}

		/// <summary>
		/// Both fragment requests are added before the single Load call, so both tables are in
		/// ListDataSet when parsing starts. Reading either table before Load would find nothing to
		/// parse.
		/// </summary>
		public override void Reload()
		{
			var reqList = new FragmentRequestList();
            // The extra SQL adds computed columns. GeneralApprovalWorkflowIsLegacy is 1 when the
            // referenced workflow has a PLWEWorkflowDescriptor type, and each workflow name comes
            // from the descriptor class when present, otherwise from the component class. Reload
            // reads these columns by the same aliases, so renaming an alias here breaks parsing
            // below.
            reqList.Add(new FragmentRequestBase(ServiceCatalogConfigurationClassName, ColumnSelectOption.DEFAULT_SELECT_WITH_BLOB, @"(CASE WHEN GeneralApprovalWorkflow.UsedInTypePLWEWorkflowDescriptorType IS NOT NULL
													THEN 1 ELSE 0 END) AS GeneralApprovalWorkflowIsLegacy,
														ISNULL(GeneralApprovalWorkflow.T(PLWEWorkflowDescriptorClassBase).Name,
														GeneralApprovalWorkflow.T(PLSLComponentClassBase).Name) AS GeneralApprovalWorkflowName,
														ISNULL(RebookingApprovalWorkflow.T(PLWEWorkflowDescriptorClassBase).Name,
														RebookingApprovalWorkflow.T(PLSLComponentClassBase).Name) AS RebookingApprovalWorkflowName"));
			// Loads every relation row, not just defaults, so all restricted environments arrive
			// together with the configuration row.
			reqList.Add(new FragmentRequestBase(RestrictedEnvironmentsRelationTable, ColumnSelectOption.USE_ALL_INSTANCES, "ServiceCatalogConfigurations"));
			// Fills reqList.ListDataSet. Its tables are keyed by the class name and the relation
			// table name used in the requests above.
			reqList.Load();
			// Assumes exactly one configuration row is relevant; with none, Rows[0] throws before
			// any field changes.
			var scConfig = reqList.ListDataSet.Tables[ServiceCatalogConfigurationClassName].Rows[0];

			// The second argument to each ParseGuid and ParseString call is the value kept when
			// the column is empty or cannot be parsed.
			_deciderRoleForOneStepApprovement = ConvertHelper.ParseGuid(scConfig["DeciderRoleForOneStepApprovement"], Guid.Empty);
            _orderSpecificObjectTypeID = ConvertHelper.ParseGuid(scConfig["OrderSpecificObjectTypeID"], Guid.Empty);
			// String settings fall back to string.Empty, so after Reload these properties are
			// never null unless the column itself holds a string.
			_applicationServerName = ConvertHelper.ParseString(scConfig["ApplicationServerName"], string.Empty);
			_excludeAccountsWhereStatusIn = ConvertHelper.ParseString(scConfig["ExcludeAccountsWhereStatusIn"], string.Empty);
			_portalWindowTitle = ConvertHelper.ParseString(scConfig["PortalWindowTitle"], string.Empty);
			_excludeComputersWhereStatusIn = ConvertHelper.ParseString(scConfig["ExcludeComputersWhereStatusIn"], string.Empty);
			// Falls back to the "Default" theme name instead of an empty string.
			_portalTheme = ConvertHelper.ParseString(scConfig["PortalTheme"], "Default");
			_excludeUsersWhereStatusIn = ConvertHelper.ParseString(scConfig["ExcludeUsersWhereStatusIn"], string.Empty);
			// These calls pass no fallback, so the result for an empty or unparsable column
			// depends on the ConvertHelper overload.
			_gridPageSize = ConvertHelper.ParseInt(scConfig["GridPageSize"]);
			_showPrices = ConvertHelper.ParseBool(scConfig["ShowPrices"]);
			_showRemindButton = ConvertHelper.ParseBool(scConfig["ShowRemindButton"]);
			_unorderedServicesRemind = ConvertHelper.ParseBool(scConfig["UnorderedServicesRemind"]);
			_showSaveUserDataButton = ConvertHelper.ParseBool(scConfig["ShowSaveUserDataButton"]);
			_showWithdrawButton = ConvertHelper.ParseBool(scConfig["ShowWithdrawButton"]);
			_allowPortfolioSelection = ConvertHelper.ParseInt(scConfig["AllowPortfolioSelection"]);
			_disableTicketReopening = ConvertHelper.ParseBool(scConfig["DisableTicketReopening"]);
			_allowCostCenterSelection = ConvertHelper.ParseBool(scConfig["AllowCostCenterSelection"]);
			_generalApprovalWorkflow = ConvertHelper.ParseGuid(scConfig["GeneralApprovalWorkflow"], Guid.Empty);
			// Reads the GeneralApprovalWorkflowName alias from the extra SQL. If neither the
			// descriptor name nor the component name exists, ISNULL yields NULL and the fallback
			// gives string.Empty.
			_generalApprovalWorkflowName = ConvertHelper.ParseString(scConfig["GeneralApprovalWorkflowName"], string.Empty);
            // The computed column comes back as 0 or 1, so any non-zero value counts as legacy.
            _generalApprovalWorkflowIsLegacy = ConvertHelper.ParseInt(scConfig["GeneralApprovalWorkflowIsLegacy"], 0) != 0;
			_announcementDisplayDuration = ConvertHelper.ParseInt(scConfig["AnnouncementDisplayDuration"]);
			_allowSkippingApproval = ConvertHelper.ParseBool(scConfig["AllowSkippingApproval"]);
			_askDeliveryInformation = ConvertHelper.ParseBool(scConfig["AskDeliveryInformation"]);
			_allowLanguageSelection = ConvertHelper.ParseBool(scConfig["AllowLanguageSelection"]);
			_allowGlobalSearch = ConvertHelper.ParseBool(scConfig["AllowGlobalSearch"]);
			_directlyShowServices = ConvertHelper.ParseBool(scConfig["DirectlyShowServices"]);
			_showInventoryDetails = ConvertHelper.ParseBool(scConfig["ShowInventoryDetails"]);
			_showUsageInformation = ConvertHelper.ParseBool(scConfig["ShowUsageInformation"]);
			_skipSameDeciderApprovals = ConvertHelper.ParseBool(scConfig["SkipSameDeciderApprovals"]);
			_allowAllTargetSelection = ConvertHelper.ParseBool(scConfig["AllowAllTargetSelection"]);
			// Stored Guid of the rebooking workflow. Guid.Empty when the column is empty.
			_rebookingApprovalWorkflow= ConvertHelper.ParseGuid(scConfig["RebookingApprovalWorkflow"], Guid.Empty);
			// Reads the RebookingApprovalWorkflowName alias computed in the extra SQL.
			_rebookingAppovalWorkflowName = ConvertHelper.ParseString(scConfig["RebookingApprovalWorkflowName"], string.Empty);
            // GetValue gives the stated default when the column is absent or empty.
            // AskApprovalReason, AllowWithdrawIncident and AnnouncementTickerVisible default to
            // true, the others to false.
            _useCurrencyCodeForPrices = DataRowExtentions.GetValue<bool>(scConfig, "UseCurrencyCodeForPrices", false);
			_disableOrderRating = DataRowExtentions.GetValue<bool>(scConfig, "DisableOrderRating", false);
			_askApprovalReason = DataRowExtentions.GetValue<bool>(scConfig, "AskApprovalReason", true);
			_allowWithdrawIncident = DataRowExtentions.GetValue<bool>(scConfig, "AllowWithdrawIncident", true);
			_announcementTickerVisible = DataRowExtentions.GetValue<bool>(scConfig, "AnnouncementTickerVisible", true);
		    _sendEmailRecipientsSplitting = DataRowExtentions.GetValue<bool>(scConfig, "SendEmailRecipientsSplitting", false);

            // Values are gathered into a list first and assigned as a new array, so an array a
            // caller held from an earlier Reload is not changed.
            List<Guid> tmpRestrictedEnvironments = new List<Guid>();
			// Rows of the relation request made with USE_ALL_INSTANCES. There is one row per
			// linked environment.
			DataRowCollection drellist = reqList.ListDataSet.Tables[RestrictedEnvironmentsRelationTable].Rows;
			foreach (DataRow row in drellist)
				tmpRestrictedEnvironments.Add(ConvertHelper.ParseGuid(row["ServiceCatalogConfigurations"]));
			_restrictedEnvironments = tmpRestrictedEnvironments.ToArray();

			// These reads are independent of the relation rows above, so their position after the
			// array build does not change any result.
			_technicalTargetFilterAccounts = ConvertHelper.ParseString(scConfig["TechnicalTargetFilterAccounts"], string.Empty);
		    _technicalTargetFilterComputers = ConvertHelper.ParseString(scConfig["TechnicalTargetFilterComputers"], string.Empty);
            _technicalTargetFilterAllComputers = ConvertHelper.ParseString(scConfig["TechnicalTargetFilterAllComputers"], string.Empty);
		    _technicalTargetFilterMobileDevices = ConvertHelper.ParseString(scConfig["TechnicalTargetFilterMobileDevices"], string.Empty);

		    // String filter with a string.Empty fallback, like the technical target filters above.
		    _orderRecipientFilter = ConvertHelper.ParseString(scConfig["OrderRecipientFilter"], string.Empty);
			// Set last, so a failure in any read above leaves it unchanged.
			IsInitialized = true;
		}
	}
}
