/*
 * Supplies the booking rows and cost totals for the rebook process. GetDataSource first asks the
 * order service to expand the given booking ids with related bookings. It then loads all of them
 * through the catalog REST service in the current user's currency and converts them with
 * RebookBookingsListTableConverter. The loaded response is kept in a field that TotalCosts and
 * OrderTotal read, so both return empty costs until GetDataSource has run with at least one id.
 * The other members are fixed flags and URL builders for the booking and service detail pages.
 */
namespace talnerex.Portal.UI.Components.ServiceList
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.Specialized;
	using System.Data;
	using Valnonex.ServiceCatalog.Contracts.DataContracts;
	using Valnonex.Services.Client;
	using talnerex.Portal.Client;
	using talnerex.Portal.UI.Components.DataTableConverters;
	using talnerex.Portal.UI.Utility;
	using talnerex.SPS.Utility;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
	using System.Web.UI;
	using talnerex.Portal.Common.DataContracts;

	/// <summary>
	/// The Rebook process bookings list
	/// </summary>
	public class RebookBookingsList : IServicesList
	{
		#region Fields

		/// <summary>
		/// The booking ids
		/// </summary>
		private Guid[] _bookingIds;

		/// <summary>
		/// Set only by GetDataSource; it stays null until then, and stays null for good if no ids
		/// were given.
		/// </summary>
		private BookingsResponseInfo _bookingsResponse;
		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RebookBookingsList"/> class.
		/// </summary>
		/// <param name="ids">The ids.</param>
		public RebookBookingsList(Guid[] ids)
		{
			_bookingIds = ids;
		}

		#endregion Constructors

		#region IServicesList Members

		/// <summary>
		/// Gets the data source.
		/// </summary>
		/// <param name="parameters">Optional parameters</param>
		/// <returns>
		/// Returns the filled datatable
		/// </returns>
		public DataTable GetDataSource(NameValueCollection parameters)
		{
			DataTable result = null;
			// With null or empty ids no service is called, and null is returned instead of an
			// empty table.
			if (_bookingIds != null && _bookingIds.Length > 0)
			{
				// The expanded id list, not _bookingIds, goes into the IN condition, so related
				// bookings also become rows.
				Guid[] allBookingswithRelated = PortalServices.GetOrderService().PrepareRebookBookings(_bookingIds);
				_bookingsResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(
							svc => svc.GetBookings(
								new BookingsRequestInfo
								{
									WhereExpression = AsqlHelper.BuildInCondition("[Expression-ObjectID]", allBookingswithRelated),
									CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode
								}));

				result = RebookBookingsListTableConverter.ConvertToDataTable(_bookingsResponse.Bookings);
			}
			return result;
		}

		#region ShowOrderAmountAsTextbox
		public bool ShowOrderAmountAsTextbox => false;
		#endregion ShowOrderAmountAsTextbox

		#region TotalCosts
		/// <summary>
		/// Not cached: before loading, each read returns a new empty OrderCostsInfo.
		/// </summary>
		public OrderCostsInfo TotalCosts => _bookingsResponse != null ? _bookingsResponse.RebookCosts : new OrderCostsInfo();
		#endregion TotalCosts

		public decimal OrderTotal
		{
			get
			{
				return TotalCosts.Total;
			}
			// The setter discards assigned values; the total always comes from TotalCosts.
			set { }
		}

		#region ShowOnlyTotalCosts
		public bool ShowOnlyTotalCosts => false;
		#endregion ShowOnlyTotalCosts

		#region GetDetailsUrl
		public string GetDetailsUrl(Control control, Guid objectId)
		{
			// Uses Guid.Empty as the tabulator id and adds no extra query text.
			return GetDetailsUrl(control, objectId, Guid.Empty, null);
		}

		public string GetDetailsUrl(Control control, Guid bookingId, Guid tabulatorId, string parameters)
		{
			List<string> urlParameters = new List<string>();
			urlParameters.Add("BookingID");
			urlParameters.Add(bookingId.ToString());
			urlParameters.Add("TabulatorID");
			urlParameters.Add(tabulatorId.ToString());

			// Parameters are passed as alternating name and value entries, here BookingID and then
			// TabulatorID.
			string url = UrlHelper.BuildUrl("Pages/Workplace/BookingDetails.aspx", urlParameters.ToArray());

			if (!string.IsNullOrEmpty(parameters))
			{
				// The extra text is joined with an ampersand as it is; string.Format does no
				// encoding.
				url = string.Format("{0}&{1}", url, parameters);
			}
			return url;
		}
		#endregion GetDetailsUrl

		#region GetAdditionalServiceDetailsUrl
		public string GetAdditionalServiceDetailsUrl(Control control, Guid serviceId, Guid tabulatorId)
		{
			List<string> urlParams = new List<string>();
			urlParams.Add("ServiceID");
			urlParams.Add(serviceId.ToString());
			urlParams.Add("TabulatorID");
			urlParams.Add(tabulatorId.ToString());

			// Same alternating name and value layout, ServiceID and then TabulatorID, for the
			// catalog service details page.
			return UrlHelper.BuildUrl("Pages/Catalog/ServiceDetails.aspx", urlParams.ToArray());
		}
		#endregion GetAdditionalServiceDetailsUrl

		#region AdditionalFormsReadonly
		/// <summary>
		/// Gets a value indicating whether [additional forms readonly].
		/// </summary>
		/// <value><c>true</c> if [additional forms readonly]; otherwise, <c>false</c>.</value>
		public bool AdditionalFormsReadonly => false;
		#endregion AdditionalFormsReadonly

		public string GetOnOrderAmountChangeJS(DataRow data)
		{
			return string.Empty;
		}
		#region IsUninstallationProcess
		public bool IsUninstallationProcess => false;
		#endregion IsUninstallationProcess

		#region IsRepairProcess
		public bool IsRepairProcess => false;
		#endregion IsRepairProcess

		#region IsRebookProcess
		public bool IsRebookProcess => true;
		#endregion IsRebookProcess

		#region IsOrderCreated
		public bool IsOrderCreated => false;
		#endregion IsOrderCreated

		#region ShowAdditionalForms
		public bool ShowAdditionalForms => false;
		#endregion ShowAdditionalForms

		#region ShowRecipient
		public bool ShowRecipient => true;
		#endregion

		#region NotAllowedChangeQtyItems
		/// <summary>
		/// Returns a new empty list on each read, so items a caller adds are not kept.
		/// </summary>
		public List<Guid> NotAllowedChangeQtyItems { get => new List<Guid>(); }
		#endregion NotAllowedChangeQtyItems

		#region ShowRemoveServiceIcon
		public bool ShowRemoveServiceIcon => false;
		#endregion ShowRemoveServiceIcon

		#endregion IServicesList Members
	}
}
