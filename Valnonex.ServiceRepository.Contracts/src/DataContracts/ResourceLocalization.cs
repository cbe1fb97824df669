/*
 * Pairs a culture, given as an integer, with the localized value of type TLocalization for that
 * culture.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ResourceLocalization<TLocalization>
    {
        [DataMember]
        public Int32 Culture { get; set; }

        [DataMember]
        public TLocalization Localization { get; set; }
    }
}
