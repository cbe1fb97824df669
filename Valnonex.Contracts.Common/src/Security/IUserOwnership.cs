using System;

namespace Valnonex.Contracts.Common.Security
{
    /// <summary>
    /// Identity details checked against an audience.
    /// </summary>
    public interface IUserOwnership
    {
        /// <summary>
        /// Gets the roles.
        /// </summary>
        /// <value>
        /// The roles.
        /// </value>
        string[] Roles { get; }

        /// <summary>
        /// Gets the org unit.
        /// </summary>
        /// <value>
        /// The org unit.
        /// </value>
        Guid OrgUnit { get; }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        /// <value>
        /// The user id.
        /// </value>
        Guid UserId { get; }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        Guid Location { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is admin.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is admin; otherwise, <c>false</c>.
        /// </value>
        bool IsAdmin { get; }
    }
}
