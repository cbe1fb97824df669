using System;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.BizLayer.Client.Security
{
    /// <summary>What the current user may do, as the web UI asks it.</summary>
    public class SecurityManager
    {
        private static readonly SecurityManager _instance = new SecurityManager();

        public static SecurityManager Instance
        {
            get { return _instance; }
        }

        /// <summary>The user may create objects of the type in at least one set of dimensions.</summary>
        public bool CanCreate(Guid typeId)
        {
            PermissionInfo permissions = PermissionInfo.GetAllowedDimensions(typeId);
            return permissions.AllowedDimensions.Count > 0;
        }
    }
}
