using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valnonex.Common.Configuration;
using Valnonex.Workflows.Contracts.Instance;
using Valnonex.Workflows.Contracts.Models;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    /// <summary>
    /// The persistence of the instance store of the host server.
    /// </summary>
    public interface IWorkflowInstanceStorePersistence : IProviderInitializer
    {
        /// <summary>
        /// Each UnsuspendInfo pairs an instance id with its binaries hash, monitoring level and
        /// culture.
        /// </summary>
        List<UnsuspendInfo> GetTasksForUnsuspend();

        /// <summary>
        /// Load the workflow instance with the specified id.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="ownerId">The owner id.</param>
        /// <param name="lockToken">The lock token.</param>
        /// <returns>Returns a tuple of {instanceIsLocked, instanceData, instanceDataMeta}</returns>
        Task<Tuple<bool, byte[], byte[]>> LoadInstanceAsync(Guid instanceId, Guid ownerId, Guid lockToken);

        /// <summary>
        /// Looks up the instance Guid for an association key that SaveInstanceAssociationAsync
        /// stored.
        /// </summary>
        Guid GetInstanceAssociation(Guid associationKey);

        /// <summary>
        /// Registers a promotion name along with the property names to store as variant and as
        /// binary.
        /// </summary>
        void AddPromotion(string promotionName, IEnumerable<string> promoteAsVariant,
            IEnumerable<string> promoteAsBinary);

        /// <summary>
        /// Values are name-object tuples for a promotion registered by AddPromotion.
        /// </summary>
        Task AddPromotionValuesAsync(Guid instanceId, string promotionName,
            IEnumerable<Tuple<string, object>> values);

        /// <summary>
        /// Returns a list of lists of name-value tuples; the children flag is passed through to the
        /// store.
        /// </summary>
        Task<List<List<Tuple<string, object>>>> GetPromotionValuesAsync(string promotionName,
            Guid instanceId, bool children);

        /// <summary>
        /// Delete an instance from persistence.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        Task DeleteInstanceAsync(Guid instanceId);

        /// <summary>
        /// Delete all associations on an instance from persistence.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        Task DeleteInstanceAssociationAsync(Guid instanceId);

        /// <summary>
        /// Save all instance's data.
        /// </summary>
        /// <param name="instanceId">The ID of the instance.</param>
        /// <param name="instanceXml">The workflow instance's xml.</param>
        /// <param name="isReadyToRun">Flag that the workflow instance is ready to run.</param>
        /// <param name="unlockInstance">Whether to unlock the instance.</param>
        /// <param name="pendingTimerExpiration">(Nullable) The timer expiration.</param>
        /// <param name="blockingBookmarks">All blocking bookmarks.</param>
        /// <param name="executionStatus">The workflow status.</param>
        /// <param name="ownerId">Owner Id</param>
        /// <param name="lockToken">Lock token</param>
        Task<bool> SaveAllInstanceDataAsync(Guid instanceId, byte[] instanceXml,
            bool isReadyToRun,
            bool unlockInstance,
            long? pendingTimerExpiration,
            string blockingBookmarks,
            string executionStatus,
            Guid ownerId,
            Guid lockToken);

        /// <summary>
        /// Saves the instance data meta (serializer version).
        /// </summary>
        /// <param name="instanceId">The ID of the instance.</param>
        /// <param name="instanceMetaXml">The ITrackingObjectSerializer's xml.</param>
        Task SaveAllInstanceMetaDataAsync(Guid instanceId, byte[] instanceMetaXml);

        /// <summary>
        /// Stores key as an association of the instance; GetInstanceAssociation reads it back by
        /// key.
        /// </summary>
        Task SaveInstanceAssociationAsync(Guid instanceId, Guid key, bool v);

        /// <summary>
        /// Owner calls take the owner id together with its lock token; the bool reports the store's
        /// result.
        /// </summary>
        Task<bool> DeleteInstanceOwnerAsync(Guid ownerId, Guid lockToken);

        Task<bool> CreateInstanceOwnerAsync(Guid ownerId, Guid lockToken);

        /// <summary>
        /// Same owner id and lock token pair as CreateInstanceOwnerAsync.
        /// </summary>
        Task<bool> ExtendInstanceOwnerLockAsync(Guid ownerId, Guid lockToken, int extendLockPeriod);

        /// <summary>
        /// reason is an out value, set together with the returned state.
        /// </summary>
        WorkflowInstanceState GetCommand(Guid instanceId, out string reason);

        /// <summary>
        /// Counterpart of GetCommand; stores a state with its reason for the instance.
        /// </summary>
        void SetCommand(Guid instanceId, WorkflowInstanceState state, string reason);

        /// <summary>
        /// state and reason are the values used to initialise the info; a WorkflowInstanceState is
        /// returned.
        /// </summary>
        WorkflowInstanceState GetOrInitInstanceInfo(Guid instanceId, WorkflowInstanceState state, string reason);

        /// <summary>
        /// Batch removal: one call covers a whole collection of instance ids.
        /// </summary>
        void RemoveInstances(ICollection<Guid> instanceIds);

        void RemovePromotions(ICollection<Guid> instanceIds);

        /// <summary>
        /// Bookmarks are kept per instance; GetBookmark looks one up by name.
        /// </summary>
        void AddBookmark(Guid instanceId, BookmarkInfo bookmark);

        BookmarkInfo[] GetBookmarks(Guid instanceId);

        BookmarkInfo GetBookmark(Guid instanceId, string bookmarkName);

        /// <summary>
        /// Batch read of instance state for many ids in one call.
        /// </summary>
        WorkflowInstanceStateInfo[] GetInstanceStateInfos(Guid[] instanceIds);
    }
}
