// Data contracts of the deployment server's backup service (V14 SP1), shaped as svcutil writes them; no wrapper calls it.
namespace Valnonex.Empirum.Api.Service.V14SP1.BackupService
{
    using System.Runtime.Serialization;

    [DataContract]
    public partial class ERTemplateRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class ERTemplateResponse : Valnonex.Common.SeqableResponse
    {
        /// <summary>
        /// Without a Name on the DataMember, the property name is the element name on the wire, so
        /// renaming a property here breaks the contract with the server. An absent element leaves
        /// the array null.
        /// </summary>
        [DataMember]
        public ERTemplate[] Templates { get; set; }
    }

    [DataContract]
    public partial class ERImageRequest : Valnonex.Common.RequestBase
    {
        /// <summary>
        /// This member is not marked IsRequired, so a message without this element deserializes
        /// with ClientID left at 0.
        /// </summary>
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
        /// <summary>
        /// Carries the nested RecoverClient contract defined below. A null value is written as a
        /// nil element.
        /// </summary>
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
        /// <summary>
        /// No Order is given, so the serializer writes these members alphabetically, which matches
        /// the order they are declared in here.
        /// </summary>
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
}
