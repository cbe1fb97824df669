/*
 * Caches an int flag per type Guid for one user and answers queries over arrays of type ids from
 * it. SetFlag inserts or overwrites, and the Get methods either OR the stored flags together or
 * sort the given ids by whether they are stored and whether their flag is -1 or 1.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Security
{
    internal class ReadViewCacheEntry : CacheEntry
    {
        readonly Guid _userId;
        readonly Dictionary<Guid, int> _flags;

        internal ReadViewCacheEntry(Guid userId)
        {
            _userId = userId;
            _flags = new Dictionary<Guid, int>();
        }

        public Guid UserId => _userId;

        /// <summary>
        /// Overwrites an existing flag, so the last value set for a type wins.
        /// </summary>
        internal void SetFlag(Guid typeId, int flag)
        {
            if (_flags.ContainsKey(typeId))
            {
                _flags[typeId] = flag;
            }
            else
            {
                _flags.Add(typeId, flag);
            }
        }

        /// <summary>
        /// Returns -1 for a null array, otherwise the OR of the stored flags, skipping types with
        /// no entry; that gives 0 when none of them is stored.
        /// </summary>
        internal int GetFlag(Guid[] typeIds)
        {
            int ret = 0;

            if (typeIds == null)
            {
                ret = -1;
            }
            else
            {
                foreach (Guid typeId in typeIds)
                {
                    if (_flags.ContainsKey(typeId))
                    {
                        ret |= _flags[typeId];
                    }

                }
            }

            return ret;
        }

        /// <summary>
        /// Skips flags equal to SecurityManager.FlagDenied. The result is the OR of the remaining
        /// flags if there are any, else 0 when some type has no entry, else -1, which also covers
        /// null and empty arrays. Example: {A denied, B missing} gives 0, while {A denied} gives
        /// -1.
        /// </summary>
        internal int GetAllowedFlag(Guid[] typeIds)
        {
            int ret = 0;
            bool atLeastOne = false;
            bool aTypeNotInList = false;

            if (typeIds == null)
            {
                ret = -1;
            }
            else
            {
                foreach (Guid typeId in typeIds)
                {
                    if (_flags.ContainsKey(typeId))
                    {
                        if (_flags[typeId] != SecurityManager.FlagDenied)
                        {
                            ret |= _flags[typeId];
                            atLeastOne = true;
                        }
                    }
                    else
                    {
                        aTypeNotInList = true;
                    }
                }
            }

            if (atLeastOne)
                return ret;
            else
                if (aTypeNotInList)
                return 0;
            else
                return -1;
        }

        /// <summary>
        /// Stored types whose flag is neither -1 nor 1; together with GetDeniedTypes and
        /// GetUnrestrictedTypes this splits the input into three disjoint groups. A null array
        /// throws NullReferenceException from the foreach.
        /// </summary>
        internal Guid[] GetAllowedRestrictedTypes(Guid[] typeIds)
        {
            var ret = new List<Guid>();

            foreach (Guid typeId in typeIds)
            {
                if (_flags.ContainsKey(typeId) && _flags[typeId] != -1 && _flags[typeId] != 1)
                {
                    ret.Add(typeId);
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Types that have no stored flag at all.
        /// </summary>
        public Guid[] GetUnrestrictedTypes(Guid[] typeIds)
        {
            var ret = new List<Guid>();

            foreach (Guid typeId in typeIds)
            {
                if (!_flags.ContainsKey(typeId))
                {
                    ret.Add(typeId);
                }
            }

            return ret.ToArray();
        }

        internal Guid[] GetDeniedTypes(Guid[] typeIds)
        {
            var ret = new List<Guid>();

            foreach (Guid typeId in typeIds)
            {
                if (_flags.ContainsKey(typeId) && (_flags[typeId] == -1 || _flags[typeId] == 1))
                {
                    ret.Add(typeId);
                }
            }

            return ret.ToArray();
        }
    }
}
