/*
 * Wraps the Empirum inventory web service so callers can read device inventory (BIOS, drives,
 * processors, memory, network cards, software and more) one page at a time. Each query method
 * first makes sure an inventory client is open, then passes that client's operation, the caller's
 * row position and a localized error message to the paging helper `GetResponse`. It returns the
 * list carried in the typed response. Client information is the one exception: it goes through the
 * base class's connection, opened with `base.Open` and closed with `CloseGetClientInfo`, rather
 * than through this class's own client. `Close` releases only the inventory client.
 */
using System.Collections.Generic;
using Valnonex.Common;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.V14SP1;
using Valnonex.Empirum.Api.Service.V14SP1.InventoryService;
using CoreService = Valnonex.Empirum.Api.Service.V14SP1.CoreService;
using InventoryService = Valnonex.Empirum.Api.Service.V14SP1.InventoryService;

namespace talnerex.Empirum.Api.Service.V14Sp1
{
    /// <summary>
    /// Implements the inventory queries on top of the row sequencing that `ServiceWrapperSequence`
    /// keeps per request type.
    /// </summary>
    public class ServiceWrapperInventory : ServiceWrapperSequence, IServiceWrapperInventory
    {
        /// <summary>
        /// The inventory client is shared by every query method and is built lazily by `Open`. It
        /// is null before the first `Open` and after each `Close`.
        /// </summary>
        private InventoryServiceClient _inventoryService;

        public ServiceWrapperInventory(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
        }

        /// <summary>
        /// Reuses the current client only when it is in the `Opened` state. A client that is null,
        /// faulted, closed or still being created is replaced by a fresh one. Calling this
        /// repeatedly is therefore cheap, which is why each query method starts with it.
        /// </summary>
        public override void Open()
        {
            if (_inventoryService == null || _inventoryService.State != System.ServiceModel.CommunicationState.Opened)
            {
                string uri = ConnectionInfo.Protocol + "://" + ConnectionInfo.Host + ":" + ConnectionInfo.Port + "/Services/Valnonex.Empirum.Inventory.EmpirumAPI.Service.InventoryService/InventoryService";
                _inventoryService = new InventoryServiceClient(Binding,new System.ServiceModel.EndpointAddress(uri));
                // Credentials are applied before `Open`, because a WCF client's credentials can no
                // longer be changed once it has been opened.
                SetClientCredentials(_inventoryService.ClientCredentials);
                _inventoryService.Open();
            }
        }
        /// <summary>
        /// Releases the inventory client whatever state it is in, and does nothing when no client
        /// exists.
        /// </summary>
        public override void Close()
        {
            if(_inventoryService != null)
            {
                SPS.Instrumentation.Logger.Debug(string.Format("Inventory service state: {0}", _inventoryService.State));
                // A faulted WCF channel throws if `Close` is called on it, so it is aborted
                // instead.
                if (_inventoryService.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    _inventoryService.Abort();
                }
                else if (_inventoryService.State != System.ServiceModel.CommunicationState.Closed)
                {
                    // A client that is already `Closed` is skipped here, since closing it again is
                    // not needed.
                    _inventoryService.Close();
                    SPS.Instrumentation.Logger.Debug("Inventory service closed");
                }
                // Dropping the reference makes the next `Open` build a new client rather than
                // reuse a released one.
                _inventoryService = null;
            }
        }
        
        /// <summary>
        /// Closes the base class's connection, which `GetClientInfo` opens. The inventory client is
        /// left untouched.
        /// </summary>
        public void CloseGetClientInfo()
        {
            base.Close();
        }

        /// <summary>
        /// Pages through the client list using the same `currentRow` rules as the inventory
        /// queries. The request is sent over the base class's connection, opened below, instead of
        /// the inventory client.
        /// </summary>
        public IList<IClientInfo> GetClientInfo(int currentRow)
        {
            base.Open();
            // `GetResponse` fills in the paging fields, sends the request, and records where the
            // next page starts.
            CoreService.GetClientsResponse response = GetResponse<CoreService.GetClientsRequest, CoreService.GetClientsResponse>(
                CoreService.GetClients,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetClientInfo")
            );
            return response.Clients;
        }

        #region IServiceWrapperInventory implementation

        /// <summary>
        /// Pass `currentRow` 0 to start a listing, then the running total of rows received so far.
        /// For example, with pages of 3000, the calls are 0, 3000, 6000 and so on. Any other value
        /// throws, because the sequence state no longer matches.
        /// </summary>
        public IList<IInventoryForDevices> GetInventoryForDevices(int currentRow)
        {
            // Ensures a usable inventory client exists before its operation is handed to
            // `GetResponse`. A faulted client is replaced here.
            Open();
            // A service fault is logged and rethrown as `EmpirumException`, with this resource
            // text placed in front of the fault code and reason.
            InventoryService.InventoryInfoResponse response = GetResponse<InventoryService.InventoryInfoRequest, InventoryService.InventoryInfoResponse>(
                _inventoryService.GetInventoryForDevices,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetInventoryForDevices")
            );
            return response.InventoryInfos;
        }

        /// <summary>
        /// The same paging pattern as the other queries, plus a normalization of scan dates.
        /// </summary>
        public IList<IComputerBasicInventory> GetComputerBasicInventory(int currentRow)
        {
            Open();
            InventoryService.ComputerBasicInventoryResponse response = GetResponse<InventoryService.ComputerBasicInventoryRequest, InventoryService.ComputerBasicInventoryResponse>(
                _inventoryService.GetComputerBasicInventory,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetComputerBasicInventory")
            );
            // The loop changes the returned objects themselves, so callers receive scan dates
            // already converted.
            var result = response.InventoryInfos;
            foreach (var basicInventory in result)
            {
                // `ToUniversalTime` leaves values of kind `Utc` unchanged and treats `Local` or
                // `Unspecified` values as local time when converting.
                basicInventory.LastScanDate = basicInventory.LastScanDate.ToUniversalTime();
            }
            return result;
        }
        /// <summary>
        /// Pages BIOS records with the shared `currentRow` rules.
        /// </summary>
        public IList<IBIOS> GetBIOSInformation(int currentRow)
        {
            Open();
            InventoryService.BIOSResponse response = GetResponse<InventoryService.BIOSRequest, InventoryService.BIOSResponse>(
                _inventoryService.GetBIOSInformation,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetBIOSInformation")
            );
            return response.BIOSInfos;
        }
        /// <summary>
        /// Pages CD-ROM drive records. The service operation is `GetCDROMDrives`.
        /// </summary>
        public IList<ICDROMDrive> GetCDROMDriveInformation(int currentRow)
        {
            Open();
            InventoryService.CDROMDriveResponse response = GetResponse<InventoryService.CDROMDriveRequest, InventoryService.CDROMDriveResponse>(
                _inventoryService.GetCDROMDrives,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetCDROMDriveInformation")
            );
            return response.CDROMDrives;
        }

        /// <summary>
        /// Pages disk drive records. The result comes from the `DiskDrives` list.
        /// </summary>
        public IList<IDiskDrive> GetDiskDriveInformation(int currentRow)
        {
            Open();
            InventoryService.DiskDriveResponse response = GetResponse<InventoryService.DiskDriveRequest, InventoryService.DiskDriveResponse>(
                _inventoryService.GetDiskDrives,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetDiskDriveInformation")
            );
            return response.DiskDrives;
        }
        
        /// <summary>
        /// Pages DMI hardware port records from the response's `Ports` list.
        /// </summary>
        public IList<IDMIHardwarePort> GetDMIHardwarePortInformation(int currentRow)
        {
            Open();
            InventoryService.DMIHardwarePortResponse response = GetResponse<InventoryService.DMIHardwarePortRequest, InventoryService.DMIHardwarePortResponse>(
                _inventoryService.GetDMIHardwarePorts,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetDMIHardwarePortInformation")
            );
            return response.Ports;
        }
        
        /// <summary>
        /// Pages DMI processor records. WMI processor data has its own query further down.
        /// </summary>
        public IList<IDMIProcessor> GetDMIProcessorInformation(int currentRow)
        {
            Open();
            InventoryService.DMIProcessorResponse response = GetResponse<InventoryService.DMIProcessorRequest, InventoryService.DMIProcessorResponse>(
                _inventoryService.GetDMIProcessorInformation,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetDMIProcessorInformation")
            );
            return response.Processors;
        }
        
        /// <summary>
        /// Pages DMI mainboard records through `GetDMIMainboards`.
        /// </summary>
        public IList<IDMIMainboard> GetDMIMainboardInformation(int currentRow)
        {
            Open();
            InventoryService.DMIMainboardResponse response = GetResponse<InventoryService.DMIMainboardRequest, InventoryService.DMIMainboardResponse>(
                _inventoryService.GetDMIMainboards,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetDMIMainboardInformation")
            );
            return response.DMIMainboards;
        }
        
        /// <summary>
        /// Pages fixed disk records through `GetFixedDisks`.
        /// </summary>
        public IList<IFixedDisk> GetFixedDiskInformation(int currentRow)
        {
            Open();
            InventoryService.FixedDiskResponse response = GetResponse<InventoryService.FixedDiskRequest, InventoryService.FixedDiskResponse>(
                _inventoryService.GetFixedDisks,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetFixedDiskInformation")
            );
            return response.FixedDisks;
        }
        
        /// <summary>
        /// Pages DMI hardware records. The response property `Hardwares` has the same name as in
        /// the WMI variant, but on a different response type.
        /// </summary>
        public IList<IHardwareDMI> GetHardwareDMIInformation(int currentRow)
        {
            Open();
            InventoryService.HardwareDMIResponse response = GetResponse<InventoryService.HardwareDMIRequest, InventoryService.HardwareDMIResponse>(
                _inventoryService.GetHardwareDMI,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetHardwareDMIInformation")
            );
            return response.Hardwares;
        }
        
        /// <summary>
        /// Pages hardware slot records from the `Slots` list.
        /// </summary>
        public IList<IHardwareSlot> GetHardwareSlotInformation(int currentRow)
        {
            Open();
            InventoryService.HardwareSlotResponse response = GetResponse<InventoryService.HardwareSlotRequest, InventoryService.HardwareSlotResponse>(
                _inventoryService.GetHardwareSlots,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetHardwareSlotInformation")
            );
            return response.Slots;
        }
        
        /// <summary>
        /// Pages WMI hardware records, kept apart from the DMI query because the request types
        /// differ.
        /// </summary>
        public IList<IHardwareWMI> GetHardwareWMIInformation(int currentRow)
        {
            Open();
            InventoryService.HardwareWMIResponse response = GetResponse<InventoryService.HardwareWMIRequest, InventoryService.HardwareWMIResponse>(
                _inventoryService.GetHardwareWMI,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetHardwareWMIInformation")
            );
            return response.Hardwares;
        }
        
        /// <summary>
        /// Pages memory module records.
        /// </summary>
        public IList<IMemoryModule> GetMemoryModuleInformation(int currentRow)
        {
            Open();
            InventoryService.MemoryModuleResponse response = GetResponse<InventoryService.MemoryModuleRequest, InventoryService.MemoryModuleResponse>(
                _inventoryService.GetMemoryModules,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetMemoryModuleInformation")
            );
            return response.MemoryModules;
        }
        
        /// <summary>
        /// Pages modem records.
        /// </summary>
        public IList<IModem> GetModemInformation(int currentRow)
        {
            Open();
            InventoryService.ModemResponse response = GetResponse<InventoryService.ModemRequest, InventoryService.ModemResponse>(
                _inventoryService.GetModems,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetModemInformation")
            );
            return response.Modems;
        }

        /// <summary>
        /// Pages network card records.
        /// </summary>
        public IList<INetworkCard> GetNetworkCardInformation(int currentRow)
        {
            Open();
            InventoryService.NetworkCardResponse response = GetResponse<InventoryService.NetworkCardRequest, InventoryService.NetworkCardResponse>(
                _inventoryService.GetNetworkCards,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetNetworkCardInformation")
            );
            return response.NetworkCards;
        }

        /// <summary>
        /// Pages software records.
        /// </summary>
        public IList<ISoftware> GetSoftwareInformation(int currentRow)
        {
            Open();
            InventoryService.SoftwareResponse response = GetResponse<InventoryService.SoftwareRequest, InventoryService.SoftwareResponse>(
                _inventoryService.GetSoftware,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedtoGetSoftwareInformation")
            );
            return response.Softwares;
        }

        /// <summary>
        /// Pages software AUT file records. The error key begins with "FailedGet" rather than
        /// "FailedtoGet" and is used exactly as written.
        /// </summary>
        public IList<ISoftwareAUT> GetSoftwareAUTInformation(int currentRow)
        {
            Open();
            InventoryService.SoftwareAUTResponse response = GetResponse<InventoryService.SoftwareAUTRequest, InventoryService.SoftwareAUTResponse>(
                _inventoryService.GetSoftwareAUTFiles,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetSoftwareAUTInformation")
            );
            return response.SoftwareAUTs;
        }

        /// <summary>
        /// Pages sound device records through the service operation `GetSoundDevice`.
        /// </summary>
        public IList<ISoundDevice> GetSoundDeviceInformation(int currentRow)
        {
            Open();
            InventoryService.SoundDeviceResponse response = GetResponse<InventoryService.SoundDeviceRequest, InventoryService.SoundDeviceResponse>(
                _inventoryService.GetSoundDevice,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetSoundDeviceInformation")
            );
            return response.SoundDevices;
        }

        /// <summary>
        /// Pages video controller records through `GetVideoController`.
        /// </summary>
        public IList<IVideoController> GetVideoControllerInformation(int currentRow)
        {
            Open();
            InventoryService.VideoControllerResponse response = GetResponse<InventoryService.VideoControllerRequest, InventoryService.VideoControllerResponse>(
                _inventoryService.GetVideoController,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetVideoControllerInformation")
            );
            return response.VideoControllers;
        }

        /// <summary>
        /// Pages WMI parallel port records.
        /// </summary>
        public IList<IWMIParallelPort> GetWMIParallelPortInformation(int currentRow)
        {
            Open();
            InventoryService.WMIParallelPortResponse response = GetResponse<InventoryService.WMIParallelPortRequest, InventoryService.WMIParallelPortResponse>(
                _inventoryService.GetWMIParallelPorts,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetWMIParallelPortInformation")
            );
            return response.Ports;
        }

        /// <summary>
        /// Pages WMI computer system records.
        /// </summary>
        public IList<IWMIComputersystem> GetWMIComputersystem(int currentRow)
        {
            Open();
            InventoryService.WMIComputersystemResponse response = GetResponse<InventoryService.WMIComputersystemRequest, InventoryService.WMIComputersystemResponse>(
                _inventoryService.GetWMIComputersystems,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetWMIComputersystem")
            );
            return response.WMIComputersystems;
        }

        /// <summary>
        /// Pages WMI processor records. Its sequence is tracked apart from the DMI processor query
        /// because the request type differs.
        /// </summary>
        public IList<IWMIProcessor> GetWMIProcessorInformation(int currentRow)
        {
            Open();
            InventoryService.WMIProcessorResponse response = GetResponse<InventoryService.WMIProcessorRequest, InventoryService.WMIProcessorResponse>(
                _inventoryService.GetWMIProcessorInformation,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetWMIProcessorInformation")
            );
            return response.Processors;
        }

        /// <summary>
        /// Pages WMI serial port records. This is the last query of the interface region.
        /// </summary>
        public IList<IWMISerialPort> GetWMISerialPortInformation(int currentRow)
        {
            Open();
            InventoryService.WMISerialPortResponse response = GetResponse<InventoryService.WMISerialPortRequest, InventoryService.WMISerialPortResponse>(
                _inventoryService.GetWMISerialPorts,
                currentRow,
                Valnonex.Resources.GRM.GetString(typeof(IServiceWrapperInventory),"FailedGetWMISerialPortInformation")
            );
            return response.Ports;
        }



        #endregion
    }
}
