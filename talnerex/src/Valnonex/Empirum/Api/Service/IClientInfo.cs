/*
 * Read-write identity fields of one client: name, domain membership, MAC address and inventory ID.
 */
namespace Valnonex.Empirum.Api.Service
{
	public interface IClientInfo
	{
		int ClientID { get; set; }
		string Domain { get; set; }
		string InventoryID { get; set; }
		bool IsDomain { get; set; }
		string MacAddress { get; set; }
		string Name { get; set; }
		int OS_Type { get; set; }
		int Type { get; set; }
	}
}
