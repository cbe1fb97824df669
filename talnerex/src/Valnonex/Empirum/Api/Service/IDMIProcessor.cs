/*
 * Read-write DMI processor details per client, all strings except ClientID, including speed and
 * socket.
 */
namespace Valnonex.Empirum.Api.Service
{
	public interface IDMIProcessor
	{
		int ClientID { get; set; }
		string MaxSpeed { get; set; }
		string ProcessorFamily { get; set; }
		string ProcessorType { get; set; }
		string Version { get; set; }
		string CPUSocket { get; set; }
		string CPUStatus { get; set; }
	}
}
