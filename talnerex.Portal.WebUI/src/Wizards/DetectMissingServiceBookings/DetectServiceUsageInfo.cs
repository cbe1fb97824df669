/*
 * Serializable wizard state. It holds the service details filled by the first page, the detected
 * install and uninstall bookings with the user's selections, and the preview and accounting
 * choices from the summary. It also keeps the session ID under which grid sort order is stored.
 */
using System;

using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	[Serializable]
	public class DetectServiceUsageInfo
	{
		public Guid? ServiceObjectID { get; set; }
		public string ServiceUsageDetection, ServiceName, ServiceAsqlFilterStatement, 
			ServicePaymentCycle, ServicePaymentMethod, ServiceProvisioningName;
		public decimal ServicePrice;
		public string ServiceArticleId;
		public string ServiceASQLCustomPriceStatement;
		public bool ShowBookingsPreview = true;
		public BookingAccountingStatus ServiceAccounting;
		public bool AutoCreateUninstallationBookings { get; set; }

		public MissingBookingInfo[] AllMissingBookings { get; set; }
		public MissingBookingInfo[] AllObsoleteBookings { get; set; }
		public MissingBookingInfo[] SelectedMissingBookings { get; set; }
		public MissingBookingInfo[] SelectedObsoleteBookings { get; set; }
		public Guid? SortingSessionID { get; set; }

		/// <summary>
		/// Returns the localized custom-rule label when the service has an ASQL filter statement,
		/// otherwise the provisioning process name.
		/// </summary>
		public string GetDetectionType()
		{
			return !string.IsNullOrEmpty(ServiceAsqlFilterStatement) ? GRM.GetString(GetType(), "CustomDetectionRule") : ServiceProvisioningName;
		}
	}
}
