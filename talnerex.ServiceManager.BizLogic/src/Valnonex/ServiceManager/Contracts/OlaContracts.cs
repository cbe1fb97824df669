using System;

namespace Valnonex.ServiceManager.Contracts.DataContracts
{
    /// <summary>
    /// Tickets whose SLA deadlines are compared with the ones an OLA would give.
    /// </summary>
    public class SlaOlaCompareInfo
    {
        public Guid[] ActivityIDs { get; set; }

        public Guid OlaID { get; set; }

        /// <summary>
        /// An SLA to compare with instead of the tickets' own.
        /// </summary>
        public Guid? SlaID { get; set; }

        /// <summary>
        /// The priority to compare with; without it, the one of impact and urgency when both are
        /// given, else the tickets' own.
        /// </summary>
        public int? Priority { get; set; }

        public int? Impact { get; set; }

        public int? Urgency { get; set; }

        /// <summary>
        /// The tickets are being forwarded: the OLA would start now rather than at its start date.
        /// </summary>
        public bool IsForward { get; set; }

        /// <summary>
        /// The ticket type to compare with instead of the tickets' own.
        /// </summary>
        public talnerex.SPS.Contracts.ServiceManager.DataContracts.TicketType? ActivityType { get; set; }
    }

    /// <summary>
    /// A service desk workspace.
    /// </summary>
    public class WorkspaceInfo
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }
}

namespace Valnonex.ServiceManager.Contracts.ServiceContracts
{
    using System;
    using Valnonex.ServiceManager.Contracts.DataContracts;

    /// <summary>
    /// The workspace the current user works in (null when none is set).
    /// </summary>
    public interface IWorkspaceService
    {
        WorkspaceInfo GetUserCurrentWorkspace();
    }
}
