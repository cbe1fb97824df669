using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The result of importing catalog items from a workbook: the catalog they went into.
    /// </summary>
    [DataContract]
    public class CatalogItemImportResult
    {
        [DataMember]
        public Guid CatalogID { get; set; }
    }
}
