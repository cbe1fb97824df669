/*
 * Holds the portal's schema names as string constants and resolves class and type IDs from them
 * through the data engine's schema reader, calling it on every read of an ID property. Several
 * constants are aliases that share one string, so callers may use either spelling.
 * GetWorkflowDescriptorClassId runs a parameterized fragment query against the workflow
 * descriptors of a component. The compliance rule IDs are read from application settings by
 * Setting, while the provisioning workflow IDs are fixed GUIDs.
 */
using System;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.Common.DataContracts
{
	/// <summary>
	/// Schema names of the portal's classes, types and attributes; the IDs are looked up from the
	/// schema by those names.
	/// </summary>
	public static class PortalConsts
	{
		/// <summary>
		/// These are query roots elsewhere in the document: DemandDetectionExpressionBuilder reads
		/// CommonClassBase for a custom rule and UserClassBase for a predefined one.
		/// </summary>
		public const string CommonClassBase = "SPSCommonClassBase";
		public const string UserClassBase = "SPSUserClassBase";
		public const string LocationClassBase = "SPSLocationClassBase";

		public const string OrderClassName = "SPSSelfServiceOrderItemClassBase";
		/// <summary>
		/// Aliases of OrderClassName hold the identical string, so editing OrderClassName changes
		/// all three; const values are copied into referencing assemblies at compile time, so those
		/// must be rebuilt after a change.
		/// </summary>
		public const string SelfServiceOrderItemClassBase = OrderClassName;
		public const string ClassNameSPSSelfServiceOrderItemClassBase = OrderClassName;
		/// <summary>
		/// A type name, resolved by TypeGetIDFromName in OrderTypeID, not by the class lookup.
		/// </summary>
		public const string OrderTypeName = "SPSSelfServiceOrderItemType";

		public const string ServiceBookingClassName = "SVCServiceBookingClassBase";
		/// <summary>
		/// Alias of ServiceBookingClassName; the booking columns below belong to this class.
		/// </summary>
		public const string ClassNameSVCServiceBookingClassBase = ServiceBookingClassName;
		public const string ServiceBookingTypeName = "SVCServiceBookingType";

		public const string ServiceClassName = "SPSArticleClassBase";
		/// <summary>
		/// Alias of ServiceClassName, resolved by ServiceClassBaseID.
		/// </summary>
		public const string ClassNameSPSArticleClassBase = ServiceClassName;

		public const string ApprovalTaskClassName = "SVCApprovalTaskClassBase";
		public const string ClassNameSVCApprovalTaskClassBase = ApprovalTaskClassName;

		public const string CatalogClassName = "SPSPortfolioClassBase";
		public const string CatalogTypeName = "SPSPortfolioType";

		public const string ClassNameSPSAssetClassBase = "SPSAssetClassBase";
		public const string ChangeApprovalClassName = "SVMChangeApprovalClassBase";
		public const string WorkflowProcessInstanceClassBase = "PLSLWorkflowProcessInstanceClassBase";
		// Service form of a service provisioned by a workflow change (beside ...ClassBaseAssignADGroup).
		public const string CreateWFChangeServiceFormClassName = "SVCServiceProvisioningClassBaseCreateWFChange";

		// Bookmark (queue) an approval workflow waits on when the task names none.
		public const string ApprovalQueueName = "ApprovalQueue";

		// Attributes of the order (SPSSelfServiceOrderItemClassBase) and of SPSCommonClassBase.
		public const string RequestorAttributeName = "Requestor";
		/// <summary>
		/// The attribute names are plain strings, so a misspelling only surfaces when a query runs,
		/// not at compile time.
		/// </summary>
		public const string RequestForAttributeName = "RequestFor";
		public const string ReasonAttributeName = "Reason";
		public const string StateChangedDateAttributeName = "StateChangedDate";
		public const string DeliveryRecipientAttributeName = "DeliveryRecipient";
		public const string DeliveryLocationAttributeName = "DeliveryLocation";
		public const string DeliveryStreetAttributeName = "DeliveryStreet";
		public const string DeliveryZIPAttributeName = "DeliveryZIP";
		public const string DeliveryCityAttributeName = "DeliveryCity";
		public const string DeliveryCountryAttributeName = "DeliveryCountry";
		public const string State = "State";
		/// <summary>
		/// StateAttributeName is an alias of State.
		/// </summary>
		public const string StateAttributeName = State;
		public const string OUAttributeName = "OU";
		public const string LocationAttributeName = "Location";

		// Columns of the service booking (SVCServiceBookingClassBase).
		public const string ApprovalStatusColumn = "ApprovalStatus";
		public const string AcceptanceStatusColumn = "AcceptanceStatus";
		public const string AccountingStatusColumn = "AccountingStatus";
		public const string ProvisioningStatusColumn = "ProvisioningStatus";
		public const string ApprovedDateColumn = "ApprovedDate";
		public const string CommentColumn = "Comment";
		public const string OrderAmountColumn = "OrderAmount";

		/// <summary>
		/// Expression-bodied, so each get calls ClassGetIDFromName again; nothing is cached in this
		/// class.
		/// </summary>
		public static Guid CommonClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(CommonClassBase);
		public static Guid UserClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(UserClassBase);
		public static Guid OrderClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(OrderClassName);
		public static Guid OrderTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName(OrderTypeName);
		public static Guid ServiceBookingClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(ServiceBookingClassName);
		public static Guid ServiceBookingTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName(ServiceBookingTypeName);
		public static Guid ServiceClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(ServiceClassName);
		/// <summary>
		/// These lookups pass their schema names inline, since no constant exists for them.
		/// </summary>
		public static Guid ServiceTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSArticleTypeService");
		public static Guid ServiceSetTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSArticleTypeGroup");
		public static Guid ServiceBundleTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceTypeBundle");
		public static Guid ConfigurationGroupTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceTypeConfigGroup");
		/// <summary>
		/// Unlike its neighbours, this resolves a relation class, not a type, through the class
		/// lookup.
		/// </summary>
		public static Guid ServiceSetRelationClassID => SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle");
		public static Guid ApprovalClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(ApprovalTaskClassName);
		public static Guid ApprovalTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCApprovalTaskType");
		public static Guid SpsPortfolioClassBaseId => SPSDataEngineSchemaReader.ClassGetIDFromName(CatalogClassName);
		public static Guid PortfolioTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName(CatalogTypeName);
		public static Guid SVCPortfolioClassServiceItemId => SPSDataEngineSchemaReader.ClassGetIDFromName("SVCPortfolioClassServiceItem");
		public static Guid SPSCurrencyClassBase => SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCurrencyClassBase");
		public static Guid ShoppingCartTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCShoppingCartType");
		public static Guid ComputerClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase");
		public static Guid ComputerTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSComputerType");
		public static Guid AccountTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAccountTypeAD");
		public static Guid AssetClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(ClassNameSPSAssetClassBase);
		public static Guid ChangeApprovalClassBaseId => SPSDataEngineSchemaReader.ClassGetIDFromName(ChangeApprovalClassName);

		// The shipped provisioning workflows: the descriptor type of a legacy workflow (as
		// GetWorkflowDescriptorClassId gives it); AssignAssetNewCommonId and AirWatchEnrollment are
		// workflow components (PLSLWorkflowComponentClassCommon ID). Ids chosen here (see README).
		public static readonly Guid ProvisioningWorkflow_MDMEnrollment = new Guid("ECF95A68-BB28-4708-A50C-1EFC56A35A35");
		/// <summary>
		/// These are static readonly rather than const because a Guid cannot be a C# const, so they
		/// cannot appear in switch case labels or attribute arguments.
		/// </summary>
		public static readonly Guid ProvisioningWorkflow_AssignAsset = new Guid("627ECD8C-1011-485A-8953-F73EFD57790F");
		public static readonly Guid ProvisioningWorkflow_AssignAssetNewCommonId = new Guid("B40369E6-9ADD-4946-9E45-D19840C86A93");
		public static readonly Guid ProvisioningWorkflow_AssignADGroup = new Guid("A436C69F-682F-4561-8744-2BBBB11BA1E7");
		public static readonly Guid ProvisioningWorkflow_InstallSoftwareEmpirum = new Guid("A30E5CF0-C510-43A6-94C8-1371D7203DF3");
		public static readonly Guid ProvisioningWorkflow_InstallSoftwareSCCM = new Guid("46F747C7-146C-4607-9D14-D5D3B9038272");
		public static readonly Guid ProvisioningWorkflow_InstallSoftwareEM = new Guid("604584E9-F7AF-4180-AB5B-CC78403154E0");
		public static readonly Guid ProvisioningWorkflow_InstallSoftwareEnteo = new Guid("F1E090E3-4454-4857-8AA4-83A19341F25E");
		public static readonly Guid ProvisioningWorkflow_InstallSoftwareAltiris = new Guid("06D937A6-3B5A-42BD-9D58-FE8BFBEB3AEF");
		public static readonly Guid ProvisioningWorkflow_AirWatchEnrollment = new Guid("C2119AD1-08A1-48A9-AEE4-D3FE9AC650A8");

		/// <summary>
		/// The descriptor type (UsedInTypePLWEWorkflowDescriptorType) of a process
		/// (PLSLWorkflowComponentClassCommon ID), read as the service dialog reads an approval
		/// process's descriptor; Guid.Empty when the process has none (a XAML workflow component).
		/// </summary>
		public static Guid GetWorkflowDescriptorClassId(Guid processId)
		{
			// An empty id returns at once and skips the database query.
			if (processId == Guid.Empty)
				return Guid.Empty;
			// OnlyColumns limits the select to the single descriptor type column named in the
			// request.
			var request = new FragmentRequestBase("PLWEWorkflowDescriptorClassBase", ColumnSelectOption.OnlyColumns, "UsedInTypePLWEWorkflowDescriptorType");
			// The process id goes in as the ASQL parameter @ProcessId and is not interpolated into
			// the condition text.
			request.Where = "T(PLSLWorkflowComponentClassCommon).ID = @ProcessId";
			request.AsqlParameters.Add("@ProcessId", processId);
			request.Load();
			// The rows are read from the table that the request names as SelectTableName in its
			// DataSet.
			var rows = request.DataSet.Tables[request.SelectTableName].Rows;
			// Exactly one row gives a result: zero rows and several rows both return Guid.Empty,
			// and Guid.Empty is the default value handed to ParseGuid.
			return rows.Count == 1 ? talnerex.SPS.Utility.ConvertHelper.ParseGuid(rows[0]["UsedInTypePLWEWorkflowDescriptorType"], Guid.Empty) : Guid.Empty;
		}

		// Compliance rules the portal raises (reminders); their object ids come from the appSettings
		// key "PortalConsts.<member>" (Guid.Empty when not set: no rule).
		public static Guid CR_DeciderManualReninder_Id => Setting(nameof(CR_DeciderManualReninder_Id));
		/// <summary>
		/// Re-read from configuration on every access, so a changed appSettings value shows up the
		/// next time it is read.
		/// </summary>
		public static Guid CR_ShoppingCartRequesterReminder_Id => Setting(nameof(CR_ShoppingCartRequesterReminder_Id));

		/// <summary>
		/// Builds the key by prefixing "PortalConsts."; for example,
		/// nameof(CR_ShoppingCartRequesterReminder_Id) gives
		/// "PortalConsts.CR_ShoppingCartRequesterReminder_Id".
		/// </summary>
		private static Guid Setting(string name)
		{
			Guid value;
			// A missing key gives null, and Guid.TryParse returns false for null as it does for
			// malformed text, so both cases yield Guid.Empty instead of throwing.
			return Guid.TryParse(System.Configuration.ConfigurationManager.AppSettings["PortalConsts." + name], out value) ? value : Guid.Empty;
		}
	}
}
