/*
 * Holds one certificate record as plain properties with no logic or validation; XmlSerializer
 * writes it under a root element named Certificate rather than the class name.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	using System;
	using System.Xml.Serialization;

	#endregion

	[Serializable]
	[XmlRoot("Certificate")]
	public class CertificateInfo
	{
		#region Public Properties

		public int Count { get; set; }

		public DateTime CreationDate { get; set; }

		public string CustomerName { get; set; }

		public string Id { get; set; }

		public string LicenseKey { get; set; }

		public string Method { get; set; }

		public string Option { get; set; }

		public string Product { get; set; }

		public string UniqueInstallationId { get; set; }

		public DateTime ValidUntil { get; set; }

		#endregion
	}
}
