/*
 * Start page of the accounting wizard, where a radio button choice sets the status later applied
 * to the selected bookings.
 */
namespace talnerex.Portal.WebUI.Wizards.Accounting
{
	using System.Web.UI.WebControls;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

	/// <summary>
	/// Provides choices for mass booking of services
	/// </summary>
	/// <seealso cref="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates.WizardDataPageControl{talnerex.SPS.Contracts.Portal.DataContracts.BookingAccountingStatus}" />
	public class StartPage : WizardDataPageControl<BookingAccountingStatus>
	{
		protected RadioButton rbBookingAccount;
		protected RadioButton rbBookingNotAccount;
		protected RadioButton rbBookingPending;

		public override bool RequiresDataContext
		{
			get
			{
				return true;
			}
		}

		public override void CollectPageData()
		{
			// -1 marks "no button checked"; the checks run in order, so the first checked button
			// wins.
			var status = -1;
			if (this.rbBookingAccount.Checked)
			{
				status = (int)BookingAccountingStatus.Accounted;
			}
			else if (this.rbBookingNotAccount.Checked)
			{
				status = (int)BookingAccountingStatus.Unaccounted;
			}
			else if (this.rbBookingPending.Checked)
			{
				status = (int)BookingAccountingStatus.Pending;
			}
			
			// With nothing checked, CustomData keeps its previous status instead of being
			// overwritten.
			if (status != -1)
			{
				this.UserData.CustomData = (BookingAccountingStatus)status;
			}

			base.CollectPageData();
		}
	}
}
