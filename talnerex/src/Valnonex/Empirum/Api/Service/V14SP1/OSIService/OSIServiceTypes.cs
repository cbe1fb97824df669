// Data contracts of the deployment server's OS installation service (V14 SP1), shaped as svcutil writes them; no wrapper calls it.
namespace Valnonex.Empirum.Api.Service.V14SP1.OSIService
{
    using System.Runtime.Serialization;

    [DataContract]
    public partial class OSTemplateRequest : Valnonex.Common.SeqableRequest
    {
    }

    [DataContract]
    public partial class OSTemplateResponse : Valnonex.Common.SeqableResponse
    {
    }
}
