// Client proxy and data contracts of the deployment server's software management service (V14 SP1), shaped as svcutil writes them.
namespace Valnonex.Empirum.Api.Service.V14SP1.SWMService
{
    using System.Runtime.Serialization;

    [DataContract]
    public partial class SoftwarePackageRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class SoftwarePackageResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public SoftwarePackage[] SoftwarePackages { get; set; }
    }

    [DataContract]
    public partial class SoftwareClassRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class SoftwareClassResponse : Valnonex.Common.SeqableResponse
    {
        [DataMember]
        public SoftwareClass[] SoftwareClasses { get; set; }
    }

    [DataContract]
    public partial class ReinstallSoftwareRequest : Valnonex.Common.RequestBase
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string SoftwareID { get; set; }
        [DataMember]
        public string SoftwareClassID { get; set; }
        [DataMember]
        public int DistCommand { get; set; }
    }

    [DataContract]
    public partial class ReinstallSoftwareResponse : Valnonex.Common.ResponseBase
    {
        [DataMember]
        public string TrackingID { get; set; }
    }

    [DataContract]
    public partial class SoftwarePackage : talnerex.Empirum.Api.Service.ISoftwarePackage
    {
        [DataMember]
        public string SoftwareID { get; set; }
        [DataMember]
        public string SoftwareName { get; set; }
        [DataMember]
        public int Category { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string PackageName { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string DisplayText { get; set; }
        [DataMember]
        public bool AllowUninstallation { get; set; }
    }

    [DataContract]
    public partial class SoftwareClass : talnerex.Empirum.Api.Service.ISoftwareClass
    {
        [DataMember]
        public string ClassID { get; set; }
        [DataMember]
        public string ClassName { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string[] SoftwareIDList { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SWMServiceClient : System.ServiceModel.ClientBase<ISWMService>, ISWMService
    {
        public SWMServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public SoftwarePackageResponse GetSoftwarePackages(SoftwarePackageRequest Request)
        {
            return base.Channel.GetSoftwarePackages(Request);
        }

        public SoftwareClassResponse GetSoftwareClasses(SoftwareClassRequest Request)
        {
            return base.Channel.GetSoftwareClasses(Request);
        }

        public ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest Request)
        {
            return base.Channel.ReinstallSoftware(Request);
        }
    }
}
