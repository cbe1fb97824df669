/*
 * Supplies the booking rows and cost totals for the repair process. GetDataSource loads the given
 * bookings through the catalog REST service. It wraps an IN condition on their object ids in
 * RepairOrderHelper.BookingClause and asks for child bookings but no additional services, then
 * converts the result with RepairBookingsListTableConverter. The response is kept in a field that
 * TotalCosts reads once and caches, so TotalCosts should be read only after GetDataSource. Callers
 * can set the recipient display, the remove icon, the uninstallation flag and the list of items
 * whose quantity may not change; the other flags are fixed.
 */
namespace talnerex.Portal.UI.Components.ServiceList
{
	using System;

	using talnerex.Portal.Common.DataContracts;

	using System.Web.UI;
	using System.Data;
	using Valnonex.ServiceCatalog.Contracts.DataContracts;
	using Valnonex.Services.Client;
	using System.Collections.Specialized;
	using talnerex.Portal.Client;
	using talnerex.Portal.UI.Components.DataTableConverters;
	using talnerex.Portal.UI.Utility;
	using talnerex.SPS.Utility;
	using System.Collections.Generic;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
	using talnerex.Portal.Client.Common;

	/// <summary>
	/// The Repair process bookings list
	/// </summary>
	public class RepairBookingsList : IServicesList
	{
		#region Fields

		/// <summary>
		/// The booking ids
		/// </summary>
		private Guid[] _bookingIds;

		/// <summary>
		/// Set by GetDataSource and read by TotalCosts; it stays null if no ids were given.
		/// </summary>
		private BookingsResponseInfo _bookingsResponse;

		/// <summary>
		/// The show recipient
		/// </summary>
		private bool _showRecipient = false;

		/// <summary>
		/// The show remove service icon
		/// </summary>
		private bool _showRemoveServiceIcon = false;

		/// <summary>
		/// The _total costs
		/// </summary>
		private OrderCostsInfo _totalCosts = null;

		/// <summary>
		/// The _is uninstallation process
		/// </summary>
		private bool _isUninstallationProcess = false;

		/// <summary>
		/// Starts empty and can be replaced through NotAllowedChangeQtyItems.
		/// </summary>
		private List<Guid> _notAllowedChangeQtyItems = new List<Guid>();
		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RepairBookingsList"/> class.
		/// </summary>
		/// <param name="ids">The ids.</param>
		public RepairBookingsList(Guid[] ids)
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
			// With null or empty ids no service is called, and null is returned.
			if (_bookingIds != null && _bookingIds.Length > 0)
			{
				_bookingsResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(
							svc => svc.GetBookings(
								new BookingsRequestInfo
								{
									WhereExpression = string.Format(RepairOrderHelper.BookingClause, AsqlHelper.BuildInCondition("[Expression-ObjectID]", _bookingIds)),
									CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
									LoadChildren = true,
									ExcludeAdditionalServices = true,
									UseCatalogFromBookingOrRecipient = true
								}));

				result = RepairBookingsListTableConverter.ConvertToDataTable(_bookingsResponse.Bookings);
			}
			return result;
		}

		#region ShowRecipient
		public bool ShowRecipient
		{
			get { return _showRecipient; }
			set { _showRecipient = value; }
		}
		#endregion ShowRecipient

		#region ShowRemoveServiceIcon
		public bool ShowRemoveServiceIcon
		{
			get { return _showRemoveServiceIcon; }
			set { _showRemoveServiceIcon = value; }
		}
		#endregion ShowRemoveServiceIcon

		#region ShowOrderAmountAsTextbox
		public bool ShowOrderAmountAsTextbox => false;
		#endregion ShowOrderAmountAsTextbox

		#region AdditionalFormsReadonly
		/// <summary>
		/// Gets a value indicating whether [additional forms readonly].
		/// </summary>
		/// <value><c>true</c> if [additional forms readonly]; otherwise, <c>false</c>.</value>
		public bool AdditionalFormsReadonly => false;
		#endregion AdditionalFormsReadonly

		#region TotalCosts
		public OrderCostsInfo TotalCosts
		{
			get
			{
				if (_totalCosts == null)
				{
					// Cached on first read: if TotalCosts is read before GetDataSource, the empty
					// OrderCostsInfo created here stays cached even after loading. A null
					// RepairCosts leaves the field null, so the next read tries again.
					_totalCosts = _bookingsResponse != null ? _bookingsResponse.RepairCosts : new OrderCostsInfo();
				}

				return _totalCosts;
			}
		}
		#endregion TotalCosts

		#region ShowOnlyTotalCosts
		public bool ShowOnlyTotalCosts => false;
		#endregion ShowOnlyTotalCosts

		#region GetDetailsUrl
		public string GetDetailsUrl(Control control, Guid bookingId)
		{
			// Uses Guid.Empty as the tabulator id and adds no extra query text.
			return GetDetailsUrl(control, bookingId, Guid.Empty, null);
		}

		public string GetDetailsUrl(Control control, Guid bookingId, Guid tabulatorId, string parameters)
		{
			List<string> urlParameters = new List<string>();
			urlParameters.Add("BookingID");
			urlParameters.Add(bookingId.ToString());
			urlParameters.Add("TabulatorID");
			urlParameters.Add(tabulatorId.ToString());

			// Parameters go in as alternating name and value entries, BookingID and then
			// TabulatorID.
			string url = UrlHelper.BuildUrl("Pages/Workplace/BookingDetails.aspx", urlParameters.ToArray());

			if (!string.IsNullOrEmpty(parameters))
			{
				// The extra text is joined with an ampersand as it is, with no encoding.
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

		#region IsUninstallationProcess
		public bool IsUninstallationProcess
		{
			get { return _isUninstallationProcess; }
			set { _isUninstallationProcess = value; }
		}
		#endregion IsUninstallationProcess

		#region IsRepairProcess
		public bool IsRepairProcess => true;
		#endregion IsRepairProcess

		#region IsRebookProcess
		public bool IsRebookProcess => false;
		#endregion IsRebookProcess

		#region ShowAdditionalForms
		public bool ShowAdditionalForms => false;
		#endregion ShowAdditionalForms

		#region NotAllowedChangeQtyItems
		public List<Guid> NotAllowedChangeQtyItems
		{
			get { return _notAllowedChangeQtyItems; }
			set { _notAllowedChangeQtyItems = value; }
		}
		#endregion NotAllowedChangeQtyItems

		#region GetOrderCosts
		/// <summary>
		/// Gets the order costs.
		/// </summary>
		protected virtual OrderCostsInfo GetOrderCosts()
		{
			// Passes the booking ids, with null as the second argument, to RepairOrderHelper.
			return RepairOrderHelper.GetOrderCosts(_bookingIds, null);
		}

		#region SelectAdditionalColumns
		/// <summary>
		/// Selects the additional columns.
		/// </summary>
		protected virtual string SelectAdditionalColumns()
		{
			// Returns the helper's shared column list; derived classes can override it.
			return RepairOrderHelper.Columns;
		}
		#endregion SelectAdditionalColumns
		#endregion GetOrderCosts

		#region GetOnOrderAmountChangeJS
		public string GetOnOrderAmountChangeJS(DataRow data)
		{
			return string.Empty;
		}
		#endregion GetOnOrderAmountChangeJS

		#region OrderTotal
		public decimal OrderTotal
		{
			get
			{
				return TotalCosts.Total;
			}
			// Assigned values are discarded; the total always comes from TotalCosts.
			set { }
		}
		#endregion OrderTotal

		#region IsOrderCreated
		public bool IsOrderCreated => false;
		#endregion IsOrderCreated
		#endregion IServicesList Members
	}
}
