/*
 * Runs the last page of the assign-services wizard. It prices the bookings held in
 * UserData.CustomData, shows them in a summary table, handles postbacks that change a booking's
 * amount or target, and creates the installation order on completion. On the first load it fetches
 * pricing and, when the wizard was opened from an incident, shows the incident-handling dropdown.
 * On later loads OnLoad passes __EVENTTARGET and __EVENTARGUMENT to HandlePostBackEvent, which
 * edits the booking list and then fetches pricing again. OnPreRender builds the table from the
 * result of Clone() on the stored pricing, and OnComplete may link the created order's related
 * object to this data object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Client;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	public class FinishPage : WizardDataPageControl<AssignServicesInfo>
	{
		/// <summary>
		/// HandlePostBackEvent compares these with __EVENTTARGET; any other target falls through to
		/// the two fill-request helpers.
		/// </summary>
		private const string _bookingAmountPostBack = "ChangeBookingAmount";
		private const string _changeTargetPostBack = "ChangeTechnicalTarget";

		protected Label RecipientLbl;
		protected Label CostCenterLbl;
		protected PlaceHolder SummaryContentHeader;
		protected HtmlGenericControl SummaryContent;
		protected PlaceHolder SummaryContentFooter;
		protected CheckBox SkipApproval;
		protected DropDownList IncidentHandlingDropDown;
		protected HtmlTableRow HandlingIncidentRow;
		protected HtmlTableCell HandlingIncidentLabelCell;

		/// <summary>
		/// True only when the first selected object has the incident type id; an empty selection
		/// gives false.
		/// </summary>
		protected bool OpenedFromIncident
		{
			get
			{
				return UserData.SelectObjects.Count > 0 && UserData.SelectObjects[0].TypeId == SVMConst.IncidentTypeId;
			}
		}

		/// <summary>
		/// ViewState has no entry until the setter runs, so this reads true only on the first load;
		/// any stored value, even true, reads as false afterwards.
		/// </summary>
		private bool IsFirstLoaded
		{
			get
			{
				return ViewState["IsFirstLoaded"] == null;
			}
			set
			{
				ViewState["IsFirstLoaded"] = value;
			}
		}

		private FillServiceTargetRequest _fillTargetRequest;
		private FillServiceCustomFormRequest _fillCustomFormRequest;

		///<summary>
		/// Raises the load event.
		///</summary>
		///<param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			var wizInf = UserData.CustomData;

			// The helpers are built in OnLoad with the page and the wizard data, before
			// HandlePostBackEvent and ValidateBookings use them.
			if (_fillTargetRequest == null)
			{
				_fillTargetRequest = new FillServiceTargetRequest(Page, wizInf);
			}
			if (_fillCustomFormRequest == null)
			{
				_fillCustomFormRequest = new FillServiceCustomFormRequest(Page, wizInf);
			}

			// Both branches end with LoadPricing (HandlePostBackEvent calls it last), so
			// OnPreRender always sees pricing that matches the current bookings.
			if (IsFirstLoaded)
			{
				LoadPricing();

				if (OpenedFromIncident)
				{
					HandlingIncidentLabelCell.InnerText = GetPageString("HandleRelatedIncident");
					HandlingIncidentRow.Visible = true;
					PickupHelper.FillDropDownListFromPickupClass(IncidentHandlingDropDown, "SVCServiceAssignmentPickupIncidentHandling",
						string.Empty, "Value");
					SummaryContent.Attributes["class"] = "SummaryContentContainerFromIncident";
				}
			}
			else
			{
				HandlePostBackEvent(Request["__EVENTTARGET"], Request["__EVENTARGUMENT"]);
			}

			RecipientLbl.Text = wizInf.RecipientName;
			CostCenterLbl.Text = wizInf.CostCenterName;

			SkipApproval.Visible = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowSkippingApproval;
			IsFirstLoaded = false;

			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			OrderPricingDetails orderPricingDetails = (OrderPricingDetails)UserData.CustomData.OrderPricing.Clone();

			FillAdditionalNames(orderPricingDetails);

			// The target column is rendered when any pricing line has a TargetID or
			// TargetServiceID.
			bool renderTargetColumn = orderPricingDetails.ServiceDetails.Any(sd => sd.TargetID.HasValue || sd.TargetServiceID.HasValue);

			SummaryContentHeader.Controls.Add(AssignServicesHelper.GenerateHeader(renderTargetColumn, false));
			SummaryContent.Controls.Add(GenerateMainTable(orderPricingDetails, renderTargetColumn));
			SummaryContentFooter.Controls.Add(AssignServicesHelper.GenerateFooter(orderPricingDetails.ServiceCount,
				orderPricingDetails.TotalPrice, orderPricingDetails.CurrencyId, true));

			AssignServicesHelper.RenderClientScript(Page);
			RenderLocalization(new[] { "RemoveServices", "AddServiceCopy" });
		}

		/// <summary>
		/// Collects the user data from the wizard pages.
		/// </summary>
		public override void CollectPageData()
		{
			if (OpenedFromIncident)
			{
				// A selected value that does not parse is stored as handling 0.
				UserData.CustomData.RelatedIncidentHandling = (TicketHandling)ConvertHelper.ParseInt(IncidentHandlingDropDown.SelectedValue, 0);
			}

			base.CollectPageData();
		}

		public override bool ValidatePageData()
		{
			// Booking validation runs first; if it fails, base validation is skipped.
			return ValidateBookings() && base.ValidatePageData();
		}

		protected override void OnComplete()
		{
			// A hidden checkbox (configuration disallows skipping) means approval is not skipped,
			// whatever its checked state.
			bool skipApproval = SkipApproval.Visible && SkipApproval.Checked;
			UserData.CustomData.Order.CatalogId = UserData.CustomData.SelectedCatalogID;

			var orderId = PortalServices.GetOrderService().CreateInstallationOrder(
				UserData.CustomData.Order, UserData.CustomData.Bookings.ToArray(), skipApproval);

			if (OpenedFromIncident)
			{
				HandlingTicketHelper.HandleRelatedTicket(new HandlingTicketInfo
				{
					TicketObjectId = UserData.SelectObjects[0].ObjectId,
					PauseTicketAndProceedProvisioningComments = GetPageString("TicketWillBeProgressedAfterProvisioning"),
					TicketWillBeClosedAfterProvisioningComments = GetPageString("TicketWillBeClosedAfterProvisioning"),
					RelatedTicketHandling = (int)UserData.CustomData.RelatedIncidentHandling,
					ServiceIds = UserData.CustomData.Services.Keys.ToArray(),
					Action = talnerex.SPS.Contracts.ServiceManager.DataContracts.ActivityAction.RelateRequestToRFC
				}, SVMConst.IncidentTypeId);

				// After the order is created, the id read from the order's
				// RelatedSPSCommonClassBase.ID is added to this data object's ConfigurationItems
				// relation; an empty or unparsable value leaves the object unchanged.
				var relation = DataObject.Related["SPSActivityClassBase", "ConfigurationItems"];
				Guid rfcId = ConvertHelper.ParseGuid(
					ObjectReader.GetValue(PortalConsts.OrderTypeID, orderId, "RelatedSPSCommonClassBase.ID"),
					Guid.Empty);

				if (rfcId != Guid.Empty)
				{
					relation.AddRef(rfcId);
					DataObject.Update();
				}
			}
		}

		private void LoadPricing()
		{
			AssignServicesInfo wizInf = UserData.CustomData;

			OrderInfo order = wizInf.Order;
			ServiceBookingInfo[] bookings = wizInf.Bookings.ToArray();

			// The catalog service prices the current order and bookings; the result replaces the
			// stored pricing.
			OrderPricingDetails pricing = GenericServiceFactory.ExecuteRest<ICatalogService, OrderPricingDetails>(svc => svc.GetOrderPricing(order, bookings));

			wizInf.OrderPricing = pricing;
		}

		private void FillAdditionalNames(OrderPricingDetails pricings)
		{
			// Defaults are applied in order: an empty name becomes the InstallationCharge text,
			// and a line with a ServiceID that was not directly selected then has its name wrapped
			// in the InstallationService text. An empty Payment becomes the Once text.
			foreach (ServicePricingDetails pricing in pricings.ServiceDetails)
			{
				if (String.IsNullOrEmpty(pricing.ServiceName))
				{
					pricing.ServiceName = GetPageString("InstallationCharge");
				}
				if (String.IsNullOrEmpty(pricing.Payment))
				{
					pricing.Payment = GetPageString("Once");
				}
				if (pricing.ServiceID.HasValue && !pricing.IsDirectlySelected)
				{
					pricing.ServiceName = GetPageString("InstallationService", pricing.ServiceName);
				}
			}
		}

		#region GenerateMainTable

		private static Control GenerateMainTable(OrderPricingDetails pricing, bool renderTargetColumn)
		{
			// parent ITTable
			HtmlTable mainTable = new HtmlTable
			                       	{
			                       		Border = 0,
			                       		CellPadding = 0,
			                       		CellSpacing = 0
			                       	};
			mainTable.Attributes.Add("width", "100%");
			mainTable.Attributes.Add("height", "100%");
			mainTable.Attributes.Add("class", "table CommonBorderLeft CommonBorderRight");

			// One row per pricing line, then a trailing empty row.
			foreach (ServicePricingDetails servicePrice in pricing.ServiceDetails)
			{
				AssignServicesHelper.GenerateServiceRow(mainTable, servicePrice, false, renderTargetColumn, false);
			}
			AssignServicesHelper.GenerateEmptyRow(mainTable, renderTargetColumn, false);

			return mainTable;
		}

		#endregion

		private void RenderLocalization(IEnumerable<string> keys)
		{
			// Doubled braces are escapes for string.Format. The inserted calls run only if the
			// page's script defines SPS.AssignServices.addLocalizedText.
			string script = @"$(function(){{
									if(window.SPS && SPS.AssignServices && typeof SPS.AssignServices.addLocalizedText === 'function')
									{{
										{0}
									}}
								}});";
			// Each key reads the page string "Confirm." plus the key; JavaScriptStringEncode keeps
			// quotes in the text from breaking the JavaScript literal.
			string[] calls = keys.Select(k => string.Format("SPS.AssignServices.addLocalizedText('{0}', '{1}');", k, System.Web.HttpUtility.JavaScriptStringEncode(GetPageString("Confirm." + k)))).ToArray();

			Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Localization", string.Format(script, string.Join(Environment.NewLine, calls)), true);
		}

		#region HandlePostBackEvent

		private void HandlePostBackEvent(string eventTarget, string eventArg)
		{
			var wizInf = UserData.CustomData;
			bool validationRequired = false;

			if (eventTarget == _bookingAmountPostBack)
			{
				// The argument has the form "bookingGuid_amount"; a malformed part makes the Guid
				// constructor or Int32.Parse throw.
				string[] eventParts = eventArg.Split('_');
				Guid bookingID = new Guid(eventParts[0]);
				int newAmount = Int32.Parse(eventParts[1]);

				int bookingIndex = wizInf.Bookings.FindIndex(b => b.FragmentID == bookingID);

				// An id not in the booking list is ignored, and only pricing is reloaded.
				if (bookingIndex >= 0)
				{
					ServiceBookingInfo currentBooking = wizInf.Bookings[bookingIndex];
					ServicePricingDetails currentPricing = Array.Find(wizInf.OrderPricing.ServiceDetails, s => s.BookingID == bookingID);

					// An amount of 0 removes the booking with its children.
					if (newAmount == 0)
					{
						// remove booking
						wizInf.Bookings.RemoveAt(bookingIndex);
					}
					else
					{
						// For a multiple-booking service an amount of 3 inserts 2 copies after the
						// original, each with amount 1, so the original stays as one of the three.
						// An amount of 1 adds nothing. Other services get the amount set on the
						// booking and its children.
						if (currentPricing != null && currentPricing.CreateMultipleBooking)
						{
							// add new bookings
							for (int i = 0; i < newAmount - 1; i++)
							{
								AddBookingCopy(wizInf.Bookings, currentBooking, bookingIndex);
								validationRequired = true;
							}
						}
						else
						{
							SetAmount(currentBooking, newAmount);
						}
					}
				}
			}
			else if (eventTarget == _changeTargetPostBack)
			{
				Guid targetServiceId;
				// An argument that is not a Guid is ignored.
				if (_fillTargetRequest != null && Guid.TryParse(eventArg, out targetServiceId))
				{
					_fillTargetRequest.FillData(targetServiceId);
				}
			}
			else
			{
				Guid? failedBookingID = null;
				List<ServiceBookingInfo> wizardInfoBookings = wizInf.Bookings;
				if (_fillTargetRequest != null && _fillTargetRequest.IsPostBackRequest(eventArg))
				{
					PostBackResult result = _fillTargetRequest.ProcessPostBack(eventArg);
					if (result.IsSuccessful)
					{
						validationRequired = true;
					}
					else
					{
						failedBookingID = result.BookingID;
					}
				}
				else if (_fillCustomFormRequest != null && _fillCustomFormRequest.IsPostBackRequest(eventArg))
				{
					PostBackResult result = _fillCustomFormRequest.ProcessPostBack(eventArg);
					if (result.IsSuccessful)
					{
						if (_fillCustomFormRequest.IsFillRequest(eventArg))
						{
							validationRequired = true;
						}
					}
					else
					{
						failedBookingID = result.BookingID;
					}
				}

				if (failedBookingID.HasValue)
				{
					// A failed booking id may belong to a child, so the first top-level booking
					// whose tree contains it is removed.
					int failAtIndex = wizardInfoBookings.FindIndex(b => IsTopBookingForID(b, failedBookingID.Value));

					if (failAtIndex >= 0)
					{
						wizardInfoBookings.RemoveAt(failAtIndex);
					}

					validationRequired = true;
				}
			}

			if (validationRequired)
			{
				ValidateBookings();
			}

			// Pricing is reloaded after every postback, including ones no branch recognised.
			LoadPricing();
		}

		#region SubProcesses

		private bool ValidateBookings()
		{
			// A missing helper counts as passed. The custom-form FillData is not run when the
			// target FillData fails.
			return (_fillTargetRequest == null || _fillTargetRequest.FillData())
			       && (_fillCustomFormRequest == null || _fillCustomFormRequest.FillData());
		}


		private static void SetAmount(ServiceBookingInfo bookingInfo, int amount)
		{
			// The same amount is set recursively on every nested child booking.
			bookingInfo.OrderAmount = amount;

			if (bookingInfo.ChildServices != null)
			{
				foreach (ServiceBookingInfo childBooking in bookingInfo.ChildServices)
				{
					SetAmount(childBooking, amount);
				}
			}
		}

		private static void AddBookingCopy(IList<ServiceBookingInfo> bookings, ServiceBookingInfo booking, int index)
		{
			// Each copy goes directly after the original, so copies from a loop sit in reverse
			// order of creation.
			bookings.Insert(index + 1, CreateDeepCopy(booking));
		}

		private static ServiceBookingInfo CreateDeepCopy(ServiceBookingInfo info)
		{
			ServiceBookingInfo copy = new ServiceBookingInfo();
			// The copy and each of its children, copied recursively, get a new FragmentID and
			// OrderAmount 1. Only ServiceID is taken from the source.
			copy.FragmentID = Guid.NewGuid();
			copy.ServiceID = info.ServiceID;
			copy.OrderAmount = 1;
			copy.ChildServices = info.ChildServices != null ? Array.ConvertAll(info.ChildServices, CreateDeepCopy) : null;
			return copy;
		}

		private static bool IsTopBookingForID(ServiceBookingInfo booking, Guid id)
		{
			// True when the booking itself or any nested child has the id.
			return booking.FragmentID == id || (booking.ChildServices != null && Array.Exists(booking.ChildServices, b => IsTopBookingForID(b, id)));
		}

		#endregion // SubProcesses

		#endregion // HandlePostBackEvent
	}
}
