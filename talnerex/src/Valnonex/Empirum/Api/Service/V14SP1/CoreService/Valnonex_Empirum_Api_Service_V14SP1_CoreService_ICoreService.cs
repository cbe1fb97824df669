namespace Valnonex.Empirum.Api.Service.V14SP1.CoreService {
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Das XML-Codemodell für diese Datei wurde von einem Tool generiert.
    /// 
    ///     Änderungen an dieser Datei können falsches Verhalten verursachen und gehen verloren, wenn
    ///     der Code neu generiert wird.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valnonex.com", ConfigurationName="Valnonex.Empirum.Api.Service.V14SP1.CoreService.ICoreService")]
    public interface ICoreService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetClients", ReplyAction="http://valnonex.com/ICoreService/GetClientsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetClientsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetClientsResponse GetClients(Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetClientsRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetClientID", ReplyAction="http://valnonex.com/ICoreService/GetClientIDResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetClientIDServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetClientIDResponse GetClientID(Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetClientIDRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetDeviceTypes", ReplyAction="http://valnonex.com/ICoreService/GetDeviceTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetDeviceTypesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.DeviceTypeResponse GetDeviceTypes(Valnonex.Empirum.Api.Service.V14SP1.CoreService.DeviceTypeRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/InstallSoftwareForClient", ReplyAction="http://valnonex.com/ICoreService/InstallSoftwareForClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/InstallSoftwareForClientServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.ClientInstallResponse InstallSoftwareForClient(Valnonex.Empirum.Api.Service.V14SP1.CoreService.ClientInstallRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/UninstallSoftwareForClient", ReplyAction="http://valnonex.com/ICoreService/UninstallSoftwareForClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/UninstallSoftwareForClientServiceFaultFault" +
            "", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.ClientUninstallResponse UninstallSoftwareForClient(Valnonex.Empirum.Api.Service.V14SP1.CoreService.ClientUninstallRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/ReinstallClient", ReplyAction="http://valnonex.com/ICoreService/ReinstallClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/ReinstallClientServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.ClientReinstallResponse ReinstallClient(Valnonex.Empirum.Api.Service.V14SP1.CoreService.ClientReinstallRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetClientToken", ReplyAction="http://valnonex.com/ICoreService/GetClientTokenResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetClientTokenServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        string GetClientToken(Valnonex.Empirum.Api.Service.V14SP1.CoreService.TokenRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetTaskStatus", ReplyAction="http://valnonex.com/ICoreService/GetTaskStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetTaskStatusServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetTaskStatusResponse GetTaskStatus(Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetTaskStatusRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/DeleteTask", ReplyAction="http://valnonex.com/ICoreService/DeleteTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/DeleteTaskServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.DeleteTaskResponse DeleteTask(Valnonex.Empirum.Api.Service.V14SP1.CoreService.DeleteTaskRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetVariableValue", ReplyAction="http://valnonex.com/ICoreService/GetVariableValueResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetVariableValueServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetVariableValueResponse GetVariableValue(Valnonex.Empirum.Api.Service.V14SP1.CoreService.GetVariableValueRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/CreateObject", ReplyAction="http://valnonex.com/ICoreService/CreateObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/CreateObjectServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreResponse CreateObject(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/ActivateObject", ReplyAction="http://valnonex.com/ICoreService/ActivateObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/ActivateObjectServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreResponse ActivateObject(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/DeleteObject", ReplyAction="http://valnonex.com/ICoreService/DeleteObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/DeleteObjectServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreFilterResponse DeleteObject(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreFilterRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/AssignObjectsToTarget", ReplyAction="http://valnonex.com/ICoreService/AssignObjectsToTargetResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/AssignObjectsToTargetServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreResponse AssignObjectsToTarget(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreAssignmentRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/SetVariable", ReplyAction="http://valnonex.com/ICoreService/SetVariableResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/SetVariableServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreVariableResponse SetVariable(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreVariableRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetAssignmentStatus", ReplyAction="http://valnonex.com/ICoreService/GetAssignmentStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetAssignmentStatusServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreAssignmentStatusResponse GetAssignmentStatus(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreAssignmentStatusRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ICoreService/GetObject", ReplyAction="http://valnonex.com/ICoreService/GetObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ICoreService/GetObjectServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreFilterResponse GetObject(Valnonex.Empirum.Api.Service.V14SP1.CoreService.CoreFilterRequest Request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatus", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.PLF.EmpirumAPI.ContractType" +
        "s")]
    public enum TaskStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Finished = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VarObjecttype", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.PLF.EmpirumAPI.Contrac" +
        "tTypes")]
    public enum VarObjecttype : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Computer = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        User = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sync = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Device = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Handheld = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Group = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Filter = 7,
    }
}
