/*
 * Collection of join disposers looked up by their Alias, compared case-insensitively with the
 * invariant culture; adding a second disposer with an equal alias throws.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    using System;
    using System.Collections.ObjectModel;

    class JoinDisposerAliasTable : KeyedCollection<string, JoinDisposer>
    {
        public JoinDisposerAliasTable()
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }
        protected override string GetKeyForItem(JoinDisposer item)
        {
            return item.Alias;
        }

        /// <summary>
        /// Merges another table's disposers into this one; null adds nothing, and an alias already
        /// present throws.
        /// </summary>
        public void Add(JoinDisposerAliasTable joinDisposerAliasTable)
        {
            if (joinDisposerAliasTable != null)
            {
                foreach(var item in joinDisposerAliasTable.Items)
                    Add(joinDisposerAliasTable[item.Alias]);
            }
        }
    }
}
