using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Account target choice for a service: the preselected account, whether it is filled in, and
    /// the ASQL conditions of the initial and of the show-all target lists.
    /// </summary>
    [DataContract]
    public class AccountTargetInfo
    {
        [DataMember]
        public Guid DefaultAccount { get; set; }

        [DataMember]
        public Guid DefaultAccountBaseFragmentId { get; set; }

        [DataMember]
        public string DefaultAccountName { get; set; }

        [DataMember]
        public bool FillTarget { get; set; }

        [DataMember]
        public string InitialWhereClause { get; set; }

        [DataMember]
        public string ShowAllWhereClause { get; set; }
    }
}
