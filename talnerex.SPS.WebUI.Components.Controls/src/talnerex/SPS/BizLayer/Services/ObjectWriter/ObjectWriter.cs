using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Services.ObjectWriter
{
    public delegate void SessionObjectDeletedEventHandler(object sender, Guid sessionId);

    public delegate void StoreToDBEventHandler(object sender, List<Guid> sessionIDs);

    /// <summary>
    /// Object sessions of the dialogs: an SPS object being edited over several requests, kept in the
    /// process under a session id. GetSessionObject takes the session for the calling request (waiting
    /// up to the timeout in milliseconds while another request holds it), ReleaseSession hands it back,
    /// CloseSession ends it. A session nobody touched for SessionTimeout expires.
    /// </summary>
    public class ObjectWriter
    {
        private static readonly ObjectWriter _instance = new ObjectWriter();
        private readonly ConcurrentDictionary<Guid, ObjectSession> _sessions = new ConcurrentDictionary<Guid, ObjectSession>();

        public static ObjectWriter Instance
        {
            get { return _instance; }
        }

        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(20);

        /// <summary>Raised with the session id when a session is closed or has expired.</summary>
        public event SessionObjectDeletedEventHandler OnDeleted;

        /// <summary>Raised with the open session ids when the sessions are stored to the database.</summary>
        public event StoreToDBEventHandler OnStoreToDB;

        public Guid OpenSession(SPSObject spsObject)
        {
            if (spsObject == null)
                throw new ArgumentNullException(nameof(spsObject));
            Guid sessionId = Guid.NewGuid();
            _sessions[sessionId] = new ObjectSession(spsObject);
            return sessionId;
        }

        public bool IsObjectSessionValid(Guid sessionId)
        {
            return GetSession(sessionId) != null;
        }

        /// <summary>The session's object, taken for the caller; null when the session is unknown, expired or still held after the timeout.</summary>
        public SPSObject GetSessionObject(Guid sessionId, int timeout)
        {
            ObjectSession session = GetSession(sessionId);
            if (session == null || !session.Lock.Wait(timeout))
                return null;
            session.Touch();
            return session.Object;
        }

        /// <summary>Replaces the session's object by the reloaded one.</summary>
        public void ReloadSessionObject(SPSObject spsObject, Guid sessionId, int timeout)
        {
            ObjectSession session = GetSession(sessionId);
            if (session == null)
                throw new InvalidOperationException(string.Format("Object session {0} is not valid.", sessionId));
            bool taken = session.Lock.CurrentCount == 0 || session.Lock.Wait(timeout);
            if (!taken)
                throw new TimeoutException(string.Format("Object session {0} is in use.", sessionId));
            session.Object = spsObject;
            session.Touch();
        }

        public void ReleaseSession(Guid sessionId)
        {
            ObjectSession session;
            if (_sessions.TryGetValue(sessionId, out session))
                session.Release();
        }

        public void StayAliveSession(Guid sessionId)
        {
            ObjectSession session = GetSession(sessionId);
            if (session != null)
                session.Touch();
        }

        public void CloseSession(Guid sessionId)
        {
            ObjectSession session;
            if (!_sessions.TryRemove(sessionId, out session))
                return;
            session.Release();
            OnDeleted?.Invoke(this, sessionId);
        }

        /// <summary>Hands the ids of the open sessions to the OnStoreToDB listeners, which store their state.</summary>
        public void StoreToDB()
        {
            OnStoreToDB?.Invoke(this, new List<Guid>(_sessions.Keys));
        }

        private ObjectSession GetSession(Guid sessionId)
        {
            ObjectSession session;
            if (!_sessions.TryGetValue(sessionId, out session))
                return null;
            if (DateTime.UtcNow - session.LastAccess > SessionTimeout)
            {
                CloseSession(sessionId);
                return null;
            }
            return session;
        }

        private class ObjectSession
        {
            public ObjectSession(SPSObject spsObject)
            {
                Object = spsObject;
                Touch();
            }

            public SPSObject Object { get; set; }

            public DateTime LastAccess { get; private set; }

            public SemaphoreSlim Lock { get; } = new SemaphoreSlim(1, 1);

            public void Touch()
            {
                LastAccess = DateTime.UtcNow;
            }

            public void Release()
            {
                lock (this)
                {
                    if (Lock.CurrentCount == 0)
                        Lock.Release();
                }
            }
        }
    }
}
