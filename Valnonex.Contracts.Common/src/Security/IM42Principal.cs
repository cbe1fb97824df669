using System;
using System.Security.Principal;

namespace Valnonex.Contracts.Common.Security
{
    /// <summary>
    /// Contract of the M42Principal - the user from the Identity provider.
    /// </summary>
    public interface IM42Principal : IPrincipal
    {
        /// <summary>
        /// Identity which is currently associated with IPrincipal.
        /// </summary>
        /// <value>
        /// For authenticated users, the identity is M42Identity class;
        /// for users which are not authenticated it is null.
        /// </value>
        IM42Identity M42Identity { get; }

        /// <summary>
        /// Gets interactive the principal if the current one is the service.
        /// </summary>
        /// <value>
        /// Interactive principal in embedded service principal, if exists.
        /// </value>
        IM42Principal InteractivePrincipal { get; }

        /// <summary>
        /// The roles that the currently logged in user has.
        /// </summary>
        /// <value>
        /// The GUID's of the current roles.
        /// </value>
        string[] Roles { get; }

        /// <summary>
        /// The OrgUnit that the currently logged in user has.
        /// </summary>
        /// <value>The GUID of the organization unit.</value>
        Guid OrgUnit { get; }

        /// <summary>
        /// The Location that the currently logged in user has.
        /// </summary>
        /// <value>The GUID of the location.</value>
        Guid Location { get; }
    }
}
