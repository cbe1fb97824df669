// Client proxy and data contracts of the deployment server's core service (V12), shaped as svcutil writes them.
// The fake server in talnerex.Empirum.Api.ServiceTestStubs implements this contract.
namespace Valnonex.Empirum.Api.Service.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public partial class GetClientsRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class GetClientsResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public ClientInfo[] Clients { get; set; }
    }

    [DataContract]
    public partial class GetClientIDRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public partial class GetClientIDResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public int ClientID { get; set; }
    }

    [DataContract]
    public partial class DeviceTypeRequest : Valnonex.Common.RequestBase
    {
    }

    [DataContract]
    public partial class DeviceTypeResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public DeviceType[] DeviceTypes { get; set; }
    }

    [DataContract]
    public partial class ClientInstallRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string SoftwareID { get; set; }
        [DataMember]
        public string SoftwareClassID { get; set; }
        [DataMember]
        public int ERTemplateID { get; set; }
    }

    [DataContract]
    public partial class ClientInstallResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string TrackingID { get; set; }
    }

    [DataContract]
    public partial class ClientUninstallRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string SoftwareID { get; set; }
        [DataMember]
        public string SoftwareClassID { get; set; }
        [DataMember]
        public int ERTemplateID { get; set; }
    }

    [DataContract]
    public partial class ClientUninstallResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string TrackingID { get; set; }
    }

    [DataContract]
    public partial class UserInstallRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int UserID { get; set; }
        [DataMember]
        public string[] SoftwareIDs { get; set; }
    }

    [DataContract]
    public partial class UserInstallResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string TrackingID { get; set; }
    }

    [DataContract]
    public partial class UserUninstallRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int UserID { get; set; }
        [DataMember]
        public string[] SoftwareIDs { get; set; }
    }

    [DataContract]
    public partial class UserUninstallResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string TrackingID { get; set; }
    }

    [DataContract]
    public partial class ClientReinstallRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int ClientID { get; set; }
    }

    [DataContract]
    public partial class ClientReinstallResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string TrackingID { get; set; }
    }

    [DataContract]
    public partial class TokenRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public Valnonex.Common.Credentials Credentials { get; set; }
    }

    [DataContract]
    public partial class GetTaskStatusRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public string TaskID { get; set; }
    }

    [DataContract]
    public partial class GetTaskStatusResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public TaskStatusResult Status { get; set; }
    }

    [DataContract]
    public partial class DeleteTaskRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public string TaskID { get; set; }
        [DataMember]
        public System.DateTime FinishTime { get; set; }
    }

    [DataContract]
    public partial class DeleteTaskResponse : Valnonex.Common.ResponseBase
    {
    }

    [DataContract]
    public partial class GetVariableValueRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public string ObjectID { get; set; }
        [DataMember]
        public string VariableName { get; set; }
        [DataMember]
        public VarObjecttype VarObjtype { get; set; }
    }

    [DataContract]
    public partial class GetVariableValueResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string[] VariableValue { get; set; }
    }

    [DataContract]
    public partial class ClientInfo : IClientInfo
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string InventoryID { get; set; }
        [DataMember]
        public bool IsDomain { get; set; }
        [DataMember]
        public string MacAddress { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int OS_Type { get; set; }
        [DataMember]
        public int Type { get; set; }
    }

    [DataContract]
    public partial class DeviceType
    {
    }

    [DataContract]
    public partial class TaskStatusResult
    {
        [DataMember]
        public TaskStatus StatusCode { get; set; }
        [DataMember]
        public string ErrorText { get; set; }
        [DataMember]
        public System.DateTime FinishTime { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CoreServiceClient : System.ServiceModel.ClientBase<ICoreService>, ICoreService
    {
        public CoreServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public GetClientsResponse GetClients(GetClientsRequest Request)
        {
            return base.Channel.GetClients(Request);
        }

        public GetClientIDResponse GetClientID(GetClientIDRequest Request)
        {
            return base.Channel.GetClientID(Request);
        }

        public DeviceTypeResponse GetDeviceTypes(DeviceTypeRequest Request)
        {
            return base.Channel.GetDeviceTypes(Request);
        }

        public ClientInstallResponse InstallSoftwareForClient(ClientInstallRequest Request)
        {
            return base.Channel.InstallSoftwareForClient(Request);
        }

        public ClientUninstallResponse UninstallSoftwareForClient(ClientUninstallRequest Request)
        {
            return base.Channel.UninstallSoftwareForClient(Request);
        }

        public UserInstallResponse InstallSoftwareForUser(UserInstallRequest Request)
        {
            return base.Channel.InstallSoftwareForUser(Request);
        }

        public UserUninstallResponse UninstallSoftwareForUser(UserUninstallRequest Request)
        {
            return base.Channel.UninstallSoftwareForUser(Request);
        }

        public ClientReinstallResponse ReinstallClient(ClientReinstallRequest Request)
        {
            return base.Channel.ReinstallClient(Request);
        }

        public string GetClientToken(TokenRequest Request)
        {
            return base.Channel.GetClientToken(Request);
        }

        public GetTaskStatusResponse GetTaskStatus(GetTaskStatusRequest Request)
        {
            return base.Channel.GetTaskStatus(Request);
        }

        public DeleteTaskResponse DeleteTask(DeleteTaskRequest Request)
        {
            return base.Channel.DeleteTask(Request);
        }

        public GetVariableValueResponse GetVariableValue(GetVariableValueRequest Request)
        {
            return base.Channel.GetVariableValue(Request);
        }
    }
}
