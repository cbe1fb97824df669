/*
 * Final page of the repair wizard, built on the unassign-services finish page and overriding only
 * the repair-specific parts. It relabels two controls and creates a repair order from the
 * collected order data, the booking keys and the skip-approval choice. It also marks the related
 * incident handling action as ApproveRepairTask. The summary table is built from bookings fetched
 * through the catalog REST service, which also supplies the repair total.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;

using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.DataLayer;
using Valnonex.Services.Client;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.Common.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.Wizards.RepairServices
{
	public class FinishPage : Wizards.UnassignServices.FinishPage
	{
		protected override void InitLabels()
		{
			base.InitLabels();

			this.RecipientStringCell.InnerText = GetPageString("Recipient");
			this.SkipApproval.Text = GetPageString("SkipApproval");
		}

		/// <summary>
		/// Создание заказа на возврат услуг
		/// </summary>
		protected override Guid CreateOrder()
		{
			OrderInfo orderData = (OrderInfo) UserData.CustomData.Order;

			// Booking IDs are the keys of the Bookings dictionary, and the check box value goes to
			// the service unchanged.
			return	PortalServices.GetOrderService().CreateRepairOrder(orderData, new List<Guid>(UserData.CustomData.Bookings.Keys).ToArray(), SkipApproval.Checked);
		}


		/// <summary>
		/// Получить параметры ответственного за задачу
		/// </summary>
		protected override HandlingTicketInfo GetRelatedIncidentHandlingInfo()
		{
			// Keeps everything the base page sets and changes only the action.
			HandlingTicketInfo responsibleForTask = base.GetRelatedIncidentHandlingInfo();

			responsibleForTask.Action = ActivityAction.ApproveRepairTask;

			return responsibleForTask;
		}

		protected override CheckoutServiceInfo[] GetCheckout(DataTable dataTable)
		{
			OrderHelper.AppendAdditionalColumns(dataTable, false);

			return OrderHelper.GetCheckout(dataTable, false, true, false);
		}

		protected override Control GenerateMainTable(out Int32 servicesSelected, string currencyCode, out decimal total)
		{
			var tbl = new HtmlTable();

			tbl.Attributes.Add("width", "100%");
			tbl.Attributes.Add("height", "100%");
			tbl.Attributes.Add("class", "table");
			tbl.Border = 0;
			tbl.CellPadding = 0;
			tbl.CellSpacing = 0;

			// The booking clause format receives an IN condition over every collected booking key.
			// Costs come in the given currency, child bookings are loaded and additional services
			// are left out.
			var bookingsRequest = new BookingsRequestInfo
			{
				WhereExpression = string.Format(RepairOrderHelper.BookingClause,
				AsqlHelper.BuildInCondition("[Expression-ObjectID]", UserData.CustomData.Bookings.Keys.ToArray())),
				CostsCurrencyCode = currencyCode,
				LoadChildren = true,
				ExcludeAdditionalServices = true,
				UseCatalogFromBookingOrRecipient = true
			};

			var bookingsResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(svc => svc.GetBookings(bookingsRequest));

			// The reported total is the repair cost total from the response, not a sum computed
			// here.
			total = bookingsResponse.RepairCosts.Total;

			var checkout = GetCheckout(bookingsResponse, RepairOrderHelper.ColumnDefinitions);

			// RenderServices fills the table rows and sets servicesSelected.
			RenderServices(checkout, tbl, out servicesSelected);

			AssignServicesHelper.GenerateEmptyRow(tbl, false, false);

			return tbl;
		}

	}
}
