using System;
using System.Collections;
using System.Globalization;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    /// A typed synchronized collection to access DisplayName of a schema object by the specified culture.
    /// </summary>
    public sealed class SPSCultureInfoCollection : DictionaryBase, ILanguageIndexerObserver
    {
        /// <summary> 
        ///    The containing SPSBase. 
        /// </summary> 
        private readonly SPSBase _containingSPSBase;

        /// <summary> 
        ///    Flag that is used to switch notification to the observer. 
        /// </summary> 
        private bool _suppressObserver;

        /// <summary>
        /// Initializes a new instance of the <b>SPSCultureInfoCollection</b> class with the specified containing <b>SPSBase</b>.
        /// </summary>
        /// <param name="containingSPSBase">The <b>SPSBase</b> is containing this collection that includes DisplayName of schema object.</param>
        internal SPSCultureInfoCollection(SPSBase containingSPSBase)
        {
            // Both this collection and the containing object's DisplayNameIndexer hold the same
            // names. Writes here go to the indexer through OnInsert, OnSet and OnRemove, and the
            // indexer calls back through the ILanguageIndexerObserver methods below.
            _containingSPSBase = containingSPSBase;
            _suppressObserver = false;
        }

        /// <summary>
        /// Gets or sets the DisplayName of a schema object with the current culture.
        /// </summary>
        public string Current
        {
            // Every key goes through GetCultureUsedToStore, so each requested culture maps onto
            // its stored culture. Reading with a culture that has no entry returns null instead of
            // throwing.
            get => this[SPSDataEngine.Instance().GetCultureUsedToStore(System.Threading.Thread.CurrentThread.CurrentUICulture)];
            set => Dictionary[SPSDataEngine.Instance().GetCultureUsedToStore(System.Threading.Thread.CurrentThread.CurrentUICulture)] = value;
        }

        /// <summary>
        /// Gets or sets the DisplayName of a schema object with specified culture.
        /// </summary>
        /// <param name="key">The <b>CultureInfo</b> represents the culture for DisplayName.</param>
        /// <returns>The DisplayName with specified culture.</returns>
        public string this[CultureInfo key]
        {
            get
            {
                // Validate incoming parameter 
                if (key == null)
                    throw new ArgumentNullException("key");

                // The key is mapped to its stored culture before lookup. This lets a caller pass
                // any culture that maps onto a stored one.
                return (string)Dictionary[SPSDataEngine.Instance().GetCultureUsedToStore(key)];
            }
            set
            {
                // Validate incoming parameter 
                if (key == null)
                    throw new ArgumentNullException("key");

                // Contains maps the key the same way, so an existing stored culture is overwritten
                // (firing OnSet) instead of added twice. Adding it twice would throw.
                if (Contains(key))
                    Dictionary[SPSDataEngine.Instance().GetCultureUsedToStore(key)] = value;
                else
                    Add(key, value);
            }
        }

        /// <summary>
        /// Adds a DisplayName with the specified culture while maintaining the culture scope in the dictionary.
        /// </summary>
        /// <param name="key">The <b>CultureInfo</b> represents the culture for DisplayName value.</param>
        /// <param name="value">The DisplayName value to be added.</param>
        public void Add(CultureInfo key, string value)
        {
            // Validate incoming parameter 
            if (key == null)
                throw new ArgumentNullException("key");

            // The dictionary throws if the mapped culture is already present, even when the caller
            // passed a different culture that maps onto it.
            Dictionary.Add(SPSDataEngine.Instance().GetCultureUsedToStore(key), value);
        }

        /// <summary>
        /// Returns a value indicating whether the collection contains the specified culture while maintaining scope of culture information in the dicitionary.
        /// </summary>
        /// <param name="key">The <b>CultureInfo</b> is a key to look up in the dictionary.</param>
        /// <returns><c>true</c> if the dictionary contains a DisplayName with the specified culture; otherwise <c>false</c>.</returns>
        public bool Contains(CultureInfo key)
        {
            // Validate incoming parameter 
            if (key == null)
                throw new ArgumentNullException("key");

            return Dictionary.Contains(SPSDataEngine.Instance().GetCultureUsedToStore(key));
        }

        /// <summary>
        /// Returns a value indicating whether the collection contains the specified culture while maintaining scope of culture information in the dicitionary.
        /// </summary>
        /// <param name="key">The <b>CultureInfo</b> is a key to look up in the dictionary.</param>
        /// <returns><c>true</c> if the dictionary contains a DisplayName with the specified culture; otherwise <c>false</c>.</returns>
        public bool ContainsKey(CultureInfo key)
        {
            // Validate incoming parameter 
            if (key == null)
                throw new ArgumentNullException("key");

            return Dictionary.Contains(SPSDataEngine.Instance().GetCultureUsedToStore(key));
        }

        /// <summary>
        /// Removes the entry with the specified culture from the dictionary while maintaining the culture scope.
        /// </summary>
        /// <param name="key">The <b>CultureInfo</b> is the specified culture to remove.</param>
        public void Remove(CultureInfo key)
        {
            // Validate incoming parameter 
            if (key == null)
                throw new ArgumentNullException("key");

            Dictionary.Remove(SPSDataEngine.Instance().GetCultureUsedToStore(key));
        }

        /// <summary>
        /// Gets a collection containing the keys in the dictionary.
        /// </summary>
        public ICollection Keys => Dictionary.Keys;

        /// <summary>
        /// Gets a collection containing the values in the dictionary.
        /// </summary>
        public ICollection Values => Dictionary.Values;

        /// <summary>
        /// Returns an enumerator that can iterate through a collection, which is <b>string</b>.
        /// </summary>
        public new IEnumerator GetEnumerator()
        {
            return Dictionary.Values.GetEnumerator();
        }

        /// <summary> 
        /// Perform additional custom processes when inserting a element into the collection instance. 
        /// </summary> 
        /// <param name="key">The key of element.</param> 
        /// <param name="value">The value of element.</param> 
        protected override void OnInsert(object key, object value)
        {
            // The keys here are the mapped cultures added through the public methods. If a key
            // were not a CultureInfo, the LCID read below would throw NullReferenceException.
            CultureInfo cultInfoKey = key as CultureInfo;
            string strValue = value as string;

            // Turn off observer 
            try
            {
                // The flag is raised before the indexer is written. When the indexer calls back,
                // OnInsertComplete then returns early instead of writing the same entry into
                // InnerHashtable a second time. The finally block lowers the flag even if the
                // indexer throws.
                _suppressObserver = true;
                _containingSPSBase.DisplayNameIndexer[cultInfoKey.LCID] = strValue;
            }
            finally
            {
                _suppressObserver = false;
            }
        }

        /// <summary> 
        /// Perform additional custom processes when removing an element from the collection instance. 
        /// </summary> 
        /// <param name="key">The key of element.</param> 
        /// <param name="value">The value of element.</param> 
        protected override void OnRemove(object key, object value)
        {
            CultureInfo cultInfoKey = key as CultureInfo;
            
            // Turn off observer 
            try
            {
                // This works the same way as in OnInsert. The flag stops OnRemoveComplete from
                // touching InnerHashtable while DictionaryBase is already removing the entry.
                _suppressObserver = true;
                _containingSPSBase.DisplayNameIndexer.Remove(cultInfoKey.LCID);
            }
            finally
            {
                _suppressObserver = false;
            }
        }

        /// <summary> 
        /// Perform additional custom processes when setting a element in the collection instance. 
        /// </summary> 
        /// <param name="key">The key of element.</param> 
        /// <param name="oldValue">The old value of element.</param> 
        /// <param name="newValue">The new value of element.</param> 
        protected override void OnSet(object key, object oldValue, object newValue)
        {
            CultureInfo cultInfoKey = key as CultureInfo;
            string strNewValue = newValue as string;

            // Turn off observer 
            try
            {
                // The flag stops OnSetComplete from writing InnerHashtable while DictionaryBase
                // performs the set.
                _suppressObserver = true;
                _containingSPSBase.DisplayNameIndexer[cultInfoKey.LCID] = strNewValue;
            }
            finally
            {
                _suppressObserver = false;
            }
        }

        /// <summary> 
        /// Sets the DisplayName of a schema object with specified LCID in the inner hashtable. 
        /// </summary> 
        /// <param name="lcid">The uniqued LCID of a specified culture.</param> 
        /// <param name="value">The DisplayName of a schema object.</param> 
        public void OnInsertComplete(int lcid, string value)
        {
            // This is called by the indexer when a name changed on its side. It writes
            // InnerHashtable directly, so this collection's OnInsert and OnSet hooks do not run
            // and no change is sent back to the indexer.
            if (_suppressObserver)
                return;

            // A new CultureInfo is built from the LCID. The Hashtable finds the existing entry
            // only if CultureInfo equality matches the stored key for that LCID. This LCID is not
            // passed through GetCultureUsedToStore.
            CultureInfo convertedCultureInfo = new CultureInfo(lcid);
            // Sets DisplayName only but do not updates the Attribute's DataRow (because it is an internal call).
            if (InnerHashtable.ContainsKey(convertedCultureInfo))
            {
                InnerHashtable[convertedCultureInfo] = value;
            }
            else
            {
                InnerHashtable.Add(convertedCultureInfo, value);
            }
        }

        /// <summary> 
        /// Removes the DisplayName of a schema object with specified LCID in the inner hashtable. 
        /// </summary> 
        /// <param name="lcid">The uniqued LCID of a specified culture.</param> 
        public void OnRemoveComplete(int lcid)
        {
            // Removing a culture that is absent does nothing. The direct InnerHashtable call skips
            // OnRemove, so the indexer is not called back.
            if (_suppressObserver)
                return;
            
            CultureInfo convertedCultureInfo = new CultureInfo(lcid);

            // Removes the DisplayName only from the inner hashtable.
            if (InnerHashtable.ContainsKey(convertedCultureInfo))
            {
                InnerHashtable.Remove(convertedCultureInfo);
            }
        }

        /// <summary> 
        /// Sets the DisplayName of a schema object with specified LCID in the inner hashtable. 
        /// </summary> 
        /// <param name="lcid">The uniqued LCID of a specified culture.</param> 
        /// <param name="value">The DisplayName of a schema object.</param> 
        public void OnSetComplete(int lcid, string value)
        {
            // This has the same contract as OnInsertComplete: insert or overwrite directly,
            // without notifying the indexer.
            if (_suppressObserver)
                return;

            // Sets the DisplayName of a schema object into the inner hashtable.
            CultureInfo convertedCultureInfo = new CultureInfo(lcid);

            // Sets DisplayName only but do not updates the Attribute's DataRow (because it is an internal call).
            if (InnerHashtable.ContainsKey(convertedCultureInfo))
            {
                InnerHashtable[convertedCultureInfo] = value;
            }
            else
            {
                InnerHashtable.Add(convertedCultureInfo, value);
            }
        }
    }
}
