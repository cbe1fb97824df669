/*
 * Holds one customer's certificates as an array that starts null.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	#endregion

	public class CustomerInfo
	{
		public CertificateInfo[] Certificates { get; set; }
	}
}
