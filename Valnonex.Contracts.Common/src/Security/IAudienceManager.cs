using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Contracts.Common.Security
{
    /// <summary>
    /// Contract of AudienceManager.
    /// </summary>
    public interface IAudienceManager
    {

        /// <summary>
        /// Aggregates audience for the specified objects.
        /// </summary>
        /// <param name="objectIds">The object ids.</param>
        /// <returns>Aggregated audience.</returns>
        AudienceInfo GetAggregatedAudience(Guid[] objectIds, bool noCache = false);

        /// <summary>
        /// Gets audiences for the specified objects.
        /// </summary>
        /// <param name="objectIds">The object ids.</param>
        /// <returns>Audiences for the specified objects.</returns>
        IDictionary<Guid, AudienceInfo> GetAudience(Guid[] objectIds);

        /// <summary>
        /// Updates the audience.
        /// </summary>
        /// <param name="updateAudienceInfo">The audience information.</param>
        void UpdateAudience(UpdateAudienceInfo updateAudienceInfo);

        /// <summary>
        /// Checks the audience if user has rights to see certain object.
        /// </summary>
        /// <param name="userOwnership">The user ownership information to be checked.</param>
        /// <param name="audience">The audience information.</param>
        /// <returns>True if user has permissions.</returns>
        bool CheckAudience(IUserOwnership userOwnership, AudienceInfo audience, bool strictAdminCheck = false);

        /// <summary>
        /// Checks the audience.
        /// </summary>
        /// <param name="objectId">Id of the object the user is trying to access.</param>
        bool CheckAudience(Guid objectId);

        /// <summary>
        /// Gets the full info.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <returns>Full information about the particular object audience.</returns>
        AudienceInfoResult GetFullInfo(Guid objectId);

        /// <summary>
        /// Removes the objects from cache.
        /// </summary>
        /// <param name="objectIds">Ids of the objects.</param>
        void RemoveObjectsFromCache(Guid[] objectIds);

        /// <summary>
        /// Ensures that object has audience.
        /// </summary>
        /// <param name="objectId">The object ID.</param>
        void EnsureHasAudience(Guid objectId);
    }
}
