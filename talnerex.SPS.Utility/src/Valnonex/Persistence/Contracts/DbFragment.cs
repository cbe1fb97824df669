using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer;
using Valnonex.ServiceRepository.Contracts.Components;

namespace Valnonex.Persistence.Contracts
{
    /// <summary>
    /// A fragment of the data layer: a row of its class table, held either by a fragment of its own
    /// or by the object it belongs to. Update saves the holder.
    /// </summary>
    internal sealed class DbFragment : IDbFragment
    {
        private readonly SPSDataRelationBase _holder;
        private readonly string _className;
        private readonly DataRow _row;
        private List<Action> _pendingRelationEdits;

        internal DbFragment(SPSFragment fragment)
            : this(fragment, fragment.ClassName, fragment.IsEmpty ? null : fragment.FragmentTable.Rows[0])
        {
        }

        internal DbFragment(SPSDataRelationBase holder, string className, DataRow row)
        {
            _holder = holder;
            _className = className;
            _row = row;
        }

        /// <summary>
        /// Guid.Empty when the fragment was not found.
        /// </summary>
        public Guid ID => _row == null ? Guid.Empty : (Guid)this["ID"];

        public void Update() => _holder.Update();

        /// <summary>
        /// A fragment deleted from its object still gives the values it was loaded with.
        /// </summary>
        public object this[string attrib]
        {
            get => _row.RowState == DataRowState.Deleted ? _row[attrib, DataRowVersion.Original] : _row[attrib];
            set => _row[attrib] = value;
        }

        public void ClearRelation(string relationName)
        {
            EditRelation(() => Relation(relationName).ClearRefs(ID));
        }

        public void RemoveObjectReferences(string relationName, IEnumerable<Guid> relatedFragmentIds)
        {
            EditRelation(() => { foreach (Guid id in relatedFragmentIds) Relation(relationName).RemoveRef(id, ID); });
        }

        public void AddObjectReferences(string relationName, IEnumerable<Guid> relatedFragmentIds)
        {
            EditRelation(() => { foreach (Guid id in relatedFragmentIds) Relation(relationName).AddRef(id, ID); });
        }

        public Guid[] GetObjectReferences(string relationName)
        {
            return Relation(relationName).GetRef(ID).Cast<Guid>().ToArray();
        }

        /// <summary>
        /// Adds the new row to its object's class table; relation edits made before are applied
        /// then, because the data layer relates only rows its object holds.
        /// </summary>
        public void AddToObject()
        {
            var owner = _holder as SPSObject ?? throw new InvalidOperationException("The fragment " + ID + " belongs to no object.");
            owner.AddFragment(_className, _row);
            _pendingRelationEdits?.ForEach(edit => edit());
            _pendingRelationEdits = null;
        }

        private FragmentRequestRelated Relation(string relationName) => _holder.Related[_className, relationName];

        private void EditRelation(Action edit)
        {
            if (_row.RowState == DataRowState.Detached)
                (_pendingRelationEdits ?? (_pendingRelationEdits = new List<Action>())).Add(edit);
            else
                edit();
        }
    }
}
