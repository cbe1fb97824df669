using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// Component details of a XAML component; base of the XAML register contracts.
    /// </summary>
    [DataContract]
    public class XamlComponentDetails : ComponentDetails
    {
    }
}
