using System.ServiceModel;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.ServiceContracts
{
    /// <summary>
    /// The order service as the portal's REST clients see it.
    /// </summary>
    [ServiceContract]
    public interface ICatalogOrderRestService
    {
        [OperationContract]
        BookingsResponseInfo GetBookings(BookingsRequestInfo bookingsRequestInfo);
    }
}
