/*
 * Read-write BIOS details for one client, linked to it by an integer ClientID.
 */
namespace Valnonex.Empirum.Api.Service
{
	public interface IBIOS
	{
		bool BIOSACPISupport { get; set; }
		bool BIOSAPMSupport { get; set; }
		string BIOSManufacturer { get; set; }
		string BIOSReleaseDate { get; set; }
		int ClientID { get; set; }
		string Version { get; set; }
	}
}
