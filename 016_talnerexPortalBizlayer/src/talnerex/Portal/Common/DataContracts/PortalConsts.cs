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
		public const string CommonClassBase = "SPSCommonClassBase";
		public const string UserClassBase = "SPSUserClassBase";
		public const string LocationClassBase = "SPSLocationClassBase";

		public const string OrderClassName = "SPSSelfServiceOrderItemClassBase";
		public const string SelfServiceOrderItemClassBase = OrderClassName;
		public const string ClassNameSPSSelfServiceOrderItemClassBase = OrderClassName;
		public const string OrderTypeName = "SPSSelfServiceOrderItemType";

		public const string ServiceBookingClassName = "SVCServiceBookingClassBase";
		public const string ClassNameSVCServiceBookingClassBase = ServiceBookingClassName;
		public const string ServiceBookingTypeName = "SVCServiceBookingType";

		public const string ServiceClassName = "SPSArticleClassBase";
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

		public static Guid CommonClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(CommonClassBase);
		public static Guid UserClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(UserClassBase);
		public static Guid OrderClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(OrderClassName);
		public static Guid OrderTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName(OrderTypeName);
		public static Guid ServiceBookingClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(ServiceBookingClassName);
		public static Guid ServiceBookingTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName(ServiceBookingTypeName);
		public static Guid ServiceClassBaseID => SPSDataEngineSchemaReader.ClassGetIDFromName(ServiceClassName);
		public static Guid ServiceTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSArticleTypeService");
		public static Guid ServiceSetTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSArticleTypeGroup");
		public static Guid ServiceBundleTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceTypeBundle");
		public static Guid ConfigurationGroupTypeID => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceTypeConfigGroup");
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

		// Compliance rules the portal raises (reminders); their object ids come from the appSettings
		// key "PortalConsts.<member>" (Guid.Empty when not set: no rule).
		public static Guid CR_DeciderManualReninder_Id => Setting(nameof(CR_DeciderManualReninder_Id));
		public static Guid CR_ShoppingCartRequesterReminder_Id => Setting(nameof(CR_ShoppingCartRequesterReminder_Id));

		private static Guid Setting(string name)
		{
			Guid value;
			return Guid.TryParse(System.Configuration.ConfigurationManager.AppSettings["PortalConsts." + name], out value) ? value : Guid.Empty;
		}
	}
}
