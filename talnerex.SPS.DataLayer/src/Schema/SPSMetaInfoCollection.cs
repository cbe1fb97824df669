using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    /// Container für alle Meta-Infos zu einem <see cref="SPSBase"/>.
    /// </summary>
    public sealed class SPSMetaInfoCollection : System.Collections.DictionaryBase
    {
        #region private variables

        /// <summary>
        /// Die <see cref="SPSBase"/>-Instanz zu der die <see cref="SPSMetaInfoCollection"/> gehört.
        /// </summary>
        private readonly SPSBase _containingSPSBase;

        /// <summary>
        /// Ist die Collection in der Initialisierung?
        /// </summary>
        private bool _isInitialize;

        #endregion private variables

        #region constructors

        /// <summary>
        /// Initialisiert eine Instanz der <see cref="SPSMetaInfoCollection"/> Klasse.
        /// </summary>
        /// <param name="containingSPSBase">Die <see cref="SPSBase"/> zu der die Collection gehört.</param>
        internal SPSMetaInfoCollection(SPSBase containingSPSBase)
        {
            // While false, every change that alters a value issues a MetaInfoSetCommand.
            _isInitialize = false;
            _containingSPSBase = containingSPSBase;
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Indexer-Methode für den zugriff auf einen Meta-Info Eintrag.
        /// </summary>
        /// <param name="key">Der Name der Meta-Info</param>
        public string this[string key]
        {
            get
            {
                if (key == null) throw new System.ArgumentNullException("key");
                return (string)Dictionary[key];
            }
            set
            {
                if (key == null) throw new System.ArgumentNullException("key");
                // The length check comes first, so an oversized value is never stored and no
                // command is sent.
                CheckValueToLong(key, value);
                Dictionary[key] = value;
            }
        }

        /// <summary>
        ///     Fügt ein Item zur Collection hinzu
        /// </summary>
        /// <param name="name">Der Name der Meta-Info</param>
        /// <param name="value">Der Wert der Meta-Info</param>
        public void Add(string name, string value)
        {
            if (name == null)
                throw new System.ArgumentNullException("name");
            CheckValueToLong(name, value);
            Dictionary.Add(name, value);
        }

        /// <summary>
        /// Null passes; a value one character over SchemaMetaInfo.MaxValueSize throws and reports
        /// the name, the limit and the actual length.
        /// </summary>
        private void CheckValueToLong(string name, string value)
        {
            if (value != null && value.Length > SchemaMetaInfo.MaxValueSize)
                throw new SPSSchemaBuilderException("Schema.MetaInfo.MetaInfoToLong", name,SchemaMetaInfo.MaxValueSize,value.Length);
        }

        /// <summary>
        ///     Fügt ein Item zur Collection hinzu, ohne entsprechende Commands auszulösen
        /// </summary>
        /// <param name="name">Der Name der Meta-Info</param>
        /// <param name="value">Der Wert der Meta-Info</param>
        internal void AddInternal(string name, string value)
        {
            try
            {
                _isInitialize = true;
                Dictionary.Add(name, value);
            }
            finally
            {
                // Reset in finally so a failing add cannot silence commands for later edits.
                _isInitialize = false;
            }
        }

        /// <summary>
        /// Ermittelt, ob die <see cref="SPSMetaInfoCollection"/> einen bestimmten SPS-Key besitzt.
        /// </summary>
        /// <param name="key">Der zu suchende SPS-Key.</param>
        /// <returns>true wenn die <see cref="SPSMetaInfoCollection"/> den angegebenen SPS-Key enthält.</returns>
        public bool Contains(string key)
        {
            if (key == null) throw new System.ArgumentNullException("key");
            return Dictionary.Contains(key);
        }

        /// <summary>
        /// Ermittelt, ob die <see cref="SPSMetaInfoCollection"/> einen bestimmten SPS-Key besitzt.
        /// </summary>
        /// <param name="key">Der zu suchende SPS-Key.</param>
        /// <returns>true wenn die <see cref="SPSMetaInfoCollection"/> den angegebenen SPS-Key enthält.</returns>
        public bool ContainsKey(string key)
        {
            if (key == null) throw new System.ArgumentNullException("key");
            return Dictionary.Contains(key);
        }

        /// <summary>
        /// Entfernt den Eintrag mit dem angegebenen SPS-Key aus der Auflistung.
        /// </summary>
        /// <param name="key">Der zu löschende SPS-Key.</param>
        public void Remove(string key)
        {
            if (key == null) throw new System.ArgumentNullException("key");
            Dictionary.Remove(key);
        }

        /// <summary>
        ///     Entfernt einen Eintrag aus der Collection ohne die Commands auszulösen
        /// </summary>
        /// <param name="key">Das zu löschende Item</param>
        internal void RemoveInternal(string key)
        {
            try
            {
                _isInitialize = true;
                Dictionary.Remove(key);
            }
            finally
            {
                _isInitialize = false;
            }
        }

        /// <summary>
        ///     Setzt einen Meta-Info Wert ohne das Command auszulösen
        /// </summary>
        /// <param name="name">Der Name der Meta-Info</param>
        /// <param name="value">Der neue Wert der Meta-Info</param>
        internal void SetInternal(string name, string value)
        {
            try
            {
                _isInitialize = true;
                Dictionary[name] = value;
            }
            finally
            {
                _isInitialize = false;
            }
        }

        /// <summary>
        /// Gruppen Name Objekte in der <see cref="SPSMetaInfoCollection"/> SPSCollection.
        /// </summary>
        public System.Collections.ICollection Keys
        {
            get { return Dictionary.Keys; }
        }

        /// <summary>
        /// Gibt den Inhalt der <see cref="SPS.DataLayer.Schema.SPSMetaInfoCollection"/> SPSCollection zurück.
        /// </summary>
        public System.Collections.ICollection Values
        {
            get { return Dictionary.Values; }
        }

        /// <summary>
        /// Gibt eine Aufzählung zurück, die diese <see cref="SPSMetaInfoCollection"/> durchläuft.
        /// </summary>
        /// <returns>Eine <see cref="System.Collections.IEnumerator"/> die die <see cref="SPSMetaInfoCollection"/> durchläuft.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return Dictionary.Values.GetEnumerator();
        }
        #endregion public methods

        #region private bzw. protected methods

        /// <summary>
        /// Führt bestimmte für Einfügen im DataLayer notwendige Aktionen durch
        /// </summary>
        /// <param name="objectKey">Der Key des einzufügenden Objektes</param>
        /// <param name="objectValue">Der Value des einzufügenden Objektes</param>
        protected override void OnInsert(object objectKey, object objectValue)
        {
            OnSet(objectKey, null, objectValue);
        }

        /// <summary>
        /// Führt bestimmte für Remove im DataLayer notwendige Aktionen an
        /// </summary>
        /// <param name="objectKey">Der Key des einzufügenden Objektes</param>
        /// <param name="objectValue">Der Value des einzufügenden Objektes</param>
        protected override void OnRemove(object objectKey, object objectValue)
        {
            OnSet(objectKey, objectValue, null);
        }

        /// <summary>
        /// Führt bestimmte für Set im DataLayer notwendige Aktionen an
        /// </summary>
        /// <param name="objectKey">Der Key des einzufügenden Objektes</param>
        /// <param name="oldObjectValue">Der Alte-Value des einzufügenden Objektes</param>
        /// <param name="newObjectValue">Der Neu-Value des einzufügenden Objektes</param>
        protected override void OnSet(object objectKey, object oldObjectValue, object newObjectValue)
        {
            var key = (string) objectKey;
            var oldValue = (string) oldObjectValue;
            var newValue = (string) newObjectValue;

            #region CheckParams

            // String equality compares content, so assigning the same text again, or null over
            // null, sends no command.
            if (newValue == oldValue)
                return;

            #endregion CheckParams

            if (!_isInitialize)
            {
                // auch MetaInfo für interne Klassen kann geändert werden
                // deshalb Check, ob Objekt neu angelegt wird
                // Bei SPSType verhindert die Fabrik die Weiterverarbeitung
                if (_containingSPSBase.InternalObject != null)
                {
                    #region MetaInfoSet-Command
                    _containingSPSBase.Builder.ExecuteCommand(new MetaInfoSetCommand(_containingSPSBase.Manager,
                                                                                      _containingSPSBase.Builder,
                                                                                      _containingSPSBase, key, newValue));

                    #endregion
                }
            }
        }

        #endregion private bzw. protected methods
    }
}
