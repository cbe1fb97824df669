using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Mobile device target choice for a service: the preselected device and its target, and the
    /// ASQL conditions of the initial and of the show-all target lists.
    /// </summary>
    [DataContract]
    public class MobileTargetInfo
    {
        [DataMember]
        public Guid DefaultMobile { get; set; }

        [DataMember]
        public string DefaultMobileName { get; set; }

        [DataMember]
        public Guid DefaultTarget { get; set; }

        [DataMember]
        public string InitialWhereClause { get; set; }

        [DataMember]
        public string ShowAllWhereClause { get; set; }
    }
}
