namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	using System;
	using System.Web.UI.WebControls;
	using talnerex.Portal.WebUI.Controls;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;
	using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
	using talnerex.SPS.WebUI.Resources;

	/// <summary>
	/// Wizard page for delivery information.
	/// </summary>
	public class ThirdPage : WizardDataPageControl<AssignServicesInfo>
	{
		/// <summary>
		/// Radio button if user is the delivery recipient.
		/// </summary>
		protected RadioButton DeliveryToRecipient;

		/// <summary>
		/// Radio button if the order should be delivered to an address.
		/// </summary>
		protected RadioButton DeliveryToAddress;

		/// <summary>
		/// Visual control for the delivery recipient.
		/// </summary>
		protected TextBoxLink DeliveryRecipient;

		/// <summary>
		/// Visual control for the delivery location.
		/// </summary>
		protected TextBoxLink DeliveryLocation;

		/// <summary>
		/// Visual control for the street.
		/// </summary>
		protected TextBox DeliveryStreet;

		/// <summary>
		/// Visual control for the ZIP code.
		/// </summary>
		protected TextBox DeliveryZip;

		/// <summary>
		/// Visual control for the city.
		/// </summary>
		protected TextBox DeliveryCity;

		/// <summary>
		/// Visual control for the country.
		/// </summary>
		protected SPSDropDown DeliveryCountry;

		/// <summary>
		/// Visual control for comments.
		/// </summary>
		protected TextBox DeliveryComments;

		/// <summary>
		/// Service which provide fill required order form fields.
		/// </summary>
		private FillOrderFormRequest _orderFormRequest;

		/// <summary>
		/// Handles when the delivery location is changed.
		/// </summary>
		/// <param name="sender">The sender's object.</param>
		/// <param name="e">The event arguments.</param>
		private void DeliveryLocation_ReferenceChanged(object sender, EventArgs e)
		{
			// Re-reads the street, ZIP, city and country from the newly chosen location,
			// overwriting whatever the user typed.
			this.FillAddressByLocation();
		}

		/// <summary>
		/// Fills address fields by location fields.
		/// </summary>
		private void FillAddressByLocation()
		{
			// With no location referenced the address fields are left untouched rather than
			// cleared.
			if (this.DeliveryLocation.ReferencedFragmentID != Guid.Empty)
			{
				var locationFragments = FragmentRequestBase.SimpleLoad(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSLocationClassBase"),
					"T(SPSAddressClassBase).Street as DeliveryStreet,T(SPSAddressClassBase).Zip as DeliveryZip,T(SPSAddressClassBase).City as DeliveryCity, Country",
					string.Format("ID = '{0}'", this.DeliveryLocation.ReferencedFragmentID)).Rows;

				var street = string.Empty;
				var zip = string.Empty;
				var city = string.Empty;
				var country = 0;

				// Unless exactly one location row comes back, the fields are reset to empty
				// strings and country 0, so a missing location blanks the address.
				if (locationFragments.Count == 1)
				{
					street = ConvertHelper.ParseString(locationFragments[0]["DeliveryStreet"], string.Empty);
					zip = ConvertHelper.ParseString(locationFragments[0]["DeliveryZip"], string.Empty);
					city = ConvertHelper.ParseString(locationFragments[0]["DeliveryCity"], string.Empty);
					country = ConvertHelper.ParseInt(locationFragments[0]["Country"], 0);
				}

				this.DeliveryStreet.Text = street;
				this.DeliveryZip.Text = zip;
				// Country goes last-but-one; a value of 0 must exist in the loaded list items or
				// the drop-down may reject it.
				this.DeliveryCountry.SelectedValue = country.ToString();
				this.DeliveryCity.Text = city;
			}
		}

		/// <summary>
		/// Handles when delivery recipient changed.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event data.</param>
		private void DeliveryRecipient_ReferenceChanged(object sender, EventArgs e)
		{
			// A recipient without a location yields Guid.Empty, which clears the location link
			// instead of keeping the previous one.
			this.DeliveryLocation.ReferencedFragmentID = ConvertHelper.ParseGuid(
				talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue("SPSUserClassBase", DeliveryRecipient.ReferencedFragmentID, "T(SPSCommonClassBase).Location"),
				Guid.Empty);

			// Written straight into the wizard data so the location survives even if
			// CollectPageData does not run before the next step.
			this.UserData.CustomData.Order.DeliveryLocationID = this.DeliveryLocation.ReferencedFragmentID;
		}

		/// <summary>
		/// Initializes the event handlers.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached before base.OnInit so they exist before the controls raise
			// their change events.
			this.DeliveryRecipient.ReferenceChanged += this.DeliveryRecipient_ReferenceChanged;
			this.DeliveryLocation.ReferenceChanged += this.DeliveryLocation_ReferenceChanged;

			base.OnInit(e);
		}

		/// <summary>
		/// Called when the page gets loaded.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			AssignServicesInfo wizardData = this.UserData.CustomData;

			// The order form helper is created once per control instance and needs the wizard
			// data, so it must follow base.OnLoad.
			if (this._orderFormRequest == null)
			{
				this._orderFormRequest = new FillOrderFormRequest(this.Page, wizardData);
			}

			// Registers this control as a postback target so client script can post the order form
			// event to it.
			this.Page.ClientScript.GetPostBackEventReference(this, string.Empty);

			if (!this.IsPagePostBack)
			{
				// Items must be loaded before SelectedValue is set below, otherwise the stored
				// country cannot be selected.
				this.DeliveryCountry.LoadItems();
				OrderInfo order = wizardData.Order;

				this.DeliveryToAddress.Checked = order.IsDeliveryToAddress;
				this.DeliveryLocation.ReferencedFragmentID = order.DeliveryLocationID;
				this.DeliveryRecipient.ReferencedFragmentID = order.DeliveryUserID;

				// A saved address wins over the location's address; only when street, city and ZIP
				// are all empty is it derived from the location.
				if ((!string.IsNullOrEmpty(order.DeliveryStreet)) ||
					(!string.IsNullOrEmpty(order.DeliveryCity)) ||
					(!string.IsNullOrEmpty(order.DeliveryZIP)))
				{
					this.DeliveryStreet.Text = order.DeliveryStreet;
					this.DeliveryZip.Text = order.DeliveryZIP;
					this.DeliveryCity.Text = order.DeliveryCity;

					this.DeliveryCountry.SelectedValue = order.DeliveryCountry.ToString();
				}
				else
				{
					this.FillAddressByLocation();
					// The derived address is copied back into the order so it is kept even if the
					// user never edits it.
					order.DeliveryStreet = this.DeliveryStreet.Text;
					order.DeliveryZIP = this.DeliveryZip.Text;
					order.DeliveryCountry = ConvertHelper.ParseInt(this.DeliveryCountry.SelectedValue);
					order.DeliveryCity = this.DeliveryCity.Text;
				}

				this.DeliveryComments.Text = order.Reason;
			}

			const string StartupScriptKey = "OrderDeliveryInformationVariables";

			// The control ID variables are written once per page, keyed by this name, so repeated
			// loads do not duplicate them.
			if (!this.Page.ClientScript.IsStartupScriptRegistered(this.Page.GetType(), StartupScriptKey))
			{
				string startupScript = string.Format(
					"\tvar deliveryRecipientControlID = '{0}'; var deliveryLocationControlID = '{1}';\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tvar deliveryStreetControlID = '{2}'; var deliveryZipControlID = '{3}';\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tvar deliveryCountryControlID = '{4}'; var deliveryCityControlID = '{5}';",
					this.DeliveryRecipient.ClientID,
					this.DeliveryLocation.ClientID,
					this.DeliveryStreet.ClientID,
					this.DeliveryZip.ClientID,
					this.DeliveryCountry.ClientID,
					this.DeliveryCity.ClientID);
				this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), StartupScriptKey, startupScript, true);
			}

			// Tells client script whether the address mode ("1") or recipient mode ("0") is
			// active; it runs only if OnDeliveryRecipientClick is defined.
			this.Page.ClientScript.RegisterStartupScript(
				this.Page.GetType(),
				"DeliveryChecked",
				string.Format("$(function(){{if(typeof(OnDeliveryRecipientClick) != 'undefined') OnDeliveryRecipientClick('{0}');}});", (this.DeliveryToAddress.Checked ? "1" : "0")),
				true);

			string eventArgument = this.Page.Request["__EVENTARGUMENT"];

			// Only postbacks the order form helper recognises are processed; a successful one also
			// moves the wizard towards finishing.
			if (this._orderFormRequest != null && this._orderFormRequest.IsPostBackRequest(eventArgument))
			{
				var result = this._orderFormRequest.ProcessPostBack(eventArgument);

				if (result.IsSuccessful)
				{
					this.FillRequiredOrderForm();
				}
			}
		}

		/// <summary>
		/// Collects the data of the page to store it in the TParam variable.
		/// </summary>
		public override void CollectPageData()
		{
			OrderInfo orderInfo = this.UserData.CustomData.Order;

			orderInfo.IsDeliveryToAddress = this.DeliveryToAddress.Checked;
			orderInfo.DeliveryLocationID = this.DeliveryLocation.ReferencedFragmentID;
			orderInfo.DeliveryUserID = this.DeliveryRecipient.ReferencedFragmentID;
			orderInfo.DeliveryStreet = this.DeliveryStreet.Text;
			orderInfo.DeliveryZIP = this.DeliveryZip.Text;
			// An unparsable or empty selection is stored as whatever ConvertHelper.ParseInt
			// returns by default.
			orderInfo.DeliveryCountry = ConvertHelper.ParseInt(this.DeliveryCountry.SelectedValue);
			orderInfo.DeliveryCity = this.DeliveryCity.Text;
			orderInfo.Reason = this.DeliveryComments.Text;
		}

		/// <summary>
		/// Validates the page data by filling the required order form fields.
		/// </summary>
		/// <returns>Returns true if it validation successful.</returns>
		public override bool ValidatePageData()
		{
			// Validation fails only when the order form could not be filled; page validators run
			// but their outcome is not returned.
			return this.FillRequiredOrderForm();
		}

		/// <summary>
		/// Fills required form field.
		/// </summary>
		/// <returns>True if all required field successfully field.</returns>
		private bool FillRequiredOrderForm()
		{
			if (this._orderFormRequest != null)
			{
				bool isSuccessful = this._orderFormRequest.FillData();

				if (!isSuccessful)
				{
					// On failure the wizard command and validation are skipped.
					return false;
				}
			}

			// A successful fill sets the wizard's next command to Finish.
			this.Wizard.buttonCommand = talnerex.SPS.WebUI.Components.Controls.Wizards.WizardControl.ButtonCommand.Finish;

			this.Page.Validate();

			return true;
		}
	}
}
