/*
 * Holds an ordered list of relations that subclasses fill through AddRelation; callers enumerate
 * it or look up a relation by type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.Helper
{
    [ExcludeFromCodeCoverage]
    public abstract class RelationCollection : IEnumerable<RelationBase>
    {
        private readonly List<RelationBase> _relations = new List<RelationBase>();

        protected void AddRelation(RelationBase relationToAdd)
        {
            _relations.Add(relationToAdd);
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of T does not match. It returns the first
        /// match in insertion order, or null when none exists.
        /// </summary>
        public T GetRelationByType<T>() where T : RelationBase
        {
            foreach (var relation in this)
            {
                if (relation.GetType() == typeof(T)) return (T)relation;
            }
            return null;
        }

        public IEnumerator<RelationBase> GetEnumerator()
        {
            return _relations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _relations.GetEnumerator();
        }
    }
}
