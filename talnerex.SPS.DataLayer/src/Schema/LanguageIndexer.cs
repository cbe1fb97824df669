/*
 * Holds one text per language ID for an owning SPSBase object and resolves the text that fits the
 * current UI culture. Every access first maps the given LCID through
 * SPSDataEngine.GetLcidUsedToStore, so the dictionary is keyed by the mapped ID rather than the
 * raw one. The indexer setter and Remove mark the owner changed via SetPropertyBase, while
 * AddInternal and RemoveInternal change values without doing so. Both paths report inserts,
 * updates and removals to an optional observer.
 */
namespace talnerex.SPS.DataLayer.Schema
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// LanguageIndexer wird definiert um die natürlich sprachlichen
    /// Katalognamen und Bezeichnungen der Objekte von BaseObject bereitstellen.
    /// </summary>
    public abstract class LanguageIndexer
    {
        /// <summary>
        /// Keys are normally mapped LCIDs; the indexer setter and both remove methods also check
        /// the raw LCID and delete any entry found under it.
        /// </summary>
        private readonly Dictionary<int, string> _values;

        /// <summary>
        /// Receives SetPropertyBase when a change made through the indexer or Remove actually
        /// alters a value.
        /// </summary>
        private readonly SPSBase _owner;

        /// <summary>
        /// May be null, in which case the On* helpers do nothing; it can only be set, never read,
        /// from outside.
        /// </summary>
        private ILanguageIndexerObserver _observer;

        /// <summary>List of all available translations</summary>
        public IDictionary<int, string> Translations
        {
            // Returns the live dictionary, so writes through it bypass the LCID mapping, the owner
            // and the observer.
            get { return this._values; }
        }

        internal LanguageIndexer(SPSBase owner)
        {
            this._owner = owner;
            this._values = new Dictionary<int, string>();
        }

        internal ILanguageIndexerObserver Observer
        {
            set => this._observer = value;
        }

        internal string CurrentValue
        {
            get
            {
                // Lookup order is the UI culture, its parent, the engine's invariant culture, then
                // the framework's invariant culture; for example a de-CH UI with only a "de" entry
                // misses on de-CH and returns the parent's text.
                var cultures = new[] { CultureInfo.CurrentUICulture, CultureInfo.CurrentUICulture.Parent, SPSDataEngine.Instance().InvariantCulture, CultureInfo.InvariantCulture };

                string result = null;
                // Cultures with LCID 4096 are skipped; the first culture with a non-null entry
                // wins, and null is returned when none has one.
                foreach (var c in cultures.Where(c => c.LCID != 4096))
                {
                    if (this.Contains(c.LCID)) result = this[c.LCID];
                    if (result != null)
                    {
                        break;
                    }
                }

                return result;
            }

            set
            {
                // A UI culture with LCID 4096 is replaced by its parent before anything is stored.
                CultureInfo currentValuesCulture = CultureInfo.CurrentUICulture.LCID == 4096 ?
                                                   CultureInfo.CurrentUICulture.Parent :
                                                   CultureInfo.CurrentUICulture;
                // Despite its name the flag is true for specific cultures; such a culture falls
                // back to its parent when it has no entry of its own, so setting text under a
                // de-CH UI with no de-CH entry writes to the parent key.
                var isNeutral = !currentValuesCulture.IsNeutralCulture;
                var storeCulture = currentValuesCulture;
                if (isNeutral && !this.Contains(currentValuesCulture.LCID))
                {
                    storeCulture = currentValuesCulture.Parent;
                }

                // Null clears the entry for the chosen culture; an equal value is not written
                // again, which avoids a needless SetPropertyBase call.
                if (value == null)
                {
                    if (this.Contains(storeCulture.LCID))
                    {
                        this.Remove(storeCulture.LCID);
                    }
                }
                else if (!this.Contains(storeCulture.LCID) || value != this[storeCulture.LCID])
                {
                    this[storeCulture.LCID] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the LanguageIndexer for lcid
        /// </summary>
        public string this[int lcid]
        {
            get
            {
                // Only the mapped key is looked up; a missing key yields null.
                int unifiedLanguage = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);
                if (this._values.ContainsKey(unifiedLanguage)) return this._values[unifiedLanguage];
                else return null;
            }
            set
            {
                int unifiedLanguage = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);
                // Wir duerfen mit hoch gezaehlten Ids nicht versehentlich
                // in uncounted Werte hineinkommen.
                if (unifiedLanguage != lcid && this._values.ContainsKey(lcid))
                {
                    this._values.Remove(lcid);
                    this.OnRemoveComplete(lcid);
                }

                // Three outcomes: null removes an existing entry, a different value replaces it,
                // and a new non-null value is added; only real changes call SetPropertyBase and
                // notify the observer, and setting null on a missing key does nothing.
                if (this._values.ContainsKey(unifiedLanguage))
                {
                    if (value == null)
                    {
                        this.Remove(unifiedLanguage);
                        this.OnRemoveComplete(unifiedLanguage);
                    }
                    else if (this._values[unifiedLanguage] != value)
                    {
                        // Do not set values when there is no changed done
                        this._values[unifiedLanguage] = value;
                        this._owner.SetPropertyBase();
                        this.OnSetComplete(unifiedLanguage, value);
                    }
                }
                else if (value != null)
                {
                    this._values.Add(unifiedLanguage, value);
                    this._owner.SetPropertyBase();
                    this.OnInsertComplete(unifiedLanguage, value);
                }
            }
        }

        /// <summary>
        /// Non-generic view of the stored keys, which are the mapped LCIDs.
        /// </summary>
        public ICollection Keys => this._values.Keys;

        /// <summary>
        /// Entfernt einen natürlich sprachlichen Namen.
        /// </summary>
        /// <param name="lcid">Sprach ID</param>
        public void Remove(int lcid)
        {
            // Removes both the mapped and the raw key, each with its own owner call and observer
            // event; when the mapping returns the same LCID the second check finds nothing.
            int unifiedLanguage = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);
            if (this._values.ContainsKey(unifiedLanguage))
            {
                this._values.Remove(unifiedLanguage);
                this._owner.SetPropertyBase();
                this.OnRemoveComplete(unifiedLanguage);
            }

            if (this._values.ContainsKey(lcid))
            {
                this._values.Remove(lcid);
                this._owner.SetPropertyBase();
                this.OnRemoveComplete(lcid);
            }
        }

        internal void AddInternal(int lcid, String value)
        {
            // Unlike the indexer, this writes even an unchanged or null value and does not call
            // SetPropertyBase, but it still notifies the observer.
            var id = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);

            if (!this._values.ContainsKey(id))
            {
                this._values.Add(id, value);
                this.OnInsertComplete(id, value);
            }
            else
            {
                this._values[id] = value;
                this.OnSetComplete(id, value);
            }
        }

        internal void RemoveInternal(int lcid)
        {
            int id;

            // Same two-key removal as Remove, but without marking the owner changed.
            id = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);
            if (this._values.ContainsKey(id))
            {
                this._values.Remove(id);
                this.OnRemoveComplete(id);
            }

            if (this._values.ContainsKey(lcid))
            {
                this._values.Remove(lcid);
                this.OnRemoveComplete(lcid);
            }
        }

        /// <summary>
        /// Prüft ob ein natürlich sprachlicher Namen existiert.
        /// </summary>
        /// <param name="lcid">Sprach ID</param>
        /// <returns>True wenn Sprach ID existiert</returns>
        public bool Contains(int lcid)
        {
            // Checks only the mapped key, so it agrees with what the indexer getter returns.
            int unifiedLanguage = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);
            return this._values.ContainsKey(unifiedLanguage);
        }

        #region internal methods

        /// <summary>
        /// Shared by every mutation path; each helper is a no-op while no observer is set.
        /// </summary>
        private void OnRemoveComplete(int lcid)
        {
            if (this._observer != null)
            {
                this._observer.OnRemoveComplete(lcid);
            }
        }

        private void OnInsertComplete(int lcid, string value)
        {
            if (this._observer != null)
            {
                this._observer.OnInsertComplete(lcid, value);
            }
        }

        private void OnSetComplete(int lcid, string value)
        {
            if (this._observer != null)
            {
                this._observer.OnSetComplete(lcid, value);
            }
        }
        #endregion



    }
}
