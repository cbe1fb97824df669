using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// One localized text of a XAML component version: the key of the text resource, its culture and
    /// the localized value.
    /// </summary>
    [DataContract]
    public class XamlComponentVersionLocalizedResource : ResourceLocalization<string>
    {
        [DataMember]
        public String Key { get; set; }
    }
}
