/*
 * Reads hardware, software and client inventory from the inventory web service one page at a time.
 * Open builds the InventoryServiceClient when it is needed and Close discards it. Every inventory
 * getter calls Open first, so a closed or faulted client is replaced on the next read. Each getter
 * passes a service operation and the caller's row position to the paged GetResponse from
 * ServiceWrapperSequence, which sets the last seen ID and page size and records where the next
 * page starts. Client information instead goes over the base class's CoreService connection, which
 * GetClientInfo opens and only CloseGetClientInfo closes. Service faults reach callers as
 * EmpirumException with a localized message.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Valnonex.Resources;
using talnerex.SPS.Instrumentation;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.Core;
using Valnonex.Empirum.Api.Service.Inventory;

namespace talnerex.Empirum.Api.Service.V12Sp1
{
    /// <summary>
    /// Inherits one row cursor per request type, so a single instance tracks a separate position
    /// for each inventory table it pages through.
    /// </summary>
    public class ServiceWrapperInventory : ServiceWrapperSequence, IServiceWrapperInventory
    {
        /// <summary>
        /// Null until the first Open and again after Close; Open also replaces it whenever its
        /// State is anything other than Opened.
        /// </summary>
        private InventoryServiceClient _inventoryService;

        public ServiceWrapperInventory(ServiceConnectionInfo connectionInfo) : base(connectionInfo) { }
        
        public override void Open()
        {
            // A WCF client that has been closed or has faulted cannot be opened again, so any
            // state other than Opened gets a new client instead of a reopen.
            if (_inventoryService == null || _inventoryService.State != CommunicationState.Opened)
            {
                var endpoint = string.Format("{0}://{1}:{2}/Services/Valnonex.InventoryService/InventoryService", 
                                             ConnectionInfo.Protocol, 
                                             ConnectionInfo.Host,
                                             ConnectionInfo.Port);
                _inventoryService = new InventoryServiceClient(Binding, new EndpointAddress(endpoint));
                // Credentials are applied before Open because a WCF client's credentials can no
                // longer be changed once it is opened.
                SetClientCredentials(_inventoryService.ClientCredentials);
                _inventoryService.Open();
            }
        }

        public override void Close()
        {
            if (_inventoryService != null)
            {
                // The state is logged before any teardown, so a faulted client is visible in the
                // debug log.
                Logger.Debug(string.Format("Inventory service state: {0}", _inventoryService.State));
                // Calling Close on a faulted WCF client throws, so a faulted client is aborted
                // instead. A client that is already closed is left alone.
                if (_inventoryService.State == CommunicationState.Faulted)
                {
                    _inventoryService.Abort();
                }
                else if (_inventoryService.State != CommunicationState.Closed)
                {
                    _inventoryService.Close();
                    Logger.Debug("Inventory service closed");
                }
                // The field is cleared in every branch, so the next Open builds a new client
                // rather than reusing one that was torn down.
                _inventoryService = null;        
            }
        }

        /// <summary>
        /// Closes the base class's core service connection that GetClientInfo opens; the Close
        /// override above tears down only the inventory client.
        /// </summary>
        public void CloseGetClientInfo()
        {
            base.Close();
        }

        /// <summary>
        /// Reads clients through the base class's CoreService after base.Open and does not touch
        /// the inventory client. Pass 0 for the first page, then the row position reached so far.
        /// </summary>
        public IList<IClientInfo> GetClientInfo(int currentRow)
        {
            base.Open();
            GetClientsResponse response = GetResponse<GetClientsRequest, GetClientsResponse>(
                CoreService.GetClients, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetClientInfo"));
            return response.Clients;
        }

        /// <summary>
        /// All getters below follow this pattern. Open does nothing while the client is open. One
        /// page is fetched for the given row, and the response array is returned as the list. A row
        /// of 0 restarts that request type's cursor; any other value must equal the rows fetched so
        /// far for that type, or PrepareRequest throws.
        /// </summary>
        public IList<IInventoryForDevices> GetInventoryForDevices(int currentRow)
        {
            Open();
            InventoryInfoResponse response = GetResponse<InventoryInfoRequest, InventoryInfoResponse>(
                _inventoryService.GetInventoryForDevices, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetInventoryForDevices"));
            return response.InventoryInfos;
        }

        public IList<IComputerBasicInventory> GetComputerBasicInventory(int currentRow)
        {
            Open();
            ComputerBasicInventoryResponse response = GetResponse<ComputerBasicInventoryRequest, ComputerBasicInventoryResponse>(
                _inventoryService.GetComputerBasicInventory, currentRow,
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetComputerBasicInventory"));
            // The concrete array is kept so the scan dates can be adjusted in place before it is
            // returned as the interface list.
            ComputerBasicInventory[] computerBasicInventories = response.InventoryInfos;
            foreach (ComputerBasicInventory computerBasicInventory in computerBasicInventories)
            {
                // ToUniversalTime treats Local and Unspecified values as local time and leaves Utc
                // values unchanged, so callers receive scan dates in UTC.
                computerBasicInventory.LastScanDate = computerBasicInventory.LastScanDate.ToUniversalTime();
            }
            // The same array is returned; its elements were modified in place.
            return computerBasicInventories;
        }

        public IList<IBIOS> GetBIOSInformation(int currentRow)
        {
            Open();
            BIOSResponse response = GetResponse<BIOSRequest, BIOSResponse>(
                _inventoryService.GetBIOSInformation, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetBIOSInformation"));
            // The BIOS page arrives in BIOSInfos. Its cursor is keyed by BIOSRequest and is
            // independent of every other table.
            return response.BIOSInfos;
        }

        public IList<ICDROMDrive> GetCDROMDriveInformation(int currentRow)
        {
            Open();
            // The service operation is GetCDROMDrives. Cursors are keyed by the request type, not
            // by the wrapper method's name.
            CDROMDriveResponse response = GetResponse<CDROMDriveRequest, CDROMDriveResponse>(
                _inventoryService.GetCDROMDrives, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetCDROMDriveInformation"));
            return response.CDROMDrives;
        }

        public IList<IDiskDrive> GetDiskDriveInformation(int currentRow)
        {
            Open();
            // Disk drives and fixed disks use different request types, so their row positions are
            // tracked separately.
            DiskDriveResponse response = GetResponse<DiskDriveRequest, DiskDriveResponse>(
                _inventoryService.GetDiskDrives, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetDiskDriveInformation"));
            return response.DiskDrives;
        }

        public IList<IDMIHardwarePort> GetDMIHardwarePortInformation(int currentRow)
        {
            Open();
            // DMI hardware ports, WMI parallel ports and WMI serial ports all return a Ports
            // array, but each has its own request type and therefore its own cursor.
            DMIHardwarePortResponse response = GetResponse<DMIHardwarePortRequest, DMIHardwarePortResponse>(
                _inventoryService.GetDMIHardwarePorts, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetDMIHardwarePortInformation"));
            return response.Ports;
        }

        public IList<IDMIProcessor> GetDMIProcessorInformation(int currentRow)
        {
            Open();
            // The DMI processor and WMI processor reads both expose Processors but page
            // independently, because DMIProcessorRequest and WMIProcessorRequest are separate
            // keys.
            DMIProcessorResponse response = GetResponse<DMIProcessorRequest, DMIProcessorResponse>(
                _inventoryService.GetDMIProcessorInformation, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetDMIProcessorInformation"));
            return response.Processors;
        }

        public IList<IDMIMainboard> GetDMIMainboardInformation(int currentRow)
        {
            Open();
            DMIMainboardResponse response = GetResponse<DMIMainboardRequest, DMIMainboardResponse>(
                _inventoryService.GetDMIMainboards, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetDMIMainboardInformation"));
            return response.DMIMainboards;
        }

        public IList<IFixedDisk> GetFixedDiskInformation(int currentRow)
        {
            Open();
            // A caller paging fixed disks passes 0 first, then the sum of FetchedRows from every
            // earlier page, for example 3000 after one full page at the default size.
            FixedDiskResponse response = GetResponse<FixedDiskRequest, FixedDiskResponse>(
                _inventoryService.GetFixedDisks, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetFixedDiskInformation"));
            return response.FixedDisks;
        }

        public IList<IHardwareDMI> GetHardwareDMIInformation(int currentRow)
        {
            Open();
            // HardwareDMIRequest and HardwareWMIRequest are different types, so these two hardware
            // tables page independently even though both responses expose Hardwares.
            HardwareDMIResponse response = GetResponse<HardwareDMIRequest, HardwareDMIResponse>(
                _inventoryService.GetHardwareDMI, currentRow,
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetHardwareDMIInformation"));
            return response.Hardwares;
        }

        public IList<IHardwareSlot> GetHardwareSlotInformation(int currentRow)
        {
            Open();
            HardwareSlotResponse response = GetResponse<HardwareSlotRequest, HardwareSlotResponse>(
                _inventoryService.GetHardwareSlots, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetHardwareSlotInformation"));
            return response.Slots;
        }

        public IList<IHardwareWMI> GetHardwareWMIInformation(int currentRow)
        {
            Open();
            HardwareWMIResponse response = GetResponse<HardwareWMIRequest, HardwareWMIResponse>(
                _inventoryService.GetHardwareWMI, currentRow,
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetHardwareWMIInformation"));
            return response.Hardwares;
        }

        public IList<IMemoryModule> GetMemoryModuleInformation(int currentRow)
        {
            Open();
            // Memory modules follow the same contract. A call that fails with a service fault does
            // not advance the cursor, so the same row can be requested again.
            MemoryModuleResponse response = GetResponse<MemoryModuleRequest, MemoryModuleResponse>(
                _inventoryService.GetMemoryModules, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetMemoryModuleInformation"));
            return response.MemoryModules;
        }

        public IList<IModem> GetModemInformation(int currentRow)
        {
            Open();
            ModemResponse response = GetResponse<ModemRequest, ModemResponse>(
                _inventoryService.GetModems, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetModemInformation"));
            return response.Modems;
        }

        public IList<INetworkCard> GetNetworkCardInformation(int currentRow)
        {
            Open();
            NetworkCardResponse response = GetResponse<NetworkCardRequest, NetworkCardResponse>(
                _inventoryService.GetNetworkCards, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetNetworkCardInformation"));
            return response.NetworkCards;
        }

        public IList<ISoftware> GetSoftwareInformation(int currentRow)
        {
            Open();
            // Software and software AUT entries use separate request types, so reading one list
            // does not disturb the other's position.
            SoftwareResponse response = GetResponse<SoftwareRequest, SoftwareResponse>(
                _inventoryService.GetSoftware, currentRow, 
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedtoGetSoftwareInformation"));
            return response.Softwares;
        }

        public IList<ISoftwareAUT> GetSoftwareAUTInformation(int currentRow)
        {
            Open();
            // The resource key for this error message starts with Failed rather than Failedto, as
            // do those of the methods below.
            SoftwareAUTResponse response = GetResponse<SoftwareAUTRequest, SoftwareAUTResponse>(
                _inventoryService.GetSoftwareAUTFiles, currentRow,
                GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetSoftwareAUTInformation"));
            return response.SoftwareAUTs;
        }

        public IList<ISoundDevice> GetSoundDeviceInformation(int currentRow)
        {
            Open();
            SoundDeviceResponse response = GetResponse<SoundDeviceRequest, SoundDeviceResponse>(
                    _inventoryService.GetSoundDevice, currentRow,
                    GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetSoundDeviceInformation"));
            return response.SoundDevices;
        }

        public IList<IVideoController> GetVideoControllerInformation(int currentRow)
        {
            Open();
            // Each page of video controllers is whatever the service returns for the current
            // LastID and MaxRows; the wrapper does not filter or merge pages.
            VideoControllerResponse response = GetResponse<VideoControllerRequest, VideoControllerResponse>(
                    _inventoryService.GetVideoController, currentRow,
                    GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetVideoControllerInformation"));
            return response.VideoControllers;
        }

        public IList<IWMIParallelPort> GetWMIParallelPortInformation(int currentRow)
        {
            Open();
            WMIParallelPortResponse response = GetResponse<WMIParallelPortRequest, WMIParallelPortResponse>(
                    _inventoryService.GetWMIParallelPorts, currentRow,
                    GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetWMIParallelPortInformation"));
            return response.Ports;
        }

        public IList<IWMIComputersystem> GetWMIComputersystem(int currentRow)
        {
            Open();
            // Returns WMIComputersystems as received, with no date conversion of the kind
            // GetComputerBasicInventory applies.
            WMIComputersystemResponse response = GetResponse<WMIComputersystemRequest, WMIComputersystemResponse>(
                    _inventoryService.GetWMIComputersystems, currentRow,
                    GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetWMIComputersystem"));
            return response.WMIComputersystems;
        }

        public IList<IWMIProcessor> GetWMIProcessorInformation(int currentRow)
        {
            Open();
            WMIProcessorResponse response = GetResponse<WMIProcessorRequest, WMIProcessorResponse>(
                    _inventoryService.GetWMIProcessorInformation, currentRow,
                    GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetWMIProcessorInformation"));
            return response.Processors;
        }

        public IList<IWMISerialPort> GetWMISerialPortInformation(int currentRow)
        {
            Open();
            // Serial ports share the Ports property name with the port reads above but have their
            // own cursor under WMISerialPortRequest.
            WMISerialPortResponse response = GetResponse<WMISerialPortRequest, WMISerialPortResponse>(
                    _inventoryService.GetWMISerialPorts, currentRow,
                    GRM.GetString(typeof(IServiceWrapperInventory), "FailedGetWMISerialPortInformation"));
            return response.Ports;
        }
    }
}
