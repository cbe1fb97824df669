/*
 * Serializable display row for the booking grids, filled by the grid base class. It extends a
 * detected booking with the service name, article ID, price, accounting label, checkbox state and
 * a localized install or uninstall label.
 */
using System;

using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	[Serializable]
	public class DetectMissingBookingInfo : MissingBookingInfo
	{
		private string _serviceArticleId;
		public string ServiceArticleId
		{
			get { return _serviceArticleId; }
			set { _serviceArticleId = value; }
		}

		private string _serviceName;
		public string ServiceName
		{
			get { return _serviceName; }
			set { _serviceName = value; }
		}

		private decimal _servicePrice;
		public decimal ServicePrice
		{
			get { return _servicePrice; }
			set { _servicePrice = value; }
		}

		/// <summary>
		/// Price with two decimals and the currency code; for example, ServicePrice 12.5 with code
		/// EUR gives "12.50 EUR". The decimal separator follows the current culture.
		/// </summary>
		public string ServicePriceFormatted
		{
			get { return $"{ServicePrice:F2} {CatalogCurrencyCode}"; }
		}

		private string _accounted;
		public string Accounted
		{
			get { return _accounted; }
			set { _accounted = value; }
		}

		private bool _selected;
		public bool Selected
		{
			get { return _selected; }
			set { _selected = value; }
		}

		public string BookingType { get; set; }

		public DetectMissingBookingInfo(Guid id) 
			: base(id)
		{
		}
	}
}
