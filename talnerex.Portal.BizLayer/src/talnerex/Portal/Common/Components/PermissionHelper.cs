using System;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// What the current user may do with configuration items in the portal.
    /// </summary>
    public static class PermissionHelper
    {
        /// <summary>
        /// The user may create items of the type (for instance the service form of an order) in
        /// at least one set of dimensions.
        /// </summary>
        public static bool CurrentUserHasPermissionsForCI(Guid typeId)
        {
            return PermissionInfo.GetAllowedDimensions(typeId).AllowedDimensions.Count > 0;
        }
    }
}
