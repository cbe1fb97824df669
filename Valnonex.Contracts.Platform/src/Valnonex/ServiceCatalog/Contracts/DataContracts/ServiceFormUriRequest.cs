using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Which form of the suite's web UI to link: OperationType "Read", "Create" or "Modify" for
    /// the entity (and object) given; ApplicationName null means "ServiceCatalog".
    /// </summary>
    [DataContract]
    public class ServiceFormUriRequest
    {
        [DataMember]
        public string OperationType { get; set; }

        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public Guid FormObjectId { get; set; }

        [DataMember]
        public Guid WidgetId { get; set; }

        [DataMember]
        public bool Archived { get; set; }
    }
}
