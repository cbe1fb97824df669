/*
 * Maintains the schema of object types, which are named groupings of classes, and keeps two views
 * in step: the schema manager's ObjectType/ObjectClass model and the schema builder's SPS
 * collections (Types, Classes, Relations). Each public operation does its database and model work
 * first and then updates the builder collections with
 * AddOnlyToCollection/RemoveOnlyFromCollection. Attaching a class follows a fixed path: data
 * check, Expression-ObjectID column handling, a type-to-class link, a used-in-type relation,
 * constraints, save, filling existing objects and archive setup. Detaching runs in reverse, with
 * data cleanup first. Auto-numbering is a database sequence or an auto-increment base column, plus
 * a trigger and an index; renaming, hiding, flags and per-class settings are also handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Resources;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;
using OperatorType = talnerex.SPS.DataLayer.Query.OperatorType;
using QueryAttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    /// Uses the helpers held by the base class (object class, history, archive, database, index and
    /// command builders) and adds its own database rules helper.
    /// </summary>
    internal class SchemaBuilderObjectType : SchemaBuilderPublicSchemaClass
    {
        #region Member

        /// <summary>
        /// Created per instance with this builder as owner; every trigger, sequence, common-rule
        /// and type-constraint change in this class goes through it.
        /// </summary>
        private readonly SchemaBuilderDbRules _schemaBuilderDbRules;

        #endregion //Member

        #region Constructor

        /// <summary>
        /// Both constructors create the rules helper bound to this instance once the base class has
        /// been set up.
        /// </summary>
        internal SchemaBuilderObjectType(SchemaManager schemaManager, SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
            : base(schemaManager, spsTransaction, schemaBuilder)
        {
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }

        internal SchemaBuilderObjectType(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }

        #endregion //Constructor

        #region Functions

        #region Add

        /// <summary>
        /// Attaches an existing class to a type with the given cardinality. Every step must run in
        /// this order: the mandatory-data check throws before anything changes, and SaveChanges
        /// comes before FillMandatoryClass so the insert runs against the saved schema. When the
        /// type is not yet in the schema manager's ObjectTypes, as during AddSPSType, both the
        /// check and the fill are skipped.
        /// </summary>
        internal void AddSPSClassToType(SPSClass newSPSClass, ObjectType objectType, Cardinality cardinality, OnDemandLoad onDemandLoad, ProtectionLevel protectionLevel)
        {
            // Throws if the type already has objects and the class has a not-null attribute that
            // the automatic fill cannot supply.
            CheckMandatoryClassCanBeFilled(newSPSClass, objectType, cardinality);
            // For ordinary classes the Expression-ObjectID column is dropped without a history
            // entry and rebuilt further down, once the new relation exists.
            if ((newSPSClass.ClassType != ObjectClassType.CustomCommonClass) && 
                (newSPSClass.ClassType != ObjectClassType.SimpleCustomCommonClass) && 
                (newSPSClass.ClassType != ObjectClassType.SimpleCustomTypeClass))
            {
                using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                {
                    _schemaBuilderObjectClass.RemoveExpressionObjectIDColumn(newSPSClass);
                }
            }
            // Creates the persisted type-to-class link with a new sequential ID, passing a class
            // fetched from the schema manager by a fixed ID.
            var newObjectTypeToClass = ObjectTypeToClass.CreateNewObjectTypeToClass(SequentialGuid.NewSqlGuid(), _schemaManager.WriteContext, newSPSClass.SchemaObjectClass, objectType, cardinality, 
                _schemaManager.GetClass(new Guid("{779B5FD6-1F43-4E1B-A7E7-162034BDD029}")), onDemandLoad, protectionLevel, _schemaManager);
            objectType.AddObjectTypeToClassRelation(newObjectTypeToClass);
            AddUsedInTypeRelation(newSPSClass, objectType, cardinality);
            // Regenerates the common-class rules and the type constraint so that they include the
            // newly linked class.
            AddCommonClassConstraints(newSPSClass, objectType, false);
            // A count of 1 means this type is the class's only user, so the column change is
            // recorded in history; with more users, history is suppressed for the rebuild.
            if (newSPSClass.SchemaObjectClass.UsedInTypeTable.Count == 1)
            {
                _schemaBuilderObjectClass.AddExpressionObjectIDColumn(newSPSClass);
            }
            else
            {
                using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                {
                    _schemaBuilderObjectClass.AddExpressionObjectIDColumn(newSPSClass);
                }
            }
            _schemaBuilderHistory.CreateHistoryTriggerForClass(newSPSClass.SchemaObjectClass);
            SaveChanges(false);
            FillMandatoryClass(newSPSClass, objectType, cardinality);

            // A type with an archive schema needs all its classes archived, so a class added to
            // such a type gets its archive schema here.
            if (!newSPSClass.SchemaObjectClass.HasArchiveSchema && objectType.HasArchiveSchema)
            {
                _schemaBuilderArchive.AddClass(newSPSClass.SchemaObjectClass);
            }
            // Stores the per-class settings on the builder's SPS type, when the builder holds one,
            // so that they match the persisted link.
            if (_schemaBuilder != null && _schemaBuilder.Types.Contains(objectType.ID))
            {
                var spsType = _schemaBuilder.Types[objectType.ID];
                spsType.ProtectionLevelForClassId[newSPSClass.ID] = protectionLevel;
                spsType.OnDemandLoadForClassId[newSPSClass.ID] = onDemandLoad;
            }
        }

        /// <summary>
        /// Same steps as AddSPSClassToType, working on the schema manager's ObjectClass directly;
        /// the builder's class collection is not touched.
        /// </summary>
        internal void AddObjectClassToType(ObjectClass newObjectClass, ObjectType objectType, Cardinality cardinality, OnDemandLoad onDemandLoad, ProtectionLevel protectionLevel)
        {
            CheckMandatoryClassCanBeFilled(newObjectClass, objectType, cardinality);
            if ((newObjectClass.ClassType != ObjectClassType.CustomCommonClass) &&
                (newObjectClass.ClassType != ObjectClassType.SimpleCustomCommonClass) &&
                (newObjectClass.ClassType != ObjectClassType.SimpleCustomTypeClass))
            {
                using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                {
                    _schemaBuilderObjectClass.RemoveExpressionObjectIDColumn(newObjectClass);
                }
            }
            var newObjectTypeToClass = ObjectTypeToClass.CreateNewObjectTypeToClass(SequentialGuid.NewSqlGuid(), _schemaManager.WriteContext, newObjectClass, objectType, cardinality,
                _schemaManager.GetClass(new Guid("{779B5FD6-1F43-4E1B-A7E7-162034BDD029}")), onDemandLoad, protectionLevel, _schemaManager);
            objectType.AddObjectTypeToClassRelation(newObjectTypeToClass);
            AddUsedInTypeRelation(newObjectClass, objectType, cardinality);
            AddCommonClassConstraints(newObjectClass, objectType, false);
            if (newObjectClass.UsedInTypeTable.Count == 1)
            {
                _schemaBuilderObjectClass.AddExpressionObjectIDColumn(newObjectClass);
            }
            else
            {
                using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                {
                    _schemaBuilderObjectClass.AddExpressionObjectIDColumn(newObjectClass);
                }
            }
            _schemaBuilderHistory.CreateHistoryTriggerForClass(newObjectClass);
            SaveChanges(false);
            FillMandatoryClass(newObjectClass, objectType, cardinality);

            if (!newObjectClass.HasArchiveSchema && objectType.HasArchiveSchema)
            {
                _schemaBuilderArchive.AddClass(newObjectClass);
            }
            if (_schemaBuilder != null && _schemaBuilder.Types.Contains(objectType.ID))
            {
                var spsType = _schemaBuilder.Types[objectType.ID];
                spsType.ProtectionLevelForClassId[newObjectClass.ID] = protectionLevel;
                spsType.OnDemandLoadForClassId[newObjectClass.ID] = onDemandLoad;
            }
        }

        /// <summary>
        /// Creates a new type from its SPS description: base class, object type, every listed class
        /// with its cardinality, registration and membership in the all-types security group.
        /// Throws if any type already has the same name.
        /// </summary>
        internal void AddSPSType(SPSType newSPSType, Guid typeClassGuid)
        {
            if (_schemaManager.ObjectTypes.Contains(newSPSType.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeWithNameExists");
            }
                
            // Reuses the type's simple base class if it has one, or otherwise creates a new base
            // class with the given ID.
            var spsClass = SPSClassForTypeClassFactory(newSPSType, typeClassGuid);
            var newObjectType = ObjectType.CreateNewObjectType(newSPSType, spsClass.SchemaObjectClass, _schemaManager);
            // The two arrays are paired by index: mandatory → One, mandatory multi → OneOrMany,
            // optional → ZeroOrOne, optional multi → ZeroOrMany. For example, a class listed only
            // in ClassesOptionalMulti is attached with ZeroOrMany.
            var tableOfClasses = new[]{newSPSType.ClassesManadatory, newSPSType.ClassesManadatoryMulti, newSPSType.ClassesOptional, newSPSType.ClassesOptionalMulti};
            var tableOfCardinalities = new[]{Cardinality.One, Cardinality.OneOrMany, Cardinality.ZeroOrOne, Cardinality.ZeroOrMany};
            for (var i = 0; i < 4; i++)
            {
                foreach (SPSClass spsClassToAdd in tableOfClasses[i].Values)
                {
                    // Classes that the schema does not know yet are created first, with a
                    // clustered primary key, and registered in the builder so that attaching can
                    // find them.
                    if (!_schemaManager.ContainsClass(spsClassToAdd.ID))
                    {
                        _schemaBuilderObjectClass.AddSPSClass(spsClassToAdd, PrimaryKeyIndex.PrimaryKeyClustered, true);
                        if (!_schemaBuilder.Classes.Contains(spsClassToAdd.ID))
                        {
                            _schemaBuilder.Classes.AddOnlyToCollection(spsClassToAdd);
                        }
                    }
                    // The type is not in ObjectTypes until further down, so the data check and the
                    // fill inside this call do nothing for a brand-new type.
                    AddSPSClassToType(spsClassToAdd, newObjectType, tableOfCardinalities[i], newSPSType.GetOnDemandLoadForClass(spsClassToAdd), newSPSType.GetProtectionLevelForClass(spsClassToAdd));
                }
            }
            // A simple custom type class serves as its own type's base, so it is also attached as
            // a mandatory single class with on-demand loading disabled. AddUsedInTypeRelation
            // returns early for this class kind, so no used-in-type relation is created for it.
            if (spsClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                AddSPSClassToType(spsClass, newObjectType, Cardinality.One, OnDemandLoad.Disabled, newSPSType.GetProtectionLevelForClass(spsClass));
                newSPSType.ClassesManadatory.AddOnlyToCollection(spsClass);
            }
            // Only after all classes are attached is the type registered by name and ID and marked
            // fully loaded.
            SetInfosToSchemaClass(newSPSType, newObjectType);
            _schemaManager.ObjectTypes.Add(newObjectType);
            _schemaManager.ObjectTypeIds.Add(newObjectType.ID);
            newSPSType.SchemaObjectType = newObjectType;
            newObjectType.IsFullyLoaded = true;

            var schemaBuilderSecurityTypeGroup = new SchemaBuilderSecurityTypeGroup(this);
            // Joins the new type to the all-types security group, both in the database and in the
            // builder's member collection; this is skipped when there is no builder or no such
            // group.
            var securityTypeGroup = _schemaBuilder?.SecurityTypeGroupCollection[SecurityConstants.SecurityTypeGroupAllId];
            if (securityTypeGroup != null)
            {
                schemaBuilderSecurityTypeGroup.AddMemberToSPSSecurityTypeGroup(newSPSType, securityTypeGroup);
                securityTypeGroup.SPSSecurityTypeMemberCollection.AddOnlyToCollection(newSPSType);
            }
        }
        #endregion //Add

        #region Remove

        /// <summary>
        /// Schema-only detachment for an SPS type, followed by stripping the class ID from
        /// whichever of the type's four class collections hold it.
        /// </summary>
        internal void RemoveSPSClassFromTypeSchemaForDeletion(SPSType fromType, SPSClass removeSPSClass)
        {
            RemoveClassFromTypeSchemaForDeletion(fromType.SchemaObjectType, removeSPSClass.SchemaObjectClass);
            var tableOfClasses = new[] { fromType.ClassesManadatory, fromType.ClassesManadatoryMulti, fromType.ClassesOptional, fromType.ClassesOptionalMulti };
            for (var i = 0; i < 4; i++)
            {
                if (tableOfClasses[i].Contains(removeSPSClass.ID))
                {
                    tableOfClasses[i].RemoveOnlyFromCollection(removeSPSClass.ID);
                }
            }
        }

        /// <summary>
        /// Removes a class's link and relation from a type without deleting any data;
        /// RemoveClassFromType deletes the data first. Throws if the type, the class or their link
        /// is unknown.
        /// </summary>
        internal void RemoveClassFromTypeSchemaForDeletion(ObjectType fromType, ObjectClass removeObjectClass)
        {
            if (!_schemaManager.ObjectTypes.Contains(fromType.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeNotFoundForRemove", fromType.Name);
            }
            if (!_schemaManager.ContainsClass(removeObjectClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "ClassFromTypeRemoveNotFound", removeObjectClass.Name);
            }
            if (!fromType.RelatedClasses.Contains(removeObjectClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "ClassForRemoveNotFoundInType", removeObjectClass.Name, fromType.Name);
            }
            // When this type is the class's only user, the column is dropped with a history entry.
            // A shared class without common-class schema has it dropped silently, and common-class
            // schema with other users keeps it.
            if (removeObjectClass.UsedInTypeTable.Count == 1)
            {
                _schemaBuilderObjectClass.RemoveExpressionObjectIDColumn(removeObjectClass);
            }
            else if (!removeObjectClass.HasCommonClassSchema)
            {
                using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                {
                    _schemaBuilderObjectClass.RemoveExpressionObjectIDColumn(removeObjectClass);
                }
            }
            RemoveUsedInTypeRelation(fromType, removeObjectClass);
            fromType.RemoveObjectTypeToClassRelation(removeObjectClass);
            // Regenerates the constraints, which now leave out the detached class.
            AddCommonClassConstraints(removeObjectClass, fromType, false);
            // When the builder knows the type, the class ID is removed from all four of its
            // collections, since the class could be in any of them.
            if (SchemaBuilder == null || !SchemaBuilder.Types.Contains(fromType.ID)) return;
            var spsType = SchemaBuilder.Types[fromType.ID];
            spsType.ClassesManadatory.RemoveOnlyFromCollection(removeObjectClass.ID);
            spsType.ClassesManadatoryMulti.RemoveOnlyFromCollection(removeObjectClass.ID);
            spsType.ClassesOptional.RemoveOnlyFromCollection(removeObjectClass.ID);
            spsType.ClassesOptionalMulti.RemoveOnlyFromCollection(removeObjectClass.ID);
        }

        /// <summary>
        /// Full detachment, data included, for an SPS type and class; it works on their schema
        /// objects.
        /// </summary>
        internal void RemoveSPSClassFromType(SPSType fromType, SPSClass removeSPSClass)
        {
            RemoveClassFromType(fromType.SchemaObjectType, removeSPSClass.SchemaObjectClass);
        }

        /// <summary>
        /// Detaches a class and deletes its rows that belong to this type. The order matters: data
        /// is removed while the relation still exists to select it, then the schema link is
        /// removed, then constraints and the Expression-ObjectID column are rebuilt. Throws if the
        /// type or class is unknown, if the class holds the type's auto-number attribute, or if the
        /// class is not linked to the type.
        /// </summary>
        internal void RemoveClassFromType(ObjectType fromType, ObjectClass removeSPSClass)
        {
            if (!_schemaManager.ObjectTypes.Contains(fromType.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeNotFoundForRemove", fromType.Name);
            }
            if (!_schemaManager.ContainsClass(removeSPSClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "ClassFromTypeRemoveNotFound", removeSPSClass.Name);
            }
            var fromObject = _schemaManager.ObjectTypes[fromType.ID];
            var removeObject = _schemaManager.GetClass(removeSPSClass.ID);
            // A class holding the type's auto-number attribute cannot be detached; RemoveSPSType
            // removes auto-numbering first for this reason.
            if (fromObject.AutoNumberAttribute != null)
            {
                if (removeObject.AttributeTable.Contains(fromObject.AutoNumberAttribute.ID))
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "ClassForRemoveHasAutonumberAttributeInType", removeSPSClass.Name, fromType.Name, fromObject.AutoNumberAttribute.Name);
                }
            }
            if (!fromObject.RelatedClasses.Contains(removeObject.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "ClassForRemoveNotFoundInType", removeSPSClass.Name, fromType.Name);
            }
            RemoveDataOfClassInType(removeObject, fromObject);
            RemoveClassFromTypeSchemaForDeletion(fromType, removeSPSClass);
            AddCommonClassConstraints(removeSPSClass, fromObject, false);
            // Rebuilds the Expression-ObjectID column without a history entry, since the schema
            // step may have dropped it.
            using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
            {
                _schemaBuilderObjectClass.AddExpressionObjectIDColumn(removeSPSClass);
            }
        }

        /// <summary>
        /// Deletes a type completely: auto-numbering, attached classes with their data, group
        /// memberships, the base class or its link, the type record, collection entries, security
        /// memberships and security rules. Throws if the type or its base class is unknown.
        /// </summary>
        internal void RemoveSPSType(SPSType spsType)
        {
            if (!_schemaManager.ObjectTypes.Contains(spsType.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeNotFoundForDelete", spsType.Name);
            }
            var objectType = _schemaManager.ObjectTypes[spsType.ID];
            if (!_schemaBuilder.Classes.Contains(objectType.SchemaObjectClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeBaseClassNotFound", spsType.Name);
            }

            // Has to come first, because RemoveClassFromType refuses a class that holds the
            // auto-number attribute.
            if (objectType.AutoNumberAttribute != null)
            {
                RemoveAutoNumberAttribute(spsType);
            }

            var baseClass = _schemaBuilder.Classes[objectType.SchemaObjectClass.ID];
            var tableOfClasses = new[] { spsType.ClassesManadatory, spsType.ClassesManadatoryMulti, spsType.ClassesOptional, spsType.ClassesOptionalMulti};
            for (var i = 0; i < 4; i++)
            {
                // IDs are copied into a list first, because detaching removes entries from the
                // same collection when the builder knows the type, and enumerating a collection
                // while it changes would fail. The base class is left out here and handled
                // separately.
                var tableOfGuids = new List<Guid>();
                foreach (SPSClass columnClass in tableOfClasses[i])
                {
                    tableOfGuids.Add(columnClass.ID);
                }
                foreach (var id in tableOfGuids.Where(c => c != objectType.SchemaObjectClass.ID))
                {
                    var removeSpsClass = tableOfClasses[i][id];
                    RemoveSPSClassFromType(spsType, removeSpsClass);
                }
            }
            _schemaBuilderObjectGroup.RemoveFromEachGroup(spsType.ID);

            // An ordinary base class belongs to this type alone and is dropped as a whole. A
            // simple custom type class keeps existing; only its rows for this type and its link to
            // the type are removed.
            if (baseClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
            {
                _schemaBuilderObjectClass.RemoveSPSClass(baseClass);
                _schemaBuilder.Classes.RemoveOnlyFromCollection(baseClass.ID);
            }
            else
            {
                RemoveDataOfClassInType(baseClass.SchemaObjectClass, objectType);
                RemoveSPSClassFromTypeSchemaForDeletion(spsType, baseClass);
            }
            objectType.DeleteSelf(_schemaManager.WriteContext);
            _schemaManager.ObjectTypes.Remove(objectType.ID);
            _schemaManager.ObjectTypeIds.Remove(objectType.ID);
            // Unlinks the SPS type from the deleted schema object.
            spsType.InternalObject = null;
            var schemaBuilderSecurityTypeGroup = new SchemaBuilderSecurityTypeGroup(this);
            schemaBuilderSecurityTypeGroup.RemoveFromEachSPSSecurityTypeGroup(spsType);
            // Security rules are removed only when the security manager is initialized.
            if (_schemaManager.IsSecurityInitialized)
            {
                _schemaManager.SecurityManager.RemoveSecurityRules(objectType, _commandBuilder.SPSTransaction);
            }
        }

        #endregion //Remove

        #region Properties

        /// <summary>
        /// Has no effect when the type already has an archive schema.
        /// </summary>
        internal void EnableArchiveSchema(SPSType spsTypeToChange)
        {
            if (spsTypeToChange.SchemaObjectType.HasArchiveSchema)
            {
                return;
            }
            _schemaBuilderArchive.EnableArchiveSchema(spsTypeToChange.SchemaObjectType);
        }

        #endregion //Properties

        #region AutoNumbering

        /// <summary>
        /// Rebuilds the used-in-type column index so that it includes the auto-number attribute.
        /// </summary>
        internal void SetAutoNumberAttributeIndex(SPSType spsType, ObjectAttribute autoNumberAttribute)
        {
            AutoNumberIndex(spsType, autoNumberAttribute, true);
        }

        /// <summary>
        /// Rebuilds the used-in-type column index without the auto-number attribute.
        /// </summary>
        internal void RemoveAutonumberAttributeIndex(SPSType spsType, ObjectAttribute autoNumberAttribute)
        {
            AutoNumberIndex(spsType, autoNumberAttribute, false);
        }

        /// <summary>
        /// Finds the type's used-in-type column in the class that owns the auto-number attribute,
        /// drops every index on that column, then creates one new index named after it. With
        /// addAutonumberIndex the new index covers the column and the auto-number attribute;
        /// without it, only the column.
        /// </summary>
        private void AutoNumberIndex(SPSType spsType, ObjectAttribute autoNumberAttribute, bool addAutonumberIndex)
        {
            var objectType = _schemaManager.ObjectTypes[spsType.ID];
            var columnName = objectType.GetUsedInTypeColumnName(autoNumberAttribute.BelongsToSchemaObjectClass);
            var generalAttribute = autoNumberAttribute.BelongsToSchemaObjectClass.AttributeTable[columnName];
            var indexList = new List<SchemaDataIndex>();
            // Indexes are copied into a list before removal, because removing them changes
            // BelongsToIndex while it is being enumerated.
            foreach (var schemaDataIndex in generalAttribute.BelongsToIndex)
            {
                indexList.Add(schemaDataIndex);
            }
            foreach (var schemaDataIndex in indexList)
            {
                _schemaBuilderDataIndex.RemoveDataIndex(schemaDataIndex);
            }
            // The new index is created through the connector that stores the column's table.
            var storage = generalAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            var attributesTable = new List<ObjectAttribute>{generalAttribute};
            if (addAutonumberIndex)
            {
                attributesTable.Add(autoNumberAttribute);
            }
            var rebuiltIndex = SchemaDataIndex.CreateNewDataIndex(SequentialGuid.NewSqlGuid(), generalAttribute.Name, true, attributesTable, null, AttributeIndexType.Index, _schemaManager.WriteContext, _schemaManager);
            _schemaBuilderDB.AddIndexToDb(rebuiltIndex, storage);
        }

        /// <summary>
        /// Makes a string attribute of a type's single mandatory custom class generate numbers.
        /// Validation happens first, then the existing object count seeds the new counter, any old
        /// auto-numbering is removed, and the trigger and index are created.
        /// </summary>
        internal void SetAutoNumberAttribute(SPSType spsType, SPSAttribute autoNumberAttribute, int digits, string prefix)
        {
            var objectType = _schemaManager.ObjectTypes[spsType.ID];
            if (objectType == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeTypeNotInSchema");
            }
            if (autoNumberAttribute == null)
            {
                throw new ArgumentNullException(nameof(autoNumberAttribute), ResourceHelper.GetString(typeof(SchemaBuilderObjectType), "AutoNumberAttributeNull"));
            }
            if (autoNumberAttribute.AttributeValueType != AttributeType.StringType)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeNotString");
            }
            // Needed length = max(4, digits) plus prefix length. For example, digits 6 with prefix
            // "AB" needs 8 characters, and digits 2 with no prefix needs 4; a shorter attribute
            // throws.
            var prefixLength = 4;
            if (digits > 4)
            {
                prefixLength = digits;
            }
            if (prefix != null)
            {
                prefixLength += prefix.Length;
            }
            if (autoNumberAttribute.AttributeLength < prefixLength)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeStringToShort");
            }
            if (autoNumberAttribute.SchemaObjectAttribute == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeNotInSchema");
            }
            // The attribute must belong to a class that is attached to the type as mandatory
            // single and is of kind CustomClass.
            if (!objectType.RelatedClassesSingleMandatory.Contains(autoNumberAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeNotFromManadatorySingleClass");
            }
            if (autoNumberAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ClassType != ObjectClassType.CustomClass)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeNoCustomClass");
            }

            //new sequence value can be determined by counting values which are stored until now
            var count = 0;
            using (var scope = new SPSTransactionScope(_commandBuilder.SPSTransaction))
            {
                // A count of the type's base objects; with 120 existing objects the counter is
                // seeded with 121, so the first new number follows them. An empty result leaves
                // the count at 0, giving seed 1.
                var query          = new ScalarQueryCommand(objectType.SchemaObjectClass.ID, "COUNT(base.*) AS Result", "", _schemaManager);
                query.Execute();
                if (query.Result != DBNull.Value)
                {
                    count = (int) query.Result;
                }
                scope.Complete();
            }
            // Any earlier auto-numbering on this type is torn down before the new counter is
            // created.
            if (objectType.AutoNumberAttribute != null)
            {
                RemoveAutoNumberAttribute(spsType);
            }

            // The server compatibility level decides between a sequence and an auto-increment
            // column.
            AddAutoNumberBaseObject(objectType, _schemaManager.DefaultDataConnector.CompatibilityLevel, count + 1);
            UpdateAutoNumberTrigger(spsType, autoNumberAttribute, digits, prefix);
            var schemaAutoNumberAttribute = autoNumberAttribute.SchemaObjectAttribute;
            SetAutoNumberAttributeIndex(spsType, schemaAutoNumberAttribute);
        }

        /// <summary>
        /// Stores the auto-number settings on the type and regenerates the database trigger, then
        /// mirrors the settings on the SPS type and marks both views of the attribute as
        /// auto-numbering. Throws if the type is not in the schema.
        /// </summary>
        internal void UpdateAutoNumberTrigger(SPSType spsType, SPSAttribute autoNumberAttribute, int digits, string prefix)
        {
            var objectType = _schemaManager.ObjectTypes[spsType.ID];
            if (objectType == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeTypeNotInSchema");
            }
            var objectClass = objectType.SchemaObjectClass;
            var schemaAutoNumberAttribute     = autoNumberAttribute.SchemaObjectAttribute;
            // Digits and prefix are set on the object type before the trigger refresh, which
            // receives the object type.
            objectType.AutoNumberDigits = digits;
            objectType.AutoNumberPrefix = prefix;
            _schemaBuilderDbRules.RefreshAutoNumberTriggerInDb(objectClass.FirstTable, objectType, "AutoNumber-Base", schemaAutoNumberAttribute, objectClass.FirstTable.StoredIn);

            // Saved only after the trigger has been refreshed.
            objectType.AutoNumberAttribute    = schemaAutoNumberAttribute;
            objectType.UpdateSelf(_schemaManager.WriteContext);

            spsType.AutoNumberAttribute = autoNumberAttribute;
            spsType.AutoNumberPrefix    = prefix;
            spsType.AutoNumberDigits    = digits;

            autoNumberAttribute.AutoNumbering        = true;
            schemaAutoNumberAttribute.AutoNumbering = true;
        }

        /// <summary>
        /// Moves a type from the auto-increment base column to a sequence. The sequence starts
        /// after the highest stored base value, the base column is removed, and the trigger is
        /// regenerated with the type's stored digits and prefix.
        /// </summary>
        internal void UpdateAutoNumberTriggerToSequence(ObjectType typeWithAutonumber)
        {
            //new sequence value can be determined by looking for the max value of "AutoNumber-Base" in base-object, which are stored until now
            long autoNumberBase = 0;
            using (var scope = new SPSTransactionScope(_commandBuilder.SPSTransaction))
            {
                // With a highest value of 57 the sequence starts at 58; with no rows the result is
                // DBNull, the base stays 0 and the sequence starts at 1.
                var query = new ScalarQueryCommand(typeWithAutonumber.SchemaObjectClass.ID, "MAX([AutoNumber-Base]) AS Result", "", _schemaManager);
                query.Execute();
                if (query.Result != DBNull.Value)
                {
                    autoNumberBase = (long) query.Result;
                }
                scope.Complete();
            }
            var objectClass = typeWithAutonumber.SchemaObjectClass;
            var spsClass    = _schemaBuilder.Classes[objectClass.ID];
            var connector   = objectClass.FirstTable.StoredIn;
            _schemaBuilderDbRules.AddSequence(typeWithAutonumber, autoNumberBase + 1, connector);
            //remove from base table
            var baseAttribute = spsClass.AttributeCollection.FromName("AutoNumber-Base");
            _schemaBuilderObjectClass.RemoveSPSAttribute(baseAttribute, spsClass);
            var spsType = _schemaBuilder.Types[typeWithAutonumber.ID];
            // Regenerates the trigger now that the base column is gone, reusing the SPS type's
            // attribute and the digits and prefix persisted on the type.
            this.UpdateAutoNumberTrigger(spsType, spsType.AutoNumberAttribute, typeWithAutonumber.AutoNumberDigits, typeWithAutonumber.AutoNumberPrefix);
        }

        /// <summary>
        /// Creates the counter that feeds auto-numbering: a sequence starting at seed on SQL Server
        /// 2012 level or later, otherwise an internal read-only "AutoNumber-Base" long column that
        /// auto-increments from 1.
        /// </summary>
        private void AddAutoNumberBaseObject(ObjectType objectType, SqlCompatibilityLevel compatibilityLevel, long seed = 1)
        {
            var objectClass = objectType.SchemaObjectClass;
            if (compatibilityLevel >= SqlCompatibilityLevel.Sql2012)
            {
                _schemaBuilderDbRules.AddSequence(objectType, seed, objectType.SchemaObjectClass.FirstTable.StoredIn);
            }
            else
            {
                //add auto-increment "AutoNumber-Base"-column
                var autoNumberAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), "AutoNumber-Base", AttributeAllowNull.NotAllowNull, AttributeType.LongType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true)
                {
                    AutoIncrement     = true,
                    AutoIncrementSeed = 1,
                    ReadOnly          = AttributeReadOnly.ReadOnly
                };
                // The column is added to the schema and then to the builder's class so that later
                // lookups by name find it.
                _schemaBuilderObjectClass.AddSPSAttributeToClass(autoNumberAttribute, objectClass);
                var spsClass = _schemaBuilder.Classes[objectClass.ID];
                spsClass.AttributeCollection.AddOnlyToCollection(autoNumberAttribute);
            }
        }

        /// <summary>
        /// Removes all auto-numbering from a type; has no effect when none is set. Both the base
        /// column and the sequence are cleaned up, whichever of them exists. Throws if the type is
        /// not in the schema.
        /// </summary>
        internal void RemoveAutoNumberAttribute(SPSType spsType)
        {
            var objectType = _schemaManager.ObjectTypes[spsType.ID];
            if (objectType == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "AutoNumberAttributeTypeNotInSchema");
            }
            if (objectType.AutoNumberAttribute == null)
            {
                return;
            }

            var objectClass = objectType.SchemaObjectClass;
            _schemaBuilderDbRules.RemoveAutoNumberTriggerFromDb(objectType, objectType.AutoNumberAttribute, objectClass.FirstTable.StoredIn);

            // sql server 2008 compatible, remove "AutoNumber-Base"-column
            var spsClass = _schemaBuilder.Classes[objectClass.ID];
            var spsAttribute = spsClass.AttributeCollection.FromName("AutoNumber-Base");
            if (spsAttribute != null)
            {
                _schemaBuilderObjectClass.RemoveSPSAttribute(spsAttribute, spsClass);
                spsClass.AttributeCollection.RemoveOnlyFromCollection(spsAttribute.ID);
            }
            _schemaBuilderDbRules.RemoveSequence(objectType, objectClass.FirstTable.StoredIn);

            // The attribute's AutoNumbering flag is cleared only if no other type uses the same
            // attribute for auto-numbering.
            if (!_schemaManager.ObjectTypes.Exists(t => t.AutoNumberAttribute == objectType.AutoNumberAttribute && t != objectType))
            {
                objectType.AutoNumberAttribute.AutoNumbering = false;
                spsType.AutoNumberAttribute.AutoNumbering = false;
                objectType.AutoNumberAttribute.UpdateSelf(_schemaManager.WriteContext);
            }

            // Runs while AutoNumberAttribute is still set, because the attribute is passed to the
            // index rebuild; it is cleared right after.
            RemoveAutonumberAttributeIndex(spsType, objectType.AutoNumberAttribute);
            objectType.AutoNumberAttribute     = null;
            objectType.AutoNumberDigits = 0;
            objectType.AutoNumberPrefix = null;
            objectType.UpdateSelf(_schemaManager.WriteContext);

            spsType.AutoNumberAttribute    = null;
            spsType.AutoNumberDigits = 0;
            spsType.AutoNumberPrefix = null;


        }
        #endregion //AutoNumbering

        #region Other

        /// <summary>
        /// Renames a type and everything derived from its name: relation columns, the base class
        /// (unless it is a simple custom type class), Expression-ObjectID columns, common rules,
        /// the type constraint and the auto-number trigger. Renaming to the current name has no
        /// effect. Throws if another type has the new name or the database already has a table with
        /// that name.
        /// </summary>
        internal void RenameSPSType(SPSType spsType, String newName)
        {
            var objectType = _schemaManager.ObjectTypes[spsType.ID];
            if (objectType.Name == newName)
            {
                return;
            }
            if (_schemaManager.ObjectTypes.Contains(newName))
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectType), "TypeWithNameExists", newName);
            }
            if (_schemaBuilderDB.TableExistInDb(objectType.SchemaObjectClass, newName))
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectType), "TableWithNameExists", newName);
            }

            // ObjectTypes is looked up by both ID and name, so the type is taken out before its
            // name changes and re-added once the rename is complete.
            _schemaManager.ObjectTypes.Remove(objectType.ID);
            var oldName     = objectType.Name;
            objectType.Name = newName;

            var baseClass = _schemaBuilder.Classes[objectType.SchemaObjectClass.ID];
            // First pass over the type's relation attributes; common classes are skipped because
            // their columns are not renamed here.
            foreach (var relationAttributeTypeSide in objectType.ObjectTypeToClassAttributes)
            {
                var relationAttributeClassSide = relationAttributeTypeSide.RelationAttributeOtherSide;
                var spsClass = _schemaBuilder.Classes[relationAttributeClassSide.BelongsToSchemaObjectClass.ID];
                if ((spsClass.ClassType == ObjectClassType.CustomCommonClass) || (spsClass.ClassType == ObjectClassType.SimpleCustomCommonClass))
                {
                    continue;
                }
                // The Expression-ObjectID column is dropped without a history entry before the
                // rename and rebuilt in the second pass below.
                if (relationAttributeClassSide.BelongsToSchemaObjectClass.AttributeTable.Contains("Expression-ObjectID"))
                {
                    var expressionAttributeId = spsClass.SchemaObjectClass.AttributeTable["Expression-ObjectID"].ID;
                    using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                    {
                        _schemaBuilderObjectClass.RemoveSPSAttribute(spsClass.AttributeCollection[expressionAttributeId], spsClass);
                    }
                    spsClass.AttributeCollection.RemoveOnlyFromCollection(expressionAttributeId);
                }
                var attribute = spsClass.AttributeCollection[relationAttributeClassSide.ID];
                // The class-side column gets the name the type now derives for it.
                _schemaBuilderObjectClass.RenameSPSAttribute(attribute, objectType.GetUsedInTypeColumnName(spsClass.Name));
                if (baseClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                {
                    var baseAttribute = baseClass.AttributeCollection[relationAttributeTypeSide.ID];
                    // Keeps the naming scheme of AddUsedInTypeRelation, where simple custom type
                    // classes prefix the type name: new name "Order" and class "Address" give
                    // "OrderRelatedAddress".
                    _schemaBuilderObjectClass.RenameSPSAttribute(baseAttribute, objectType.Name + "Related" + spsClass.Name);
                }
            }
            if (baseClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
            {
                _schemaBuilderObjectClass.RenameSPSClass(baseClass, newName);
                baseClass.Name = newName;
            }
            objectType.UpdateSelf(_schemaManager.WriteContext);
            _schemaManager.ObjectTypes.Add(objectType);

            // The SPS type is removed from the builder while it still carries its old name and
            // re-added under the new one.
            spsType.Name = oldName;
            _schemaBuilder.Types.RemoveOnlyFromCollection(spsType.ID);
            spsType.Name = newName;
            _schemaBuilder.Types.AddOnlyToCollection(spsType);

            // Second pass: rebuilds the Expression-ObjectID columns dropped in the first pass,
            // without history entries.
            foreach (var relationAttributeTypeSide in objectType.ObjectTypeToClassAttributes)
            {
                var relationAttributeClassSide = relationAttributeTypeSide.RelationAttributeOtherSide;
                var spsClass = _schemaBuilder.Classes[relationAttributeClassSide.BelongsToSchemaObjectClass.ID];
                if ((spsClass.ClassType != ObjectClassType.CustomCommonClass) && (spsClass.ClassType != ObjectClassType.SimpleCustomCommonClass))
                {
                    using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
                    {
                        _schemaBuilderObjectClass.AddExpressionObjectIDColumn(spsClass);
                    }
                }
            }
            // Third pass: common classes get their rules regenerated so that the rules reflect the
            // new type name.
            foreach (var relationAttributeTypeSide in objectType.ObjectTypeToClassAttributes)
            {
                var relationAttributeClassSide = relationAttributeTypeSide.RelationAttributeOtherSide;
                var spsClass = _schemaBuilder.Classes[relationAttributeClassSide.BelongsToSchemaObjectClass.ID];
                if ((spsClass.ClassType == ObjectClassType.CustomCommonClass) || (spsClass.ClassType == ObjectClassType.SimpleCustomCommonClass))
                {
                    _schemaBuilderDbRules.AddCommonRulesToDb(spsClass.SchemaObjectClass, false, spsClass.SchemaObjectClass.FirstTable.StoredIn);
                }
            }
            _schemaBuilderDbRules.AddTypeCommonConstraintToDb(objectType, objectType.SchemaObjectClass.FirstTable.StoredIn);
            if (objectType.AutoNumberAttribute != null)
            {
                _schemaBuilderDbRules.RefreshAutoNumberTriggerInDb(objectType, objectType.AutoNumberAttribute, objectType.SchemaObjectClass.FirstTable.StoredIn);
            }
        }
        #endregion //Other

        #region Helper
        #region Common-Constraints
        /// <summary>
        /// Overload for SPS classes; works on the class's schema object.
        /// </summary>
        internal void AddCommonClassConstraints(SPSClass commonClass, ObjectType objectType, bool forceConstraintDeletion)
        {
            AddCommonClassConstraints(commonClass.SchemaObjectClass, objectType, forceConstraintDeletion);
        }

        /// <summary>
        /// Regenerates the database rules affected by linking a class to a type, or by unlinking
        /// it. More than one branch can run: a common class gets its common rules, a simple custom
        /// type class gets its common constraints, and any type whose base is not a simple custom
        /// type class gets its type constraint.
        /// </summary>
        internal void AddCommonClassConstraints(ObjectClass commonClass, ObjectType objectType, bool forceConstraintDeletion)
        {
            if ((commonClass.ClassType == ObjectClassType.CustomCommonClass) || (commonClass.ClassType == ObjectClassType.SimpleCustomCommonClass))
            {
                _schemaBuilderDbRules.AddCommonRulesToDb(commonClass, forceConstraintDeletion, commonClass.FirstTable.StoredIn);
            }
            if (commonClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                _schemaBuilderDbRules.AddCommonConstraintsToDb(commonClass, forceConstraintDeletion, commonClass.FirstTable.StoredIn);
            }
            if (objectType.SchemaObjectClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
            {
                _schemaBuilderDbRules.AddTypeCommonConstraintToDb(objectType, objectType.SchemaObjectClass.FirstTable.StoredIn);
            }
        }

        #endregion //Common-Constraints

        #region UsedInType-Relations

        /// <summary>
        /// Overload for SPS classes; works on the class's schema object.
        /// </summary>
        internal void RemoveUsedInTypeRelation(ObjectType objectType, SPSClass fromSpsClass)
        {
            RemoveUsedInTypeRelation(objectType, fromSpsClass.SchemaObjectClass);
        }
        /// <summary>
        /// Removes the used-in-type relation between a type and a class: the relation attributes,
        /// the relation itself and the builder entry. Has no effect if the type has no relation
        /// attribute pointing at the class, and throws if that attribute's relation is not found by
        /// name.
        /// </summary>
        internal void RemoveUsedInTypeRelation(ObjectType objectType, ObjectClass fromObjectClass)
        {
            ObjectAttribute relationAttribute = null;

            foreach (var attribute in objectType.ObjectTypeToClassAttributes)
            {
                if (attribute.RelationOtherSide.ID == fromObjectClass.ID)
                {
                    relationAttribute = attribute;
                    break;
                }
            }
            if (relationAttribute == null)
            {
                return;
            }
            // The relation is looked up by name in the schema manager, not by the attribute's
            // relation reference.
            var relationName   = relationAttribute.ImplementedRelation.Name;
            var usedInTypeRel  = _schemaManager.ObjectRelations.FromName(relationName);
            if (usedInTypeRel == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeRelationNotFoundClassRemove", relationName, objectType.Name);
            }
            objectType.RemoveRelationAttributes(fromObjectClass);
            _schemaBuilderObjectRelation.RemoveRelation(usedInTypeRel);
            if (_schemaBuilder != null && _schemaBuilder.Relations.Contains(usedInTypeRel.ID))
            {
                _schemaBuilder.Relations.RemoveOnlyFromCollection(usedInTypeRel.ID);
            }
        }

        /// <summary>
        /// Creates the used-in-type relation that links a type's base class to a class, and the
        /// relation attributes on the type. Simple custom type classes are skipped, because they
        /// serve as the type's own base.
        /// </summary>
        internal void AddUsedInTypeRelation(SPSClass newSPSClass, ObjectType objectType, Cardinality cardinality)
        {
            if (newSPSClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                return;
            }

            var objectTypeRelationCardinality = GetObjectRelationType(cardinality);
            var leftClass = _schemaBuilder.Classes[objectType.BaseDataDefinition.ID];
            var relationName = objectType.Name + "-" + newSPSClass.Name;

            // Finds a free name. If "Order-Address" is taken the loop tries "Order-Address-0",
            // then "Order-Address-1", and so on until one is unused.
            var nameRelCount = 0;
            while (_schemaManager.ObjectRelations.Contains(relationName))
            {
                relationName = $"{objectType.Name}-{newSPSClass.Name}-{nameRelCount}";
                nameRelCount++;
            }
            // The type name is prefixed only when the type's base is a simple custom type class:
            // "OrderRelatedAddress" instead of "RelatedAddress".
            var typeToClassName = ((objectType.SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass) ? objectType.Name : string.Empty) + "Related" + newSPSClass.Name;
            // Staging types get staging relations; everything else is marked internal.
            var isInternalType  = objectType.BaseDataDefinition.IsSchemaObject == InternalType.Staging ? InternalType.Staging : InternalType.Internal;
            var usedInTypeRel   = new SPSRelation(SequentialGuid.NewSqlGuid(), relationName, typeToClassName, leftClass, objectType.GetUsedInTypeColumnName(newSPSClass.SchemaObjectClass), newSPSClass, objectTypeRelationCardinality, isInternalType)
            {
                InternalProtectionLevel = ProtectionLevel.Internal
            };
            // Common classes get a common-class type relation with DB relation set to NoRelation;
            // all other classes get a plain type relation.
            if (newSPSClass.ClassType == ObjectClassType.CustomCommonClass || newSPSClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
            {
                usedInTypeRel.TypeRelation = TypeRelation.CommonClassTypeRelation;
                usedInTypeRel.InternalDBRelation = DBRelation.NoRelation;
            }
            else
            {
                usedInTypeRel.TypeRelation = TypeRelation.TypeRelation;
            }
            _schemaBuilderObjectRelation.AddSPSRelation(usedInTypeRel);
            _schemaBuilder.Relations.AddOnlyToCollection(usedInTypeRel);
            objectType.SetRelationAttributes(newSPSClass.SchemaObjectClass);
        }

        /// <summary>
        /// ObjectClass variant of the SPS overload above. The classes are wrapped in new SPSClass
        /// objects, and the builder collection is updated only if a builder exists.
        /// </summary>
        internal void AddUsedInTypeRelation(ObjectClass newObjectClass, ObjectType objectType, Cardinality cardinality)
        {
            if (newObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                return;
            }

            var objectTypeRelationCardinality = GetObjectRelationType(cardinality);
            var leftClass = _schemaManager.GetClass(objectType.BaseDataDefinition.ID);
            var relationName = objectType.Name + "-" + newObjectClass.Name;

            var nameRelCount = 0;
            while (_schemaManager.ObjectRelations.Contains(relationName))
            {
                relationName = $"{objectType.Name}-{newObjectClass.Name}-{nameRelCount}";
                nameRelCount++;
            }
            var typeToClassName = ((objectType.SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass) ? objectType.Name : string.Empty) + "Related" + newObjectClass.Name;
            var isInternalType  = (objectType.BaseDataDefinition.IsSchemaObject == InternalType.Staging) ? InternalType.Staging : InternalType.Internal;
            var usedInTypeRel   = new SPSRelation(SequentialGuid.NewSqlGuid(), relationName, typeToClassName, new SPSClass(leftClass), objectType.GetUsedInTypeColumnName(newObjectClass), new SPSClass(newObjectClass), objectTypeRelationCardinality, isInternalType)
            {
                InternalProtectionLevel = ProtectionLevel.Internal
            };
            if (newObjectClass.ClassType == ObjectClassType.CustomCommonClass || newObjectClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
            {
                usedInTypeRel.TypeRelation       = TypeRelation.CommonClassTypeRelation;
                usedInTypeRel.InternalDBRelation = DBRelation.NoRelation;
            }
            else
            {
                usedInTypeRel.TypeRelation = TypeRelation.TypeRelation;
            }
            _schemaBuilderObjectRelation.AddSPSRelation(usedInTypeRel);
            _schemaBuilder?.Relations.AddOnlyToCollection(usedInTypeRel);
            objectType.SetRelationAttributes(newObjectClass);
        }

        #endregion //UsedInType-Relations

        #region Mandatory-Class

        /// <summary>
        /// Overload for SPS classes; works on the class's schema object.
        /// </summary>
        private void FillMandatoryClass(SPSClass newSPSClass, ObjectType objectType, Cardinality cardinality)
        {
            FillMandatoryClass(newSPSClass.SchemaObjectClass, objectType, cardinality);
        }

        /// <summary>
        /// When a mandatory class is attached to a registered type, inserts a row into the class
        /// for the type's existing objects, filled by a query from the type's base class. The
        /// used-in-type column gets the base object's ID. Optional cardinalities and types not yet
        /// registered do nothing.
        /// </summary>
        private void FillMandatoryClass(ObjectClass targetClass, ObjectType objectType, Cardinality cardinality)
        {
            if (_schemaManager.ObjectTypes.Contains(objectType.ID) && ((cardinality == Cardinality.One) || (cardinality == Cardinality.OneOrMany)))
            {
                var objectClass = objectType.SchemaObjectClass;
                ObjectAttribute[] columns;
                BaseExpression[] expression;
                // A common class also stores which type the row belongs to, so its TypeID column
                // gets the type's ID as a literal.
                if ((targetClass.ClassType == ObjectClassType.CustomCommonClass) || (targetClass.ClassType == ObjectClassType.SimpleCustomCommonClass))
                {
                    columns = new ObjectAttribute[] { targetClass.AttributeTable[objectType.GetUsedInTypeColumnName(targetClass)], targetClass.AttributeTable["TypeID"] };
                    expression = new BaseExpression[] { AttributeExpression.BuildFromSchemaObjectAttribute(objectClass.AttributeTable["ID"]), new LiteralExpression(objectType.ID, QueryAttributeType.GuidType) };
                }
                else
                {
                    columns = new ObjectAttribute[] { targetClass.AttributeTable[objectType.GetUsedInTypeColumnName(targetClass)] };
                    expression = new BaseExpression[] { AttributeExpression.BuildFromSchemaObjectAttribute(objectClass.AttributeTable["ID"]) };
                }
                BinaryOperatorExpression whereExpression = null;
                // For IsSimpleCi types, only base rows whose TypeID equals this type are copied,
                // since other types' rows can sit in the same base class.
                if (objectType.IsSimpleCi)
                {
                    whereExpression = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal)
                    {
                        LeftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(objectType.SchemaObjectClass.AttributeTable["TypeID"]),
                        RightExpression = new LiteralExpression(objectType.ID, QueryAttributeType.GuidType)
                    };
                }
                _commandBuilder.ExecuteInsertWithQuery(targetClass, columns, expression, whereExpression, objectClass);
            }
        }

        /// <summary>
        /// Throws when a mandatory class is attached to a registered type that already holds
        /// objects, and the class has an attribute the fill cannot supply. Such an attribute is not
        /// null, has no default, is not a primary key, is not a timestamp and is not a virtual
        /// relation end. An empty type always passes.
        /// </summary>
        private void CheckMandatoryClassCanBeFilled(SPSClass newSPSClass, ObjectType objectType, Cardinality cardinality)
        {
            if (_schemaManager.ObjectTypes.Contains(objectType.ID) && ((cardinality == Cardinality.One) || (cardinality == Cardinality.OneOrMany)))
            {
                foreach (SPSAttribute spsAttribute in newSPSClass.AttributeCollection)
                {
                    if ((spsAttribute.AttributeValueType != AttributeType.VirtualRelationEnd) && (spsAttribute.AllowNull == AttributeAllowNull.NotAllowNull) && (spsAttribute.DefaultValue == null)
                        && (spsAttribute.PrimaryKey == AttributePrimaryKey.NotPrimaryKey) && (spsAttribute.SchemaObjectAttribute.IsTimeStamp != AttributeTimeStamp.TimeStamp))
                    {
                        if (_commandBuilder.ClassHasElements(objectType.SchemaObjectClass, null))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeMandatoryClassNotNullAttributes", newSPSClass.Name, objectType.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ObjectClass variant of the check above; reads the class's attribute table.
        /// </summary>
        private void CheckMandatoryClassCanBeFilled(ObjectClass newObjectClass, ObjectType objectType, Cardinality cardinality)
        {
            if (_schemaManager.ObjectTypes.Contains(objectType.ID) && ((cardinality == Cardinality.One) || (cardinality == Cardinality.OneOrMany)))
            {
                foreach (var spsAttribute in newObjectClass.AttributeTable)
                {
                    if ((spsAttribute.AttributeValueType != AttributeType.VirtualRelationEnd) && (spsAttribute.AllowNull == AttributeAllowNull.NotAllowNull) && (spsAttribute.DefaultValue == null)
                        && (spsAttribute.PrimaryKey == AttributePrimaryKey.NotPrimaryKey) && (spsAttribute.IsTimeStamp != AttributeTimeStamp.TimeStamp))
                    {
                        if (_commandBuilder.ClassHasElements(objectType.SchemaObjectClass, null))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeMandatoryClassNotNullAttributes", newObjectClass.Name, objectType.Name);
                        }
                    }
                }
            }
        }
        #endregion //Mandatory-Class

        #region Data-Helper

        /// <summary>
        /// Mandatory and optional cardinalities map to the same relation class: One and ZeroOrOne
        /// give NullOrOneToOne, OneOrMany and ZeroOrMany give ZeroOrOneToMany. Any other value also
        /// gives NullOrOneToOne.
        /// </summary>
        private ObjectRelationType GetObjectRelationType(Cardinality cardinality)
        {
            switch (cardinality)
            {
                case Cardinality.One:
                    return ObjectRelationType.NullOrOneToOne;
                case Cardinality.OneOrMany:
                    return ObjectRelationType.ZeroOrOneToMany;
                case Cardinality.ZeroOrOne:
                    return ObjectRelationType.NullOrOneToOne;
                case Cardinality.ZeroOrMany:
                    return ObjectRelationType.ZeroOrOneToMany;
            }
            return ObjectRelationType.NullOrOneToOne;
        }

        
        /// <summary>
        /// Returns the base class for a new type. An existing simple base class is reused as is.
        /// Otherwise a class named after the type is created with the given ID, in the database
        /// with a clustered primary key and in the builder when one exists.
        /// </summary>
        private SPSClass SPSClassForTypeClassFactory(SPSType newSPSType, Guid typeClassGuid)
        {
            SPSClass spsClass;
            if (newSPSType.SimpleTypeBaseClass != null)
            {
                spsClass = newSPSType.SimpleTypeBaseClass;
            }
            else
            {
                // The class kind follows the type's internal kind: BasicInternal gives a basic
                // schema type class, Staging gives a staging class with staging protection, and
                // anything else gives a custom type class.
                if (newSPSType.IsInternalType == InternalType.BasicInternal)
                {
                    spsClass = new SPSClass(typeClassGuid, newSPSType.Name, InternalType.Internal, ObjectClassType.BasicSchemaTypeClass)
                    {
                        InternalProtectionLevel = ProtectionLevel.Internal
                    };
                }
                else if (newSPSType.IsInternalType == InternalType.Staging)
                {
                    spsClass = new SPSClass(typeClassGuid, newSPSType.Name, InternalType.Staging, ObjectClassType.StagingClass)
                    {
                        InternalProtectionLevel = ProtectionLevel.Staging
                    };
                }
                else
                {
                    spsClass = new SPSClass(typeClassGuid, newSPSType.Name, InternalType.Internal, ObjectClassType.CustomTypeClass)
                    {
                        InternalProtectionLevel = ProtectionLevel.Internal
                    };
                }
                spsClass.Description = newSPSType.Description;
                _schemaBuilderObjectClass.AddSPSClass(spsClass, PrimaryKeyIndex.PrimaryKeyClustered, true);
                if (_schemaBuilder != null)
                {
                    if (!_schemaBuilder.Classes.Contains(spsClass.ID))
                    {
                        _schemaBuilder.Classes.AddOnlyToCollection(spsClass);
                    }
                }
            }
            return spsClass;
        }

        /// <summary>
        /// Deletes the rows of a class that belong to a type. It throws if other classes still
        /// point at them through one-to-one relations, clears or deletes other references, then
        /// deletes the rows. Has no effect if the class has no used-in-type column for the type or
        /// no matching rows.
        /// </summary>
        private void RemoveDataOfClassInType(ObjectClass objectClass, ObjectType objectType)
        {
            if (!objectClass.AttributeTable.Contains(objectType.GetUsedInTypeColumnName(objectClass)))
            {
                return;
            }
            // The condition selects this type's rows in the class. It is cloned for each use,
            // because every use attaches it as a child expression.
            var condition = objectType.GetUsedInTypeCondition(objectClass);
            var hasElements = _commandBuilder.ClassHasElements(objectClass, condition.Clone(0));
            if (!hasElements)
            {
                return;
            }
            // First pass, checks only: a non-virtual one-to-one reference from another class
            // blocks deletion, unless it comes from the type's base class, a type relation or a
            // language class.
            foreach (var relatedAttribute in objectClass.RelatedAttributesTable)
            {
                if (relatedAttribute.BelongsToSchemaObjectClass == objectType.SchemaObjectClass)
                {
                    continue;
                }
                var implementedRelation = relatedAttribute.ImplementedRelation;
                if (implementedRelation.TypeRelation != TypeRelation.NoTypeRelation)
                {
                    continue;
                }
                if (((implementedRelation.RelationClass == ObjectRelationType.NullOrOneToOne) || (implementedRelation.RelationClass == ObjectRelationType.OneToOne))
                    && !relatedAttribute.IsVirtual && relatedAttribute.BelongsToSchemaObjectClass.ClassType != ObjectClassType.LanguageClass)
                {
                    var attributeFromTarget = AttributeExpression.BuildFromSchemaObjectAttribute(relatedAttribute);
                    if(condition != null)
                    {
                        attributeFromTarget.ChildExpression = condition.Clone(0);
                    }
                    if (_commandBuilder.ClassHasElements(relatedAttribute.BelongsToSchemaObjectClass, attributeFromTarget))
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectType), "TypeRemoveClassRelationViolation", objectClass.Name, relatedAttribute.RelationAttributeOtherSide.Name);
                    }
                }
            }

            // Second pass, cleanup: the same kinds of relation are skipped, and references from
            // other classes are removed.
            foreach (var relatedAttribute in objectClass.RelatedAttributesTable)
            {
                if (relatedAttribute.BelongsToSchemaObjectClass == objectType.SchemaObjectClass)
                {
                    continue;
                }
                ObjectAttribute attribute = null;
                var implementedRelation = relatedAttribute.ImplementedRelation;
                if (implementedRelation.TypeRelation != TypeRelation.NoTypeRelation)
                {
                    continue;
                }
                // Takes the relation's attribute on the other side from relatedAttribute.
                if (relatedAttribute.RoleInRelation == AttributeRelationRole.RightSide)
                {
                    attribute = implementedRelation.LeftAttribute;
                }
                else
                {
                    attribute = implementedRelation.RightAttribute;
                }
                // Skipped when that other side is the right side and the relation is not
                // many-to-many.
                if ((attribute.RoleInRelation == AttributeRelationRole.RightSide) && (implementedRelation.RelationClass != ObjectRelationType.ManyToMany))
                {
                    continue;
                }
                

                var realtedAttribute = relatedAttribute;
                // For many-to-many relations the reference is the link attribute on the matching
                // side (LeftNMAttribute or RightNMAttribute), not the relation attribute.
                if (implementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                {
                    if (relatedAttribute.RoleInRelation == AttributeRelationRole.RightSide)
                    {
                        realtedAttribute = implementedRelation.LeftNMAttribute;
                    }
                    else
                    {
                        realtedAttribute = implementedRelation.RightNMAttribute;
                    }
                }
                var attributeFromTarget = AttributeExpression.BuildFromSchemaObjectAttribute(realtedAttribute);
                if(condition != null)
                {
                    attributeFromTarget.ChildExpression = condition.Clone(0);
                }
                // Many-to-many link rows and language class rows are deleted; other referencing
                // columns are set to null.
                if ((implementedRelation.RelationClass == ObjectRelationType.ManyToMany) || realtedAttribute.BelongsToSchemaObjectClass.ClassType == ObjectClassType.LanguageClass)
                {
                    _commandBuilder.ExecuteDeleteCommand(realtedAttribute.BelongsToSchemaObjectClass, attributeFromTarget);
                }
                else
                {
                    var columns = new ObjectAttribute[] { realtedAttribute };
                    var expression = new List<BaseExpression> { new LiteralExpression("Null", QueryAttributeType.Null) };
                    
                    _commandBuilder.ExecuteUpdateWithQuery(realtedAttribute.BelongsToSchemaObjectClass, columns, expression, attributeFromTarget);

                }
            }

            // Last step: the class's own rows for this type, selected by the original condition.
            _commandBuilder.ExecuteDeleteCommand(objectClass, condition);
        }
        #endregion //Data-Helper
        #region ProtectionLevel-and-OnDemand

        /// <summary>
        /// Updates the on-demand load setting of the type's link to one class. Only the first
        /// matching link is changed, and it is saved only when the value differs; an unknown class
        /// ID has no effect.
        /// </summary>
        internal void UpdateOnDemandLoadTypeToClass(SPSType typeToChange, Guid classId, OnDemandLoad onDemandLoad)
        {
            foreach (var objectTypeToClass in typeToChange.SchemaObjectType.ObjectTypeToClass)
            {
                if (objectTypeToClass.RelatedClass.ID == classId)
                {
                    if (objectTypeToClass.OnDemandLoad != onDemandLoad)
                    {
                        objectTypeToClass.OnDemandLoad = onDemandLoad;
                        objectTypeToClass.UpdateSelf(_schemaManager.WriteContext);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the type's protection level only when it differs from the current one.
        /// </summary>
        internal void UpdateProtectionLevelSPSType(SPSType spsType, ProtectionLevel protectionLevel)
        {
            if (protectionLevel == spsType.SchemaObjectType.ProtectionLevel)
            {
                return;
            }
            spsType.SchemaObjectType.ProtectionLevel = protectionLevel;
            spsType.SchemaObjectType.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Updates the protection level of the type's link to one class. Only the first matching
        /// link is changed, and it is saved only when the value differs; an unknown class ID has no
        /// effect.
        /// </summary>
        internal void UpdateProtectionLevelTypeToClass(SPSType typeToChange, Guid classId, ProtectionLevel protectionLevel)
        {
            foreach (var objectTypeToClass in typeToChange.SchemaObjectType.ObjectTypeToClass)
            {
                if (objectTypeToClass.RelatedClass.ID == classId)
                {
                    if (objectTypeToClass.ProtectionLevel != protectionLevel)
                    {
                        objectTypeToClass.ProtectionLevel = protectionLevel;
                        objectTypeToClass.UpdateSelf(_schemaManager.WriteContext);
                    }
                    break;
                }
            }
        }

        #endregion

        #region Hide
        /// <summary>
        /// Marks a type as hidden. The meta info is always written; the database hide and IsHidden
        /// follow only for newer schema versions.
        /// </summary>
        public void HideSPSType(SPSType spsTypeToChange)
        {
            var objectType = spsTypeToChange.SchemaObjectType;

            SetMetaInfoToSchemaClass(objectType, "PrePhaseSchemaHidden", "1");

            // With version 1.60 the method stops after the meta info; with 1.66 or 2.0 it goes on
            // to hide the type in the database.
            if (SchemaManager.VersionMain <= 1 && SchemaManager.VersionMinor <= 65)
            {
                return;
            }
            _schemaBuilderDB.HideObjectInDb(objectType.PrimaryTable, objectType.ID, objectType.SchemaObjectClass.FirstTable.StoredIn);
            objectType.IsHidden = true;
        }
        #endregion
        #region Flag
        /// <summary>
        /// Passes the type's primary table and its storage connector to the shared SetFlag helper.
        /// </summary>
        public void SetFlagSPSType(SPSType spsTypeToChange, SchemaObjectFlag flag)
        {
            var objectType               = spsTypeToChange.SchemaObjectType;
            var table              = objectType.PrimaryTable;
            var prefixDbConnector  = objectType.SchemaObjectClass.FirstTable.StoredIn;
            SetFlag(flag, objectType, table, prefixDbConnector);
        }
        #endregion 
        #endregion //Helper
        #endregion
    }
}
