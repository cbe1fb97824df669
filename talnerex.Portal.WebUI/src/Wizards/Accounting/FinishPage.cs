/*
 * Last page of the accounting wizard: it shows how many bookings are selected and the display text
 * of the chosen status. It keeps the Finish button visible, and on finish it sends the selected
 * object IDs and the status to the order service.
 */
namespace talnerex.Portal.WebUI.Wizards.Accounting
{
	using System;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using talnerex.Portal.Client;
	using talnerex.Portal.Common.Components;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using talnerex.SPS.Contracts.Portal.ServiceContracts;
	using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

	public class FinishPage : WizardDataPageControl<BookingAccountingStatus>
	{
		protected HtmlGenericControl amountBookings;

		protected HtmlGenericControl accountedState;

		/// <summary>
		/// Reads true only while nothing is stored in view state; any stored value, even true,
		/// makes it read false afterwards.
		/// </summary>
		private bool IsFirstLoaded
		{
			get
			{
				var isFirstLoaded = ViewState["IsFirstLoaded"];
				return isFirstLoaded == null;
			}
			set
			{
				ViewState["IsFirstLoaded"] = value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			if (this.IsFirstLoaded)
			{
				this.InitializeControls();
			}

			base.OnLoad(e);

			// Set after base.OnLoad so the labels are filled on the first load only, not again on
			// later postbacks.
			this.IsFirstLoaded = false;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			this.Wizard.ShowFinishButton();
		}

		public override bool RequiresDataContext
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The booking update runs before base.OnFinish and is not gated on its result.
		/// </summary>
		public override bool OnFinish()
		{
			var svc = PortalServices.GetOrderService();
			svc.SetBookingAccounting(this.UserData.SelectObjects.ObjectIDs, this.UserData.CustomData);
			return base.OnFinish();
		}

		private void InitializeControls()
		{
			this.amountBookings.InnerText = this.UserData.SelectObjects.Count.ToString();
			this.accountedState.InnerText = PickupHelper.GetDisplayString("SVCServiceBookingPickupAccountingStatus", (int)this.UserData.CustomData);
		}
	}
}
