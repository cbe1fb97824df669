/*
 * Plain holders for security data: per-user deny maps for attributes, per-type counts of dimension
 * rules, a four-part access tuple and a class-table/id pair. None of them evaluates rules; they
 * only carry values.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    public class AttributeSecurityDenyRules
    {
        private readonly Guid _userID;
        /// <summary>
        /// Both maps start empty, and their properties return these same instances, so callers fill
        /// them in place.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _denyRead;
        private readonly Dictionary<Guid, Guid> _denyWrite;

        public AttributeSecurityDenyRules(Guid userId)
        {
            _userID = userId;
            _denyRead = new Dictionary<Guid, Guid>();
            _denyWrite = new Dictionary<Guid, Guid>();
        }

        public Guid UserID => _userID;

        public Dictionary<Guid, Guid> DenyRead => _denyRead;

        public Dictionary<Guid, Guid> DenyWrite => _denyWrite;
    }


    internal class ReadDimensionRules
    {
        internal ReadDimensionRules()
        {
            PerTypeDimensionRuleCount = new Dictionary<Guid, Dictionary<string, int>>();
        }

        /// <summary>
        /// Creates the inner map on the first use of a type id. A repeated dimension overwrites the
        /// count instead of summing it: Add(t, "x", 2) followed by Add(t, "x", 5) leaves 5.
        /// </summary>
        public void Add(Guid typeId, string dimension, int count)
        {
            Dictionary<string, int> dimRules;
            if (!PerTypeDimensionRuleCount.ContainsKey(typeId))
            {
                dimRules = new Dictionary<string, int>();
                PerTypeDimensionRuleCount.Add(typeId, dimRules);
            }
            else
            {
                dimRules = PerTypeDimensionRuleCount[typeId];
            }
            dimRules[dimension] = count;
        }

        internal Dictionary<Guid, Dictionary<string, int>> PerTypeDimensionRuleCount { get; }
    }


    public class AccessTupel
    {
        public AccessTupel(Access read, Access write, Access insert, Access delete)
        {
            Read = read;
            Write = write;
            Insert = insert;
            Delete = delete;
        }

        /// <summary>
        /// Builds a new tuple with all four accesses NotSet on every read.
        /// </summary>
        public static AccessTupel GetNotSetTuple => new AccessTupel(Access.NotSet, Access.NotSet, Access.NotSet, Access.NotSet);

        public  Access Read { get; }
        public  Access Write { get; }
        public  Access Insert { get; }
        public  Access Delete { get; }
    }

    internal class SchemaDefinitionCommonClassType
    {
        private readonly string _classTable;
        private readonly Guid _id;

        internal SchemaDefinitionCommonClassType(string typeClassTable, Guid id)
        {
            _classTable = typeClassTable;
            _id = id;
        }

        public string ClassTable => _classTable;

        public Guid ID => _id;
    }
}
