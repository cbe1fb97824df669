namespace Valnonex.Empirum.Api.Service.V14SP1.InventoryService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valnonex.com", ConfigurationName="Valnonex.Empirum.Api.Service.V14SP1.InventoryService.IInventoryService")]
    public interface IInventoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetWMIComputersystems", ReplyAction="http://valnonex.com/IInventoryService/GetWMIComputersystemsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetWMIComputersystemsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        WMIComputersystemResponse GetWMIComputersystems(WMIComputersystemRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetDMIMainboards", ReplyAction="http://valnonex.com/IInventoryService/GetDMIMainboardsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetDMIMainboardsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        DMIMainboardResponse GetDMIMainboards(DMIMainboardRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetComputerBasicInventory", ReplyAction="http://valnonex.com/IInventoryService/GetComputerBasicInventoryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetComputerBasicInventoryServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        ComputerBasicInventoryResponse GetComputerBasicInventory(ComputerBasicInventoryRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetInventoryForDevices", ReplyAction="http://valnonex.com/IInventoryService/GetInventoryForDevicesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetInventoryForDevicesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        InventoryInfoResponse GetInventoryForDevices(InventoryInfoRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetDiskDrives", ReplyAction="http://valnonex.com/IInventoryService/GetDiskDrivesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetDiskDrivesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        DiskDriveResponse GetDiskDrives(DiskDriveRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetCDROMDrives", ReplyAction="http://valnonex.com/IInventoryService/GetCDROMDrivesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetCDROMDrivesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        CDROMDriveResponse GetCDROMDrives(CDROMDriveRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetFixedDisks", ReplyAction="http://valnonex.com/IInventoryService/GetFixedDisksResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetFixedDisksServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        FixedDiskResponse GetFixedDisks(FixedDiskRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetNetworkCards", ReplyAction="http://valnonex.com/IInventoryService/GetNetworkCardsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetNetworkCardsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        NetworkCardResponse GetNetworkCards(NetworkCardRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetMemoryModules", ReplyAction="http://valnonex.com/IInventoryService/GetMemoryModulesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetMemoryModulesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        MemoryModuleResponse GetMemoryModules(MemoryModuleRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetModems", ReplyAction="http://valnonex.com/IInventoryService/GetModemsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetModemsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        ModemResponse GetModems(ModemRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetSoundDevice", ReplyAction="http://valnonex.com/IInventoryService/GetSoundDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetSoundDeviceServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        SoundDeviceResponse GetSoundDevice(SoundDeviceRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetVideoController", ReplyAction="http://valnonex.com/IInventoryService/GetVideoControllerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetVideoControllerServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        VideoControllerResponse GetVideoController(VideoControllerRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetSoftware", ReplyAction="http://valnonex.com/IInventoryService/GetSoftwareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetSoftwareServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        SoftwareResponse GetSoftware(SoftwareRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetSoftwareAUTFiles", ReplyAction="http://valnonex.com/IInventoryService/GetSoftwareAUTFilesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetSoftwareAUTFilesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        SoftwareAUTResponse GetSoftwareAUTFiles(SoftwareAUTRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetHardwareDMI", ReplyAction="http://valnonex.com/IInventoryService/GetHardwareDMIResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetHardwareDMIServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        HardwareDMIResponse GetHardwareDMI(HardwareDMIRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetHardwareWMI", ReplyAction="http://valnonex.com/IInventoryService/GetHardwareWMIResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetHardwareWMIServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        HardwareWMIResponse GetHardwareWMI(HardwareWMIRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetHardwareSlots", ReplyAction="http://valnonex.com/IInventoryService/GetHardwareSlotsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetHardwareSlotsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        HardwareSlotResponse GetHardwareSlots(HardwareSlotRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetBIOSInformation", ReplyAction="http://valnonex.com/IInventoryService/GetBIOSInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetBIOSInformationServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        BIOSResponse GetBIOSInformation(BIOSRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetDMIProcessorInformation", ReplyAction="http://valnonex.com/IInventoryService/GetDMIProcessorInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetDMIProcessorInformationServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        DMIProcessorResponse GetDMIProcessorInformation(DMIProcessorRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetWMIProcessorInformation", ReplyAction="http://valnonex.com/IInventoryService/GetWMIProcessorInformationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetWMIProcessorInformationServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        WMIProcessorResponse GetWMIProcessorInformation(WMIProcessorRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetDMIHardwarePorts", ReplyAction="http://valnonex.com/IInventoryService/GetDMIHardwarePortsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetDMIHardwarePortsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        DMIHardwarePortResponse GetDMIHardwarePorts(DMIHardwarePortRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetWMIParallelPorts", ReplyAction="http://valnonex.com/IInventoryService/GetWMIParallelPortsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetWMIParallelPortsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        WMIParallelPortResponse GetWMIParallelPorts(WMIParallelPortRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IInventoryService/GetWMISerialPorts", ReplyAction="http://valnonex.com/IInventoryService/GetWMISerialPortsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IInventoryService/GetWMISerialPortsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        WMISerialPortResponse GetWMISerialPorts(WMISerialPortRequest Request);
    }
}
