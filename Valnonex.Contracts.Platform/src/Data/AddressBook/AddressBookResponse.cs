using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data.AddressBook
{
    /// <summary>
    /// Contacts returned for an AddressBookRequest.
    /// </summary>
    [DataContract]
    public class AddressBookResponse
    {
    }
}
