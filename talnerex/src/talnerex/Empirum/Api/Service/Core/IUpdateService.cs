/*
 * Declares a WCF contract with one operation: a request that adds no fields to RequestBase is
 * answered with the raw bytes of an update installation details file.
 */
namespace talnerex.Empirum.Api.Service.Core
{
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Hands out the details file of an update installation; ServiceTestStubs.UpdateService fakes it.
    /// </summary>
    [ServiceContract]
    public interface IUpdateService
    {
        [OperationContract]
        UpdateServiceInstallDetailsResponse GetUpdateInstallationDetails(UpdateServiceInstallDetailsRequest Request);
    }

    [DataContract]
    public partial class UpdateServiceInstallDetailsRequest : Valnonex.Common.RequestBase
    {
    }

    [DataContract]
    public partial class UpdateServiceInstallDetailsResponse : Valnonex.Common.ResponseBase
    {
        /// <summary>
        /// The whole file travels as one byte array inside a single response message.
        /// </summary>
        [DataMember]
        public byte[] DetailsFileContents { get; set; }
    }
}
