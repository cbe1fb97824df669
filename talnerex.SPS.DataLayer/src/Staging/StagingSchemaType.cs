/*
 * Builds a staging copy of a production object type, named with a prefix and a hyphen before the
 * type name, and writes it into the schema, or removes such a copy again. A caller creates an
 * instance for an existing production type, chooses with BuildStagingSchema which related classes,
 * attributes and relations to mirror, and then calls CreateInDatabase. That method runs a fixed
 * sequence of schema changes, each one under the engine's schema writer lock. All of these changes
 * go through the engine's base schema manager: each change that reports work is saved through a
 * schema builder and stamps the manager's InternalVersion with the current time. Static helpers
 * remove staging classes and relation cross references that belong to a production class or
 * relation.
 */
namespace talnerex.SPS.DataLayer.Staging
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using talnerex.SPS.DataLayer.Schema;
    using talnerex.SPS.DataLayer.Schema.Builder;
    using talnerex.SPS.DataLayer.Schema.Internal;
    using talnerex.SPS.DataLayer.Staging.Collections;
    using talnerex.SPS.DataLayer.Transaction;

    /// <summary>
    /// Holds one production type, the staging type name derived from it, the list of staging
    /// classes to mirror, and the three creation modes that decide how much of the production
    /// schema is copied.
    /// </summary>
    public class StagingSchemaType
    {
        /// <summary>
        /// BuildStagingSchema clears and refills this collection by class name, and
        /// CreateInDatabase adds one staging class to the type for each entry.
        /// </summary>
        private readonly StagingSchemaClassCollection _stagingSchemaClasses;
        private readonly string _typeName;
        private readonly string _prefix;
        /// <summary>
        /// Name of the staging type: prefix, a hyphen, then the production type name, so prefix ST
        /// and type Order give ST-Order.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// The production type, looked up by _typeName; the staging type is always looked up by
        /// _name instead.
        /// </summary>
        private readonly ObjectType _objectType;
        /// <summary>
        /// The constructor sets these modes to Basic, None and None, and BuildStagingSchema
        /// overwrites them.
        /// </summary>
        private AttributeCreation _attributeCreation;
        private RelationCreation _relationCreation;
        private ClassCreation _classCreation;

        /// <summary>
        /// Runs the removal in a new serializable transaction that this method owns and disposes,
        /// and passes the engine's schema builder on to the overload.
        /// </summary>
        public static void DeleteStagingSchemaType(string typeName, string prefix)
        {
            // Create schema builder.
            var builder = SPSDataEngine.Instance().GetSchemaBuilder();

            // Create a new transaction.
            using (var spsTransaction = new SPSTransaction(IsolationLevel.Serializable))
            {
                DeleteStagingSchemaType(typeName, prefix, spsTransaction, builder);
            }
        }

        /// <summary>
        /// Does nothing unless the staging type exists. Before removing anything it rebuilds the
        /// staging schema with every mode set to All and writes it through CreateInDatabase, so the
        /// existing type is brought in line with production. It then removes the pieces listed by
        /// StagingType inside the caller's transaction.
        /// </summary>
        public static void DeleteStagingSchemaType(string typeName, string prefix, SPSTransaction spsTransaction, SchemaBuilder builder)
        {
            // Get the schema manager for milestone 0.
            var schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
            
            // Skip if type does not exist.
            if (!schemaManager.ObjectTypes.Contains(prefix + "-" + typeName))
            {
                return;
            }

            // Create the staging schema type.
            var stagingSchemaType =
                new StagingSchemaType(typeName, prefix);
            // The parameterless build sets classes, attributes and relations to All. This matters
            // because the staging type exists at this point, and CreateInDatabase throws
            // TypeWithNameExists for an existing type under any other mix of modes.
            stagingSchemaType.BuildStagingSchema();

            // Create in database.
            stagingSchemaType.CreateInDatabase(spsTransaction);

            // Create the staging type.
            var stagingType = new StagingType(typeName, prefix);

            // The parameter is replaced with the engine's schema builder, so the lookups by ID
            // below use that builder.
            builder = SPSDataEngine.Instance().GetSchemaBuilder();

            using (var schemaBuilder = new SchemaBuilderObjectType(schemaManager, spsTransaction, builder))
            {
                try
                {
                    using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                    {
                        var schemaBuilderClass = new SchemaBuilderObjectClass(schemaBuilder);
                        // Removal order is class cross references, then relation cross references,
                        // relations and classes, and the type itself comes last. Each entry is
                        // removed through RemoveSPSClass and then dropped from the builder's
                        // collection by ID.
                        foreach (CrossReference classCrossReference in stagingType.ClassCrossReferences)
                        {
                            schemaBuilderClass.RemoveSPSClass(builder.Classes[classCrossReference.ID]);
                            builder.Classes.RemoveOnlyFromCollection(classCrossReference.ID);
                        }

                        foreach (CrossReference relationCrossReference in stagingType.RelationCrossReferences)
                        {
                            schemaBuilderClass.RemoveSPSClass(builder.Classes[relationCrossReference.ID]);
                            builder.Classes.RemoveOnlyFromCollection(relationCrossReference.ID);
                        }

                        foreach (StagingRelation stagingRelation in stagingType.Relations)
                        {
                            schemaBuilderClass.RemoveSPSClass(builder.Classes[stagingRelation.ID]);
                            builder.Classes.RemoveOnlyFromCollection(stagingRelation.ID);
                        }

                        foreach (StagingClass stagingClass in stagingType.Classes)
                        {
                            schemaBuilderClass.RemoveSPSClass(builder.Classes[stagingClass.ID]);
                            builder.Classes.RemoveOnlyFromCollection(stagingClass.ID);
                        }

                        schemaBuilder.RemoveSPSType(builder.Types[stagingType.ID]);
                        builder.Types.RemoveOnlyFromCollection(stagingType.ID);

                        // Saves once for all removals, then stamps InternalVersion and marks the
                        // transaction consistent. Any exception instead marks the transaction
                        // inconsistent and is rethrown.
                        schemaBuilder.SaveChanges();
                        schemaManager.InternalVersion = DateTime.Now;
                        spsTransaction.Consistent = true;
                    }
                }
                catch
                {
                    spsTransaction.Consistent = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// The production type must exist under typeName without the prefix, and its IsSchemaObject
        /// must be NotInternal. Otherwise an SPSSchemaBuilderException with TypeNameNotFound or
        /// TypeNoCustomType is thrown. The staging type itself does not need to exist yet.
        /// </summary>
        public StagingSchemaType(string typeName, string prefix)
        {
            _stagingSchemaClasses = new StagingSchemaClassCollection(this);
            _typeName = typeName;
            _prefix = prefix;
            _name = prefix + "-" + typeName;

            // Get the schema manager for milestone 0.
            var schemaManager = SPSDataEngine.Instance().BaseSchemaManager;

            if (!schemaManager.ObjectTypes.Contains(typeName))
            {
                throw new SPSSchemaBuilderException(typeof(StagingSchemaType), "TypeNameNotFound", new object[] { typeName });
            }

            _objectType = schemaManager.ObjectTypes[typeName];

            if (_objectType.IsSchemaObject != InternalType.NotInternal)
            {
                throw new SPSSchemaBuilderException(typeof(StagingSchemaType), "TypeNoCustomType", new object[] { typeName });
            }

            // With these defaults, an instance that is never built has an empty class list.
            _attributeCreation = AttributeCreation.Basic;
            _relationCreation = RelationCreation.None;
            _classCreation = ClassCreation.None;
        }

        public StagingSchemaClassCollection StagingSchemaClasses => _stagingSchemaClasses;

        /// <summary>
        /// Builds a new staging schema.
        /// </summary>
        public void BuildStagingSchema()
        {
            BuildStagingSchema(ClassCreation.All, AttributeCreation.All, RelationCreation.All);
        }

        /// <summary>
        /// Builds a new staging schema.
        /// </summary>
        /// <param name="classCreation">Creates classes.</param>
        public void BuildStagingSchema(ClassCreation classCreation)
        {
            BuildStagingSchema(classCreation, AttributeCreation.All, RelationCreation.All);
        }

        /// <summary>
        /// Builds a new staging schema.
        /// </summary>
        /// <param name="classCreation">Creates classes.</param>
        /// <param name="attributeCreation">Creates attributes.</param>
        /// <param name="relationCreation">Creates relations.</param>
        public void BuildStagingSchema(ClassCreation classCreation, AttributeCreation attributeCreation, RelationCreation relationCreation)
        {
            // OnValidate reads these two modes when it builds each staging class's sub objects, so
            // they are set before the list is refilled.
            _attributeCreation = attributeCreation;
            _relationCreation = relationCreation;

            // The list is cleared first, so repeated calls replace it rather than extend it.
            // Mandatory adds the single and multi mandatory related classes, All adds every
            // related class, and any other value, such as None, leaves the list empty.
            _stagingSchemaClasses.Clear();
            if (classCreation == ClassCreation.Mandatory)
            {
                AddToClassList(_objectType.RelatedClassesSingleMandatory);
                AddToClassList(_objectType.RelatedClassesMultiMandatory);
            }
            else if (classCreation == ClassCreation.All)
            {
                AddToClassList(_objectType.RelatedClasses);
            }

            // Stored after the list is built. CreateInDatabase writes it as text into the meta
            // info of a newly created staging type and checks it for an existing one.
            _classCreation = classCreation;
        }

        /// <summary>
        /// Creates the schema in the database.
        /// </summary>
        public void CreateInDatabase()
        {
            // No transaction is passed, so each step inside creates its own and saves separately.
            // A failure can therefore come after part of the schema has been written, and the
            // engine is reinitialized before the exception is rethrown.
            try
            {
                CreateInDatabase(null);
            }
            catch
            {
                SPSDataEngine.Instance().ReInitialize();
                throw;
            }
        }

        private void DoIsolatedSchemaChange(SPSTransaction spsTransaction, SchemaBuilder builder, Func<SchemaBuilderObjectType, bool> doChange)
        {
            // Get the schema manager instance.
            var manager = SPSDataEngine.Instance().BaseSchemaManager;

            var transaction = spsTransaction;
            if (spsTransaction == null)
            {
                transaction = new SPSTransaction(IsolationLevel.Serializable) { CommandTimeout = 300 };
            }

            using (var schemaBuilder = new SchemaBuilderObjectType(manager, transaction, builder))
            {
                try
                {
                    try
                    {
                        using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                        {
                            if (doChange(schemaBuilder))
                            {
                                schemaBuilder.SaveChanges();
                                manager.InternalVersion = DateTime.Now;
                            }

                            transaction.Consistent = true;
                        }
                    }
                    catch
                    {
                        transaction.Consistent = false;
                        throw;
                    }
                }
                finally
                {
                    if (spsTransaction == null)
                    {
                        transaction.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Runs one callback against the base schema manager inside a transaction scope, a schema
        /// builder and the schema writer lock.
        /// </summary>
        private void DoIsolatedSchemaChange(SPSTransaction spsTransaction, Func<SchemaManager, SchemaBuilderObjectType, bool> doChange)
        {
            // Get the schema manager instance.
            var manager = SPSDataEngine.Instance().BaseSchemaManager;

            var transaction = spsTransaction;
            if (spsTransaction == null)
            {
                // A transaction created here is serializable with CommandTimeout 300 and is
                // disposed in the finally block. A transaction passed in by the caller is never
                // disposed here.
                transaction = new SPSTransaction(IsolationLevel.Serializable) { CommandTimeout = 300 };
            }

            using (var scope = new SPSTransactionScope(transaction))
            {
                using (var schemaBuilder = new SchemaBuilderObjectType(manager, transaction, null))
                {
                    try
                    {
                        try
                        {
                            using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                            {
                                // The callback returns whether it changed anything, and only then
                                // are changes saved and InternalVersion stamped. The scope is
                                // completed and the transaction marked consistent in either case.
                                if (doChange(manager, schemaBuilder))
                                {
                                    schemaBuilder.SaveChanges();
                                    manager.InternalVersion = DateTime.Now;
                                }

                                scope.Complete();
                                transaction.Consistent = true;
                            }
                        }
                        catch
                        {
                            // Any failure, in the callback or in SaveChanges, marks the
                            // transaction inconsistent before the exception is rethrown.
                            transaction.Consistent = false;
                            throw;
                        }
                    }
                    finally
                    {
                        if (spsTransaction == null)
                        {
                            transaction.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs isolated changes in this order: prune staging classes the production type no longer
        /// has, find or create the staging type, link it to the production type, then add each
        /// listed staging class. Later steps read schemaType and stagingTypeClassInternal, which
        /// are set only by the second step, so this order must be kept.
        /// </summary>
        internal void CreateInDatabase(SPSTransaction spsTransaction)
        {
            // Pruning does nothing when the staging type does not exist yet.
            DoIsolatedSchemaChange(spsTransaction, (schemaManager, schemaBuilderObjectType) =>
                                                   {
                                                       var hasChanges = false;
                                                       RemoveUnusedClassesFromSchema(schemaManager, schemaBuilderObjectType, ref hasChanges);
                                                       return hasChanges;
                                                   });

            // Base schema manager
            var manager = SPSDataEngine.Instance().BaseSchemaManager;

            // Staging type.
            ObjectType schemaType = null;
            ObjectClass stagingTypeClassInternal = null;
            // An existing staging type is reused only when all three modes are All, as the
            // parameterless BuildStagingSchema sets them. A partial build over an existing type
            // throws TypeWithNameExists.
            if (manager.ObjectTypes.Contains(_name))
            {
                if (!(_classCreation == ClassCreation.All && 
                      _attributeCreation == AttributeCreation.All && 
                      _relationCreation == RelationCreation.All))
                {
                    throw new SPSSchemaBuilderException(typeof(StagingSchemaType), "TypeWithNameExists", new object[] { _name });
                }

                schemaType = manager.ObjectTypes[_name];
                stagingTypeClassInternal = manager.ObjectTypes[_name].SchemaObjectClass;
            }
            else
            {
                // Create staging type
                DoIsolatedSchemaChange(spsTransaction, (schemaManager, schemaBuilderObjectType) =>
                    {
                        // Two new sequential GUIDs are used, one for the type and one passed to
                        // AddSPSType. The type's schema class is then read back by name and tagged
                        // with the production type name and the class mode as text, for example
                        // "All".
                        var productType = new SPSType(SequentialGuid.NewSqlGuid(), _name, InternalType.Staging);
                        schemaBuilderObjectType.AddSPSType(productType, SequentialGuid.NewSqlGuid());
                        stagingTypeClassInternal = schemaManager.GetClass(_name);
                        schemaBuilderObjectType.SetMetaInfoToSchemaClass(stagingTypeClassInternal, StagingSchemaClass.ProductionTypeName, _typeName);
                        schemaBuilderObjectType.SetMetaInfoToSchemaClass(stagingTypeClassInternal, StagingSchemaClass.StagingClassCreation, _classCreation.ToString());
                        schemaType = schemaManager.ObjectTypes[_name];
                        // Returns true, so this step is always saved.
                        return true;
                    });
            }
            
            // Adds the connection.
            DoIsolatedSchemaChange(spsTransaction, (schemaManager, schemaBuilderObjectType) =>
                                                   {
                                                       // The production type's schema class is looked up by
                                                       // name in the manager this step receives. The flag
                                                       // passed by reference to AddCrossReference decides
                                                       // whether the step is saved.
                                                       var productType = schemaManager.GetClass(_objectType.SchemaObjectClass.Name);
                                                       var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderObjectType);
                                                       var hasChanges = false;

                                                       StagingSchemaClass.AddCrossReference(_prefix, _typeName, stagingTypeClassInternal, productType, schemaManager, schemaBuilderObjectClass, ref hasChanges);
                                                       return hasChanges;
                                                   });
 
            // Each staging class is handled in a separate isolated change, so each one is saved
            // before the next is processed.
            foreach (StagingSchemaClass stagingSchemaClass in _stagingSchemaClasses)
            {
                DoIsolatedSchemaChange(spsTransaction, (schemaManager, schemaBuilderObjectType) =>
                                                       {
                                                           var hasChanges = false;
                                                           CreateClassSchema(schemaType, schemaManager, schemaBuilderObjectType, stagingSchemaClass, ref hasChanges);
                                                           return hasChanges;
                                                       });
            }
        }

        /// <summary>
        /// Obtains the staging object class through GetObjectClass, which may itself set
        /// hasChanges, and links it to the staging type with stagingSchemaClass.Cardinality,
        /// on-demand load disabled and protection NotSet. A class the type already relates to by ID
        /// is not linked again, but hasChanges may already be true from GetObjectClass.
        /// </summary>
        internal void CreateClassSchema(ObjectType schemaObjectType, SchemaManager manager, SchemaBuilderObjectType schemaBuilderObjectType, StagingSchemaClass stagingSchemaClass, ref bool hasChanges)
        {
            var objectClass = stagingSchemaClass.GetObjectClass(manager, schemaBuilderObjectType, ref hasChanges);

            // If the class exists as related class then skip the add procedure
            if (schemaObjectType.RelatedClasses.Contains(objectClass.ID))
            {
                return;
            }

            hasChanges = true;

            schemaBuilderObjectType.AddObjectClassToType(objectClass, schemaObjectType, stagingSchemaClass.Cardinality, OnDemandLoad.Disabled, ProtectionLevel.NotSet);
        }

        /// <summary>
        /// Compares each of the staging type's four related-class tables with the production type's
        /// table of the same cardinality. It drops staging classes whose production class name is
        /// unrecorded or missing from that table. Does nothing if the staging type does not exist,
        /// and sets hasChanges as soon as any class is dropped.
        /// </summary>
        internal void RemoveUnusedClassesFromSchema(SchemaManager manager, SchemaBuilderObjectType schemaBuilderObjectType, ref bool hasChanges)
        {
            if (!manager.ObjectTypes.TryGetValue(_name, out var schemaType))
            {
                return;
            }

            var productType = manager.ObjectTypes.FromName(_typeName);
            // Index 0 to 3 of these arrays means SingleMandatory, MultiMandatory, SingleOptional
            // and MultiOptional for both types, and the loops index them by the integer value of
            // Cardinality. For example, a staging class in the single optional table (index 2) is
            // marked when production now holds its class only as single mandatory.
            var objectClassesToRemove = new List<ObjectClass>[] { new List<ObjectClass>(), new List<ObjectClass>(), new List<ObjectClass>(), new List<ObjectClass>() };
            var stagingClasses = new SchemaClassTable<ObjectClass>[] { schemaType.RelatedClassesSingleMandatory, schemaType.RelatedClassesMultiMandatory, schemaType.RelatedClassesSingleOptional, schemaType.RelatedClassesMultiOptional };
            var productClasses = new SchemaClassTable<ObjectClass>[] { productType.RelatedClassesSingleMandatory, productType.RelatedClassesMultiMandatory, productType.RelatedClassesSingleOptional, productType.RelatedClassesMultiOptional };

            // Walk all cardinalities.
            foreach (Cardinality cardinality in Enum.GetValues(typeof(Cardinality)))
            {
                // Only the four related class tables are compared.
                var value = (int)cardinality;
                if (value > 3)
                {
                    continue;
                }

                // Check all classes of the staging type.
                foreach (var objectClass in stagingClasses[value])
                {
                    // Get the class of the production type.
                    var productionClassName = objectClass.MetaInfo[StagingSchemaClass.ProductionClassName].Value ?? objectClass.MetaInfo[StagingSchemaClass.ProductionClassName].CustomValue;

                    // If the production type does not contain the class for the specified cardinality mark it for deletion.
                    if (productionClassName == null || !productClasses[value].Contains(productionClassName))
                    {
                        // Mark the class for deletion.
                        objectClassesToRemove[value].Add(objectClass);
                    }
                }
            }

            // Remove the classes from smaller cardinality to higher cardinality
            foreach (Cardinality cardinality in Enum.GetValues(typeof(Cardinality)))
            {
                // Marked classes are removed only after all four tables have been scanned, so no
                // table is changed while it is being enumerated.
                var value = (int)cardinality;
                if (value > 3)
                {
                    continue;
                }

                // Check all classes that should be deleted.
                foreach (var stagingClass in objectClassesToRemove[value])
                {
                    hasChanges = true;
                    // First look how often the class is used. If it is more than once, we must not delete it.
                    // Count the uses.
                    var usages = 0;
                    // Counted before RemoveClassFromType below, over every type table the class
                    // appears in, so the count includes this staging type.
                    foreach (var objectClassTable in stagingClass.UsedInTypeTable)
                    {
                        if (objectClassTable.GetCardinality(stagingClass) != Cardinality.NotDefined)
                            usages++;
                    }

                    // Remove the class from the type.
                    schemaBuilderObjectType.RemoveClassFromType(schemaType, stagingClass);

                    // If the production class name is missing or that class no longer exists, the
                    // staging class is removed entirely. Otherwise GetObjectClass is called for a
                    // StagingSchemaClass built from the production class name.
                    var productionClassName = stagingClass.MetaInfo[StagingSchemaClass.ProductionClassName].Value ?? stagingClass.MetaInfo[StagingSchemaClass.ProductionClassName].CustomValue;
                    var schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderObjectType);
                    if (productionClassName == null || !manager.ContainsClass(productionClassName))
                    {
                        schemaBuilderObjectClass.RemoveClass(stagingClass);
                    }
                    else
                    {
                        var productSchemaClass = new StagingSchemaClass(productionClassName, this, _prefix);
                        productSchemaClass.GetObjectClass(manager, schemaBuilderObjectClass, ref hasChanges);

                        // Additionally if this is the last usage remove the related things.
                        var stagingClass2 = new StagingClass(_prefix, stagingClass.Name, productionClassName, null);
                        // Checked after the class was removed from this type. If no type table
                        // uses it any more, DeleteStagingClass runs. If it had exactly one defined
                        // usage and did not sit in the single mandatory table (value 0), only its
                        // class cross reference is deleted. With two usages and a table left,
                        // neither delete runs.
                        if (stagingClass.UsedInTypeTable.Count == 0)
                        {
                            stagingClass2.DeleteStagingClass(manager, schemaBuilderObjectType);
                        }
                        else if (usages == 1 && value != 0)
                        {
                            stagingClass2.DeleteClassCrossReference(manager, schemaBuilderObjectType);
                        }
                    }

                    // Save changes.
                    schemaBuilderObjectType.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Removes the staging mirror of a production class, found under the fixed prefix "ST-"
        /// plus its name; nothing happens if that class is absent. For each related attribute,
        /// InnerID deletes its relation cross reference and Staging removes the class owning it.
        /// The staging class itself is removed last, and only if the builder returns it for its ID.
        /// </summary>
        internal static void RemoveStagingSchema(SPSClass productionSpsClass, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            var schemaBuilder = schemaBuilderObjectClass.SchemaBuilder;
            var manager = schemaBuilderObjectClass.SchemaManager;
            var className = productionSpsClass.Name;
            if (!manager.ContainsClass("ST-" + className))
            {
                // no staging
                return;
            }
            ObjectClass schemaClass = manager.GetClass("ST-" + className);

            // Look for all references
            foreach (var attribute in schemaClass.RelatedAttributesTable)
            {
                // Found inner id attribute; it's recursive relation.
                if (attribute.Name == "InnerID")
                {
                    DeleteRelationCrossReference(attribute, schemaBuilder, schemaBuilderObjectClass);
                }

                // Found cross reference to production class.
                if (attribute.Name == "Staging")
                {
                    // Delete the class from the schema.
                    var oldClass = schemaBuilder.Classes[attribute.BelongsToSchemaObjectClass.ID];
                    schemaBuilderObjectClass.RemoveSPSClass(oldClass);
                }
            }

            // Remove the class itself.
            var stagingSpsClass = schemaBuilder.Classes[schemaClass.ID];
            if (stagingSpsClass != null)
            {
                schemaBuilderObjectClass.RemoveSPSClass(stagingSpsClass);
            }
        }

        /// <summary>
        /// Clears the staging cross references on both ends of a production relation, each found by
        /// class name and attribute name. An end without an "ST-" class is skipped, and so is an
        /// end whose class lacks the attribute.
        /// </summary>
        internal static void RemoveStagingSchema(SPSRelation productRelation, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            RemoveRelationCrossReference(schemaBuilderObjectClass, productRelation.LeftSPSClass.Name, productRelation.LeftAttributeName);
            RemoveRelationCrossReference(schemaBuilderObjectClass, productRelation.RightSPSClass.Name, productRelation.RightAttributeName);
        }

        /// <summary>
        /// Works on the class that owns the given attribute. If that class has a Staging-CR
        /// attribute whose relation has an other side, the class found under that other side's ID
        /// is removed first, and then the owning class is removed.
        /// </summary>
        private static void DeleteRelationCrossReference(ObjectAttribute stagingRelationAttribute, SchemaBuilder builder, SchemaBuilderObjectClass schemaBuilderObjectClass)
        {
            ObjectAttribute normalAttribute;

            // Found cross reference attribute which points to the normal relation attribute; remove staging/cross reference class
            if (stagingRelationAttribute.BelongsToSchemaObjectClass.AttributeTable.TryGetValue("Staging-CR", out normalAttribute))
            {
                if (normalAttribute.RelationOtherSide != null)
                {
                    var crossReferenceClass = builder.Classes[normalAttribute.RelationOtherSide.ID];
                    schemaBuilderObjectClass.RemoveSPSClass(crossReferenceClass);
                }
            }

            // Delete the class the staging relation attribute belongs to.
            var spsClass = builder.Classes[stagingRelationAttribute.BelongsToSchemaObjectClass.ID];
            schemaBuilderObjectClass.RemoveSPSClass(spsClass);
        }

        /// <summary>
        /// Finds the attribute on the "ST-" class and deletes the cross reference starting from the
        /// attribute on the relation's other side, not from the attribute that was found.
        /// </summary>
        private static void RemoveRelationCrossReference(SchemaBuilderObjectClass schemaBuilderObjectClass, string className, string attributeName)
        {
            var builder = schemaBuilderObjectClass.SchemaBuilder;
            var manager = schemaBuilderObjectClass.SchemaManager;
            if (!manager.ContainsClass("ST-" + className))
            {
                // no staging
                return;
            }

            ObjectClass schemaClass = manager.GetClass("ST-" + className);

            if (schemaClass.AttributeTable.TryGetValue(attributeName, out ObjectAttribute schemaAttribute))
            {
                DeleteRelationCrossReference(schemaAttribute.RelationAttributeOtherSide, builder, schemaBuilderObjectClass.SchemaBuilderObjectClass);
            }
        }

        /// <summary>
        /// Accepts a staging class only if the production type relates it by name or it carries the
        /// production type's own name; otherwise ClassNameNotUsedInType is thrown. Its cardinality
        /// is copied from the production type, and its sub objects are built with the current
        /// attribute and relation modes.
        /// </summary>
        internal void OnValidate(StagingSchemaClass stagingSchemaClass)
        {
            if (!_objectType.RelatedClasses.Contains(stagingSchemaClass.Name) && stagingSchemaClass.Name != _typeName)
            {
                throw new SPSSchemaBuilderException(typeof(StagingSchemaType), "ClassNameNotUsedInType", new object[] { stagingSchemaClass.Name, _typeName });
            }

            stagingSchemaClass.Cardinality = _objectType.GetCardinality(stagingSchemaClass.ObjectClass);

            // Create all sub staging objects.
            stagingSchemaClass.BuildStagingSchema(_attributeCreation, _relationCreation);
        }

        internal string Name => _name;

        internal string TypeName => _typeName;

        internal string Prefix => _prefix;

        /// <summary>
        /// Setting this changes only what CreateInDatabase records for a new staging type and
        /// checks for an existing one; the class list is left as it is.
        /// </summary>
        internal ClassCreation ClassCreation { get => _classCreation; set => _classCreation = value; }

        /// <summary>
        /// Adds each class of the table by name, in the table's own order.
        /// </summary>
        private void AddToClassList(SchemaClassTable<ObjectClass> classes)
        {
            foreach (ObjectClass objectClass in classes)
                _stagingSchemaClasses.Add(objectClass.Name);
        }
    }
}
