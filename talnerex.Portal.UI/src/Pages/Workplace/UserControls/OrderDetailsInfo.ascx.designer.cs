namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public partial class OrderDetailsInfo
	{
		protected global::talnerex.Portal.UI.Controls.PortalButton btnBack;

		protected global::talnerex.Portal.UI.Controls.PortalButton btnApproveSelected;

		protected global::talnerex.Portal.UI.Controls.Panel OrderHeaderPanel;

		protected global::talnerex.Portal.UI.Pages.Workplace.OrderSummary orderSummary;

		protected global::talnerex.Portal.UI.Controls.Panel OrderProgressPanel;

		protected global::talnerex.Portal.UI.Pages.Workplace.UserControls.OrderProgress orderProgress;

		protected global::talnerex.Portal.UI.Controls.Panel ShoppingCartPanel;

		protected global::talnerex.Portal.UI.Pages.Catalog.UserControls.ServicesList orderServicesList;

		protected global::talnerex.Portal.UI.Controls.Panel AdditionalOrderInformation;

		protected global::talnerex.Portal.UI.Pages.Workplace.UserControls.OrderAdditionalInformation orderAdditionalInformation;

		protected global::talnerex.Portal.UI.Controls.Panel DeliveryInformationPanel;

		protected global::talnerex.Portal.UI.Pages.Workplace.UserControls.OrderDeliveryInformation orderDeliveryInformation;

		protected global::talnerex.Portal.UI.Controls.Confirmation OrderNotFoundError;

		protected global::talnerex.Portal.UI.Controls.PortalChoiceButton btnChoiceMyAll;
	}
}
