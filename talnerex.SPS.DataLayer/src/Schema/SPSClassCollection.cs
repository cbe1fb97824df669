using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    ///     Container für alle SPS-Klasseninstanzen
    /// </summary>
    public sealed class SPSClassCollection : SPSBaseCollection
    {
        #region Constructors

        /// <summary>
        /// Initialisiert eine Instanz der <see cref="SPSClassCollection"/> Klasse.
        /// </summary>
        /// <param name="manager">Die Instanz des <see cref="SchemaManager"/>.</param>
        /// <param name="builder">The Instance of the <see cref="SchemaBuilder"/>.</param>
        /// <param name="withNames">true if the collection should hold a sorted list of the names also. False else.</param>
        internal SPSClassCollection(SchemaManager manager, SchemaBuilder builder,bool withNames) : base(manager, builder, withNames)
        {
        }

        /// <summary>
        /// Initialisiert eine Instanz der <see cref="SPSClassCollection"/> Klasse.
        /// </summary>
        /// <param name="manager">Die Instanz des <see cref="SchemaManager"/>.</param>
        /// <param name="builder">The Instance of the <see cref="SchemaBuilder"/>.</param>
        internal SPSClassCollection(SchemaManager manager, SchemaBuilder builder) :this(manager,builder,true)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        ///     Indexer-Methode für den direkten Zugriff auf einen Eintrag.
        /// </summary>
        /// <param name="key">Der SPS-Key des zu holenden Eintrags</param>
        /// <returns>Die gefundene SPS - Klasseninstanz</returns>
        public SPSClass this[System.Guid key]
        {
            // A missing key yields null from the hashtable, so a failed lookup shows up only at
            // the point of use.
            get { return (SPSClass) Dictionary[key]; }
        }

        /// <summary>
        ///     Liefert die SPS-Klasse anhand des übergebenen ID.
        /// </summary>
        /// <param name="key">Der zu suchende SPS-Key.</param>
        /// <returns>Entweder die gefundene SPSClass oder null</returns>
        public SPSClass FromKey(System.Guid key)
        {
            if (Contains(key))
                return (SPSClass) Dictionary[key];
            // Falls noch nicht im Schema vorhanden, return null
            return null;
        }

        /// <summary>
        ///     Liefert die SPS-Klasse anhand des übergebenen Namens.
        /// </summary>
        /// <param name="name">Der zu suchende SPS-Name</param>
        /// <returns>Entweder die gefundene SPSClass oder null</returns>
        public SPSClass FromName(string name)
        {
            return InternalFromName(name) as SPSClass;
        }

        /// <summary>
        ///     Fügt ein Item zur Collection hinzu.
        /// </summary>
        /// <param name="value">Das hinzuzufügende Item.</param>
        public void Add(SPSClass value)
        {
            // Checked here because base.Add reads value.ID before anything else and would throw a
            // NullReferenceException.
            if (value == null)
                throw new System.ArgumentNullException("value");

            base.Add(value);
        }

        /// <summary>
        /// Bestimmt ob die SPSClassCollection den angegebenen Wert enthält.
        /// </summary>
        /// <param name="value">Der zu suchende Wert.</param>
        /// <returns>true wenn der Wert vorhanden ist.</returns>
        public bool ContainsValue(SPSClass value)
        {
            return base.ContainsValue(value);
        }

        /// <summary>
        /// Classes need no extra layer work on insert or remove; the base checks and events are all
        /// that run.
        /// </summary>
        protected override void SpecialOnInsert(object objectKey, object objectValue)
        {
        }

        protected override void SpecialOnRemove(object objectKey, object objectValue)
        {
        }
        #endregion
    }
}
