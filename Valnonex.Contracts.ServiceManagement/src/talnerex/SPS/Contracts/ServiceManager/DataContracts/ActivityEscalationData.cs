using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// The reaction and solution deadlines calculated for a ticket (UTC). A zero-value flag says
    /// the SLA gives zero time, so the point is "now"; a null point means no deadline.
    /// </summary>
    [DataContract]
    public struct ActivityEscalationData
    {
        public ActivityEscalationData(DateTime? reactionPoint, DateTime? solutionPoint)
            : this()
        {
            ReactionPoint = reactionPoint;
            SolutionPoint = solutionPoint;
        }

        [DataMember]
        public DateTime? ReactionPoint { get; set; }

        [DataMember]
        public DateTime? SolutionPoint { get; set; }

        [DataMember]
        public bool ReactionPointZeroValue { get; set; }

        [DataMember]
        public bool SolutionPointZeroValue { get; set; }

        public void Deconstruct(out DateTime? reactionPoint, out DateTime? solutionPoint, out bool reactionPointZeroValue, out bool solutionPointZeroValue)
        {
            reactionPoint = ReactionPoint;
            solutionPoint = SolutionPoint;
            reactionPointZeroValue = ReactionPointZeroValue;
            solutionPointZeroValue = SolutionPointZeroValue;
        }
    }
}
