/*
 * Default IAdHelper: each method gets the directory core for the given domain object from
 * ADHelper.GetCore and forwards the group and member GUIDs, returning that core's success flag and
 * the uSNChanged it reports.
 */
using System;
using talnerex.SPS.Connectors.ActiveDirectory;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.BizLayer.Components
{
    internal class AdHelper : IAdHelper
    {
        public bool AddMemberToGroup(SPSObject domainObject, Guid groupAdoId, Guid memberAdoId, out long usnChanged)
        {
            return ADHelper.GetCore(domainObject).AddMemberToGroup(groupAdoId, memberAdoId, out usnChanged);
        }

        public bool RemoveMemberFromGroup(SPSObject domainObject, Guid groupAdoId, Guid memberAdoId, out long usnChanged)
        {
            return ADHelper.GetCore(domainObject).RemoveMemberFromGroup(groupAdoId, memberAdoId, out usnChanged);
        }
    }
}
