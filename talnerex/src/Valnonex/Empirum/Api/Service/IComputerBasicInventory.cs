/*
 * Read-write summary inventory for one client, keyed by ClientID: network identity, domain,
 * memory, login, operating system, virtual machine details and a DateTime scan time.
 */
using System;

namespace Valnonex.Empirum.Api.Service
{
	public interface IComputerBasicInventory
	{
		int ClientID { get; set; }
		string DNSName { get; set; }
		string Domain { get; set; }
		string IPAddress { get; set; }
		bool IsDomain { get; set; }
		DateTime LastScanDate { get; set; }
		string MACAddress { get; set; }
		int Memory { get; set; }
		string Name { get; set; }
		string OSLogin { get; set; }
		string OperatingSystemInfo { get; set; }
		string VMHostName { get; set; }
		string VMType { get; set; }
	}
}
