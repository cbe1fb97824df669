using System;

namespace Valnonex.Contracts.Common.Security
{
    /// <summary>
    /// Request to set one audience on a set of objects.
    /// </summary>
    public class UpdateAudienceInfo
    {
        /// <summary>
        /// Gets or sets the object ids.
        /// </summary>
        /// <value>
        /// The object ids.
        /// </value>
        /// <remarks>
        /// Collection of object ids, which audience is to be updated.
        /// For SetAttribute mode must contain one element.
        /// </remarks>
        public Guid[] ObjectIds { get; set; }

        /// <summary>
        /// Gets or sets the audience.
        /// </summary>
        /// <value>
        /// The audience.
        /// </value>
        public AudienceInfo Audience { get; set; }
    }
}
