namespace talnerex.SPS.DataLayer.Query
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a table of expressions, accessible by column name or index
    /// </summary>
    public class ExpressionTable : IEnumerable<KeyValuePair<string, BaseExpression>>
    {
        private readonly List<BaseExpression> _indexedTable;
        private readonly Dictionary<Guid, IExpressionTableObserver> _observerTable;
        private readonly Dictionary<string, BaseExpression> _nameTable;

        /// <summary>
        /// Erzeugt eine Instanz der <see cref="ExpressionTable"/>-Klasse
        /// </summary>
        public ExpressionTable()
        {
            this._indexedTable = new List<BaseExpression>();
            this._observerTable = new Dictionary<Guid, IExpressionTableObserver>();
            this._nameTable = new Dictionary<string, BaseExpression>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Registers an observer which is notified about added and removed expressions.
        /// </summary>
        /// <param name="observer">the observer to register</param>
        /// <returns>the key of the registration, or <see cref="Guid.Empty"/> if no observer was given</returns>
        internal Guid AddObserver(IExpressionTableObserver observer)
        {
            if (observer == null)
            {
                return Guid.Empty;
            }
            // The returned key is the only handle for RemoveObserver; a null observer is never
            // registered and gets Guid.Empty.
            Guid updateType = SequentialGuid.NewSqlGuid();
            this._observerTable.Add(updateType, observer);
            return updateType;
        }


        /// <summary>
        /// Removes an observer registered with <see cref="AddObserver"/>.
        /// </summary>
        /// <param name="key">the key returned by <see cref="AddObserver"/></param>
        /// <returns>the removed observer, or null if the key is unknown</returns>
        internal IExpressionTableObserver RemoveObserver(Guid key)
        {
            if (!this._observerTable.ContainsKey(key))
            {
                return null;
            }
            IExpressionTableObserver observer = this._observerTable[key];
            this._observerTable.Remove(key);
            return observer;
        }


        /// <summary>
        /// Gets a value which specifies a <see cref="BaseExpression"/> via its key column
        /// </summary>
        public BaseExpression this[string key]
        {
            get
            {
                return this._nameTable[key];
            }
        }

        /// <summary>
        /// Gets or sets a value which specifies a <see cref="BaseExpression"/> via its index
        /// </summary>
        public BaseExpression this[int index]
        {
            get
            {
                return this._indexedTable[index];
            }
            internal set
            {
                // Replacing by index keeps the name map in step: the old name is dropped only when
                // the column name changes, then the new entry is stored under its name. If the new
                // name already belongs to another entry, that entry leaves the name map but stays
                // in the list, so Count (taken from the name map) falls below the list length. No
                // observer is told of a replacement.
                BaseExpression oldExpression = _indexedTable[index];
                _indexedTable[index] = value;

                if (oldExpression.DataSetColumnName != value.DataSetColumnName)
                {
                    this._nameTable.Remove(oldExpression.DataSetColumnName);
                }
                this._nameTable[value.DataSetColumnName] = value;
            }
        }

        /// <summary>
        /// Fügt eine Expression an das Ende der ExpressionTable hinzu
        /// </summary>
        public void Add(BaseExpression value)
        {
            // The name map is filled first so that a duplicate column name (compared ignoring
            // case) throws before the list changes; swapping the two lines would leave an extra
            // list entry that has no name.
            this._nameTable.Add(value.DataSetColumnName, value);
            this._indexedTable.Add(value);
            foreach (IExpressionTableObserver observer in this._observerTable.Values)
            {
                // The position given to observers is that of the new last entry, e.g. 2 after
                // adding to a table that held two expressions.
                observer.OnAdd(value, value.DataSetColumnName, this._indexedTable.Count - 1);
            }
        }

        /// <summary>
        /// Fügt alle <see cref="BaseExpression"/>-Instanzen von der übergebenen
        /// <see cref="ExpressionTable"/>-Instanz der eigenen Instanz hinzu
        /// </summary>
        /// <param name="expressionTable"></param>
        public void Add(ExpressionTable expressionTable)
        {
            if (expressionTable != null)
            {
                // Entries are copied by index in list order, so the copies keep the source order;
                // each is cloned so that the two tables never share an expression instance.
                for (int i = 0; i < expressionTable.Count; i++)
                {
                    BaseExpression expr = expressionTable[i];
                    if (expr != null)
                    {
                        this.Add(expr.Clone(0));
                    }
                }
            }
        }

        /// <summary>
        /// Prüft auf Existenz einer <see cref="BaseExpression"/>-Instanz in der Tabelle
        /// </summary>
        public bool Contains(string key)
        {
            return this._nameTable.ContainsKey(key);
        }

        /// <summary>
        /// enthält die Anzahl der Einträge der Tabelle
        /// </summary>
        public int Count
        {
            get
            {
                // Count is taken from the name map; indexing with positions up to Count - 1
                // matches the list only while both collections hold the same entries.
                return this._nameTable.Count;
            }
        }

        /// <summary>
        /// Löscht die Einträge der Tabelle
        /// </summary>
        public void Clear()
        {
            this._nameTable.Clear();
            // Clear does not notify observers, unlike Add and Remove.
            this._indexedTable.Clear();
        }

        /// <summary>
        /// Löscht den Eintrag mit dem angegebenen Schlüssel aus der Tabelle
        /// </summary>
        public void Remove(string key)
        {
            // An unknown key throws KeyNotFoundException from the name lookup before anything is
            // removed.
            BaseExpression oldExpression = this[key];
            this._nameTable.Remove(key);
            this._indexedTable.Remove(oldExpression);
            foreach (IExpressionTableObserver observer in this._observerTable.Values)
            {
                // Observers receive the count after removal, not the removed entry's former
                // position.
                observer.OnRemove(oldExpression, key, this._indexedTable.Count);
            }
        }

        /// <summary>
        /// liefert einen Enumerator über die Expressions der Tabelle.
        /// </summary>
        /// <returns>der Enumerator</returns>
        public Dictionary<string, BaseExpression>.ValueCollection.Enumerator GetEnumerator()
        {
            // Enumeration follows the name map, not the index order.
            return this._nameTable.Values.GetEnumerator();
        }

        IEnumerator<KeyValuePair<string, BaseExpression>> IEnumerable<KeyValuePair<string, BaseExpression>>.GetEnumerator()
        {
            return this._nameTable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._nameTable.GetEnumerator();
        }
    }
}
