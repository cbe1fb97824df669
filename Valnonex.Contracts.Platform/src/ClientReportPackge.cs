/*
 * Groups configuration, log, customer, attachment and note data in one object; nothing is
 * initialized, so every property starts null.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	#endregion

	public class ClientReportPackge
	{
		public ConfigurationInfo[] Configuration { get; set; }

		public LogInfo[] Logs { get; set; }

		public CustomerInfo Customer { get; set; }

		public AttachmentInfo[] Attachments { get; set; }

		public string Notes { get; set; }
	}
}
