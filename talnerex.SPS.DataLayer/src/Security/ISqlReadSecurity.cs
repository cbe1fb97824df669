using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector;

namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// Unchanged is 0, so a default value of this type reads as no change.
    /// </summary>
    internal enum ChangeType
    {
        Unchanged,
        Write,
        Insert,
        Delete
    }

    /// <summary>
    /// The members run from most restrictive (Deny) to least (Unrestricted); their values 0 to 3
    /// follow this order.
    /// </summary>
    public enum SqlSecurityType
    {
        /// <summary>
        /// Deny to create view.
        /// </summary>
        Deny,
        /// <summary>
        /// Create a view to restrict the results.
        /// </summary>
        ViewBased,
        /// <summary>
        /// Create a view without any filtering on the typeId s to avoid checking for every read.
        /// </summary>
        TypeRestricted,
        /// <summary>
        /// Create a view without any filtering to avoid checking for every read.
        /// </summary>
        Unrestricted
    }

    /// <summary>
    /// AllowedTypes, DeniedTypes and UnrestrictedTypes are mutable lists, so a caller can change
    /// the content of the returned instance.
    /// </summary>
    public interface ISqlReadSecurity
    {
        /// <summary>
        /// Gets the type of the security.
        /// </summary>
        /// <value>The type of the security.</value>
        SqlSecurityType Type { get; }
        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        string ViewName { get; }
        /// <summary>
        /// Gets the allowed types.
        /// </summary>
        /// <value>The types.</value>
        List<Guid> AllowedTypes { get; }
        /// <summary>
        /// Gets the denied types.
        /// </summary>
        /// <value>The types.</value>
        List<Guid> DeniedTypes { get; }
        /// <summary>
        /// Gets the unrestricted types.
        /// </summary>
        /// <value>The types.</value>
        List<Guid> UnrestrictedTypes { get; }
    }
}
