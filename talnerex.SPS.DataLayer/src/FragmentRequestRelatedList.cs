/*
 * Keeps a case-insensitive map from "className.attributeName" to relation fragment requests for
 * one SPSDataRelationBase container, and writes it to or reads it from a string through
 * PrimitiveSerializer. The two-key indexer validates both names against the schema manager of the
 * container's SchemaContext and creates the entry on first access through
 * FragmentRequestRelatedBuilder. Numbered sub-requests live in the SubRequests of each top-level
 * entry, keyed by relation number, while the top-level entry itself is built with relation number
 * -1. Public members that take a relation number check the range 0 to 200 and then call their
 * Internal* counterparts, which do not repeat the check.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Serialize;

#endregion

namespace talnerex.SPS.DataLayer
{
    public sealed class FragmentRequestRelatedList
    {
        /// <summary>
        /// Keys are "Class.Attribute" compared with InvariantCultureIgnoreCase, so "Order.Items"
        /// and "ORDER.items" address the same entry.
        /// </summary>
        private readonly Dictionary<string, FragmentRequestRelated> _innerList;
        
        private readonly SPSDataRelationBase _listContainer;

        internal FragmentRequestRelatedList(SPSDataRelationBase listContainer) {
            _listContainer = listContainer;
            _innerList = new Dictionary<string, FragmentRequestRelated>(StringComparer.InvariantCultureIgnoreCase);
        }
        
        /// <summary>
        /// Reads exactly what SerializeToString writes: an int count, then for each entry its key,
        /// its relation side as an int and the side-specific payload, which the subclass
        /// constructor consumes. Every read advances pos, so the caller can go on reading after
        /// this list. A key that repeats throws from Dictionary.Add.
        /// </summary>
        internal FragmentRequestRelatedList(SPSDataRelationBase listContainer, string value, ref int pos) {
            _listContainer = listContainer;
            _innerList = new Dictionary<string, FragmentRequestRelated>(StringComparer.InvariantCultureIgnoreCase);
            PrimitiveSerializer ps = new PrimitiveSerializer();
            int Count = ps.DeSerializeInt(value, ref pos);
            for (int i = 0; i < Count; i++) {
                var key = ps.DeSerializeString(value, ref pos);
                var AttributeRelationSide = (AttributeRelationSide)ps.DeSerializeInt(value, ref pos);
                FragmentRequestRelated frr = null; 
                switch (AttributeRelationSide) {
                    case AttributeRelationSide.N2M:
                        frr = new FragmentRequestRelatedN2M(listContainer, value, ref pos);
                        break;
                    case AttributeRelationSide.N2One:
                        frr = new FragmentRequestRelatedN2One(listContainer, value, ref pos);
                        break;
                    case AttributeRelationSide.One2N:
                        frr = new FragmentRequestRelatedOne2N(listContainer, value, ref pos);
                        break;
                }
                _innerList.Add(key, frr);
            }
        }

        /// <summary>
        /// Field order here (count, then per entry key, side as int, payload) must stay in step
        /// with the deserializing constructor above, which picks the subclass from the side value.
        /// </summary>
        internal void SerializeToString(StringBuilder sb) {
            PrimitiveSerializer ps = new PrimitiveSerializer();
            ps.Serialize(sb, Count);
            foreach (string key in _innerList.Keys) {
                ps.Serialize(sb, key);
                FragmentRequestRelated frr = _innerList[key];
                ps.Serialize(sb, (int)frr.AttributeRelationSide);
                frr.SerializeToString(sb);
            }
        }

        /// <summary>
        /// Only attributes whose RelationOtherSide exists and is not a PickupValueClass produce a
        /// request. The concrete type follows the attribute's own AttributeRelationSide, and any
        /// other case throws AttributeNoRelationAttribute. relationNo is passed through unchanged,
        /// and Add uses -1 for the top-level entry.
        /// </summary>
        private FragmentRequestRelated FragmentRequestRelatedBuilder(string className, string attributeName, int relationNo) {
            // The class must already be a table in the container's BaseDataSet, otherwise
            // LeftClassNotInDataSet is thrown before any schema lookup.
            if (!_listContainer.BaseDataSet.Tables.Contains(className)) {
                throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "LeftClassNotInDataSet", className);
            }

            ObjectClass oc = (SPSDataEngine.Instance().GetSchemaManagerForContext(_listContainer.SchemaContext)).GetClass(className);
            ObjectAttribute oa = oc.AttributeTable[attributeName];

            // A missing other side and a pickup-value class both fall through to the same
            // exception below.
            if ((oa.RelationOtherSide != null) && (oa.RelationOtherSide.ClassType != ObjectClassType.PickupValueClass)) {
                switch (oa.AttributeRelationSide) {
                    case AttributeRelationSide.N2M:
                        return new FragmentRequestRelatedN2M(oc, oa, oa.RelationOtherSide, _listContainer, relationNo);
                    case AttributeRelationSide.One2N:
                        return new FragmentRequestRelatedOne2N(oc, oa, oa.RelationOtherSide, _listContainer, relationNo);
                    case AttributeRelationSide.N2One:
                        return new FragmentRequestRelatedN2One(oc, oa, oa.RelationOtherSide, _listContainer, relationNo);
                    default:
                        throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "AttributeNoRelationAttribute", attributeName, className);
                }
            }
            throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "AttributeNoRelationAttribute", attributeName, className);
        }

        /// <summary>
        /// Get-or-create: for a class and attribute known to the schema, reading never returns a
        /// missing entry because Add runs on first access. An unknown pair throws
        /// NoAttributeOfClass instead of creating anything.
        /// </summary>
        public FragmentRequestRelated this[string className, string attributeName] {
            get {
                SchemaManager schm = SPSDataEngine.Instance().GetSchemaManagerForContext(_listContainer.SchemaContext);
                if (schm.ContainsClass(className) && schm.GetClass(className).AttributeTable.Contains(attributeName)) {
                    string name = className + "." + attributeName;
                    if (!_innerList.ContainsKey(name)) {
                        Add(className, attributeName);
                    }
                    return _innerList[name];
                }
                throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "NoAttributeOfClass", className, attributeName);
            }
        }

        public FragmentRequestRelated this[string className, string attributeName, int relationNo] {
            get {
                // Accepts 0 to 200 inclusive: 200 passes, 201 throws RelationNumberToBig, and -1
                // throws RelationNumberNegativ.
                if (relationNo > 200) {
                    throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "RelationNumberToBig");
                }

                if (relationNo < 0) {
                    throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "RelationNumberNegativ");
                }

                return InternalGetFragmentRequestRelated(className, attributeName, relationNo);
            }
        }

        /// <summary>
        /// Goes through the two-key indexer first, so the top-level entry is created if needed. The
        /// numbered sub-request is then built lazily and cached in that entry's SubRequests.
        /// </summary>
        internal FragmentRequestRelated InternalGetFragmentRequestRelated(string className, string attributeName, int relationNo) {
            FragmentRequestRelated fr = this[className, attributeName];
            if (!fr.SubRequests.ContainsKey(relationNo)) {
                fr.SubRequests[relationNo] = FragmentRequestRelatedBuilder(className, attributeName, relationNo);
            }
            return fr.SubRequests[relationNo];
            
        }

        /// <summary>
        /// Unlike the indexer, this does not reuse an existing entry: Dictionary.Add throws if the
        /// name, compared ignoring case, is already present.
        /// </summary>
        public FragmentRequestRelated Add(string className, string attributeName) {
            string name = className + "." + attributeName;
            FragmentRequestRelated fr = FragmentRequestRelatedBuilder(className, attributeName, -1);
            _innerList.Add(name, fr);
            return fr;
        }

        public FragmentRequestRelated Add(string className, string attributeName, int relationNo) {
            if (relationNo > 200) {
                throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "RelationNumberToBig");
            }

            if (relationNo < 0) {
                throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "RelationNumberNegativ");
            }

            return InternalAdd(className, attributeName, relationNo);
        }

        /// <summary>
        /// Creates the top-level entry if needed. It then builds a fresh sub-request and adds it
        /// with SubRequests.Add rather than the get-or-create path used by
        /// InternalGetFragmentRequestRelated.
        /// </summary>
        internal FragmentRequestRelated InternalAdd(string className, string attributeName, int relationNo) {
            FragmentRequestRelated fr = this[className, attributeName];
            FragmentRequestRelated subFr = FragmentRequestRelatedBuilder(className, attributeName, relationNo);
            fr.SubRequests.Add(relationNo, subFr);
            return subFr;
            

        }

        /// <summary>
        /// Calls the entry's own Remove before dropping it from the map. A name that is not present
        /// does nothing.
        /// </summary>
        public void Remove(string className, string attributeName) {
            
            string name = className + "." + attributeName;
            if (_innerList.ContainsKey(name)) {
                _innerList[name].Remove();
            }
            _innerList.Remove(name);
        }

        public void Remove(string className, string attributeName, int relationNo) {
            if (relationNo > 200) {
                throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "RelationNumberToBig");
            }

            if (relationNo < 0) {
                throw new SPSDataEngineException(typeof(FragmentRequestRelatedList), "RelationNumberNegativ");
            }

            InternalRemove(className, attributeName, relationNo);
        }

        /// <summary>
        /// Acts only when both the entry and the numbered sub-request exist. It removes the
        /// sub-request and its SubRequests key but keeps the top-level entry.
        /// </summary>
        internal void InternalRemove(string className, string attributeName, int relationNo) {
            if (Contains(className, attributeName, relationNo)) {
                FragmentRequestRelated fr = this[className, attributeName];
                fr.SubRequests[relationNo].Remove();
                fr.SubRequests.Remove(relationNo);
            }
        }

        public bool Contains(string className, string attributeName) {
            string name = className + "." + attributeName;
            return _innerList.ContainsKey(name);
        }

        /// <summary>
        /// Returns false when the top-level entry is missing and, unlike the indexer, never creates
        /// it.
        /// </summary>
        public bool Contains(string className, string attributeName, int relationNo) {
            string name = className + "." + attributeName;
            if (_innerList.ContainsKey(name)) {
                return _innerList[name].SubRequests.ContainsKey(relationNo);
            }
            return false;
        }

        public int Count => _innerList.Count;

        /// <summary>
        /// Enumerates the FragmentRequestRelated values, not the "Class.Attribute" keys.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return _innerList.Values.GetEnumerator();
        }
    }
}
