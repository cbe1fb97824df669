/*
 * Read-write DMI port entry per client: the port, its type, and internal and external connector
 * types and references.
 */
namespace Valnonex.Empirum.Api.Service
{
	public interface IDMIHardwarePort
	{
		int ClientID { get; set; }
		string ExternalConnectorType { get; set; }
		string ExternalReference { get; set; }
		string InternalConnectorType { get; set; }
		string InternalReference { get; set; }
		string Port { get; set; }
		string PortType { get; set; }
	}
}
