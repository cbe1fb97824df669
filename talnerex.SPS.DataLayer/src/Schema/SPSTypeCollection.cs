using System;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    ///     Container für alle SPS-Type-Instanzen
    /// </summary>
    public sealed class SPSTypeCollection : SPSBaseCollection
    {
        #region Fields

        private readonly TypeProtectionManager _protectionManager;

        #endregion

        #region constructors

        /// <summary>
        ///     Standardkonstruktor
        /// </summary>
        /// <param name="manager">Die Schema Manager Instance</param>
        /// <param name="builder">Die Schema Builder Instance</param>
        internal SPSTypeCollection(SchemaManager manager, SchemaBuilder builder)
            : base(manager, builder, true)
        {
            // Built once per collection from the manager passed in, not from the Manager property
            // set later.
            _protectionManager = new TypeProtectionManager(manager);
        }

        #endregion constructors

        #region public methods
        /// <summary>
        ///     Indexer-Methode für den direkten Zugriff auf einen Eintrag.
        /// </summary>
        /// <param name="key">Der Schlüssel des zu holenden Eintrags</param>
        public SPSType this[Guid key]
        {
            // A missing key yields null, while FromKey tests the key first.
            get { return (SPSType) Dictionary[key]; }
        }

        /// <summary>
        ///     Liefert den Eintrag zum gegebenen Schlüssel, falls vorhanden.
        /// </summary>
        /// <param name="key">Der SPS-Key des SPSType</param>
        /// <returns>Der gefundene SPSType, andernfalls null.</returns>
        public SPSType FromKey(Guid key)
        {
            if (Contains(key))
                return (SPSType) Dictionary[key];
            // Falls noch nicht im Schema vorhanden, return null
            return null;
        }

        /// <summary>
        ///     Liefert den SPS-Type mit dem übergebenen Namen
        /// </summary>
        /// <param name="name">Der Name des SPS-Type</param>
        /// <returns>Die gefundene SPSType-Instanz, andernfalls null.</returns>
        public SPSType FromName(string name)
        {
            return InternalFromName(name) as SPSType;
        }

        /// <summary>
        ///     Fügt ein Item zur Collection hinzu
        /// </summary>
        /// <param name="value">Der SPS-Typ der hinzuzufügen ist</param>
        public void Add(SPSType value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            base.Add(value);
        }

        /// <summary>
        /// Bestimmt ob die SPSTypeCollection den angegebenen Wert enthält.
        /// </summary>
        /// <param name="value">Der zu suchende Wert.</param>
        /// <returns>true wenn der Wert vorhanden ist.</returns>
        public bool ContainsValue(SPSType value)
        {
            return base.ContainsValue(value);
        }

        #endregion public methods

        #region private bzw. protected methods

        /// <summary>
        ///     Führt bestimmte für Einfügen im DataLayer notwendige Aktionen durch
        /// </summary>
        /// <param name="objectKey">Der Key des einzufügenden Objektes</param>
        /// <param name="objectValue">Der Value des einzufügenden Objektes</param>
        protected override void SpecialOnInsert(object objectKey, object objectValue)
        {
            var key = (Guid) objectKey;
            var value = (SPSType) objectValue;

            #region Cast auf SPSType
            // A null SchemaObjectType marks a type that is new to the data layer. Types that
            // already have one are only placed in the collection, with no checks or command.
            if (value.SchemaObjectType == null)
            {
                #region Check ob Name eindeutig
                if (Manager.ObjectTypes.Contains(value.Name))
                {
                    throw new SPSSchemaBuilderException(typeof (SPSTypeCollection), "TypeWithNameExists",
                                                        new object[] {value.Name});
                }
                #endregion Check ob Name eindeutig
                #region Check ShortName nicht als Klassenname vorhanden

                // A type may not share its name with a class, since both are looked up by name
                // ignoring case.
                if(Manager.ObjectClasses.Contains(value.Name))
                {
                    throw new SPSSchemaBuilderException(typeof (SPSTypeCollection), "TypeWithNameExistsAsClass",
                                                        new object[] {value.Name});
                }
                #endregion Check ShortName nicht als Klassenname vorhanden

                #region Check ID nicht doppelt vergeben
                // The ID test is made after the name tests, so a duplicate of both reports the
                // name.
                if (Manager.ObjectTypes.Contains(value.ID))
                {
                    throw new SPSSchemaBuilderException(typeof (SPSTypeCollection), "TypeWithIDExists",
                                                        new object[] {value.ID});
                }
                #endregion Check ID nicht doppelt vergeben

                Builder.ExecuteCommand(new TypeAdd(Manager, Builder, value));

                // Reassigned after the command because TypeAdd may run with a different Builder or
                // Manager than the entry held before.
                value.Builder = Builder;
                value.Manager = Manager;
            }
            #endregion Cast auf SPSType
        }

        /// <summary>
        ///     Führt bestimmte für Remove im DataLayer notwendige Aktionen an
        /// </summary>
        /// <param name="objectKey">Der Key des einzufügenden Objektes</param>
        /// <param name="objectValue">Der Value des einzufügenden Objektes</param>
        protected override void SpecialOnRemove(object objectKey, object objectValue)
        {
            var key = (Guid) objectKey;
            var value = (SPSType) objectValue;

            if (value != null)
            {
                #region Cast auf SPSType

                // Only types already present in the data layer are checked against protection and
                // removed there. A type without SchemaObjectType leaves the collection with no
                // command.
                if (value.SchemaObjectType != null)
                {
                    // Runs before TypeRemove, so a forbidden delete throws before any command
                    // executes.
                    _protectionManager.CheckTypeDeleteAllowed(value.ID);
                    Builder.ExecuteCommand(new TypeRemove(Manager, Builder, value));
                }
                #endregion Cast auf SPSType
            }
        }

        #endregion private bzw. protected methods
    }
}
