// Stand-in for the directory-service connector (no part holds it; no directory server on these machines).
// It keeps group memberships in memory for the running process and counts an update sequence number.
using System;
using System.Collections.Generic;

namespace talnerex.SPS.Connectors.ActiveDirectory
{
    public static class ADHelper
    {
        private static readonly DirectoryCore _core = new DirectoryCore();

        /// <summary>
        /// The directory core of the domain the given domain object describes; the stand-in has
        /// one in-memory directory for all domains.
        /// </summary>
        public static DirectoryCore GetCore(object domainObject)
        {
            if (domainObject == null)
                throw new ArgumentNullException(nameof(domainObject));
            return _core;
        }
    }

    public class DirectoryCore
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Guid, HashSet<Guid>> _members = new Dictionary<Guid, HashSet<Guid>>();
        private long _usn;

        /// <summary>
        /// Adds the member to the group; false when it already was one. usnChanged is the
        /// directory's update sequence number after the call.
        /// </summary>
        public bool AddMemberToGroup(Guid groupAdoId, Guid memberAdoId, out long usnChanged)
        {
            lock (_lock)
            {
                HashSet<Guid> members;
                if (!_members.TryGetValue(groupAdoId, out members))
                    _members[groupAdoId] = members = new HashSet<Guid>();
                bool added = members.Add(memberAdoId);
                usnChanged = added ? ++_usn : _usn;
                return added;
            }
        }

        /// <summary>
        /// Removes the member from the group; false when it was none.
        /// </summary>
        public bool RemoveMemberFromGroup(Guid groupAdoId, Guid memberAdoId, out long usnChanged)
        {
            lock (_lock)
            {
                HashSet<Guid> members;
                bool removed = _members.TryGetValue(groupAdoId, out members) && members.Remove(memberAdoId);
                usnChanged = removed ? ++_usn : _usn;
                return removed;
            }
        }
    }
}
