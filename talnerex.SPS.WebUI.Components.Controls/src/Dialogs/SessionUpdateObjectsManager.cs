/*
 * Tracks, across requests, which dialog sessions belong to each global session, and carries their
 * pending object changes through custom-data hooks, validation and a data-layer write. Sessions
 * are registered as transactional or single. An object is either written or cancelled at once by
 * the ObjectUpdateInfo overloads of Save and Cancel, or marked and later handled together with the
 * rest of its batch by the overloads that take a global session id. All bookkeeping lives in one
 * static CollectionCompose, which most public methods guard with a single lock, and the singleton
 * itself is kept in the ASP.NET cache. ObjectWriter's store event serializes the whole state into
 * the database and clears it, RestoreFromDB reads it back, and ObjectWriter's delete event purges
 * a session from every map.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;

using talnerex.SPS.BizLayer.Database;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility.SessionManager;
using talnerex.SPS.WebUI.Components.Utility.Validation;
using talnerex.SPS.WebUI.Resources;

using Valnonex.PerformanceMonitoring.Contracts;
using Valnonex.PerformanceMonitoring.Server;
#endregion Using

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class SessionUpdateObjectsManager : IDisposable
    {
        #region Public Properties
        /// <summary>
        /// Lazily creates the singleton with double-checked locking and parks it in
        /// HttpRuntime.Cache with no expiration and NotRemovable priority, so the cache keeps
        /// holding the instance and its event subscriptions.
        /// </summary>
        public static SessionUpdateObjectsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (typeof(SessionUpdateObjectsManager))
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from each building an instance and subscribing twice to
                        // ObjectWriter's events.
                        if (_instance == null)
                        {
                            // Is Session Update Object Manager in Cashs
                            if (HttpRuntime.Cache["SessionUpdateObjectsManager"] != null)
                            {
                                // An existing cache item under this key is reused; the as cast
                                // yields null if that item is of another type.
                                _instance = HttpRuntime.Cache["SessionUpdateObjectsManager"] as SessionUpdateObjectsManager;
                            }
                            else
                            {
                                // No, Create a SessionUpdateObjectsManager Instance
                                HttpRuntime.Cache.Insert("SessionUpdateObjectsManager", _instance = new SessionUpdateObjectsManager(), null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                            }
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion Public Properties

        #region Private Fields
        /// <summary>
        /// Volatile so that a thread reading outside the lock sees a fully published reference in
        /// the double-checked pattern.
        /// </summary>
        private static volatile SessionUpdateObjectsManager _instance;
        /// <summary>
        /// Instance-level lock taken by most public methods; the state it guards is the static
        /// _collectionCompose, so it serializes callers that go through the single Instance.
        /// </summary>
        private readonly object _padlock = new object();
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(SessionUpdateObjectsManager));
        /// <summary>
        /// All session bookkeeping; shared by every method and replaced wholesale by RestoreFromDB.
        /// </summary>
        private static CollectionCompose _collectionCompose = new CollectionCompose();
        #endregion

        #region Cache Classes
        /// <summary>
        /// Two-level map from a parent key to an inner dictionary, with both levels keyed by the
        /// same type K; it is marked serializable so that the whole state can be written to the
        /// database as one blob.
        /// </summary>
        [Serializable()]
        public class CacheMultiObjects<K, V> : Dictionary<K, Dictionary<K, V>>
        {
            /// <summary>
            /// Returns default(V) when either the parent key or the inner key is missing, or when
            /// the inner dictionary is null, instead of throwing.
            /// </summary>
            public V GetValue(K parentKey, K key)
            {
                if (!ContainsKey(parentKey)) return default(V);
                Dictionary<K, V> dictionary = this[parentKey];
                if (dictionary == null || !dictionary.ContainsKey(key)) return default(V);
                return dictionary[key];
            }

            /// <summary>
            /// Creates the inner dictionary on demand, including when a null one is stored under
            /// the parent key, and returns the value it was passed.
            /// </summary>
            public V SetValue(K parentKey, K key, V value)
            {
                lock (_padlock)
                {
                    Dictionary<K, V> val;
                    if (!ContainsKey(parentKey))
                        val = this[parentKey] = new Dictionary<K, V>();
                    else
                        val = this[parentKey];
                    if (val == null)
                        this[parentKey] = val = new Dictionary<K, V>();
                    // Assignment is skipped only when the key exists and either both stored and
                    // new values are null or the stored value Equals the new one; storing the same
                    // ObjectUpdateInfo twice leaves the entry untouched, while a different one
                    // replaces it.
                    if (!(val.ContainsKey(key) && val[key] == null && value == null
                        || val.ContainsKey(key) && val[key] != null && val[key].Equals(value)))
                        val[key] = value;
                }

                return value;
            }

            public bool Delete(K parentKey, K key)
            {
                // The indexer runs before the lock and throws KeyNotFoundException when parentKey
                // is absent, so callers must know the parent exists.
                Dictionary<K, V> val = this[parentKey];

                lock (_padlock)
                    if (val != null && val.ContainsKey(key))
                        return val.Remove(key);

                return false;
            }

            /// <summary>
            /// Drops the parent key with its whole inner dictionary, without taking this class's
            /// lock.
            /// </summary>
            public bool Delete(K parentKey)
            {
                return base.Remove(parentKey);
            }
            /// <summary>
            /// Per-map lock used by SetValue and the two-key Delete; GetValue and Delete(parentKey)
            /// do not take it.
            /// </summary>
            private readonly object _padlock = new object();

            public CacheMultiObjects()
                : base()
            {

            }

            /// <summary>
            /// Deserialization constructor required because Dictionary implements ISerializable;
            /// BinaryFormatter calls it during RestoreFromDB.
            /// </summary>
            protected CacheMultiObjects(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
                : base(si, context)
            {

            }

            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(si, context);
            }
        }
        #endregion

        #region Comparer Classes
        /// <summary>
        /// Sorts in descending UpdateOrder: a smaller x returns 1, so x moves after y. Orders 1, 3,
        /// 2 are therefore processed as 3, 2, 1.
        /// </summary>
        private class ObjectPositionComparer : IComparer<ObjectUpdateInfo>
        {
            public int Compare(ObjectUpdateInfo x, ObjectUpdateInfo y)
            {
                if (x.UpdateOrder < y.UpdateOrder)
                {
                    return (1);
                }
                else if (x.UpdateOrder == y.UpdateOrder)
                {
                    return (0);
                }
                return (-1);
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Hooks ObjectWriter's singleton events, so session deletions and store requests reach
        /// this manager for as long as ObjectWriter holds the handlers.
        /// </summary>
        internal SessionUpdateObjectsManager()
        {
            ObjectWriter.Instance.OnDeleted += new SessionObjectDeletedEventHandler(DataObjectDlg_SessionObjectDeleted);
            ObjectWriter.Instance.OnStoreToDB += new StoreToDBEventHandler(ObjectWriter_OnStoreToDB);
        }
        #endregion Constructor

        #region Private Properties

        /// <summary>
        /// Fixed id under which ObjectWriterHelper keeps the persisted state, so StoreToDB and
        /// RestoreFromDB address the same record.
        /// </summary>
        private static Guid SessionStateID
        {
            get
            {
                return new Guid("{2431c91f-5d88-4dbb-bc90-f4887d169a21}");
            }
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Adds sessionId to the list for globalSessionId in the transactional or the single
        /// counter; registering the same pair again changes nothing. These lists drive GetSessions,
        /// UpdateResultInfo, keep-alive and close handling.
        /// </summary>
        public void Register(Guid globalSessionId, Guid sessionId, bool isUsedInTransaction)
        {
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: Register Start");
            lock (_padlock)
            {
                if (isUsedInTransaction)
                {
                    RegisterSession(globalSessionId, sessionId, _collectionCompose.CachedSessionTranCounter);
                }
                else
                {
                    RegisterSession(globalSessionId, sessionId, _collectionCompose.CachedSessionSingleCounter);
                }
            }
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: Register Complete");
        }

        /// <summary>
        /// Writes one object in its own transaction, runs its commit hooks on success and sets
        /// Result.IsMainObject.
        /// </summary>
        public void Save(ObjectUpdateInfo objectInfo)
        {
            lock (_padlock)
            {
                // Temporary entry so that UpdateResultInfo counts this session against the
                // registered single sessions.
                _collectionCompose.CachedSingleSessions.SetValue(objectInfo.GlobalSessionId, objectInfo.SessionId, objectInfo.SessionId);
                UpdateSPSObject(objectInfo);
                UpdateResultInfo(objectInfo);

                // The entry is removed again, but an empty parent is kept, unlike in Cancel. If
                // UpdateSPSObject throws, the exception leaves the lock before this point and the
                // entry stays.
                if (_collectionCompose.CachedSingleSessions.ContainsKey(objectInfo.GlobalSessionId) && _collectionCompose.CachedSingleSessions[objectInfo.GlobalSessionId].ContainsKey(objectInfo.SessionId))
                {
                    _collectionCompose.CachedSingleSessions[objectInfo.GlobalSessionId].Remove(objectInfo.SessionId);
                }
            }
        }

        /// <summary>
        /// Writes every object queued for globalSessionId by MarkAsSaved or MarkAsCanceled in one
        /// shared transaction; with closeSession it also runs commit hooks and closes each session.
        /// </summary>
        public void Save(Guid globalSessionId, bool closeSession)
        {
            lock (_padlock)
            {
                UpdateSPSObjects(globalSessionId, closeSession);
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the shared list; only transactional
        /// registrations are listed, and an unknown id gives an empty list.
        /// </summary>
        public List<Guid> GetSessions(Guid globalSessionId)
        {
            lock (_padlock)
            {
                if (_collectionCompose.CachedSessionTranCounter.ContainsKey(globalSessionId))
                    return new List<Guid>(_collectionCompose.CachedSessionTranCounter[globalSessionId]);
            }
            return new List<Guid>();
        }
        /// <summary>
        /// Queues the object under its global and session ids for a later batch call. Whether it is
        /// written or cancelled depends on whether Save(Guid, bool) or Cancel(Guid...) runs, not on
        /// which Mark method queued it.
        /// </summary>
        public void MarkAsSaved(ObjectUpdateInfo objectInfo)
        {
            lock (_padlock)
            {
                _collectionCompose.CachedTranSessions.SetValue(objectInfo.GlobalSessionId, objectInfo.SessionId, objectInfo);
            }
        }

        /// <summary>
        /// Runs the object's custom-data pre and post hooks with no transaction and no data-layer
        /// write; failures end up in Result instead of being thrown.
        /// </summary>
        public void Cancel(ObjectUpdateInfo objectInfo)
        {
            lock (_padlock)
            {
                _collectionCompose.CachedSingleSessions.SetValue(objectInfo.GlobalSessionId, objectInfo.SessionId, objectInfo.SessionId);
                CancelSingleObject(objectInfo);
                UpdateResultInfo(objectInfo);

                if (_collectionCompose.CachedSingleSessions.ContainsKey(objectInfo.GlobalSessionId) && _collectionCompose.CachedSingleSessions[objectInfo.GlobalSessionId].ContainsKey(objectInfo.SessionId))
                {
                    _collectionCompose.CachedSingleSessions[objectInfo.GlobalSessionId].Remove(objectInfo.SessionId);

                    // Removes the global key once its last single session is gone, so later
                    // lookups see no entry.
                    if (_collectionCompose.CachedSingleSessions[objectInfo.GlobalSessionId].Count == 0)
                    {
                        _collectionCompose.CachedSingleSessions.Remove(objectInfo.GlobalSessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Same as Cancel(globalSessionId, true).
        /// </summary>
        public void Cancel(Guid globalSessionId)
        {
            lock (_padlock)
            {
                CancelSPSObjectChanges(globalSessionId, true);
            }
        }

        /// <summary>
        /// Keeps the ObjectWriter sessions of this global session alive without changing any
        /// bookkeeping.
        /// </summary>
        public void StayAliveSession(Guid globalSessionId)
        {
            lock (_padlock)
            {
                StayAliveSPSObjectChanges(globalSessionId);
            }
        }

        public void Cancel(Guid globalSessionId, bool closeSession)
        {
            lock (_padlock)
            {
                CancelSPSObjectChanges(globalSessionId, closeSession);
            }
        }
        /// <summary>
        /// Stores the object exactly as MarkAsSaved does.
        /// </summary>
        public void MarkAsCanceled(ObjectUpdateInfo objectInfo)
        {
            lock (_padlock)
            {
                _collectionCompose.CachedTranSessions.SetValue(objectInfo.GlobalSessionId, objectInfo.SessionId, objectInfo);
            }
        }
        #endregion

        #region Private Methods
        #region Update
        private void UpdateSPSObjects(Guid globalSessionId, bool closeSession)
        {
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: UpdateSPSObjects Start");
            // The indexer throws KeyNotFoundException when nothing was marked for this global
            // session.
            List<ObjectUpdateInfo> lstOUI = new List<ObjectUpdateInfo>(_collectionCompose.CachedTranSessions[globalSessionId].Values);
            // Higher UpdateOrder is written first, as the comparer sorts in descending order.
            lstOUI.Sort(new ObjectPositionComparer());
            using (SPSTransaction spsTransaction = new SPSTransaction())
            {
                foreach (ObjectUpdateInfo objectInfo in lstOUI)
                {
                    // Casting to object bypasses any overloaded == on the object type, so this is
                    // a plain reference null check.
                    if ((object)objectInfo.PendingControlEvent.SpsObject == null)
                    {
                        // Loads the session's current object from ObjectWriter when the pending
                        // event carries none.
                        objectInfo.PendingControlEvent.SpsObject = ObjectWriter.Instance.GetSessionObject(objectInfo.SessionId, 10000);
                    }

                    UpdateObject(objectInfo, spsTransaction);
                    UpdateResultInfo(objectInfo);
                    // UpdateObject already rethrows its own failures; this check also stops the
                    // batch inside the transaction scope when the object's Result holds an error
                    // with an exception.
                    if (objectInfo.Result != null && objectInfo.Result.IsError && objectInfo.Result.Exception != null)
                    {
                        throw objectInfo.Result.Exception;
                    }
                }
            }
            // Runs only after the transaction scope has ended without an exception. Objects are
            // fetched again so that commit hooks see each session's current object before it is
            // released and closed.
            if (closeSession)
            {
                foreach (ObjectUpdateInfo objectInfo in lstOUI)
                {
                    objectInfo.PendingControlEvent.SpsObject = ObjectWriter.Instance.GetSessionObject(objectInfo.SessionId, 10000);

                    CustomDataOnCommit(objectInfo);
                    ObjectWriter.Instance.ReleaseSession(objectInfo.SessionId);
                    ObjectWriter.Instance.CloseSession(objectInfo.SessionId);
                }
            }
            // Reached only when every object succeeded; after a throw, the queued entries stay in
            // CachedTranSessions.
            _collectionCompose.CachedTranSessions.Remove(globalSessionId);
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: UpdateSPSObjects Complete");
        }
        private void UpdateSPSObject(ObjectUpdateInfo objectInfo)
        {
            using (SPSTransaction spsTransaction = new SPSTransaction())
            {
                UpdateObject(objectInfo, spsTransaction);
            }
            // Only reached when UpdateObject did not throw. Result is not assigned on the success
            // path, so it must already be non-null here.
            if (!objectInfo.Result.IsError)
            {
                CustomDataOnCommit(objectInfo);
            }
        }

        /// <summary>
        /// Order: pre-action hooks, validation and OnUpdate event, data-layer write, post-action
        /// hooks, then marking the transaction consistent.
        /// </summary>
        private void UpdateObject(ObjectUpdateInfo objectInfo, SPSTransaction spsTransaction)
        {
            try
            {
                CustomDataPreActions(objectInfo, spsTransaction);
                CheckDataObjectError(objectInfo);
                PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: write object to data layer Start", new TestRunProperty("ObjectTypeID", ((SPSDataRelationBase)objectInfo.PendingControlEvent.SpsObject).TypeID.ToString()), new TestRunProperty("ObjectID", ((SPSDataRelationBase)objectInfo.PendingControlEvent.SpsObject).ObjectID.ToString()));
                ((SPSDataRelationBase)objectInfo.PendingControlEvent.SpsObject).Update(spsTransaction);
                PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: write object to data layer Complete");
                CustomDataPostActions(objectInfo, spsTransaction);
                // Set last, so an exception at any earlier step leaves Consistent false.
                spsTransaction.Consistent = true;
            }
            catch (Exception ex)
            {
                // On failure the transaction is marked inconsistent, rollback hooks run, and
                // Result is rebuilt from the exception before the rethrow aborts the caller's
                // batch.
                spsTransaction.Consistent = false;
                CustomDataOnRollback(objectInfo);
                DoResultPreparation(objectInfo, ex);
                throw;
            }
        }
        #endregion Update

        #region Cancel
        /// <summary>
        /// Objects queued for the batch take precedence. Otherwise only sessions in the single
        /// counter are kept alive; transactional registrations that were never marked are not
        /// touched.
        /// </summary>
        private void StayAliveSPSObjectChanges(Guid globalSessionId)
        {
            if (_collectionCompose.CachedTranSessions.ContainsKey(globalSessionId) && _collectionCompose.CachedTranSessions[globalSessionId].Count > 0 && _collectionCompose.CachedTranSessions.ContainsKey(globalSessionId))
            {
                List<ObjectUpdateInfo> lstOUI = new List<ObjectUpdateInfo>(_collectionCompose.CachedTranSessions[globalSessionId].Values);
                lstOUI.Sort(new ObjectPositionComparer());
                foreach (ObjectUpdateInfo objectInfo in lstOUI)
                {
                    ObjectWriter.Instance.StayAliveSession(objectInfo.SessionId);
                }
            }
            else
            {
                StayAliveSession(_collectionCompose.CachedSessionSingleCounter, globalSessionId);
            }
        }

        /// <summary>
        /// Iterates over a copy of the session list.
        /// </summary>
        private void StayAliveSession(IDictionary<Guid, List<Guid>> cache, Guid globalSessionId)
        {
            if (cache.ContainsKey(globalSessionId) && cache[globalSessionId].Count > 0 && cache.ContainsKey(globalSessionId))
            {
                List<Guid> lstSessionCounter = new List<Guid>(cache[globalSessionId]);
                foreach (Guid sessionId in lstSessionCounter)
                {
                    ObjectWriter.Instance.StayAliveSession(sessionId);
                }
            }
        }

        /// <summary>
        /// Queued objects are cancelled one by one; without a queue, the global session's
        /// registrations are removed from both counters.
        /// </summary>
        private void CancelSPSObjectChanges(Guid globalSessionId, bool closeSession)
        {
            if (_collectionCompose.CachedTranSessions.ContainsKey(globalSessionId) && _collectionCompose.CachedTranSessions[globalSessionId].Count > 0 && _collectionCompose.CachedTranSessions.ContainsKey(globalSessionId))
            {
                List<ObjectUpdateInfo> lstOUI = new List<ObjectUpdateInfo>(_collectionCompose.CachedTranSessions[globalSessionId].Values);
                lstOUI.Sort(new ObjectPositionComparer());
                foreach (ObjectUpdateInfo objectInfo in lstOUI)
                {
                    CancelSingleObject(objectInfo);
                    // Result must be non-null here, because CancelSingleObject assigns it only on
                    // failure. Sessions whose cancel failed stay open, and the queued entries are
                    // not removed from CachedTranSessions.
                    if (!objectInfo.Result.IsError)
                    {
                        if (closeSession)
                        {
                            ObjectWriter.Instance.CloseSession(objectInfo.SessionId);
                        }
                    }
                }
            }
            else
            {
                // Clears the single registrations and then the transactional ones; an empty list
                // stays under the global key.
                CloseSession(_collectionCompose.CachedSessionSingleCounter, globalSessionId, closeSession);
                CloseSession(_collectionCompose.CachedSessionTranCounter, globalSessionId, closeSession);
            }
        }

        /// <summary>
        /// Unregisters every session of the global session from cache and closes each one in
        /// ObjectWriter when closeSession is set.
        /// </summary>
        private void CloseSession(IDictionary<Guid, List<Guid>> cache, Guid globalSessionId, bool closeSession)
        {
            if (cache.ContainsKey(globalSessionId) && cache[globalSessionId].Count > 0 && cache.ContainsKey(globalSessionId))
            {
                List<Guid> lstSessionCounter = new List<Guid>(cache[globalSessionId]);
                foreach (Guid sessionId in lstSessionCounter)
                {
                    // Removal happens even when closeSession is false, so registrations are
                    // cleared either way. Iterating over the copy made above lets the live list
                    // shrink, and UpdateResultInfo's Count > 0 test treats the empty list left
                    // behind as unregistered.
                    cache[globalSessionId].Remove(sessionId);
                    if (closeSession)
                    {
                        ObjectWriter.Instance.CloseSession(sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the session in ObjectWriter without taking the lock and without changing any
        /// cached entries.
        /// </summary>
        public void CloseSingleSession(Guid sessionId)
        {
            ObjectWriter.Instance.CloseSession(sessionId);
        }

        /// <summary>
        /// Uses the same pre and post hooks as an update, but with a null transaction and no write.
        /// Failures are captured in Result and not rethrown, so a batch cancel carries on past a
        /// failing object.
        /// </summary>
        private void CancelSingleObject(ObjectUpdateInfo objectInfo)
        {
            try
            {
                CustomDataPreActions(objectInfo, null);

                CustomDataPostActions(objectInfo, null);
            }
            catch (SPSSecurityException securityException)
            {
                CustomDataOnRollback(objectInfo);
                DoResultPreparation(objectInfo, securityException);
            }
            catch (Exception e)
            {
                CustomDataOnRollback(objectInfo);
                DoResultPreparation(objectInfo, e);
            }
        }
        #endregion cancel

        /// <summary>
        /// Throws DataValidationException before any event when validation fails. The OnUpdate
        /// event is sent only if a definition for it is registered, and it carries the object's id,
        /// type and the object itself.
        /// </summary>
        private void CheckDataObjectError(ObjectUpdateInfo objectInfo)
        {
            ValidateObject(objectInfo.PendingControlEvent.SpsObject);

            if (EventService.Instance.EventDefinitions.Contains(GenericObjectEvents.OnUpdate))
            {
                EventObject eventObject = (EventObject)EventService.Instance.EventDefinitions[GenericObjectEvents.OnUpdate].CreateInstance();

                eventObject.ObjectID = ((SPSDataRelationBase)objectInfo.PendingControlEvent.SpsObject).ObjectID;
                eventObject.ObjectTypeID = ((SPSDataRelationBase)objectInfo.PendingControlEvent.SpsObject).TypeID;
                eventObject.SpsObject = objectInfo.PendingControlEvent.SpsObject;

                EventService.Instance.SendEvent(eventObject);
            }
        }

        /// <summary>
        /// Wraps the validation errors of DataValidationManager into the thrown exception, so
        /// UpdateObject's catch turns them into Result.
        /// </summary>
        private static void ValidateObject(SPSObject obj)
        {
            DataValidationManager dvm = new DataValidationManager(obj);

            if (!dvm.ValidateObject())
                throw new DataValidationException(dvm.Errors);
        }

        /// <summary>
        /// Runs the pre-action hooks inside their own transaction scope, then validates. It takes
        /// no lock and performs no write; validation errors are thrown to the caller.
        /// </summary>
        public void Validate(ObjectUpdateInfo objectInfo)
        {
            using (SPSTransaction sPSTransaction = new SPSTransaction())
            {
                CustomDataPreActions(objectInfo, sPSTransaction);
            }
            ValidateObject(objectInfo.PendingControlEvent.SpsObject);
        }

        protected void CustomDataPreActions(ObjectUpdateInfo objectInfo, SPSTransaction transaction)
        {
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataPreActions Start");

            // CustomDataContainer's enumerator must be an IDictionaryEnumerator, or the cast
            // throws InvalidCastException; entries whose value is not ICustomData are skipped.
            System.Collections.IDictionaryEnumerator uniEnumerator = (System.Collections.IDictionaryEnumerator)objectInfo.CustomDataContainer.GetEnumerator();

            while (uniEnumerator.MoveNext())
            {
                ICustomData customData = uniEnumerator.Value as ICustomData;

                if (customData != null)
                    customData.PreActions(objectInfo.PendingControlEvent, transaction);
            }

            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataPreActions Complete");
        }

        /// <summary>
        /// Same enumeration as CustomDataPreActions; called after the data-layer write, or right
        /// after the pre-actions when cancelling.
        /// </summary>
        protected void CustomDataPostActions(ObjectUpdateInfo objectInfo, SPSTransaction transaction)
        {
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataPostActions Start");

            System.Collections.IDictionaryEnumerator uniEnumerator = (System.Collections.IDictionaryEnumerator)objectInfo.CustomDataContainer.GetEnumerator();

            while (uniEnumerator.MoveNext())
            {
                ICustomData customData = uniEnumerator.Value as ICustomData;

                if (customData != null)
                    customData.PostActions(objectInfo.PendingControlEvent, transaction);
            }

            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataPostActions Complete");
        }

        /// <summary>
        /// Called only after a successful write: from UpdateSPSObject when Result has no error, and
        /// from UpdateSPSObjects when sessions are closed.
        /// </summary>
        protected void CustomDataOnCommit(ObjectUpdateInfo objectInfo)
        {
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataOnCommit Start");

            System.Collections.IDictionaryEnumerator uniEnumerator = (System.Collections.IDictionaryEnumerator)objectInfo.CustomDataContainer.GetEnumerator();

            while (uniEnumerator.MoveNext())
            {
                ICustomData customData = uniEnumerator.Value as ICustomData;

                if (customData != null)
                    customData.OnCommit(objectInfo.PendingControlEvent);
            }

            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataOnCommit Complete");
        }

        /// <summary>
        /// Called from the catch blocks of UpdateObject and CancelSingleObject, before Result is
        /// replaced.
        /// </summary>
        protected void CustomDataOnRollback(ObjectUpdateInfo objectInfo)
        {
            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataOnRollback Start");

            System.Collections.IDictionaryEnumerator uniEnumerator = (System.Collections.IDictionaryEnumerator)objectInfo.CustomDataContainer.GetEnumerator();

            while (uniEnumerator.MoveNext())
            {
                ICustomData customData = uniEnumerator.Value as ICustomData;

                if (customData != null)
                    customData.OnRollback(objectInfo.PendingControlEvent);
            }

            PerformanceDataController.Instance.LogData("SessionUpdateObjectsManager", "Server: CustomDataOnRollback Complete");
        }

        /// <summary>
        /// Sets IsMainObject to false when the global session has transactional registrations.
        /// Otherwise it is true only if the temporary single entries match the registered single
        /// sessions in count. With A and B registered, saving A gives 1 against 2, so false; with
        /// only A registered, it gives 1 against 1, so true.
        /// </summary>
        private void UpdateResultInfo(ObjectUpdateInfo objectInfo)
        {
            if (_collectionCompose.CachedSessionTranCounter.ContainsKey(objectInfo.GlobalSessionId) && _collectionCompose.CachedSessionTranCounter[objectInfo.GlobalSessionId].Count > 0)
            {
                objectInfo.Result.IsMainObject = false;
            }
            else
            {
                if (_collectionCompose.CachedSingleSessions.ContainsKey(objectInfo.GlobalSessionId) && _collectionCompose.CachedSessionSingleCounter.ContainsKey(objectInfo.GlobalSessionId) && _collectionCompose.CachedSingleSessions[objectInfo.GlobalSessionId].Count == _collectionCompose.CachedSessionSingleCounter[objectInfo.GlobalSessionId].Count)
                {
                    objectInfo.Result.IsMainObject = true;
                }
                else
                {
                    objectInfo.Result.IsMainObject = false;
                }
            }
        }

        /// <summary>
        /// Replaces any previous Result with one built from the exception, which marks the object
        /// as failed for the callers that read Result.IsError.
        /// </summary>
        public void DoResultPreparation(ObjectUpdateInfo objectInfo, Exception ex)
        {
            objectInfo.Result = new ResInfo(ex);
        }

        /// <summary>
        /// Removes a session id from all four maps and drops parents left empty; keys are copied
        /// first so that parents can be removed while looping. PropertyCollections is not touched.
        /// </summary>
        private void ClearCacheSessionsCollection(Guid sessionId)
        {
            lock (_padlock)
            {
                // CachedTranSessions
                List<Guid> keys = new List<Guid>(_collectionCompose.CachedTranSessions.Keys);
                foreach (Guid key in keys)
                {
                    Dictionary<Guid, ObjectUpdateInfo> val = _collectionCompose.CachedTranSessions[key];
                    if (val.ContainsKey(sessionId))
                    {
                        val.Remove(sessionId);
                    }
                    if (val.Count == 0)
                        _collectionCompose.CachedTranSessions.Remove(key);
                }

                // CachedSingleSessions
                keys = new List<Guid>(_collectionCompose.CachedSingleSessions.Keys);
                foreach (Guid key in keys)
                {
                    Dictionary<Guid, Guid> val = _collectionCompose.CachedSingleSessions[key];
                    if (val.ContainsKey(sessionId))
                    {
                        val.Remove(sessionId);
                    }
                    if (val.Count == 0)
                        _collectionCompose.CachedSingleSessions.Remove(key);
                }

                // CachedSessionTranCounter
                keys = new List<Guid>(_collectionCompose.CachedSessionTranCounter.Keys);
                foreach (Guid key in keys)
                {
                    List<Guid> val = _collectionCompose.CachedSessionTranCounter[key];
                    if (val.Contains(sessionId))
                    {
                        val.Remove(sessionId);
                    }
                    if (val.Count == 0)
                        _collectionCompose.CachedSessionTranCounter.Remove(key);
                }
                // CachedSessionSingleCounter
                keys = new List<Guid>(_collectionCompose.CachedSessionSingleCounter.Keys);
                foreach (Guid key in keys)
                {
                    List<Guid> val = _collectionCompose.CachedSessionSingleCounter[key];
                    if (val.Contains(sessionId))
                    {
                        val.Remove(sessionId);
                    }
                    if (val.Count == 0)
                        _collectionCompose.CachedSessionSingleCounter.Remove(key);
                }
            }
        }

        /// <summary>
        /// Creates the list on the first registration for a global session and appends afterwards
        /// without duplicates.
        /// </summary>
        private void RegisterSession(Guid globalSessionId, Guid sessionId, IDictionary<Guid, List<Guid>> cachedSessionCounter)
        {
            if (!cachedSessionCounter.ContainsKey(globalSessionId))
            {
                List<Guid> lstGuidSubject = new List<Guid>();
                lstGuidSubject.Add(sessionId);
                cachedSessionCounter[globalSessionId] = lstGuidSubject;
            }
            else
            {
                // A null list stored under an existing key is left null, and the session is not
                // added.
                if (cachedSessionCounter[globalSessionId] != null)
                {
                    List<Guid> subject = cachedSessionCounter[globalSessionId];
                    if (!subject.Contains(sessionId))
                    {
                        subject.Add(sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for ObjectWriter's delete event; purges the session from the bookkeeping.
        /// </summary>
        void DataObjectDlg_SessionObjectDeleted(object sender, Guid sessionId)
        {
            ClearCacheSessionsCollection(sessionId);
        }

        /// <summary>
        /// Handler for ObjectWriter's store event; persists and clears the state for the given
        /// sessions.
        /// </summary>
        void ObjectWriter_OnStoreToDB(object sender, List<Guid> sessionIDs)
        {
            StoreToDB(sessionIDs);
        }
        #endregion
        #region Store/Restore
        /// <summary>
        /// Reloads the state written by StoreToDB and pushes the stored dialog property collections
        /// back for the sessions that are still valid.
        /// </summary>
        public void RestoreFromDB()
        {
            lock (_padlock)
            {
                // Cleared first, so that a missing or unreadable record leaves an empty state
                // instead of the old one.
                _collectionCompose.Clear();
                using (ObjectWriterHelper objectWriterHelper = new ObjectWriterHelper(SessionStateID))
                {
                    using (System.Data.SqlClient.SqlDataReader sqlDataReader = objectWriterHelper.GetObjectWriterReader())
                    {
                        if (sqlDataReader != null)
                        {
                            byte[] cachedData = objectWriterHelper.ReadObjectWriterData(sqlDataReader);
                            if (cachedData != null)
                            {
                                using (System.IO.Stream stream = new System.IO.MemoryStream(cachedData))
                                {
                                    try
                                    {
                                        System.Runtime.Serialization.IFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                        // Replaces the static state object as a whole.
                                        _collectionCompose = (CollectionCompose)fmt.Deserialize(stream);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Deserialization errors are only traced and the cleared
                                        // state is kept; errors while reading from the database
                                        // are not caught here.
                                        Trace.WriteLine(ex.ToString());
                                    }
                                }
                            }
                        }
                    }
                    // Runs on whichever state object is current, either the deserialized one or
                    // the cleared one.
                    _collectionCompose.RestorePropertyCollection();
                }
            }
        }
        /// <summary>
        /// Snapshots dialog property collections, strips values that cannot be serialized, and
        /// writes the whole state as a single blob. The in-memory state is cleared afterwards only
        /// if storing succeeded; restoring it requires RestoreFromDB. On failure the error is
        /// rethrown and the in-memory state is kept.
        /// </summary>
        public void StoreToDB(List<Guid> sessionIDs)
        {
            lock (_padlock)
            {

                using (ObjectWriterHelper objectWriterHelper = new ObjectWriterHelper(SessionStateID))
                {
                    try
                    {
                        // Existing stored data is reset before the new blob is built.
                        objectWriterHelper.ResetData();
                        // Pulls each listed session's dialog property collection into the state,
                        // so it is serialized with the rest.
                        _collectionCompose.StorePropertyCollection(sessionIDs);
                        // Must run before Serialize, since a single unserializable value would
                        // make the whole blob fail.
                        CheckOnObjectSerializable();
                        var fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                        {
                            // Serializes the whole CollectionCompose through its GetObjectData;
                            // ToArray copies the full buffer regardless of the stream position.
                            fmt.Serialize(stream, _collectionCompose);
                            stream.Seek(0, System.IO.SeekOrigin.Begin);
                            byte[] cachedData = stream.ToArray();
                            objectWriterHelper.SaveObjectWriterData(cachedData, objectWriterHelper.GetObjectWriterPtr());
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                        // Rethrown so that the clearing below is skipped and the in-memory state
                        // stays.
                        throw;
                    }
                }
                _collectionCompose.Clear();
            }
        }

        /// <summary>
        /// Test-serializes every property value on its own and removes nulls and values that fail,
        /// logging a warning for each failure.
        /// </summary>
        private void CheckOnObjectSerializable()
        {
            foreach (Guid sessionId in _collectionCompose.PropertyCollections.Keys)
            {
                List<string> keysToRemove = new List<string>();
                Dictionary<string, object> propertyCollection = _collectionCompose.PropertyCollections[sessionId];
                if (propertyCollection != null)
                {
                    foreach (string key in propertyCollection.Keys)
                    {
                        if (propertyCollection[key] == null)
                        {
                            keysToRemove.Add(key);
                        }
                        else
                        {
                            try
                            {
                                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                                {
                                    var fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                    fmt.Serialize(stream, propertyCollection[key]);
                                }
                            }
                            catch (Exception)
                            {
                                Trace.TraceWarning(string.Format(_resource.GetTypeString("ObjectCanNotBeSerialized"), key, propertyCollection[key].GetType()));
                                keysToRemove.Add(key);
                            }
                        }
                    }

                    // Removal waits until the enumeration is done, because changing a dictionary
                    // inside its foreach throws InvalidOperationException.
                    foreach (string key in keysToRemove)
                    {
                        propertyCollection.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Holds every map as public fields and serializes them by name, so that the whole
        /// bookkeeping is stored and restored as one object.
        /// </summary>
        [Serializable()]
        public class CollectionCompose : System.Runtime.Serialization.ISerializable
        {
            /// <summary>
            /// Objects queued for batch write or cancel: global session id, then session id, then
            /// the queued ObjectUpdateInfo.
            /// </summary>
            public CacheMultiObjects<Guid, ObjectUpdateInfo> CachedTranSessions = new CacheMultiObjects<Guid, ObjectUpdateInfo>();
            /// <summary>
            /// Short-lived entries added and removed by the single-object Save and Cancel, used for
            /// the IsMainObject count.
            /// </summary>
            public CacheMultiObjects<Guid, Guid> CachedSingleSessions = new CacheMultiObjects<Guid, Guid>();
            /// <summary>
            /// Registered sessions per global session; the transactional counter here and the
            /// single counter below are filled by Register.
            /// </summary>
            public Dictionary<Guid, List<Guid>> CachedSessionTranCounter = new Dictionary<Guid, List<Guid>>();
            public Dictionary<Guid, List<Guid>> CachedSessionSingleCounter = new Dictionary<Guid, List<Guid>>();
            /// <summary>
            /// Dialog property collections per session id; filled only during StoreToDB and
            /// consumed by RestoreFromDB.
            /// </summary>
            public Dictionary<Guid, Dictionary<string, object>> PropertyCollections = new Dictionary<Guid, Dictionary<string, object>>();

            public CollectionCompose()
            {
            }

            /// <summary>
            /// The names read here must match those written in GetObjectData, or GetValue throws
            /// during deserialization.
            /// </summary>
            protected CollectionCompose(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                CachedTranSessions = info.GetValue("CachedTranSessions", typeof(CacheMultiObjects<Guid, ObjectUpdateInfo>)) as CacheMultiObjects<Guid, ObjectUpdateInfo>;
                CachedSingleSessions = info.GetValue("CachedSingleSessions", typeof(CacheMultiObjects<Guid, Guid>)) as CacheMultiObjects<Guid, Guid>;
                CachedSessionTranCounter = info.GetValue("CachedSessionTranCounter", typeof(Dictionary<Guid, List<Guid>>)) as Dictionary<Guid, List<Guid>>;
                CachedSessionSingleCounter = info.GetValue("CachedSessionSingleCounter", typeof(Dictionary<Guid, List<Guid>>)) as Dictionary<Guid, List<Guid>>;
                PropertyCollections = info.GetValue("PropertyCollections", typeof(Dictionary<Guid, Dictionary<string, object>>)) as Dictionary<Guid, Dictionary<string, object>>;
            }
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
            public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                info.AddValue("CachedTranSessions", CachedTranSessions);
                info.AddValue("CachedSingleSessions", CachedSingleSessions);
                info.AddValue("CachedSessionTranCounter", CachedSessionTranCounter);
                info.AddValue("CachedSessionSingleCounter", CachedSessionSingleCounter);
                info.AddValue("PropertyCollections", PropertyCollections);
            }

            public void Clear()
            {
                CachedTranSessions.Clear();
                CachedSingleSessions.Clear();
                CachedSessionTranCounter.Clear();
                CachedSessionSingleCounter.Clear();
                PropertyCollections.Clear();
            }

            /// <summary>
            /// Each session's collection is read under the key "Dialog_" followed by the session
            /// id, the same key that RestorePropertyCollection writes back.
            /// </summary>
            public void StorePropertyCollection(List<Guid> sessionIDs)
            {
                foreach (Guid sessionId in sessionIDs)
                {
                    PropertyCollections[sessionId] = ApplicationManager<Dictionary<string, object>, string, object>.GetCollection(string.Format("Dialog_{0}", sessionId));
                }
            }
            /// <summary>
            /// Collections that are null, or that belong to sessions ObjectWriter no longer
            /// considers valid, are not written back.
            /// </summary>
            public void RestorePropertyCollection()
            {
                foreach (Guid sessionId in PropertyCollections.Keys)
                {
                    if (PropertyCollections[sessionId] != null)
                    {
                        if (ObjectWriter.Instance.IsObjectSessionValid(sessionId))
                        {
                            ApplicationManager<Dictionary<string, object>, string, object>.SetCollection(string.Format("Dialog_{0}", sessionId), PropertyCollections[sessionId]);
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Does nothing; the event subscriptions and cached state remain in place.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
