/*
 * Initial data for closing a task: the shared close-ticket fields plus arrays naming incident,
 * problem and change ids as auto-closed.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CloseTaskInitInfo : CloseTicketInitInfo
    {
        public Guid[] AutoClosedIncidentObjIDs { set; get; }
        public Guid[] AutoClosedProblemObjIDs { set; get; }
        public Guid[] AutoClosedChangeObjIDs { set; get; }
    }
}
