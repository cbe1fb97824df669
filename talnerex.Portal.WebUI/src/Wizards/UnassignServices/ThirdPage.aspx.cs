/*
 * Collects delivery details for the unassign order: delivery to a recipient or to an address, the
 * location, street, zip, city, country and a comment. On first display, OnLoad fills the controls
 * from UserData.CustomData.Order, or from the location's address when the order has no street,
 * city or zip yet. CollectPageData writes the controls back into the order. Choosing a recipient
 * sets the location to that user's location, and choosing a location refills the address fields.
 * Startup scripts pass the control client IDs and the radio state to client-side script.
 * UnassignServicesInfo is the serializable state the wizard pages share through
 * UserData.CustomData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Controls;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.Wizards.UnassignServices
{
	public class ThirdPage : WizardDataPageControl<UnassignServicesInfo>
	{
		protected RadioButton DeliveryToRecipient;
		protected RadioButton DeliveryToAddress;
		protected TextBoxLink DeliveryRecipient;
		protected TextBoxLink DeliveryLocation;
		protected TextBox DeliveryStreet;
		protected TextBox DeliveryZip;
		protected TextBox DeliveryCity;
		protected SPSDropDown DeliveryCountry;
		protected TextBox DeliveryComments;

		/// <summary>
		/// Label cells whose text InitLabels sets from localized resources on every load.
		/// </summary>
		protected HtmlTableCell LocationStringCell;
		protected HtmlTableCell ZipStringCell;
		protected HtmlTableCell CityStringCell;
		protected HtmlTableCell CommentsStringCell;
		protected HtmlTableCell RecipientStringCell;
		protected HtmlTableCell StreetStringCell;
		protected HtmlTableCell CountryStringCell;

		protected override void OnInit(EventArgs e)
		{
			// Both reference-change events are wired before base initialization.
			DeliveryRecipient.ReferenceChanged += DeliveryRecipient_ReferenceChanged;
			DeliveryLocation.ReferenceChanged += DeliveryLocation_ReferenceChanged;
			base.OnInit(e);
		}

		private void DeliveryLocation_ReferenceChanged(object sender, EventArgs e)
		{
			FillAddressByLocation();
		}

		/// <summary>
		/// Does nothing when no location is set. When the query returns exactly one row, its
		/// street, zip, city and country are copied in. Otherwise the fields are cleared and the
		/// country is set to "0".
		/// </summary>
		private void FillAddressByLocation()
		{
			if (DeliveryLocation.ReferencedFragmentID != Guid.Empty)
			{
				DataRowCollection locations = FragmentRequestBase.SimpleLoad(
				  SPSDataEngineSchemaReader.ClassGetIDFromName("SPSLocationClassBase"),
				  @"T(SPSAddressClassBase).Street as DeliveryStreet, T(SPSAddressClassBase).Zip as DeliveryZip,
				T(SPSAddressClassBase).City as DeliveryCity, Country",
				  string.Format("ID = '{0}'", DeliveryLocation.ReferencedFragmentID)).Rows;
				string DeliveryStreet = "";
				string DeliveryZip = "";
				string DeliveryCity = "";
				// These locals share the control fields' names, so the assignments below use this.
				// to reach the controls.
				int DeliveryCountry = 0;
				if (locations.Count == 1)
				{
					DeliveryStreet = ConvertHelper.ParseString(locations[0]["DeliveryStreet"], string.Empty);
					DeliveryZip = ConvertHelper.ParseString(locations[0]["DeliveryZip"], string.Empty);
					DeliveryCity = ConvertHelper.ParseString(locations[0]["DeliveryCity"], string.Empty);
					DeliveryCountry = ConvertHelper.ParseInt(locations[0]["Country"], 0);
				}
				this.DeliveryStreet.Text = DeliveryStreet;
				this.DeliveryZip.Text = DeliveryZip;
				this.DeliveryCountry.SelectedValue = DeliveryCountry.ToString();
				this.DeliveryCity.Text = DeliveryCity;
			}
		}

		private void DeliveryRecipient_ReferenceChanged(object sender, EventArgs e)
		{
			// Reads the Location of the chosen user and stores it both in the location control and
			// in the order. It falls back to Guid.Empty when the user has none.
			DeliveryLocation.ReferencedFragmentID = ConvertHelper.ParseGuid(ClassReader.GetValue("SPSUserClassBase", DeliveryRecipient.ReferencedFragmentID, "T(SPSCommonClassBase).Location"), Guid.Empty);
			this.UserData.CustomData.Order.DeliveryLocationID = DeliveryLocation.ReferencedFragmentID;
		}

		protected override void OnLoad(EventArgs e)
		{
			// Called only for its side effect of making the postback script available; the
			// returned string is discarded.
			Page.ClientScript.GetPostBackEventReference(this, "");
			if (!IsPagePostBack)
			{
				// Country items are loaded before any SelectedValue is set, so the chosen value
				// can match an item.
				DeliveryCountry.LoadItems();

				DeliveryToAddress.Checked = UserData.CustomData.Order.IsDeliveryToAddress;

				DeliveryLocation.ReferencedFragmentID = UserData.CustomData.Order.DeliveryLocationID;
				DeliveryRecipient.ReferencedFragmentID = UserData.CustomData.Order.DeliveryUserID;

				// When the order has no street, city or zip, the location's address is shown and
				// also written to the order at once, so the order matches the display even if the
				// user changes nothing. Otherwise the stored values are shown.
				if (string.IsNullOrEmpty(UserData.CustomData.Order.DeliveryStreet) &&
				 string.IsNullOrEmpty(UserData.CustomData.Order.DeliveryCity) &&
				 string.IsNullOrEmpty(UserData.CustomData.Order.DeliveryZIP))
				{
					FillAddressByLocation();
					UserData.CustomData.Order.DeliveryStreet = DeliveryStreet.Text;
					UserData.CustomData.Order.DeliveryZIP = DeliveryZip.Text;
					UserData.CustomData.Order.DeliveryCountry = ConvertHelper.ParseInt(DeliveryCountry.SelectedValue);
					UserData.CustomData.Order.DeliveryCity = DeliveryCity.Text;
				}
				else
				{
					DeliveryStreet.Text = UserData.CustomData.Order.DeliveryStreet;
					DeliveryZip.Text = UserData.CustomData.Order.DeliveryZIP;
					DeliveryCity.Text = UserData.CustomData.Order.DeliveryCity;
					DeliveryCountry.SelectedValue = UserData.CustomData.Order.DeliveryCountry.ToString();
				}
				DeliveryComments.Text = UserData.CustomData.Order.Reason;
			}
			string startupScriptKey = "OrderDeliveryInformationVariables";
			// Registered once per request under this key. It declares client variables that hold
			// the six controls' client IDs.
			if (!Page.ClientScript.IsStartupScriptRegistered(Page.GetType(), startupScriptKey))
			{
				string script =
				 string.Format(@"	var deliveryRecipientControlID = '{0}'; var deliveryLocationControlID = '{1}';
						var deliveryStreetControlID = '{2}'; var deliveryZipControlID = '{3}';
						var deliveryCountryControlID = '{4}'; var deliveryCityControlID = '{5}';",
				  DeliveryRecipient.ClientID, DeliveryLocation.ClientID, DeliveryStreet.ClientID, DeliveryZip.ClientID, DeliveryCountry.ClientID, DeliveryCity.ClientID);

				Page.ClientScript.RegisterStartupScript(Page.GetType(), startupScriptKey, script, true);
			}
			// Runs on every load. It calls OnDeliveryRecipientClick with '1' when delivery to an
			// address is checked and '0' otherwise, but only if the client defines that function.
			Page.ClientScript.RegisterStartupScript(Page.GetType(), "DeliveryChecked",
				string.Format("if(typeof(OnDeliveryRecipientClick) != 'undefined') {{OnDeliveryRecipientClick('{0}');}}", DeliveryToAddress.Checked ? "1" : "0"), true);
			InitLabels();
			base.OnLoad(e);
		}

		protected virtual void InitLabels()
		{
			DeliveryToRecipient.Text = GRM.GetString(typeof(ThirdPage), "DeliveryToRecipient");
			DeliveryToAddress.Text = GRM.GetString(typeof(ThirdPage), "DeliveryToAddress");
			LocationStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "Location");
			ZipStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "Zip");
			CityStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "City");
			CommentsStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "Comments");
			RecipientStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "Recipient");
			StreetStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "Street");
			CountryStringCell.InnerText = GRM.GetString(typeof(ThirdPage), "Country");
		}

		/// <summary>
		/// Copies every control back into the order, parsing the country from the selected value.
		/// </summary>
		public override void CollectPageData()
		{
			UserData.CustomData.Order.IsDeliveryToAddress = DeliveryToAddress.Checked;
			UserData.CustomData.Order.DeliveryLocationID = DeliveryLocation.ReferencedFragmentID;
			UserData.CustomData.Order.DeliveryUserID = DeliveryRecipient.ReferencedFragmentID;


			UserData.CustomData.Order.DeliveryStreet = DeliveryStreet.Text;
			UserData.CustomData.Order.DeliveryZIP = DeliveryZip.Text;
			UserData.CustomData.Order.DeliveryCountry = ConvertHelper.ParseInt(DeliveryCountry.SelectedValue);
			UserData.CustomData.Order.DeliveryCity = DeliveryCity.Text;

			UserData.CustomData.Order.Reason = DeliveryComments.Text;
		}

		public override bool ValidatePageData()
		{
			// This page has no checks, so it always passes.
			return true;
		}
	}

	/// <summary>
	/// Being serializable, every field type it holds must be serializable too.
	/// </summary>
	[Serializable]
	public class UnassignServicesInfo
	{
		#region Private Field Declaration

		private UninstallOrderInfo _orderInfo;
		private Hashtable _serviceRows;
		private string _recipientName;
		/// <summary>
		/// Backs AllServiceBookings, keyed by booking ID.
		/// </summary>
		private Dictionary<Guid, ServiceInfoDetail> _services;
		//All bookings
		//key -> ServiceBooking, Value -> IDs of dependent bookings
		private Dictionary<Guid, List<Guid>> _serviceRequiredServices;

		/// <summary>
		/// Bookings whose linked bookings have been confirmed, and linked bookings that were not
		/// part of the user's selection.
		/// </summary>
		private List<Guid> _proccessedBookings;
		private List<Guid> _requiredServices;
		private bool _requiredDataFilled;
		#endregion

		#region Public Field Declaration

		public TicketHandling RelatedIncidentHandling { get; set; }

		public IDictionary<Guid, string> ServiceNames { get; set; }

		#endregion

		#region Constructor(s)
		/// <summary>
		/// Order and ServiceNames are created here, while the other collections are created by
		/// their getters on first use.
		/// </summary>
		public UnassignServicesInfo()
		{
			_orderInfo = new UninstallOrderInfo();
			ServiceNames = new Dictionary<Guid, string>();
		}
		#endregion

		public Hashtable ServiceRows
		{
			get { return _serviceRows; }
			set { _serviceRows = value; }
		}

		public UninstallOrderInfo Order
		{
			get { return _orderInfo; }
			set { _orderInfo = value; }
		}

		public string RecipientName
		{
			get { return _recipientName; }
			set { _recipientName = value; }
		}

		//All service services(bookings) include parents and child (Dependents)
		public Dictionary<Guid, ServiceInfoDetail> AllServiceBookings
		{
			// The getter creates an empty dictionary whenever the field is null, including after
			// Clear or a null assignment, so callers never get null.
			get { if (_services == null) { _services = new Dictionary<Guid, ServiceInfoDetail>(); } return _services; }
			set { _services = value; }
		}

		//All bookings
		//key -> ServiceBooking, Value -> IDs of dependent bookings
		public Dictionary<Guid, List<Guid>> Bookings
		{
			get { if (_serviceRequiredServices == null) { _serviceRequiredServices = new Dictionary<Guid, List<Guid>>(); } return _serviceRequiredServices; }
			set { _serviceRequiredServices = value; }
		}

		public List<Guid> ProccessedBookings
		{
			get { if (_proccessedBookings == null) { _proccessedBookings = new List<Guid>(); } return _proccessedBookings; }
			set { _proccessedBookings = value; }
		}

		public List<Guid> RequiredServices
		{
			get { if (_requiredServices == null) { _requiredServices = new List<Guid>(); } return _requiredServices; }
			set { _requiredServices = value; }
		}

		public bool RequiredDataFilled
		{
			get { return _requiredDataFilled; }
			set { _requiredDataFilled = value; }
		}

		/// <summary>
		/// Resets the selection and dependency state. Order, RecipientName, ServiceNames and
		/// RelatedIncidentHandling are kept, and the getters recreate empty collections on next
		/// use.
		/// </summary>
		public void Clear()
		{
			_requiredDataFilled = false;
			_proccessedBookings = null;
			_serviceRequiredServices = null;
			_services = null;
			_serviceRows = null;
			_requiredServices = null;
		}
	}
}
