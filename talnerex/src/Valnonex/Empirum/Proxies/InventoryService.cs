/*
 * Forwards inventory queries (mainboards, drives, disks, network cards, memory, software, ports,
 * processors, BIOS and more) to a remote IInventoryService channel and returns the server's
 * responses as they come. Every method gets the channel through GetChannel, which calls Init to
 * re-read Client's InventoryService whenever the cached channel is null or not Opened; Init may
 * also be called directly. No method checks its request for null or inspects the response, so
 * paging through LastID and FetchedRows is left to the caller.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data.SqlClient;
using Valnonex.Common;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.AdminService;
using Valnonex.Empirum.Api.Service.AdminService.Activation;
using Valnonex.Empirum.Api.Service.Inventory;

namespace Valnonex.Empirum.Proxies
{
	partial class InventoryService : Valnonex.Empirum.Api.Service.Inventory.IInventoryService
	{
		/// <summary>
		/// Single cached channel for every call in this proxy; it starts null, so the first call
		/// always goes through Init.
		/// </summary>
		private Api.Service.Inventory.IInventoryService channel;

		#region Connection managment
		/// <summary>
		/// Ensures that the connection to the Empirum Play Server is established.
		/// </summary>
		private Api.Service.Inventory.IInventoryService GetChannel()
		{
			// attemp to reconnect when channel ist not initialized or is offline
			if (channel == null || (channel as ICommunicationObject).State != CommunicationState.Opened)
				Init();

			// Returned without a second state check, so a channel that Init fetched in a state
			// other than Opened is used as it is.
			return channel;
		}

		/// <summary>
		/// Connects to the Empirum Play Server.
		/// </summary>
		public void Init()
		{
			// Replaces the cached reference; the previous channel is not closed here.
			channel = Client.InventoryService;
		}
		
		#endregion Connection managment

		/// <summary>
		/// Each method below has one shape: fetch the channel through GetChannel, forward the
		/// request and return the response unchanged, with no null check or error handling of its
		/// own.
		/// </summary>
		public DMIMainboardResponse GetDMIMainboards(DMIMainboardRequest Request)
		{
			return GetChannel().GetDMIMainboards(Request);
		}

		public WMIComputersystemResponse GetWMIComputersystems(WMIComputersystemRequest Request)
		{
			return GetChannel().GetWMIComputersystems(Request);

		}

		/// <summary>
		/// The request, including its LastID cursor, goes to the server untouched; the stub
		/// counterpart in this document returns one record per call based on that value.
		/// </summary>
		public ComputerBasicInventoryResponse GetComputerBasicInventory(ComputerBasicInventoryRequest Request){
			return GetChannel().GetComputerBasicInventory(Request);
		}

		/// <summary>
		/// Same forwarding; the response's InventoryInfos array is neither inspected nor defaulted
		/// here.
		/// </summary>
		public InventoryInfoResponse GetInventoryForDevices(InventoryInfoRequest Request){
			return GetChannel().GetInventoryForDevices(Request);

		}

		public  DiskDriveResponse GetDiskDrives(DiskDriveRequest Request)
		{
			return GetChannel().GetDiskDrives(Request);
		}

		public  CDROMDriveResponse GetCDROMDrives(CDROMDriveRequest Request)
		{
			return GetChannel().GetCDROMDrives(Request);
		}

		public  FixedDiskResponse GetFixedDisks(FixedDiskRequest Request)
		{
			return GetChannel().GetFixedDisks(Request);
		}

		public  NetworkCardResponse GetNetworkCards(NetworkCardRequest Request)
		{
			return GetChannel().GetNetworkCards(Request);
		}

		public   MemoryModuleResponse GetMemoryModules(MemoryModuleRequest Request)
		{
			return GetChannel().GetMemoryModules(Request);
		}

		public  ModemResponse GetModems(ModemRequest Request)
		{
			return GetChannel().GetModems(Request);
		}

		public  SoundDeviceResponse GetSoundDevice(SoundDeviceRequest Request)
		{
			return GetChannel().GetSoundDevice(Request);
		}

		public  VideoControllerResponse GetVideoController(VideoControllerRequest Request)
		{
			return GetChannel().GetVideoController(Request);
		}

		public  SoftwareResponse GetSoftware(SoftwareRequest Request)
		{
			return GetChannel().GetSoftware(Request);
		}
		public  SoftwareAUTResponse GetSoftwareAUTFiles(SoftwareAUTRequest Request)
		{
			return GetChannel().GetSoftwareAUTFiles(Request);
		}
		/// <summary>
		/// DMI and WMI hardware queries are separate calls with separate response types, and each
		/// is forwarded on its own.
		/// </summary>
		public  HardwareDMIResponse GetHardwareDMI(HardwareDMIRequest Request)
		{
			return GetChannel().GetHardwareDMI(Request);
		}

		public  HardwareWMIResponse GetHardwareWMI(HardwareWMIRequest Request)
		{
			return GetChannel().GetHardwareWMI(Request);
		}

		public  HardwareSlotResponse GetHardwareSlots(HardwareSlotRequest Request)
		{
			return GetChannel().GetHardwareSlots(Request);
		}

		/// <summary>
		/// Forwarded like the rest; an exception from the channel call reaches the caller
		/// unhandled.
		/// </summary>
		public  BIOSResponse GetBIOSInformation(BIOSRequest Request)
		{
			return GetChannel().GetBIOSInformation(Request);
		}

		public  DMIProcessorResponse GetDMIProcessorInformation(DMIProcessorRequest Request)
		{
			return GetChannel().GetDMIProcessorInformation(Request);
		}
		public  WMIProcessorResponse GetWMIProcessorInformation(WMIProcessorRequest Request)
		{
			return GetChannel().GetWMIProcessorInformation(Request);
		}

		public  DMIHardwarePortResponse GetDMIHardwarePorts(DMIHardwarePortRequest Request)
		{
			return GetChannel().GetDMIHardwarePorts(Request);
		}
		public  WMIParallelPortResponse GetWMIParallelPorts(WMIParallelPortRequest Request)
		{
			return GetChannel().GetWMIParallelPorts(Request);
		}

		public  WMISerialPortResponse GetWMISerialPorts(WMISerialPortRequest Request)
		{
			return GetChannel().GetWMISerialPorts(Request);
		}
    }

    /// <summary>
    /// Extensions for InventoryService
    /// </summary>
    public static class InventoryServiceExtensions
    {
    }

}
