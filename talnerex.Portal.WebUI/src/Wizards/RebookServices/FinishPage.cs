/*
 * Final page of the rebook wizard. It shows the bookings that will be rebooked and lets the user
 * choose whether installing and uninstalling them needs approval. On the page's first load it asks
 * the order service to expand the collected booking IDs and lists the result in a link control.
 * The two check boxes show the inverse of the approval flags in the shared RebookServicesInfo, and
 * CollectPageData writes them back inverted. When the wizard completes, an adjustment order is
 * created from the bookings and the new cost center and consumer chosen on the first page.
 */
using System;
using System.Web.UI.WebControls;

using talnerex.Portal.Client;
using talnerex.Portal.BizLayer;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.RebookServices
{
	public class FinishPage : WizardDataPageControl<RebookServicesInfo>
	{
		protected ObjectLink BookingsLink;
		protected CheckBox RequireApproveUninstallCheckBox;
		protected CheckBox RequireApproveInstallCheckBox;

		private string _isFirstPageLoadViewStateKey = "IsFirstLoaded";

		/// <summary>
		/// Страница была загружена <see cref="FirstPage"/> или нет
		/// </summary>
		private bool IsFirstLoaded
		{
			// True until OnLoad first stores a value under the key; once the key is present in
			// ViewState, the getter returns false on every postback.
			get { return ViewState[_isFirstPageLoadViewStateKey] == null; }
			set { ViewState[_isFirstPageLoadViewStateKey] = value; }
		}

		public override bool RequiresDataContext { get { return true; } }

		#region Protected methods
		protected override void OnLoad(EventArgs e)
		{
			// Controls are filled only on the first load, so later postbacks do not call the order
			// service again.
			if (IsFirstLoaded)
			{
				InitializeControls();
			}

			base.OnLoad(e);

			// Set after base.OnLoad, so the whole first request, including base load handling,
			// still sees IsFirstLoaded as true.
			IsFirstLoaded = false;
		}

		protected override void OnWizardLoad()
		{
			// Restores the check boxes only when the user comes back to this page within the
			// wizard, not on postbacks or on the wizard's first load.
			if (!IsPagePostBack && !IsWizardFirstLoad)
			{
				// A checked box means approval is required, so it holds the inverse of the stored
				// Approve flag.
				RequireApproveUninstallCheckBox.Checked = !UserData.CustomData.ApproveUninstallBookings;
				RequireApproveInstallCheckBox.Checked = !UserData.CustomData.ApproveInstallBookings;
			}
		}

		public override void CollectPageData()
		{
			// Inverted back: a checked "require approval" box stores false in the Approve flag.
			UserData.CustomData.ApproveInstallBookings = !RequireApproveInstallCheckBox.Checked;
			UserData.CustomData.ApproveUninstallBookings = !RequireApproveUninstallCheckBox.Checked;

			base.CollectPageData();
		}

		protected override void OnComplete()
		{
			Guid[] bookingsID = UserData.CustomData.GetAllBookingsID();
			
			// No order is made unless at least one of the new cost center or consumer is set and
			// there is at least one booking.
			if ((UserData.CustomData.NewCostCenterID != Guid.Empty || UserData.CustomData.NewConsumerID != Guid.Empty) && bookingsID.Length > 0)
			{
				PortalServices.GetOrderService().CreateAdjustmentOrder(bookingsID, UserData.CustomData.NewCostCenterID, 
				UserData.CustomData.NewConsumerID, UserData.CustomData.ApproveInstallBookings, UserData.CustomData.ApproveUninstallBookings);
			}
		}
		#endregion Protected methods

		#region Private methods
		/// <summary>
		///  Инициализация контролов на странице
		/// </summary>
		private void InitializeControls()
		{
			BookingsLink.Text = GetPageString("Bookings");

			// Перерегистрируем все бронирования
			BookingsLink.SelectedObjects.Clear();

			Guid[] bookingsID = UserData.CustomData.GetAllBookingsID();

			// The link lists the IDs the order service returns for the collected ones, not the
			// collected IDs themselves.
			Guid[] rebookBookings = PortalServices.GetOrderService().PrepareRebookBookings(bookingsID);

			foreach (Guid selectedObjectID in rebookBookings)
			{
				BookingsLink.SelectedObjects.Add(selectedObjectID, PortalConsts.ServiceBookingTypeID);
			}
		}
		#endregion Private methods
	}
}
