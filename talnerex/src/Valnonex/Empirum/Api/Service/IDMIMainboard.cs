/*
 * Read-write DMI mainboard details per client: maker, product, serial and version.
 */
namespace Valnonex.Empirum.Api.Service
{
	public interface IDMIMainboard
	{
		int ClientID { get; set; }
		string Manufacturer { get; set; }
		string Product { get; set; }
		string SerialNumber { get; set; }
		string Version { get; set; }
	}
}
