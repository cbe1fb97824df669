using System;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// The class ChangeApprovalTaskRecord
    /// </summary>
    class ChangeApprovalTaskRecord
    {
        /// <summary>
        /// The Change
        /// </summary>
        public Guid Change;
        /// <summary>
        /// The Change Cost Center
        /// </summary>
        public Guid ChangeCostCenter;
        /// <summary>
        /// The Change OU
        /// </summary>
        public Guid ChangeOU;
        /// <summary>
        /// The Change Location
        /// </summary>
        public Guid ChangeLocation;
        /// <summary>
        /// The Recipient
        /// </summary>
        public Guid Recipient;
        /// <summary>
        /// The RecipientRole
        /// </summary>
        public Guid RecipientRole;
        /// <summary>
        /// Whether all other linked approval or cis need to be responded.
        /// </summary>
        public bool AllRelatedMustBeDecided;
    }
}
