// Client proxy and data contracts of the deployment server's backup service (V12), shaped as svcutil writes them.
// The fake server in talnerex.Empirum.Api.ServiceTestStubs implements this contract.
namespace Valnonex.Empirum.Api.Service.Backup
{
    using System.Runtime.Serialization;

    [DataContract]
    public partial class ERTemplateRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class ERTemplateResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public ERTemplate[] Templates { get; set; }
    }

    [DataContract]
    public partial class ERImageRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int ClientID { get; set; }
    }

    [DataContract]
    public partial class ERImageResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public ERImage[] Images { get; set; }
    }

    [DataContract]
    public partial class RecoverComputerRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public RecoverClient RecoverComputer { get; set; }
    }

    [DataContract]
    public partial class RecoverComputerResponse : Valnonex.Common.ResponseBase
    {
    }

    [DataContract]
    public partial class ERTemplate : IERTemplate
    {
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string[] Partition { get; set; }
        [DataMember]
        public int TemplateID { get; set; }
    }

    [DataContract]
    public partial class ERImage
    {
        [DataMember]
        public int ImageID { get; set; }
    }

    [DataContract]
    public partial class RecoverClient
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public int ImageID { get; set; }
        [DataMember]
        public string Password { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class BackupServiceClient : System.ServiceModel.ClientBase<IBackupService>, IBackupService
    {
        public BackupServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ERTemplateResponse GetEasyRecoveryTemplates(ERTemplateRequest Request)
        {
            return base.Channel.GetEasyRecoveryTemplates(Request);
        }

        public ERImageResponse GetEasyRecoveryImagesForClient(ERImageRequest Request)
        {
            return base.Channel.GetEasyRecoveryImagesForClient(Request);
        }

        public RecoverComputerResponse RecoverComputer(RecoverComputerRequest Request)
        {
            return base.Channel.RecoverComputer(Request);
        }
    }
}
