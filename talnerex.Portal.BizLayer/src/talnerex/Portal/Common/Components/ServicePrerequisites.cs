using System;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// A service's prerequisites are an ASQL condition on the recipient (the user the service is
    /// ordered for); a service without one may be ordered by anybody.
    /// </summary>
    public static class ServicePrerequisites
    {
        public static bool RecipientMeetPrerequisites(this ServiceData service, Guid recipientId)
        {
            return service == null || RecipientMeetPrerequisites(service.PrerequisitesAsql, recipientId);
        }

        public static bool RecipientMeetPrerequisites(Guid serviceId, Guid recipientId)
        {
            string prerequisites = ClassReader.GetValue(PortalConsts.ServiceClassName, serviceId, "PrerequisitesAsql") as string;
            return RecipientMeetPrerequisites(prerequisites, recipientId);
        }

        private static bool RecipientMeetPrerequisites(string prerequisitesAsql, Guid recipientId)
        {
            if (string.IsNullOrWhiteSpace(prerequisitesAsql))
            {
                return true;
            }
            return recipientId != Guid.Empty && ClassReader.EvaluateCondition(PortalConsts.UserClassBase, recipientId, prerequisitesAsql);
        }
    }
}
