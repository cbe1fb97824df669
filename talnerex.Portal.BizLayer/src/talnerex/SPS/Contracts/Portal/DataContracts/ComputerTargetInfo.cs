using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Computer target choice for a service: the preselected computer, whether it is filled in,
    /// and the ASQL conditions of the initial and of the show-all target lists.
    /// </summary>
    [DataContract]
    public class ComputerTargetInfo
    {
        [DataMember]
        public Guid ComputerTargetID { get; set; }

        [DataMember]
        public string ComputerName { get; set; }

        [DataMember]
        public bool FillTarget { get; set; }

        [DataMember]
        public bool ComputerBelongsToEnvironment { get; set; }

        [DataMember]
        public bool ComputerBelongsToRestrictedEnvironement { get; set; }

        [DataMember]
        public bool AllPortfoliosHaveEnvironmentRestrictions { get; set; }

        [DataMember]
        public bool BrowseAllComputers { get; set; }

        [DataMember]
        public bool ServiceIsAlreadyShoppedOrInstalled { get; set; }

        [DataMember]
        public string InitialWhereClause { get; set; }

        [DataMember]
        public string ShowAllWhereClause { get; set; }
    }
}
