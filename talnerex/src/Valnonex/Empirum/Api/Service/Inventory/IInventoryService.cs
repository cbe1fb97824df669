namespace Valnonex.Empirum.Api.Service.Inventory {
    
    
    /// <summary>
    /// Das XML-Codemodell für diese Datei wurde von einem Tool generiert.
    /// 
    ///     Änderungen an dieser Datei können falsches Verhalten verursachen und gehen verloren, wenn
    ///     der Code neu generiert wird.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Valnonex.Empirum.Api.Service.Inventory.IInventoryService")]
    public interface IInventoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetWMIComputersystems", ReplyAction="http://tempuri.org/IInventoryService/GetWMIComputersystemsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetWMIComputersystemsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.WMIComputersystemResponse GetWMIComputersystems(Valnonex.Empirum.Api.Service.Inventory.WMIComputersystemRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetDMIMainboards", ReplyAction="http://tempuri.org/IInventoryService/GetDMIMainboardsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetDMIMainboardsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.DMIMainboardResponse GetDMIMainboards(Valnonex.Empirum.Api.Service.Inventory.DMIMainboardRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetComputerBasicInventory", ReplyAction="http://tempuri.org/IInventoryService/GetComputerBasicInventoryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetComputerBasicInventoryServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.ComputerBasicInventoryResponse GetComputerBasicInventory(Valnonex.Empirum.Api.Service.Inventory.ComputerBasicInventoryRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetInventoryForDevices", ReplyAction="http://tempuri.org/IInventoryService/GetInventoryForDevicesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetInventoryForDevicesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.InventoryInfoResponse GetInventoryForDevices(Valnonex.Empirum.Api.Service.Inventory.InventoryInfoRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetDiskDrives", ReplyAction="http://tempuri.org/IInventoryService/GetDiskDrivesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetDiskDrivesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.DiskDriveResponse GetDiskDrives(Valnonex.Empirum.Api.Service.Inventory.DiskDriveRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetCDROMDrives", ReplyAction="http://tempuri.org/IInventoryService/GetCDROMDrivesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetCDROMDrivesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.CDROMDriveResponse GetCDROMDrives(Valnonex.Empirum.Api.Service.Inventory.CDROMDriveRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetFixedDisks", ReplyAction="http://tempuri.org/IInventoryService/GetFixedDisksResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetFixedDisksServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.FixedDiskResponse GetFixedDisks(Valnonex.Empirum.Api.Service.Inventory.FixedDiskRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetNetworkCards", ReplyAction="http://tempuri.org/IInventoryService/GetNetworkCardsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetNetworkCardsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.NetworkCardResponse GetNetworkCards(Valnonex.Empirum.Api.Service.Inventory.NetworkCardRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetMemoryModules", ReplyAction="http://tempuri.org/IInventoryService/GetMemoryModulesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetMemoryModulesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.MemoryModuleResponse GetMemoryModules(Valnonex.Empirum.Api.Service.Inventory.MemoryModuleRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetModems", ReplyAction="http://tempuri.org/IInventoryService/GetModemsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetModemsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.ModemResponse GetModems(Valnonex.Empirum.Api.Service.Inventory.ModemRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetSoundDevice", ReplyAction="http://tempuri.org/IInventoryService/GetSoundDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetSoundDeviceServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.SoundDeviceResponse GetSoundDevice(Valnonex.Empirum.Api.Service.Inventory.SoundDeviceRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetVideoController", ReplyAction="http://tempuri.org/IInventoryService/GetVideoControllerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetVideoControllerServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.VideoControllerResponse GetVideoController(Valnonex.Empirum.Api.Service.Inventory.VideoControllerRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetSoftware", ReplyAction="http://tempuri.org/IInventoryService/GetSoftwareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetSoftwareServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.SoftwareResponse GetSoftware(Valnonex.Empirum.Api.Service.Inventory.SoftwareRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetSoftwareAUTFiles", ReplyAction="http://tempuri.org/IInventoryService/GetSoftwareAUTFilesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetSoftwareAUTFilesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.SoftwareAUTResponse GetSoftwareAUTFiles(Valnonex.Empirum.Api.Service.Inventory.SoftwareAUTRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetHardwareDMI", ReplyAction="http://tempuri.org/IInventoryService/GetHardwareDMIResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetHardwareDMIServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.HardwareDMIResponse GetHardwareDMI(Valnonex.Empirum.Api.Service.Inventory.HardwareDMIRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetHardwareWMI", ReplyAction="http://tempuri.org/IInventoryService/GetHardwareWMIResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetHardwareWMIServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.HardwareWMIResponse GetHardwareWMI(Valnonex.Empirum.Api.Service.Inventory.HardwareWMIRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetHardwareSlots", ReplyAction="http://tempuri.org/IInventoryService/GetHardwareSlotsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetHardwareSlotsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.HardwareSlotResponse GetHardwareSlots(Valnonex.Empirum.Api.Service.Inventory.HardwareSlotRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetBIOSInformation", ReplyAction="http://tempuri.org/IInventoryService/GetBIOSInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetBIOSInformationServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.BIOSResponse GetBIOSInformation(Valnonex.Empirum.Api.Service.Inventory.BIOSRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetDMIProcessorInformation", ReplyAction="http://tempuri.org/IInventoryService/GetDMIProcessorInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetDMIProcessorInformationServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.DMIProcessorResponse GetDMIProcessorInformation(Valnonex.Empirum.Api.Service.Inventory.DMIProcessorRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetWMIProcessorInformation", ReplyAction="http://tempuri.org/IInventoryService/GetWMIProcessorInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetWMIProcessorInformationServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.WMIProcessorResponse GetWMIProcessorInformation(Valnonex.Empirum.Api.Service.Inventory.WMIProcessorRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetDMIHardwarePorts", ReplyAction="http://tempuri.org/IInventoryService/GetDMIHardwarePortsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetDMIHardwarePortsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.DMIHardwarePortResponse GetDMIHardwarePorts(Valnonex.Empirum.Api.Service.Inventory.DMIHardwarePortRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetWMIParallelPorts", ReplyAction="http://tempuri.org/IInventoryService/GetWMIParallelPortsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetWMIParallelPortsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.WMIParallelPortResponse GetWMIParallelPorts(Valnonex.Empirum.Api.Service.Inventory.WMIParallelPortRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventoryService/GetWMISerialPorts", ReplyAction="http://tempuri.org/IInventoryService/GetWMISerialPortsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IInventoryService/GetWMISerialPortsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        Valnonex.Empirum.Api.Service.Inventory.WMISerialPortResponse GetWMISerialPorts(Valnonex.Empirum.Api.Service.Inventory.WMISerialPortRequest Request);
    }
}
