/*
 * Holds the attributes of one SPSClass, keyed by ID and indexed by name (case-insensitive) through
 * the base class. An add goes through the base OnInsert sequence. InsertCheck rejects the
 * attribute when the schema is protected, when it is a currency code, when its name is invalid, or
 * when the ProtectionManager refuses it. SpecialOnInsert then issues an AttributeAdd command when
 * the class has a SchemaObjectClass and the attribute has no SchemaObjectAttribute yet. Finally
 * SpecialOnCollectionInsert links the attribute back to this collection and builder. Removal uses
 * RemoveCheck and an AttributeRemove command in the same way.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    ///     Container für alle SPS-<see cref="SPSAttribute"/>-Instanzen.
    /// </summary>
    public sealed class SPSAttributeCollection : SPSBaseCollection
    {
        #region private variables

        /// <summary>
        /// Die <see cref="SPSClass"/> für die die Collection besteht.
        /// </summary>
        private readonly SPSClass containingClass;

        #endregion private variables

        #region constructors

        /// <summary>
        /// Initialisiert eine Instanz der <see cref="SPSAttributeCollection"/> Klasse.
        /// </summary>
        /// <param name="containingClass">Die zu der die Collection gehört.</param>
        /// <param name="builder">Die zu verwendende <see cref="SchemaBuilder"/>-Instanz.</param>
        internal SPSAttributeCollection(SPSClass containingClass, SchemaBuilder builder)
            : base(null, builder, true)
        {
            // The containing class must not be null; the next line dereferences it.
            this.containingClass = containingClass;

            // The base constructor received a null manager, so the manager is taken from the
            // containing class here.
            Manager = containingClass.Manager;
        }

        #endregion constructors

        #region manager project

        /// <summary>
        /// Overridden so that a builder swap reaches every attribute already stored, not only the
        /// collection itself.
        /// </summary>
        internal override SchemaBuilder Builder
        {
            get { return base.Builder; }
            set
            {
                base.Builder = value;
                foreach (SPSAttribute a in Dictionary.Values)
                {
                    a.Builder = value;
                }
            }
        }

        /// <summary>
        ///     Gets/Sets the attribute collection for this collection.
        /// </summary>
        internal SPSClass ContainingClass
        {
            get { return containingClass; }
        }

        #endregion manager project

        #region public methods

        /// <summary>
        ///     Indexer-Methode für den direkten Zugriff auf einen Eintrag.
        /// </summary>
        /// <param name="key">Der SPS-Key des zu holenden Eintrags</param>
        /// <returns>Die gefundene SPS-Attribut Instanz</returns>
        public SPSAttribute this[Guid key]
        {
            // DictionaryBase is backed by a Hashtable, so an unknown key yields null rather than
            // an exception.
            get { return (SPSAttribute) Dictionary[key]; }
        }

        /// <summary>
        ///     Standardkonstruktor
        /// </summary>
        /// <param name="value">Der zu hinzufügende SPS-Eintrag</param>
        public void Add(SPSAttribute value)
        {
            // A null value would fail later in the base class when value.ID is read, so it is
            // rejected up front with a clear exception.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The ID and name checks run before base.Add, so a duplicate raises a schema-specific
            // exception rather than the base's ArgumentException. The name comparison is
            // case-insensitive, so "Price" collides with "price".
            if (Contains(value.ID))
            {
                throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeWithIDInCollection",
                                                    new object[] {value.ID});
            }
            if (Contains(value.Name))
            {
                throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeWithNameInCollection",
                                                    new object[] {value.Name});
            }
            // Triggers OnInsert and the hooks below; the name index is filled only if none of them
            // throws.
            base.Add(value);
        }

        /// <summary>
        /// Bestimmt ob die <see cref="SPSAttributeCollection"/> den angegebenen Wert enthält.
        /// </summary>
        /// <param name="value">Der zu suchende Wert.</param>
        /// <returns>true wenn der wert vorhanden ist.</returns>
        public bool ContainsValue(SPSAttribute value)
        {
            // Compares by reference, so an equal but distinct attribute instance gives false.
            return base.ContainsValue(value);
        }

        /// <summary>
        ///     Liefert C die SPS-Instanz in Abhängigkeit vom übergebenen Schlüssel.
        /// </summary>
        /// <param name="key">Konkreter Schlüssel (ID) bzgl dessen das Objekt geliefert werden soll</param>
        /// <returns>Das gefundene SPSAttribut</returns>
        public SPSAttribute FromKey(Guid key)
        {
            return this[key];
        }

        /// <summary>
        ///     Liefert den SPS-Attribut anhand des übergebenen Namen.
        /// </summary>
        /// <param name="name">Der zu suchende SPS-Name</param>
        /// <returns>Das gefundene SPSAttribute oder null</returns>
        public SPSAttribute FromName(string name)
        {
            // Returns null for an unknown name.
            return InternalFromName(name) as SPSAttribute;
        }

        #endregion public methods

        #region private bzw. protected methods

        protected override void InsertCheck(object objectKey, object objectValue)
        {
            #region CheckParams

            // A value that is not an SPSAttribute throws InvalidCastException here and aborts the
            // insert.
            var value = (SPSAttribute) objectValue;

            #endregion CheckParams
            #region Prüfung auf geschützte Schema-Klasse

            // Attributes cannot be added to internal schema classes while the engine is protected.
            if (containingClass.IsInternalSchema && SPSDataEngine.Instance().IsProtected)
                throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeAddToSchemaClass");

            #endregion Prüfung auf geschützte Schema-Klasse

            //CurrencyCodes dürfen nur in DerivedAttributes angelegt werden
            if (value.AttributeValueType == AttributeType.CurrencyCode)
                throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeCurrencyCodeAdd",
                                                    new object[] {value.Name});

            #region prüfung Attributnamen

            // The base OnInsert skips the name check when DelayNameCheck is set, so non-internal
            // attributes are checked here instead. Attributes of view-based classes are exempt.
            if (value.IsInternalType == InternalType.NotInternal && value.DelayNameCheck)
            {
                if (containingClass.ClassType != ObjectClassType.ViewBasedClass)
                {
                    // Regex-Prüfung für Attributnamen
                    if (!SchemaBuilder.IsValidName(value.Name))
                        throw new SPSSchemaBuilderException(typeof (SPSBase), "InvalidSchemaEntityName", value.Name);
                }
            }
            #endregion prüfung Attributnamen

            #region ProtectionManager-Check

            // Runs last, so the cheaper local rules reject an attribute first. Any exception
            // thrown before the item is stored keeps it out of the collection.
            ContainingClass.ProtectionManager.CheckIsAllowedToAddAttribute(containingClass.ID);

            #endregion ProtectionManager-Check
        }

        protected override void SpecialOnCollectionInsert(object objectKey, object objectValue)
        {
            var value = (SPSAttribute) objectValue;

            // Runs even for AddOnlyToCollection and InternalAdd, so every stored attribute points
            // back to this collection.
            value.ContainingAttributeCollection = this;
            value.Builder = Builder;
        }

        protected override void SpecialOnInsert(object objectKey, object objectValue)
        {
            var value = (SPSAttribute) objectValue;

            #region Datalayer Hook

            // The data-layer command is issued only when the class is backed by a
            // SchemaObjectClass and the attribute has no SchemaObjectAttribute yet.
            if (containingClass.SchemaObjectClass != null)
            {
                if (value.SchemaObjectAttribute == null)
                {
                    // Attribute-Namen innerhalb der Klasse eindeutig?
                    if (containingClass.SchemaObjectClass.AttributeTable.Contains(value.Name))
                    {
                        // Checks the class's AttributeTable, which can hold names not present in
                        // this collection.
                        throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection),
                                                            "AttributeWithNameExistsInClass",
                                                            new object[] {value.Name, containingClass.Name});
                    }
                    // These links are set before the command runs, because
                    // SpecialOnCollectionInsert sets them only after this method returns.
                    value.ContainingAttributeCollection = this; // für Builder
                    value.Builder = Builder;
                    // If the command throws, the insert is abandoned before the attribute enters
                    // the dictionary.
                    Builder.ExecuteCommand(new AttributeAdd(containingClass.Manager, Builder, containingClass, value));
                }
            }
            #endregion Datalayer Hook
        }

        protected override void RemoveCheck(object objectKey, object objectValue)
        {
            // Runs only for ordinary removals; RemoveOnlyFromCollection and RemoveInternal skip
            // it.
            if (containingClass.IsInternalSchema && SPSDataEngine.Instance().IsProtected)
                throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeRemoveFromSchemaClass");

            // A safe cast is used here, so a null or non-attribute value skips the
            // attribute-specific checks below.
            var value = objectValue as SPSAttribute;
            if (value != null)
            {
                // Auto-numbered and currency-code attributes can never be removed through this
                // collection.
                if (value.AutoNumbering)
                {
                    throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeAutoNumberRemove",
                                                        new object[] {value.Name});
                }
                if (value.AttributeValueType == AttributeType.CurrencyCode)
                {
                    throw new SPSSchemaBuilderException(typeof (SPSAttributeCollection), "AttributeCurrencyCodeRemove",
                                                        new object[] {value.Name});
                }

                #region ProtectionManager-Check

                // Passes both the class ID and the attribute ID to the ProtectionManager.
                ContainingClass.ProtectionManager.CheckIsAllowedToRemoveAttribute(containingClass.ID, value.ID);

                #endregion ProtectionManager-Check
            }
        }

        protected override void SpecialOnRemove(object objectKey, object objectValue)
        {
            var key = (Guid) objectKey;
            var value = (SPSAttribute) objectValue;
            if (value != null)
            {
                // Without a manager on the class, the attribute leaves only the collection and no
                // AttributeRemove command runs.
                if (containingClass.Manager != null)
                {
                    #region Datalayer Hook

                    // Uses this collection's Builder, which the Builder setter keeps in step with
                    // the attributes.
                    Builder.ExecuteCommand(new AttributeRemove(containingClass.Manager, Builder, containingClass, value));

                    #endregion
                }
            }
        }
        #endregion private bzw. protected methods
    }
}
