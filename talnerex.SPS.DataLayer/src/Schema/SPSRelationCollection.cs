using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    ///     Container für alle SPS-Klassenrelationen
    /// </summary>
    public sealed class SPSRelationCollection : SPSBaseCollection
    {
        #region private variables

        private readonly RelationProtectionManager _protectionManager;

        #endregion

        #region constructors

        /// <summary>
        ///     Standardkonstruktor
        /// </summary>
        /// <param name="manager">Die Schema-Manager Instance</param>
        /// <param name="builder">Die Schema-Builder Instance</param>
        internal SPSRelationCollection(SchemaManager manager, SchemaBuilder builder)
            : base(manager, builder, true)
        {
            // Built once from the manager given at construction.
            _protectionManager = new RelationProtectionManager(manager);
        }

        #endregion constructors

        #region public methods
        /// <summary>
        ///     Indexer-Methode für den direkten Zugriff auf einen Eintrag.
        /// </summary>
        /// <param name="key">Der SPS-Key des zu holenden Eintrags</param>
        public SPSRelation this[System.Guid key]
        {
            get { return (SPSRelation) Dictionary[key]; }
        }

        /// <summary>
        ///     Fügt ein Item zur Collection hinzu
        /// </summary>
        /// <param name="value">Der SPS-Typ der hinzuzufügen ist</param>
        public void Add(SPSRelation value)
        {
            if (value == null)
                throw new System.ArgumentNullException("value");

            base.Add(value);
        }

        /// <summary>
        ///     Liefert die SPS-Instanz in Abhängigkeit vom übergebenen Schlüssel
        /// </summary>
        /// <param name="key">Konkreter Schlüssel bzgl dessen das Objekt geliefert werden soll</param>
        /// <returns>Das gefundene SPSRelation Objekt</returns>
        public SPSRelation FromKey(System.Guid key)
        {
            if (Contains(key))
                return (SPSRelation) Dictionary[key];
            // Falls noch nicht im Schema vorhanden, return null
            return null;
        }

        /// <summary>
        ///     Liefert den SPS-Attribut anhand des übergebenen Namen.
        /// </summary>
        /// <param name="name">Der zu suchende SPS-Name</param>
        /// <returns>Das gefundene SPSRelation oder null</returns>
        public SPSRelation FromName(string name)
        {
            return InternalFromName(name) as SPSRelation;
        }

        /// <summary>
        /// Bestimmt ob die <see cref="SPSRelationCollection"/> den angegebenen Wert enthält.
        /// </summary>
        /// <param name="value">Der zu suchende Wert.</param>
        /// <returns>true wenn der wert vorhanden ist.</returns>
        public bool ContainsValue(SPSRelation value)
        {
            return base.ContainsValue(value);
        }

        #endregion public methods

        #region private bzw. protected methods
        /// <summary>
        /// Runs only on the checked add path. The class-kind test below applies only while the
        /// engine is protected.
        /// </summary>
        protected override void InsertCheck(object objectKey, object objectValue)
        {
            #region Check Params

            var value = (SPSRelation) objectValue;

            #endregion Check Params
            #region Check SPSAttribute-Parameter

            // Rejects the relation when either side is outside the allowed class kinds or either
            // side is named "BasicSchemaObjectType". The right side additionally accepts
            // ViewBasedClass.
            if ( ((value.LeftSPSClass.ClassType != ObjectClassType.CustomTypeClass && 
                value.LeftSPSClass.ClassType != ObjectClassType.CustomClass && 
                value.LeftSPSClass.ClassType != ObjectClassType.CustomCommonClass && 
                value.LeftSPSClass.ClassType != ObjectClassType.SimpleCustomCommonClass && 
                value.LeftSPSClass.ClassType != ObjectClassType.SimpleCustomTypeClass &&
                value.LeftSPSClass.ClassType != ObjectClassType.StagingClass) || 
                (value.RightSPSClass.ClassType != ObjectClassType.CustomTypeClass && 
                value.RightSPSClass.ClassType != ObjectClassType.CustomClass && 
                value.RightSPSClass.ClassType != ObjectClassType.CustomCommonClass && 
                value.RightSPSClass.ClassType != ObjectClassType.SimpleCustomCommonClass && 
                value.RightSPSClass.ClassType != ObjectClassType.SimpleCustomTypeClass && 
                value.RightSPSClass.ClassType != ObjectClassType.ViewBasedClass &&
                value.RightSPSClass.ClassType != ObjectClassType.StagingClass) || 
                (value.LeftSPSClass.Name == "BasicSchemaObjectType" || value.RightSPSClass.Name == "BasicSchemaObjectType")) &&
                (SPSDataEngine.Instance().IsProtected )) 
            {
                // Assoziation nicht erlaubt, da eine der Klassen eine interne Klasse ist
                throw new SPSSchemaBuilderException(typeof (SPSRelationCollection),
                                                    "RelationBetweenIllegalClasses");
            }

        #endregion Check SPSAttribute-Parameter
        #region ProtectionManager-Check

        // Runs even when the engine is not protected, so the protection manager can still refuse
        // the pair of class IDs.
        _protectionManager.CheckRelationAddAllowed(value.LeftSPSClass.ID, value.RightSPSClass.ID);

        #endregion ProtectionManager-Check
    }

    protected override void SpecialOnInsert(object objectKey, object objectValue)
        {
            var value = (SPSRelation) objectValue;

            #region Datalayer Hook
            // Only relations without a SchemaObjectRelation are new to the data layer and get the
            // name checks and RelationAdd; others are only stored.
            if (value.SchemaObjectRelation == null)
            {
                // Linke Klasse ist nicht im Updatemodus, also neu angelegt, dann checken:
                // Falls Klasse im Updatemodus, dann kann AttributeName bereits in Klasse vorhanden sein
                if (Builder.Classes.Contains(value.LeftSPSClass.ID))
                {
                    // Name links bereits vorhanden? 
                    if (Builder.Classes[value.LeftSPSClass.ID].AttributeCollection.FromName(value.LeftAttributeName) !=
                        null)
                    {
                        throw new SPSSchemaBuilderException(typeof (SPSRelationCollection),
                                                            "LeftAttributeAlreadInLeftClass",
                                                            new object[] {value.LeftAttributeName, value.LeftSPSClass.Name});
                    }
                }
                // Der rechtsparameter kann nicht geprüft werden, wenn dieser aus einem 
                // bestehenden baseAttribut verwendet wird, da es sich um einen rekursiven
                //

                // Rechte Klasse ist nicht im Updatemodus, also neu angelegt, dann checken:
                // Falls Klasse im Updatemodus, dann kann AttributeName bereits in Klasse vorhanden sein
                // Name rechts bereits vorhanden?
                if (Builder.Classes.Contains(value.RightSPSClass.ID) && !value.UseExistingRightAttribute)
                {
                    // The right-side name clash is skipped when an existing right attribute is
                    // reused or the right class is view-based.
                    if (Builder.Classes[value.RightSPSClass.ID].AttributeCollection.FromName(value.RightAttributeName) !=
                        null && !(value.RightSPSClass.ClassType == ObjectClassType.ViewBasedClass))
                    {
                        throw new SPSSchemaBuilderException(typeof (SPSRelationCollection),
                                                            "RightAttributeAlreadInRightClass",
                                                            new object[]
                                                                {value.RightAttributeName, value.RightSPSClass.Name});
                    }
                }

                // Relation mit gleichem Namen bereits vorhanden?
                if (Manager.ObjectRelations.Contains(value.Name))
                {
                    throw new SPSSchemaBuilderException(typeof (SPSRelationCollection), "RelationWithNameExists",
                                                        new object[] {value.Name});
                }

                // Relation mit gleichem ID bereits vorhanden?
                if (Manager.ObjectRelations.Contains(value.ID))
                {
                    throw new SPSSchemaBuilderException(typeof (SPSRelationCollection), "RelationWithIDExists",
                                                        new object[] {value.ID});
                }

                // die Relation im DataLayer anlegen 
                Builder.ExecuteCommand(new RelationAdd(Manager, Builder, value));
            }
            #endregion
        }

        protected override void SpecialOnRemove(object objectKey, object objectValue)
        {
            var value = (SPSRelation) objectValue;

            #region Datalayer Hook

            // Unlike types and attributes, every relation removed outside initialize mode issues
            // RelationRemove, with no test for data-layer presence.
            Builder.ExecuteCommand(new RelationRemove(Manager, Builder, value));

            #endregion
        }

        /// <summary>
        /// Removal is refused when the engine is protected, either class is outside the allowed
        /// kinds or is named "BasicSchemaObjectType", and the relation itself is not of kind
        /// Staging. On the remove side a Staging InternalType stands where the insert side used
        /// StagingClass.
        /// </summary>
        protected override void RemoveCheck(object objectKey, object objectValue)
        {
            var value = (SPSRelation) objectValue;

            #region Relationenberechtigung prüfen

            if (
                ((value.LeftSPSClass.ClassType != ObjectClassType.CustomTypeClass &&
                 value.LeftSPSClass.ClassType != ObjectClassType.CustomClass &&
                 value.LeftSPSClass.ClassType != ObjectClassType.CustomCommonClass &&
                 value.LeftSPSClass.ClassType != ObjectClassType.SimpleCustomCommonClass && 
                 value.LeftSPSClass.ClassType != ObjectClassType.SimpleCustomTypeClass &&
                 value.LeftSPSClass.InternalType != InternalType.Staging) ||
                (value.RightSPSClass.ClassType != ObjectClassType.CustomTypeClass &&
                 value.RightSPSClass.ClassType != ObjectClassType.CustomClass &&
                 value.RightSPSClass.ClassType != ObjectClassType.CustomCommonClass &&
                 value.RightSPSClass.ClassType != ObjectClassType.SimpleCustomCommonClass && 
                 value.RightSPSClass.ClassType != ObjectClassType.SimpleCustomTypeClass &&
                 value.RightSPSClass.ClassType != ObjectClassType.ViewBasedClass &&
                 value.RightSPSClass.InternalType != InternalType.Staging ||
                 (value.LeftSPSClass.Name == "BasicSchemaObjectType" || value.RightSPSClass.Name == "BasicSchemaObjectType"))) &&
                (SPSDataEngine.Instance().IsProtected) && value.InternalType != InternalType.Staging)
            {
                throw new SPSSchemaBuilderException(typeof (SPSRelationCollection), "RelationRemoveIllegalClass");
            }

            #endregion Relationenberechtigung prüfen
            #region ProtectionManager-Check

            // Runs regardless of the protected flag, after the class-kind test.
            _protectionManager.CheckRelationRemoveAllowed(value.ID);

            #endregion ProtectionManager-Check
        }
        #endregion
    }
}
