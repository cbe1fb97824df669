/*
 * Pairs a file name with the date the file was changed.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class FileVersion
    {
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// A change date left at its default value is omitted from serialized output.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime ChangeDate { get; set; }
    }
}
