namespace Valnonex.Empirum.Api.Service.Core
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Threading.Tasks;

    #region SOAP Service
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Valnonex.Empirum.Api.Service.Core.ICoreService")]
    public interface ICoreService
    {
        #region Client
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetClients", ReplyAction="http://tempuri.org/ICoreService/GetClientsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/GetClientsServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        GetClientsResponse GetClients(GetClientsRequest Request);
       
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetClientID", ReplyAction="http://tempuri.org/ICoreService/GetClientIDResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/GetClientIDServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        GetClientIDResponse GetClientID(GetClientIDRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetDeviceTypes", ReplyAction="http://tempuri.org/ICoreService/GetDeviceTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/GetDeviceTypesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        DeviceTypeResponse GetDeviceTypes(DeviceTypeRequest Request);
        #endregion

        #region SWM
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/InstallSoftwareForClient", ReplyAction="http://tempuri.org/ICoreService/InstallSoftwareForClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/InstallSoftwareForClientServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        ClientInstallResponse InstallSoftwareForClient(ClientInstallRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/UninstallSoftwareForClient", ReplyAction="http://tempuri.org/ICoreService/UninstallSoftwareForClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/UninstallSoftwareForClientServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        ClientUninstallResponse UninstallSoftwareForClient(ClientUninstallRequest Request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/InstallSoftwareForUser", ReplyAction="http://tempuri.org/ICoreService/InstallSoftwareForUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/InstallSoftwareForUserServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        UserInstallResponse InstallSoftwareForUser(UserInstallRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/UninstallSoftwareForUser", ReplyAction="http://tempuri.org/ICoreService/UninstallSoftwareForUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/UninstallSoftwareForUserServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        UserUninstallResponse UninstallSoftwareForUser(UserUninstallRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/ReinstallClient", ReplyAction="http://tempuri.org/ICoreService/ReinstallClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/ReinstallClientServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        ClientReinstallResponse ReinstallClient(ClientReinstallRequest Request);
        #endregion

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetClientToken", ReplyAction="http://tempuri.org/ICoreService/GetClientTokenResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/GetClientTokenServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        string GetClientToken(TokenRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetTaskStatus", ReplyAction="http://tempuri.org/ICoreService/GetTaskStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/GetTaskStatusServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        GetTaskStatusResponse GetTaskStatus(GetTaskStatusRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/DeleteTask", ReplyAction="http://tempuri.org/ICoreService/DeleteTaskResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/DeleteTaskServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        DeleteTaskResponse DeleteTask(DeleteTaskRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetVariableValue", ReplyAction="http://tempuri.org/ICoreService/GetVariableValueResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ICoreService/GetVariableValueServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        GetVariableValueResponse GetVariableValue(GetVariableValueRequest Request);
    }
    #endregion
        
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Valnonex.Empirum.Api.Service.Core.ISWMService")]
    public interface ISWMService
    {
        #region SWM
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISWMService/GetSoftwarePackages", ReplyAction="http://tempuri.org/ISWMService/GetSoftwarePackagesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ISWMService/GetSoftwarePackagesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        SoftwarePackageResponse GetSoftwarePackages(SoftwarePackageRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISWMService/GetSoftwareClasses", ReplyAction="http://tempuri.org/ISWMService/GetSoftwareClassesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ISWMService/GetSoftwareClassesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        SoftwareClassResponse GetSoftwareClasses(SoftwareClassRequest Request);
        #endregion
        
        #region SWD
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISWMService/ReinstallSoftware", ReplyAction="http://tempuri.org/ISWMService/ReinstallSoftwareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/ISWMService/ReinstallSoftwareServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest Request);
        #endregion
    }

    #region Enums
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoftwareClassType", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.SWM")]
    public enum SoftwareClassType
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AndClasses = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrClasses = 1,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AndOrClasses = 2
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatus", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Core")]
    public enum TaskStatus
    {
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VarObjecttype", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Core")]
    public enum VarObjecttype
    {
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
    #endregion
}
