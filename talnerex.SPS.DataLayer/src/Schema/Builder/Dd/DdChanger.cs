/*
 * Applies schema changes to three stores that must stay in step: the internal schema held by
 * Manager, the metadata records written through Manager.WriteContext, and the database structure
 * changed through SchemaBuilderDb and SchemaBuilderDbRules. It adds attributes, renames classes
 * and attributes, and removes attributes, and it updates the matching SPSClass, SPSAttribute and
 * SPSRelation entries in the SchemaBuilder collections with the RemoveOnly/AddOnly methods.
 * Several operations call back into each other. A class rename also renames the class's language
 * class. An attribute rename also renames its many-to-many partner and its pickup counterpart.
 * Adding a language-dependent attribute creates or reuses a language class, and a currency
 * attribute gets a companion currency-code attribute. Subclasses fill in the two empty rename
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    /// <summary>
    /// RelationHandlingForRenameClass and CommonRulesForRename are empty in this class, so a plain
    /// DdChanger renames a class without touching dependent relation names or common rules.
    /// </summary>
    internal class DdChanger : SchemaCommand
    {
        #region Fields

        // sub-builders
        protected readonly SchemaBuilderObjectRelation SchemaBuilderObjectRelation;
        /// <summary>
        /// This rules builder is created by this changer in its constructor, while the
        /// object-relation builder above is taken from the schema class builder and shared with it.
        /// </summary>
        protected readonly SchemaBuilderDbRules SchemaBuilderDbRules;

        // factories
        protected readonly DdCommandFactory DdCommandFactory;

        #endregion

        #region Constructor

        internal DdChanger(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
            // The factory is used only by RemoveLanguageClass, to get a remover suited to the
            // language class's ClassType.
            DdCommandFactory = new DdCommandFactory(SchemaBuilderSchemaClass);
            SchemaBuilderObjectRelation = schemaBuilderSchemaClass.SchemaBuilderObjectRelation;
            SchemaBuilderDbRules = new SchemaBuilderDbRules(schemaBuilderSchemaClass);
        }

        #endregion

        #region AttributeOperations

        /// <summary>
        /// Builds the internal attribute from the SPS attribute's settings, persists it, creates
        /// its column, registers it with Manager and links it back through
        /// attribute.InternalObject. It then does follow-up work: it adds a pickup relation, a
        /// language-class copy, rebuilt common rules or a currency-code companion, as the attribute
        /// requires. Staging is set when either the class or the attribute is a staging object.
        /// Returns the new internal attribute.
        /// </summary>
        internal ObjectAttribute AddSPSAttributeToClass(SPSAttribute attribute, ObjectClass objectClass)
        {
            var newSPSAttribute = new ObjectAttribute(attribute.ID,
                    attribute.Name,
                    objectClass,
                    attribute.AttributeValueType,
                    attribute.UseForProxy,
                    attribute.AllowNull,
                    Manager)
                    {
                        Description = attribute.Description,
                        PrimaryKey = attribute.PrimaryKey,
                        AttributeLength = attribute.AttributeLength,
                        Scale = attribute.Scale,
                        Precision = attribute.Precision,
                        DefaultValue = attribute.DefaultValue,
                        LanguageDependent = attribute.LanguageDependent,
                        ReadOnly = attribute.ReadOnly,
                        HasIndex = attribute.HasIndex,
                        //do not use objectClass.IsSchemaObject == InternalType.Internal
                        //because instance of SchemaBuilderObjectAttribute opens again schemaclass and must also set internal schema object type occur only conflicts.
                        IsSchemaObject = attribute.IsInternalType,
                        Staging =
                            objectClass.IsSchemaObject == InternalType.Staging
                            || attribute.IsInternalType == InternalType.Staging,
                        DisableHistory = attribute.DisableHistory,
                        AutoIncrement = attribute.AutoIncrement,
                        AutoIncrementSeed = attribute.AutoIncrementSeed,
                        AutoNumbering = attribute.AutoNumbering,
                        ProtectionLevel = attribute.ProtectionLevel,
                        DataProtectionIgnored = attribute.DataProtectionIgnored
                    };

            // The metadata record is written before any database column is created.
            newSPSAttribute.InsertSelf(Manager.WriteContext);

            SchemaBuilderPublicSchemaClass.SetInfosToSchemaClass(attribute, newSPSAttribute);

            // A virtual relation end gets no column, so no pickup relation is built for it either.
            // The pickup relation is added only after AddAttributeToDb, because
            // AddSPSPickupRelation reads this attribute's StoredInSchemaDataAttribute and its
            // table.
            if (attribute.AttributeValueType != AttributeType.VirtualRelationEnd)
            {
                SchemaDataTable schemaDataTable = objectClass.FirstTable;
                SchemaBuilderDb.AddAttributeToDb(newSPSAttribute, null, schemaDataTable, schemaDataTable.StoredIn);
                if (attribute.PickupAttribute == PickupAttribute.Pickup)
                    this.AddSPSPickupRelation(attribute, newSPSAttribute);
            }
            // The link back from the SPS attribute is set before the language-dependency step
            // below, which starts from the SPS attribute.
            attribute.InternalObject = newSPSAttribute;
            //add attribute information to SchemaClass.
            SchemaBuilderPublicSchemaClass.SetInfosToSchemaClass(attribute, newSPSAttribute);

            // Registering the attribute by ID lets later lookups such as RenameSPSAttribute find
            // it through Manager.ObjectAttributes.
            Manager.ObjectAttributes.Add(newSPSAttribute);

            // Sprachabhängiges Attribut ist neu.
            if (attribute.LanguageDependent == LanguageDependent.Supported)
            {
                // Adds a nullable internal copy of this attribute to the class's language class
                // and creates that language class first if it does not exist yet.
                SetLanguageDependencySPSAttribute(attribute);
            }

            // Common rules of a common class are rebuilt only for attributes that can take part in
            // them. Timestamps, expression GUIDs, unknown types and virtual relation ends are
            // skipped. The false argument differs from CommonRulesForRename in
            // DdChangerCommonClass, which passes true.
            if ((objectClass.ClassType == ObjectClassType.CustomCommonClass
                    || objectClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
                && newSPSAttribute.IsTimeStamp != AttributeTimeStamp.TimeStamp
                && newSPSAttribute.AttributeValueType != AttributeType.ExpressionGuidType
                && newSPSAttribute.AttributeValueType != AttributeType.Unknown
                && newSPSAttribute.AttributeValueType != AttributeType.VirtualRelationEnd)
            {
                var schemaBuilderDbRules = new SchemaBuilderDbRules(SchemaBuilderSchemaClass);
                schemaBuilderDbRules.AddCommonRulesToDb(objectClass, false, objectClass.FirstTable.StoredIn);
            }

            // A currency attribute gets a companion attribute named with a "__CC" suffix, so
            // "Price" gets "Price__CC". The companion's type is CurrencyCode, so the recursive
            // AddSPSAttributeToClass call does not add another companion.
            if (attribute.AttributeValueType == AttributeType.Currency)
            {
                this.AddCurrencyCodeAttribute(attribute, objectClass);
            }

            return newSPSAttribute;
        }

        #endregion

        #region ClassOperations

        /// <summary>
        /// Renames a class in every store. It does nothing when the name is unchanged. It throws
        /// before any change when another class or a database table already uses newName. Manager's
        /// class and data-table maps are keyed by name, so entries are removed, renamed, persisted
        /// and then added back under the new key. Afterwards, dependent names are refreshed: type
        /// related-class lists, the language class, the common rules through the hook, and
        /// auto-number triggers.
        /// </summary>
        internal void RenameSPSClass(SPSClass spsClass, string newName)
        {
            //get currently existing class.
            ObjectClass currentClass = Manager.GetClass(spsClass.ID);

            //change change names only if no and name really changed.
            if (currentClass.Name == newName) return;

            // Both conflict checks run before anything is modified, so a rejected rename leaves
            // the schema and the database untouched.
            if (Manager.ContainsClass(newName))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ClassWithNameExists", newName);

            if (SchemaBuilderDb.TableExistInDb(currentClass, newName))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "TableWithNameExists", newName);


            //change all relations accordingly to new classname.
            RelationHandlingForRenameClass(currentClass, newName);

            //if class has a table then change in db.
            SchemaBuilderDb.RenameClassInDb(currentClass, newName);

            //for ObjectClassesTable all entries change name. Delete ObjectClass entry in the Hashtable and generate is new with a new key..
            Manager.RemoveClass(currentClass.ID);

            //for DataTableTable all entries changed name. Delete DataTable entry in the Hashtable and generate is new with a new key..
            Manager.DataTableTable.Remove(currentClass.FirstTable.Name);

            //update data dictionary information.
            if (currentClass.FirstTable.StoredIn != null)
                //update StoredIn table too.
                if (currentClass.FirstTable.StoredIn.DataTables.Contains(currentClass.FirstTable.Name))
                    currentClass.FirstTable.StoredIn.DataTables.Remove(currentClass.FirstTable.Name);

            // The old name is needed below to remove the SPS class from the SchemaBuilder
            // collection under the key it was stored with.
            string oldName = currentClass.Name;
            currentClass.Name = newName;
            // The first table always carries the class's name, so both are renamed together.
            currentClass.FirstTable.Name = newName;

            //update class in metadatabase.
            currentClass.UpdateSelf(Manager.WriteContext);
            //owner of class update otherwise data inconsistent.
            currentClass.FirstTable.UpdateSelf(Manager.WriteContext);

            // Re-adding after the rename stores the class and the table under their new name keys,
            // and re-adds the table to its StoredIn table list when StoredIn is set.
            Manager.AddClass(currentClass);
            Manager.DataTableTable.Add(currentClass.FirstTable);
            // The table is added to StoredIn here with the same null check used for the removal
            // above.
            if (currentClass.FirstTable.StoredIn != null)
                currentClass.FirstTable.StoredIn.DataTables.Add(currentClass.FirstTable);

            // The old name is put back for a moment so the collection removal happens while the
            // class still has the name it was stored under. The new name is then set again before
            // the class is added back.
            spsClass.Name = oldName;
            SchemaBuilder.Classes.RemoveOnlyFromCollection(spsClass.ID);
            spsClass.Name = newName;
            SchemaBuilder.Classes.AddOnlyToCollection(spsClass);

            // Nach Namensänderung muss ObjectType.RelatedX angepasst werden
            // Sonst kommt es in ObjetClass zu Verweisfehlern
            foreach (var t in currentClass.UsedInTypeTable)
            {
                // Every related-class list of each type that uses this class is asked to refresh
                // its names after the rename.
                t.RelatedClasses.UpdateNames();
                t.RelatedClassesMultiMandatory.UpdateNames();
                t.RelatedClassesMultiOptional.UpdateNames();
                t.RelatedClassesSingleMandatory.UpdateNames();
                t.RelatedClassesSingleOptional.UpdateNames();
            }

            // Umbennenung von LC-Klasse
            if (currentClass.LanguageClassID != Guid.Empty && currentClass.ClassType != ObjectClassType.LanguageClass)
            {
                // The language class is renamed by recursion to newName plus "-CI", so "Order"
                // renames "Order-CI". The condition excludes language classes themselves, so the
                // recursion goes one level deep. ReInit then refreshes the SPS language class.
                SPSClass lc = this.SchemaBuilder.Classes[currentClass.LanguageClassID];
                RenameSPSClass(lc, newName + "-CI");
                lc.ReInit();
            }

            // Runs after all names and metadata are updated, so a subclass rebuilding rules sees
            // the new class and table names.
            CommonRulesForRename(currentClass);

            //wenn es autonummerierung gibt neuer Trigger
            foreach (ObjectAttribute autoNumberAttribute in currentClass.AttributeTable.Filter(testAttribute => testAttribute.AutoNumbering))
            {
                // For every auto-numbered attribute of the class, each type whose
                // AutoNumberAttribute is that exact instance gets its trigger refreshed against
                // the renamed table.
                foreach (ObjectType type in currentClass.UsedInTypeTable)
                {
                    if (ReferenceEquals(type.AutoNumberAttribute, autoNumberAttribute))
                    {
                        SchemaBuilderDbRules.RefreshAutoNumberTriggerInDb(type, autoNumberAttribute, autoNumberAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn);
                    }
                }
            }
        }

        /// <summary>
        /// Hook called at the end of RenameSPSClass. It is empty here, and DdChangerCommonClass
        /// rebuilds the common rules and type constraints in it.
        /// </summary>
        protected virtual void CommonRulesForRename(ObjectClass objectClass)
        {
        }

        /// <summary>
        /// Hook called before any rename work in RenameSPSClass. It is empty here, and
        /// DdChangerCustomizableClass renames type-relation attributes and many-to-many link
        /// classes in it.
        /// </summary>
        protected virtual void RelationHandlingForRenameClass(ObjectClass objectClass, string newName)
        {
        }

        #endregion

        #region AttributeOperations

        /// <summary>
        /// Renames an attribute in every store. It does nothing when the name is unchanged and
        /// throws if the owning class already has an attribute with newName. Dependent attributes
        /// are renamed first by recursion: a virtual many-to-many partner and, for a pickup
        /// attribute, its counterpart on the pickup class and the pickup relation. Then the column,
        /// the metadata, the name-keyed tables, the cached relation names and the auto-number
        /// triggers are updated.
        /// </summary>
        internal void RenameSPSAttribute(SPSAttribute spsAttribute, string newName)
        {
            //  Abhängigkeiten
            //  - Abhängige beiden Attribute mit umbenennen
            //  - Pickup Beziehung ist abhängig vom Attribute (die beiden Attribute wird umbenannt und dadurch auch die PickupBeziehung)

            //  Wenn Attribut zu einem NM wird dann anhängige Attribute mit umbenennen.
            ObjectAttribute currentAttribute = Manager.ObjectAttributes[spsAttribute.ID];

            //change names only if no and name really changed.
            if (currentAttribute.Name == newName) return;

            ObjectClass parentClass = currentAttribute.BelongsToSchemaObjectClass;

            //check if new name already available check for equal... is not case sensitive.
            if (parentClass.AttributeTable.Contains(newName))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributeWithNameExistsInClass", newName, parentClass.Name);

            // Only a virtual many-to-many attribute of a custom or common class passes its rename
            // to the opposite link attribute, which receives the same newName.
            if (
                 (parentClass.ClassType == ObjectClassType.CustomClass
                  || parentClass.ClassType == ObjectClassType.CustomCommonClass
                  || parentClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
                && currentAttribute.ImplementedRelation != null && currentAttribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany
                && currentAttribute.IsVirtual
               )
            {
                ObjectAttribute otherSideAttribute;
                // If this attribute is the relation's left attribute, the partner is
                // LeftNMAttribute; otherwise it is RightNMAttribute.
                if (ReferenceEquals(currentAttribute.ImplementedRelation.LeftAttribute, currentAttribute))
                    otherSideAttribute = currentAttribute.ImplementedRelation.LeftNMAttribute;
                else
                    otherSideAttribute = currentAttribute.ImplementedRelation.RightNMAttribute;

                SPSClass oasParentClass = SchemaBuilder.Classes[otherSideAttribute.BelongsToSchemaObjectClass.ID];
                SPSAttribute oasilAttribute = oasParentClass.AttributeCollection[otherSideAttribute.ID];
                RenameSPSAttribute(oasilAttribute, newName);
            }

            if (spsAttribute.PickupAttribute == PickupAttribute.Pickup)
            {
                // The counterpart on the pickup class and the pickup relation are renamed to the
                // patterns that AddSPSPickupRelation uses. For example, renaming "Price" in class
                // "Order" to "Cost" gives "Pickup_Order_Cost" and "PickupRelation-Order_Cost".
                SPSAttribute oasAttribute = spsAttribute.PickupClass.AttributeCollection[currentAttribute.RelationAttributeOtherSide.ID];
                RenameSPSAttribute(oasAttribute, string.Format("Pickup_{0}_{1}", currentAttribute.BelongsToSchemaObjectClass.Name, newName));
                if (currentAttribute.ImplementedRelation != null)
                {
                    SchemaBuilderObjectRelation.RenameSPSRelation(SchemaBuilder.Relations[currentAttribute.ImplementedRelation.ID], string.Format("PickupRelation-{0}_{1}", currentAttribute.BelongsToSchemaObjectClass.Name, newName));
                }
            }
            //for DataTableTable all entries changed name. Delete DataTable entry in the Hashtable and generate is new with a new key..
            SchemaBuilderDb.RenameAttributeInDb(currentAttribute, newName);
            // The attribute is removed from the class's table before the name changes and added
            // back after it, so the table's name key follows the rename.
            parentClass.AttributeTable.Remove(currentAttribute.ID);

            string oldName = currentAttribute.Name;
            currentAttribute.Name = newName;

            currentAttribute.UpdateSelf(Manager.WriteContext);
            // The column metadata is renamed and persisted too, when the attribute has a stored
            // data attribute.
            if (currentAttribute.StoredInSchemaDataAttribute != null)
            {
                currentAttribute.StoredInSchemaDataAttribute.Name = newName;
                currentAttribute.StoredInSchemaDataAttribute.UpdateSelf(Manager.WriteContext);
            }
            parentClass.AttributeTable.Add(currentAttribute);

            // The same trick as in RenameSPSClass: the old name is restored for the removal from
            // the containing collection, and the new name is set before the attribute is added
            // back.
            spsAttribute.Name = oldName;
            spsAttribute.ContainingAttributeCollection.RemoveOnlyFromCollection(spsAttribute.ID);
            spsAttribute.Name = newName;
            spsAttribute.ContainingAttributeCollection.AddOnlyToCollection(spsAttribute);

            //Relationen aktualisieren weil sie den Namen als Cache halten
            if (currentAttribute.ImplementedRelation != null)
            {
                SPSRelation spsRelation = SchemaBuilder.Relations[currentAttribute.ImplementedRelation.ID];
                // Initialize is skipped when SchemaBuilder holds no SPSRelation for the
                // implemented relation's ID.
                if (spsRelation != null)
                {
                    spsRelation.Initialize();
                }
            }

            //wenn es autonummerierung gibt neuer Trigger
            if (currentAttribute.AutoNumbering)
            {
                // Each type whose AutoNumberAttribute is this exact instance gets its auto-number
                // trigger refreshed with the new column name.
                foreach (ObjectType type in currentAttribute.BelongsToSchemaObjectClass.UsedInTypeTable)
                {
                    if (ReferenceEquals(type.AutoNumberAttribute, currentAttribute))
                    {
                        SchemaBuilderDbRules.RefreshAutoNumberTriggerInDb(type, currentAttribute, currentAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the pickup relation that the attribute implements through the relation builder,
        /// then drops it from SchemaBuilder.Relations. ImplementedRelation must be set, and
        /// SchemaBuilder must contain that relation.
        /// </summary>
        internal void RemovePickupAttribute(ObjectAttribute deleteSPSAttribute, ObjectClass objectClass)
        {
            SPSRelation spsRelation = SchemaBuilder.Relations[deleteSPSAttribute.ImplementedRelation.ID];
            SchemaBuilderObjectRelation.RemoveSPSRelation(spsRelation);
            SchemaBuilder.Relations.RemoveOnlyFromCollection(spsRelation.ID);
        }

        /// <summary>
        /// Deletes an attribute from every store. It rejects auto-numbered attributes and
        /// attributes the class does not hold under both ID and name. It removes language-dependent
        /// data, then indexes, the column and the column metadata, then the attribute's metadata
        /// and its map entries. Finally it rebuilds the common rules and removes a currency
        /// companion.
        /// </summary>
        internal void RemoveAttribute(ObjectAttribute deleteSPSAttribute, ObjectClass objectClass)
        {
            // An auto-numbered attribute cannot be removed; the exception is thrown before
            // anything changes.
            if (deleteSPSAttribute.AutoNumbering)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectClass), "AttributeAutoNumberRemove", deleteSPSAttribute.Name);
            }

            //check if Schemaobject implements attribute.
            if (!objectClass.AttributeTable.Contains(deleteSPSAttribute.ID))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ClassNotContainsAttribute", deleteSPSAttribute.ID);

            //check data in internal schemastore.
            if (!Manager.ContainsClass(objectClass.ID))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ClassNotFoundInInternalSchema", objectClass.ID);

            // The class is checked by name as well, because the lookup and removal below use the
            // name key.
            if (!objectClass.AttributeTable.Contains(deleteSPSAttribute.Name))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "ClassInternalNotContainsAttribute", deleteSPSAttribute.Name);

            // Remove language-dependent data
            if (deleteSPSAttribute.LanguageDependent == LanguageDependent.Supported)
            {
                // This may remove the whole language class when this attribute is the last
                // language-dependent one.
                RemoveLanguageDependencySPSAttribute(deleteSPSAttribute);
            }

            //in Db closing the connection and import the relations.
            ObjectAttribute spsAttributeInTable = objectClass.AttributeTable[deleteSPSAttribute.Name];

            // Only non-virtual attributes with a stored data attribute have a column and indexes
            // to remove.
            if (!spsAttributeInTable.IsVirtual && spsAttributeInTable.StoredInSchemaDataAttribute != null)
            {
                //old remove index. (must be before delete attribute.)
                SchemaBuilderDataIndex schemaBuilderDataIndex = new SchemaBuilderDataIndex(SchemaBuilderSchemaClass);
                // A copied list is iterated, so the index removals inside the loop do not run over
                // the live BelongsToIndex collection.
                foreach (SchemaDataIndex schemaDataIndex in spsAttributeInTable.BelongsToIndex.ToList())
                {
                    schemaBuilderDataIndex.RemoveDataIndex(schemaDataIndex);

                    //   and correct schemaobject too.
                    if (Manager.DataIndexTable.Contains(schemaDataIndex.ID))
                        Manager.DataIndexTable.Remove(schemaDataIndex.ID);

                    // SchemaBuilder may be null, and only indexes it actually holds are removed
                    // from it.
                    if (SchemaBuilder != null && SchemaBuilder.Index.ContainsKey(schemaDataIndex.ID))
                        SchemaBuilder.Index.RemoveOnlyFromCollection(schemaDataIndex.ID);
                }
                SchemaDataAttribute schemaDataAttribute = spsAttributeInTable.StoredInSchemaDataAttribute;
                SchemaDataTable schemaDataTable = schemaDataAttribute.StoredInSchemaDataTable;

                // No database column is dropped for view-based classes; only the column metadata
                // below is removed.
                if (objectClass.ClassType != ObjectClassType.ViewBasedClass)
                {
                    SchemaBuilderDb.DeleteAttributeFromDb(spsAttributeInTable);
                }

                schemaDataTable.RemoveDataAttribute(schemaDataAttribute.ID);
                schemaDataAttribute.DeleteSelf(Manager.WriteContext);
            }

            // The metadata record is deleted, then the attribute is dropped from the class's
            // name-keyed table and from Manager's ID-keyed map.
            spsAttributeInTable.DeleteSelf(Manager.WriteContext);
            objectClass.AttributeTable.Remove(spsAttributeInTable.Name);
            Manager.ObjectAttributes.Remove(spsAttributeInTable.ID);

            // If the removed attribute took part in common constraints of a common class, the
            // rules are rebuilt without it.
            if ((objectClass.ClassType == ObjectClassType.CustomCommonClass || objectClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
                && spsAttributeInTable.IsUsedInCommonConstraints)
            {
                SchemaBuilderDbRules.AddCommonRulesToDb(objectClass, false, objectClass.FirstTable.StoredIn);
            }

            // The currency companion is removed by recursion if it exists, so removing "Price"
            // also removes "Price__CC". FromName returning null means there is no companion.
            if (deleteSPSAttribute.AttributeValueType == AttributeType.Currency)
            {
                ObjectAttribute currencyCode = objectClass.AttributeTable.FromName(deleteSPSAttribute.Name + "__CC");
                if (currencyCode != null)
                {
                    this.RemoveAttribute(currencyCode, objectClass);
                }
            }
        }
        #endregion

        #region LanguageDependencyAttributes

        /// <summary>
        /// Uses the class's existing language class, or creates one when LanguageClassID is empty.
        /// It adds a nullable internal attribute with the same name, type, length, proxy role and
        /// history setting there, and registers that attribute in the SPS language class. Only then
        /// does it mark the original attribute as language-dependent and persist the flag.
        /// </summary>
        internal void SetLanguageDependencySPSAttribute(SPSAttribute attribute)
        {
            ObjectAttribute intAttr = attribute.SchemaObjectAttribute;
            ObjectClass lClass = null;

            // Sprachabhängiges Attribut ist neu. Anlegen einer LanguageClass falls noch nicht vorhanden.
            if (intAttr.BelongsToSchemaObjectClass.LanguageClassID == Guid.Empty)
            {
                lClass = AddLanguageClass(attribute.ContainingAttributeCollection.ContainingClass);
            }
            else
            {
                lClass = Manager.GetClass(intAttr.BelongsToSchemaObjectClass.LanguageClassID);
            }

            // Neuen Language-Attribut anlegen
            SPSAttribute newAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(),
                attribute.Name,
                AttributeAllowNull.AllowNull,
                attribute.AttributeValueType,
                attribute.AttributeLength,
                attribute.UseForProxy,
                InternalType.Internal,
                attribute.DisableHistory);
            this.AddSPSAttributeToClass(newAttribute, lClass);

            SPSClass lSPSClass = SchemaBuilder.Classes[lClass.ID];
            lSPSClass.AttributeCollection.AddOnlyToCollection(newAttribute);

            intAttr.LanguageDependent = LanguageDependent.Supported;
            intAttr.UpdateSelf(Manager.WriteContext);
        }

        /// <summary>
        /// Counts the class's other language-dependent attributes, leaving out this one. When none
        /// remain, the whole language class is removed. Otherwise only the matching language
        /// attribute is removed. In both cases the original attribute is then marked NotSupported
        /// and persisted.
        /// </summary>
        internal void RemoveLanguageDependencySPSAttribute(ObjectAttribute objectAttribute)
        {
            var lAttribs = from a in objectAttribute.BelongsToSchemaObjectClass.AttributeTable
                           where a.LanguageDependent == LanguageDependent.Supported && a.ID != objectAttribute.ID
                           select a;

            int lCount = lAttribs.Count();
            ObjectClass lClass = Manager.ObjectClasses[objectAttribute.BelongsToSchemaObjectClass.LanguageClassID];

            // Letztes sprachabhängiges Attribut => Referenz auch entfernen
            if (lCount == 0)
            {
                RemoveLanguageClass(objectAttribute.BelongsToSchemaObjectClass);
            }
            else
            {
                // The language attribute is found by name, because it was created with the same
                // name as the original but with its own new ID.
                ObjectAttribute lAttr = lClass.AttributeTable.FromName(objectAttribute.Name);

                // Language-Attribut löschen
                RemoveAttribute(lAttr, lClass);

                SPSClass lSPSClass = SchemaBuilder.Classes[lClass.ID];
                lSPSClass.AttributeCollection.RemoveOnlyFromCollection(lAttr.ID);
            }

            objectAttribute.LanguageDependent = LanguageDependent.NotSupported;
            objectAttribute.UpdateSelf(Manager.WriteContext);
        }
        #endregion

        #region RelationOperations
        /// <summary>
        /// Add all pickup relations for new class
        /// </summary>
        /// <param name="newSpsClass">The SPS class.</param>
        /// <param name="newClass">The schema object class.</param>
        public void AddPickupRelations(SPSClass newSpsClass, ObjectClass newClass)
        {
            // Only attributes with both a PickupClass and a PickupAttributeName get a pickup
            // relation. Each is matched to its internal attribute in newClass by ID and
            // re-initialized afterwards.
            foreach (SPSAttribute pickupAttribute in newSpsClass.AttributeCollection.Values)
            {
                if (pickupAttribute.PickupClass != null && pickupAttribute.PickupAttributeName != null)
                {
                    AddSPSPickupRelation(pickupAttribute, newClass.AttributeTable[pickupAttribute.ID]);
                    pickupAttribute.Initialize();
                }
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Removes a auto created language-class for a sprachabhaengiges attribut
        /// </summary>
        /// <param name="baseClass">Die Klasse, fuer die die Language-Class geloescht werden soll</param>
        private void RemoveLanguageClass(ObjectClass baseClass)
        {
            ObjectClass lClass;

            // Returns quietly when no class is registered under the base class's LanguageClassID.
            if (!Manager.ObjectClasses.TryGetValue(baseClass.LanguageClassID, out lClass))
                return;

            //
            // Reference to language class - actually in schema object part
            // Remove actual language class in dd part
            //
            baseClass.LanguageClassID = Guid.Empty;
            // The base class's link is cleared, persisted and saved before the remover deletes the
            // language class.
            baseClass.UpdateSelf(Manager.WriteContext);
            SchemaBuilderSchemaClass.SaveChanges();
            DdCommandFactory.GetRemover(lClass.ClassType).Remove(lClass);
        }


        /// <summary>
        /// Creates a virtual relation-end attribute named "Pickup_&lt;Class&gt;_&lt;Attribute&gt;"
        /// on the pickup class. It then creates a zero-or-one-to-many relation named
        /// "PickupRelation-&lt;Class&gt;_&lt;Attribute&gt;" from that attribute to objectAttribute.
        /// It makes sure the targeted pickup attribute has a single-column unique index and adds a
        /// foreign key unless the owning class is view-based. Finally it registers the new
        /// attribute and relation in Manager and in the SPS collections.
        /// </summary>
        private void AddSPSPickupRelation(SPSAttribute spsAttribute, ObjectAttribute objectAttribute)
        {
            ObjectClass otherSideClass = Manager.GetClass(spsAttribute.PickupClass.ID);

            ObjectAttribute oasAtt = ObjectAttribute.CreateNewObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                            "Pickup_" + objectAttribute.BelongsToSchemaObjectClass.Name + "_" + objectAttribute.Name,
                                                            "",
                                                            AttributePrimaryKey.NotPrimaryKey,
                                                            AttributeProxyRole.ForProxy,
                                                            AttributeType.VirtualRelationEnd,
                                                            0,
                                                            0,
                                                            0,
                                                            AttributeAllowNull.NotAllowNull,
                                                            AttributeTimeStamp.NotTimeStamp,
                                                            AttributeIndexType.NoIndex,
                                                            InternalType.Internal,
                                                            null,
                                                            LanguageDependent.NotSupported,
                                                            Manager.WriteContext,
                                                            otherSideClass,
                                                            Manager);

            Manager.ObjectAttributes.Add(oasAtt);

            Guid guid = SequentialGuid.NewSqlGuid();
            DBRelation lDBRelation = DBRelation.AddRelation;
            // View-based classes get NoRelation, so the foreign-key step below is skipped for
            // them.
            if (objectAttribute.BelongsToSchemaObjectClass.ClassType == ObjectClassType.ViewBasedClass)
                lDBRelation = DBRelation.NoRelation;

            ObjectRelation relation = ObjectRelation.CreateNewRelationType(guid,
                "PickupRelation-" + spsAttribute.ContainingAttributeCollection.ContainingClass.Name + "_" + spsAttribute.Name,
                Manager.WriteContext,
                oasAtt,
                null,
                objectAttribute,
                null,
                ObjectRelationType.ZeroOrOneToMany,
                lDBRelation,
                RelationCascade.NoCascade,
                InternalType.Internal,
                Manager);
            relation.ProtectionLevel = ProtectionLevel.System;

            // The virtual end points at the pickup class's attribute named PickupAttributeName.
            // That attribute is the one the unique index and the foreign key refer to.
            oasAtt.IDForVirtualRelation = otherSideClass.AttributeTable[spsAttribute.PickupAttributeName];

            // update Schemainformation
            SPSAttribute spsAttributeForOtherSide = new SPSAttribute(oasAtt, spsAttribute.Builder, Manager);
            spsAttribute.PickupClass.AttributeCollection.AddOnlyToCollection(spsAttributeForOtherSide);

            //update db-information
            SchemaDataConnector schemaDataConnector = objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            bool unitKeyExists = false;
            // An existing unique index counts only if it covers that single attribute, because an
            // index over more attributes does not make the attribute unique on its own.
            foreach (SchemaDataIndex index in oasAtt.IDForVirtualRelation.BelongsToIndex)
            {
                if (index.ObjectAttributes.Count == 1 && index.IndexType == AttributeIndexType.UniqueIndex)
                {
                    unitKeyExists = true;
                }
            }

            // When no such index exists, a new unique index named after the pickup class is
            // created on the pickup attribute.
            if (!unitKeyExists)
            {
                List<ObjectAttribute> unitIndex = new List<ObjectAttribute>();
                unitIndex.Add(oasAtt.IDForVirtualRelation);
                SchemaDataIndex schemaDataIndex = SchemaDataIndex.CreateNewDataIndex(
                    SequentialGuid.NewSqlGuid(),
                    otherSideClass.Name,
                    true,
                    unitIndex,
                    null,
                    AttributeIndexType.UniqueIndex,
                    Manager.WriteContext,
                    Manager);
                this.SchemaBuilderDb.AddIndexToDb(schemaDataIndex, schemaDataConnector);
            }

            // The foreign key links the pickup attribute's table and column first, and this
            // attribute's table and column second. The database name that comes back is stored on
            // the relation.
            if (relation.DBRelation == DBRelation.AddRelation)
            {
                string outDBReationName;
                SchemaBuilderDb.AddRelationToTable(oasAtt.IDForVirtualRelation.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                                            oasAtt.IDForVirtualRelation.StoredInSchemaDataAttribute.Name,
                                            objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name,
                                            objectAttribute.StoredInSchemaDataAttribute.Name,
                                            Persistence.Connector.RelationCascade.NoCascade,
                                            out outDBReationName,
                                            schemaDataConnector);
                relation.DBRelationName = outDBReationName;
            }
            // The relation is persisted after DBRelationName may have been set, so the stored
            // record includes it.
            relation.UpdateSelf(Manager.WriteContext);

            SPSRelation spsRelation = new SPSRelation(relation, spsAttribute.Builder, Manager);
            // The pickup class is the left side and the owning class the right side, matching
            // oasAtt on the left and objectAttribute on the right in CreateNewRelationType.
            spsRelation.InternalLeftSPSClass = spsAttribute.PickupClass;
            spsRelation.InternalRightSPSClass = spsAttribute.ContainingAttributeCollection.ContainingClass;
            spsAttribute.Builder.Relations.AddOnlyToCollection(spsRelation);

            Manager.ObjectRelations.Add(relation);
        }
        
        /// <summary>
        /// Adds the companion "&lt;Name&gt;__CC" attribute of type CurrencyCode with length 3. It
        /// copies the nullability, proxy role and history setting from the currency attribute and
        /// takes its default from the engine's DefaultCurrencyCode.
        /// </summary>
        internal void AddCurrencyCodeAttribute(SPSAttribute attribute, ObjectClass objectClass)
        {
            var newAttri = new SPSAttribute(SequentialGuid.NewSqlGuid(),
                attribute.Name + "__CC",
                attribute.AllowNull,
                AttributeType.CurrencyCode,
                3,
                attribute.UseForProxy,
                InternalType.Internal,
                attribute.DisableHistory);
            newAttri.InternalDefaultValue = SPSDataEngine.Instance().DefaultCurrencyCode;
            this.AddSPSAttributeToClass(newAttri, objectClass);
            // The SPS class collection is updated only when SchemaBuilder exists and holds the
            // class.
            if (SchemaBuilder != null && SchemaBuilder.Classes.Contains(objectClass.ID))
            {
                SchemaBuilder.Classes[objectClass.ID].AttributeCollection.AddOnlyToCollection(newAttri);
            }
        }

        // Anlegen einer Language-Class
        private ObjectClass AddLanguageClass(SPSClass baseSPSClass)
        {
            // Builds the SPS language class "<Base>-CI" with an LCID integer attribute, for
            // example "Order-CI". It links the class to the base through the one-to-many relation
            // "<Base>-CI-Relation", whose ends are named "CIValues" and "Owner" and which uses
            // delete cascade. Adding the relation through the relation builder and saving comes
            // before the SchemaObjectClass links are set below.
            SPSClass lSPSClass = new SPSClass( SequentialGuid.NewSqlGuid(), baseSPSClass.Name + "-CI", InternalType.Internal, ObjectClassType.LanguageClass);
            lSPSClass.DisableHistory = baseSPSClass.DisableHistory;

            // #MX3-33335:MetaDirectory browser don't explore language class properties - changed to ProtectionLevel.Internal
            lSPSClass.InternalProtectionLevel = ProtectionLevel.Internal;

            SPSAttribute idAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), "LCID", AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy);
            idAttribute.InternalProtectionLevel = ProtectionLevel.NotSet;
            lSPSClass.AttributeCollection.AddOnlyToCollection(idAttribute);

            SPSRelation rel = new SPSRelation(SequentialGuid.NewSqlGuid(), baseSPSClass.Name + "-CI-Relation", "CIValues", baseSPSClass, "Owner", lSPSClass, ObjectRelationType.OneToMany, InternalType.Internal);
            // #MX3-33335:MetaDirectory browser don't explore language class properties - changed to ProtectionLevel.Internal
            rel.InternalProtectionLevel = ProtectionLevel.Internal;
            rel.RelationCascade = RelationCascade.DeleteCacade;
            SchemaBuilderObjectRelation lRelBuilder = new SchemaBuilderObjectRelation(SchemaBuilderSchemaClass);
            lRelBuilder.AddSPSRelation(rel);
            SchemaBuilder.Relations.AddOnlyToCollection(rel);

            // Update Summary
            SchemaBuilderSchemaClass.SaveChanges();

            // After SaveChanges, the two internal classes are linked both ways, and only the base
            // class's LanguageClassID is persisted here.
            baseSPSClass.SchemaObjectClass.LanguageClassID = lSPSClass.ID;
            lSPSClass.SchemaObjectClass.OwnerOfLanguageClass = baseSPSClass.SchemaObjectClass;
            baseSPSClass.SchemaObjectClass.UpdateSelf(Manager.WriteContext);
            return lSPSClass.SchemaObjectClass;
        }
        #endregion

    }
}
