/*
 * Keeps schema entries of one kind in two dictionaries, one keyed by name and one keyed by id
 * text, so either key finds the same item. Add files an item under the given key and, when the
 * item is not null, under its other key as well. Version starts at the construction time, and
 * Reset replaces it after emptying both maps.
 */
using System;
using System.Collections.Generic;

using Valnonex.Contracts.Platform.Schema.DataContracts;


namespace Valnonex.Workflows.Activities.Common.Data.Schema
{
    internal class MetaInfoCache<T> where T : SchemaEntryVersion
    {
        private readonly Dictionary<string, T> _byKey = new Dictionary<string, T>();
        private readonly Dictionary<string, T> _byName = new Dictionary<string, T>();
        public DateTime Version { get; private set; }

        public MetaInfoCache()
        {
            this.Version = DateTime.Now;
        }

        public bool TryGetItem<TKey>(TKey id, out T item)
        {
            // A string key is treated as a name. Any other key, such as a Guid, is matched by its
            // ToString text in the id map.
            if (id is string)
            {
                return this._byName.TryGetValue(id as string, out item);
            }

            return this._byKey.TryGetValue(id.ToString(), out item);
        }

        public void Add<TKey>(TKey id, T item)
        {
            if (id is string)
            {
                this.AddByName(id as string, item);
                // A null item is still stored under the requested key, so later lookups find it
                // without a service call.
                if (item != null)
                {
                    this.AddById(item.Id.ToString(), item);
                }
            }
            else
            {
                this.AddById(id.ToString(), item);
                if (item != null)
                {
                    this.AddByName(item.Name, item);
                }
            }
        }

        /// <summary>
        /// An existing entry is removed before adding, so re-adding a key overwrites it instead of
        /// throwing.
        /// </summary>
        private void AddById(string id, T item)
        {
            if (this._byKey.ContainsKey(id))
            {
                this._byKey.Remove(id);
            }

            this._byKey.Add(id, item);
        }

        private void AddByName(string name, T item)
        {
            if (this._byName.ContainsKey(name))
            {
                this._byName.Remove(name);
            }

            this._byName.Add(name, item);
        }

        public void Reset(DateTime version)
        {
            this._byKey.Clear();
            this._byName.Clear();
            this.Version = version;
        }
    }
}
