using System;
using System.Security.Principal;

namespace Valnonex.Contracts.Common.Security
{
    /// <summary>
    /// Contract of the M42Identity.
    /// </summary>
    public interface IM42Identity : IIdentity
    {
        /// <summary>
        /// Returns agent's GUID used by systems outside Valnonex Pandora (e.g. ITSM).
        /// </summary>
        /// <value>Agent's GUID</value>
        Guid UserFragmentID { get; }

        /// <summary>
        /// Returns RENVILIO Pandora user's GUID.
        /// </summary>
        /// <value>RENVILIO Pandora user's GUID</value>
        Guid UserObjectID { get; }

        /// <summary>
        /// Returns if current user is Valnonex internal user or external user.
        /// Since this information does not make much sense if the user is
        /// unauthenticated, only authenticated users can be Valnonex internal users.
        /// </summary>
        /// <value>
        /// true if current user is Valnonex internal user which is authenticated;
        /// false if current user is external user or unauthenticated internal user.
        /// </value>
        bool IsM42User { get; }
    }
}
