using System;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// The service desk types the portal works with (tickets, tasks, changes, approvals), as the
    /// portal code names them; the same ids as the service desk's own SVMConst
    /// (talnerex.ServiceManager.Common.DataContracts), which the portal does not reference.
    /// </summary>
    public static class SVMConst
    {
        public static readonly Guid IncidentTypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
        public static readonly Guid TaskTypeId = new Guid("2bd82345-74d9-4fa5-9159-9fd506343cc7");
        public static readonly Guid ServiceRequestTypeId = new Guid("173ADD94-1FF9-E611-E182-60E327035D31");
        public static readonly Guid ChangeRequestTypeId = new Guid("036888D0-7E44-4E0B-8572-F53E76D10826");
        public static readonly Guid KBArticleTypeId = new Guid("0a6a2d09-ed94-4738-8773-54a96981f8c2");

        public static Guid ApprovalTaskTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCApprovalTaskType");

        public const string MetaNameForSPSActivityClassBase = "SPSActivityClassBase";
    }
}
