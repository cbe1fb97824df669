using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.Contracts.Platform.Data.AddressBook;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Service with MasterData operations.
    /// </summary>
    [ServiceContract()]
    public interface IMasterDataService
    {
        /// <summary>
        /// Get contacts addressbook.
        /// </summary>
        /// <param name="addressBookRequest">The AddressBookRequest containg the filter and paging options.</param>
        /// <returns>The AddressBookResponse.</returns>
        [OperationContract]
        [WebInvoke(
            Method =  "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        AddressBookResponse GetAddressBook(AddressBookRequest addressBookRequest);
    }
}
