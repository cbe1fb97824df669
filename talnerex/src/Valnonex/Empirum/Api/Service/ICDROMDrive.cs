/*
 * Read-write optical drive details, linked to a client by ClientID.
 */
namespace Valnonex.Empirum.Api.Service
{
	public interface ICDROMDrive
	{
		string Caption { get; set; }
		int ClientID { get; set; }
		string Manufacturer { get; set; }
	}
}
