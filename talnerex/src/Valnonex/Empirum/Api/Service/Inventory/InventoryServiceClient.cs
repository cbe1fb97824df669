// Client proxy and data contracts of the deployment server's inventory service (V12), shaped as svcutil writes them.
// The fake server in talnerex.Empirum.Api.ServiceTestStubs implements this contract.
namespace Valnonex.Empirum.Api.Service.Inventory
{
    using System.Runtime.Serialization;

    [DataContract]
    public partial class WMIComputersystemRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class WMIComputersystemResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public WMIComputersystem[] WMIComputersystems { get; set; }
    }

    [DataContract]
    public partial class DMIMainboardRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class DMIMainboardResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public DMIMainboard[] DMIMainboards { get; set; }
    }

    [DataContract]
    public partial class ComputerBasicInventoryRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class ComputerBasicInventoryResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public ComputerBasicInventory[] InventoryInfos { get; set; }
    }

    [DataContract]
    public partial class InventoryInfoRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class InventoryInfoResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public InventoryForDevices[] InventoryInfos { get; set; }
    }

    [DataContract]
    public partial class DiskDriveRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class DiskDriveResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public DiskDrive[] DiskDrives { get; set; }
    }

    [DataContract]
    public partial class CDROMDriveRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class CDROMDriveResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public CDROMDrive[] CDROMDrives { get; set; }
    }

    [DataContract]
    public partial class FixedDiskRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class FixedDiskResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public FixedDisk[] FixedDisks { get; set; }
    }

    [DataContract]
    public partial class NetworkCardRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class NetworkCardResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public NetworkCard[] NetworkCards { get; set; }
    }

    [DataContract]
    public partial class MemoryModuleRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class MemoryModuleResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public MemoryModule[] MemoryModules { get; set; }
    }

    [DataContract]
    public partial class ModemRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class ModemResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public Modem[] Modems { get; set; }
    }

    [DataContract]
    public partial class SoundDeviceRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class SoundDeviceResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public SoundDevice[] SoundDevices { get; set; }
    }

    [DataContract]
    public partial class VideoControllerRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class VideoControllerResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public VideoController[] VideoControllers { get; set; }
    }

    [DataContract]
    public partial class SoftwareRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class SoftwareResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public Software[] Softwares { get; set; }
    }

    [DataContract]
    public partial class SoftwareAUTRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class SoftwareAUTResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public SoftwareAUT[] SoftwareAUTs { get; set; }
    }

    [DataContract]
    public partial class HardwareDMIRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class HardwareDMIResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public HardwareDMI[] Hardwares { get; set; }
    }

    [DataContract]
    public partial class HardwareWMIRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class HardwareWMIResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public HardwareWMI[] Hardwares { get; set; }
    }

    [DataContract]
    public partial class HardwareSlotRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class HardwareSlotResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public HardwareSlot[] Slots { get; set; }
    }

    [DataContract]
    public partial class BIOSRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class BIOSResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public BIOS[] BIOSInfos { get; set; }
    }

    [DataContract]
    public partial class DMIProcessorRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class DMIProcessorResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public DMIProcessor[] Processors { get; set; }
    }

    [DataContract]
    public partial class WMIProcessorRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class WMIProcessorResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public WMIProcessor[] Processors { get; set; }
    }

    [DataContract]
    public partial class DMIHardwarePortRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class DMIHardwarePortResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public DMIHardwarePort[] Ports { get; set; }
    }

    [DataContract]
    public partial class WMIParallelPortRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class WMIParallelPortResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public WMIParallelPort[] Ports { get; set; }
    }

    [DataContract]
    public partial class WMISerialPortRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class WMISerialPortResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public WMISerialPort[] Ports { get; set; }
    }

    [DataContract]
    public partial class WMIComputersystem : IWMIComputersystem
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Model { get; set; }
    }

    [DataContract]
    public partial class DMIMainboard : IDMIMainboard
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Product { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public partial class ComputerBasicInventory : IComputerBasicInventory
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string DNSName { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string IPAddress { get; set; }
        [DataMember]
        public bool IsDomain { get; set; }
        [DataMember]
        public System.DateTime LastScanDate { get; set; }
        [DataMember]
        public string MACAddress { get; set; }
        [DataMember]
        public int Memory { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string OSLogin { get; set; }
        [DataMember]
        public string OperatingSystemInfo { get; set; }
        [DataMember]
        public string VMHostName { get; set; }
        [DataMember]
        public string VMType { get; set; }
    }

    [DataContract]
    public partial class InventoryForDevices : IInventoryForDevices
    {
        [DataMember]
        public System.DateTime CreationTime { get; set; }
        [DataMember]
        public int DeviceID { get; set; }
        [DataMember]
        public int DeviceType { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string IPAddress { get; set; }
        [DataMember]
        public System.DateTime InventoryDate { get; set; }
        [DataMember]
        public string InventoryID { get; set; }
        [DataMember]
        public System.DateTime LastModTime { get; set; }
        [DataMember]
        public string MACAddress { get; set; }
        [DataMember]
        public string Model { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Vendor { get; set; }
    }

    [DataContract]
    public partial class DiskDrive : IDiskDrive
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int DiskSize { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Model { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
    }

    [DataContract]
    public partial class CDROMDrive : ICDROMDrive
    {
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
    }

    [DataContract]
    public partial class FixedDisk : IFixedDisk
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string DiskType { get; set; }
        [DataMember]
        public int DriveType { get; set; }
        [DataMember]
        public int FreeSpace { get; set; }
        [DataMember]
        public string Label { get; set; }
        [DataMember]
        public int TotalSpace { get; set; }
        [DataMember]
        public string Volume { get; set; }
    }

    [DataContract]
    public partial class NetworkCard : INetworkCard
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string DHCPIPAddress { get; set; }
        [DataMember]
        public string DHCPSubnetMask { get; set; }
        [DataMember]
        public string DNSServer { get; set; }
        [DataMember]
        public string DefaultGateway { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool EnableDHCP { get; set; }
        [DataMember]
        public string IPAddress { get; set; }
        [DataMember]
        public string MACAddress { get; set; }
        [DataMember]
        public string Subnetmask { get; set; }
    }

    [DataContract]
    public partial class MemoryModule : IMemoryModule
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string CurrentMemoryType { get; set; }
        [DataMember]
        public string InstalledSize { get; set; }
        [DataMember]
        public string SocketDesignations { get; set; }
    }

    [DataContract]
    public partial class Modem : IModem
    {
        [DataMember]
        public string AttachedTo { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string ProviderName { get; set; }
    }

    [DataContract]
    public partial class SoundDevice : ISoundDevice
    {
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
    }

    [DataContract]
    public partial class VideoController : IVideoController
    {
        [DataMember]
        public string AdapterCompatibility { get; set; }
        [DataMember]
        public long AdapterRAM { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public int CurrentRefreshRate { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string VideoModeDescription { get; set; }
    }

    [DataContract]
    public partial class Software : ISoftware
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Developer { get; set; }
        [DataMember]
        public System.DateTime LastModTime { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        [DataMember]
        public string ProductNameShort { get; set; }
        [DataMember]
        public string Revision { get; set; }
        [DataMember]
        public string SwType { get; set; }
        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public partial class SoftwareAUT : ISoftwareAUT
    {
        [DataMember]
        public long ActiveTime { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public int FileSize { get; set; }
        [DataMember]
        public string FileVersion { get; set; }
        [DataMember]
        public System.DateTime LastModTime { get; set; }
        [DataMember]
        public long RunTime { get; set; }
        [DataMember]
        public System.DateTime StartTime { get; set; }
        [DataMember]
        public string Virtualapp { get; set; }
    }

    [DataContract]
    public partial class HardwareDMI : IHardwareDMI
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Product { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public partial class HardwareWMI : IHardwareWMI
    {
        [DataMember]
        public string BiosVersion { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public partial class HardwareSlot : IHardwareSlot
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string CurrentUsage { get; set; }
        [DataMember]
        public string DataBusWidth { get; set; }
        [DataMember]
        public string SlotID { get; set; }
        [DataMember]
        public string SlotLength { get; set; }
        [DataMember]
        public string Type { get; set; }
    }

    [DataContract]
    public partial class BIOS : IBIOS
    {
        [DataMember]
        public bool BIOSACPISupport { get; set; }
        [DataMember]
        public bool BIOSAPMSupport { get; set; }
        [DataMember]
        public string BIOSManufacturer { get; set; }
        [DataMember]
        public string BIOSReleaseDate { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public partial class DMIProcessor : IDMIProcessor
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string MaxSpeed { get; set; }
        [DataMember]
        public string ProcessorFamily { get; set; }
        [DataMember]
        public string ProcessorType { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string CPUSocket { get; set; }
        [DataMember]
        public string CPUStatus { get; set; }
    }

    [DataContract]
    public partial class WMIProcessor : IWMIProcessor
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public int MaxClockSpeed { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int ProcessorType { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public int NumberOfCores { get; set; }
        [DataMember]
        public int NumberOfLogicalProcessors { get; set; }
    }

    [DataContract]
    public partial class DMIHardwarePort : IDMIHardwarePort
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string ExternalConnectorType { get; set; }
        [DataMember]
        public string ExternalReference { get; set; }
        [DataMember]
        public string InternalConnectorType { get; set; }
        [DataMember]
        public string InternalReference { get; set; }
        [DataMember]
        public string Port { get; set; }
        [DataMember]
        public string PortType { get; set; }
    }

    [DataContract]
    public partial class WMIParallelPort : IWMIParallelPort
    {
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
    }

    [DataContract]
    public partial class WMISerialPort : IWMISerialPort
    {
        [DataMember]
        public int BaudRate { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string DeviceID { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class InventoryServiceClient : System.ServiceModel.ClientBase<IInventoryService>, IInventoryService
    {
        public InventoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public WMIComputersystemResponse GetWMIComputersystems(WMIComputersystemRequest Request)
        {
            return base.Channel.GetWMIComputersystems(Request);
        }

        public DMIMainboardResponse GetDMIMainboards(DMIMainboardRequest Request)
        {
            return base.Channel.GetDMIMainboards(Request);
        }

        public ComputerBasicInventoryResponse GetComputerBasicInventory(ComputerBasicInventoryRequest Request)
        {
            return base.Channel.GetComputerBasicInventory(Request);
        }

        public InventoryInfoResponse GetInventoryForDevices(InventoryInfoRequest Request)
        {
            return base.Channel.GetInventoryForDevices(Request);
        }

        public DiskDriveResponse GetDiskDrives(DiskDriveRequest Request)
        {
            return base.Channel.GetDiskDrives(Request);
        }

        public CDROMDriveResponse GetCDROMDrives(CDROMDriveRequest Request)
        {
            return base.Channel.GetCDROMDrives(Request);
        }

        public FixedDiskResponse GetFixedDisks(FixedDiskRequest Request)
        {
            return base.Channel.GetFixedDisks(Request);
        }

        public NetworkCardResponse GetNetworkCards(NetworkCardRequest Request)
        {
            return base.Channel.GetNetworkCards(Request);
        }

        public MemoryModuleResponse GetMemoryModules(MemoryModuleRequest Request)
        {
            return base.Channel.GetMemoryModules(Request);
        }

        public ModemResponse GetModems(ModemRequest Request)
        {
            return base.Channel.GetModems(Request);
        }

        public SoundDeviceResponse GetSoundDevice(SoundDeviceRequest Request)
        {
            return base.Channel.GetSoundDevice(Request);
        }

        public VideoControllerResponse GetVideoController(VideoControllerRequest Request)
        {
            return base.Channel.GetVideoController(Request);
        }

        public SoftwareResponse GetSoftware(SoftwareRequest Request)
        {
            return base.Channel.GetSoftware(Request);
        }

        public SoftwareAUTResponse GetSoftwareAUTFiles(SoftwareAUTRequest Request)
        {
            return base.Channel.GetSoftwareAUTFiles(Request);
        }

        public HardwareDMIResponse GetHardwareDMI(HardwareDMIRequest Request)
        {
            return base.Channel.GetHardwareDMI(Request);
        }

        public HardwareWMIResponse GetHardwareWMI(HardwareWMIRequest Request)
        {
            return base.Channel.GetHardwareWMI(Request);
        }

        public HardwareSlotResponse GetHardwareSlots(HardwareSlotRequest Request)
        {
            return base.Channel.GetHardwareSlots(Request);
        }

        public BIOSResponse GetBIOSInformation(BIOSRequest Request)
        {
            return base.Channel.GetBIOSInformation(Request);
        }

        public DMIProcessorResponse GetDMIProcessorInformation(DMIProcessorRequest Request)
        {
            return base.Channel.GetDMIProcessorInformation(Request);
        }

        public WMIProcessorResponse GetWMIProcessorInformation(WMIProcessorRequest Request)
        {
            return base.Channel.GetWMIProcessorInformation(Request);
        }

        public DMIHardwarePortResponse GetDMIHardwarePorts(DMIHardwarePortRequest Request)
        {
            return base.Channel.GetDMIHardwarePorts(Request);
        }

        public WMIParallelPortResponse GetWMIParallelPorts(WMIParallelPortRequest Request)
        {
            return base.Channel.GetWMIParallelPorts(Request);
        }

        public WMISerialPortResponse GetWMISerialPorts(WMISerialPortRequest Request)
        {
            return base.Channel.GetWMISerialPorts(Request);
        }
    }
}
