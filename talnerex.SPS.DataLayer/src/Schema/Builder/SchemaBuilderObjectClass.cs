/*
 * Carries out structural schema changes on object classes and their attributes and keeps three
 * views in step: the database, reached through the inherited _schemaBuilderDB,
 * _schemaBuilderDataIndex, history and rule helpers; the in-memory ObjectClass/ObjectAttribute
 * records, written back with UpdateSelf or InsertSelf on the schema manager's write context; and,
 * when a SchemaBuilder is attached, its SPSClass/SPSAttribute/SPSIndex collections. Creation,
 * removal, renaming and attribute addition go through a fresh DdCommandFactory, whose creator,
 * remover or changer is picked by class type. Resizing, nullability, defaults, text conversion and
 * history switches are handled here directly. Much of the code rebuilds the computed
 * Expression-ObjectID attribute and its index whenever a class's used-in-type columns change. The
 * class-type conversions are ordered sequences in which data is copied with an UPDATE before the
 * columns it reads are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema.Builder.Attribute;
using talnerex.SPS.DataLayer.Schema.Builder.Dd;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Staging;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    /// Adds object-class and attribute operations to the public schema-class base, whose shared
    /// fields (_schemaManager, _schemaBuilder, _schemaBuilderDB, _commandBuilder and others) every
    /// method here relies on.
    /// </summary>
    internal class SchemaBuilderObjectClass : SchemaBuilderPublicSchemaClass
    {
        /// <summary>
        /// Rule helper bound to this instance; in this class it is used only by
        /// ChangeToCustomClass, to drop common-class constraints and triggers.
        /// </summary>
        private readonly SchemaBuilderDbRules _schemaBuilderDbRules;

        /// <summary>
        /// Builds on a schema manager, transaction and optional schema builder; the rule helper is
        /// created with this instance so it shares the same context.
        /// </summary>
        internal SchemaBuilderObjectClass(SchemaManager schemaManager, SPSTransaction spsTransaction,
                                          SchemaBuilder schemaBuilder)
            : base(schemaManager, spsTransaction, schemaBuilder)
        {
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }

        /// <summary>
        /// Copies the context of an existing schema-class builder through the base constructor,
        /// then creates its own rule helper for this instance.
        /// </summary>
        internal SchemaBuilderObjectClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) :
            base(schemaBuilderSchemaClass)
        {
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }

        /// <summary>
        /// Unless the caller says otherwise, new classes get a clustered primary key and a
        /// timestamp column; the actual DDL work is done by the creator chosen for the class type.
        /// </summary>
        internal void AddSPSClass(SPSClass newSpsClass,
                                  PrimaryKeyIndex primaryKeyIndex = PrimaryKeyIndex.PrimaryKeyClustered,
                                  bool hasTimeStamp = true)
        {
            // A new factory is made on each call, bound to this builder, so the command it hands
            // out works against the current transaction and schema manager.
            var ddCommandFactory = new DdCommandFactory(this);
            var ddChanger = ddCommandFactory.GetCreator(newSpsClass.ClassType);
            ddChanger.Create(newSpsClass, primaryKeyIndex, hasTimeStamp);
        }

        /// <summary>
        /// First drops the class through the type-specific remover, then removes the SPSClass entry
        /// from the builder's collection only if a builder exists and still lists that ID. Removing
        /// a class that is not listed leaves the collection untouched.
        /// </summary>
        internal void RemoveSPSClass(SPSClass deleteSPSClass)
        {
            RemoveClass(deleteSPSClass.SchemaObjectClass);
            if (this.SchemaBuilder != null && this.SchemaBuilder.Classes.Contains(deleteSPSClass.ID))
            {
                this.SchemaBuilder.Classes.RemoveOnlyFromCollection(deleteSPSClass.ID);
            }
        }

        /// <summary>
        /// Works on the internal ObjectClass alone and does not touch any SchemaBuilder collection;
        /// RemoveSPSClass adds that step.
        /// </summary>
        internal void RemoveClass(ObjectClass deleteClass)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            var ddRemover = ddCommandFactory.GetRemover(deleteClass.ClassType);
            ddRemover.Remove(deleteClass);
        }

        /// <summary>
        /// The changer is picked by the target class's type, and the ObjectAttribute it returns is
        /// handed back to callers such as ChangeToCommonClass.
        /// </summary>
        internal ObjectAttribute AddSPSAttributeToClass(SPSAttribute attribute, ObjectClass objectClass)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            var ddChanger = ddCommandFactory.GetChanger(objectClass.ClassType);
            return ddChanger.AddSPSAttributeToClass(attribute, objectClass);
        }

        /// <summary>
        /// Removes the schema attribute and its column first, then detaches the SPSAttribute from
        /// its internal object and drops it from the class's attribute collection, so the public
        /// object no longer points at removed schema data.
        /// </summary>
        internal void RemoveSPSAttribute(SPSAttribute deleteSPSAttribute, SPSClass fromSPSClass)
        {
            RemoveAttribute(deleteSPSAttribute.SchemaObjectAttribute, fromSPSClass.SchemaObjectClass);
            deleteSPSAttribute.InternalObject = null;
            fromSPSClass.AttributeCollection.RemoveOnlyFromCollection(deleteSPSAttribute.ID);
        }

        /// <summary>
        /// Both branches get a changer for the owning class's type; attributes flagged as Pickup
        /// are removed with RemovePickupAttribute and every other attribute with RemoveAttribute.
        /// </summary>
        internal void RemoveAttribute(ObjectAttribute deleteSPSAttribute, ObjectClass fromSPSClass)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            if (deleteSPSAttribute.PickupAttribute == PickupAttribute.Pickup)
            {
                var ddChanger = ddCommandFactory.GetChanger(fromSPSClass.ClassType);
                ddChanger.RemovePickupAttribute(deleteSPSAttribute, fromSPSClass);
            }
            else
            {
                var ddChanger = ddCommandFactory.GetChanger(fromSPSClass.ClassType);
                ddChanger.RemoveAttribute(deleteSPSAttribute, fromSPSClass);
            }
        }

        /// <summary>
        /// Delegates to the changer for the class's type, which handles the renaming itself.
        /// </summary>
        internal void RenameSPSClass(SPSClass spsClass, string newName)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            var ddChanger = ddCommandFactory.GetChanger(spsClass.ClassType);
            ddChanger.RenameSPSClass(spsClass, newName);
        }

        /// <summary>
        /// The changer is chosen by the type of the class that owns the attribute, not by anything
        /// on the attribute itself.
        /// </summary>
        internal void RenameSPSAttribute(SPSAttribute spsAttribute, string newName)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            var ddChanger =
                ddCommandFactory.GetChanger(spsAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ClassType);
            ddChanger.RenameSPSAttribute(spsAttribute, newName);
        }

        /// <summary>
        /// Decimal resizing, like currency conversion, goes through the AttributeCommandFactory
        /// changer, which does not depend on class type.
        /// </summary>
        internal void ResizeDecimal(SPSAttribute spsAttribute, int newScale, int newPrecision)
        {
            var attributeCommandFactory = new AttributeCommandFactory(this);
            var ddChanger = attributeCommandFactory.GetChanger();
            ddChanger.ResizeDecimal(spsAttribute, newScale, newPrecision);
        }
        /// <summary>
        /// Only StringType and StringTypeShort attributes can be resized; for language-dependent
        /// attributes the same-named attribute in the class's language class is resized as well,
        /// and the public AttributeLength changes only after all database work has succeeded.
        /// </summary>
        internal void ResizeSPSAttribute(SPSAttribute spsAttribute, int newSize)
        {
            if (spsAttribute.AttributeValueType != AttributeType.StringType &&
                spsAttribute.AttributeValueType != AttributeType.StringTypeShort)
                throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass), "AttributeNoStringAttribute",
                                                 new object[] {spsAttribute.Name});

            // Accepted sizes are 1 to 4000 inclusive; 0, negatives and 4001 or more all raise the
            // same AttributeSizeToLarge error.
            if ((newSize < 1) || (newSize > 4000))
            {
                throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass), "AttributeSizeToLarge",
                                                 new object[] {spsAttribute.Name});
            }

            // The resize is done on the internal schema attribute; spsAttribute is only used for
            // checks, error text and the final length update.
            ObjectAttribute currentObjectAttribute = spsAttribute.SchemaObjectAttribute;

            ResizeObjectAttribute(newSize, currentObjectAttribute);
            // The language class is found by the owning class's LanguageClassID, and its attribute
            // is looked up by the same name; if either is missing, an exception is raised after
            // the base attribute has already been resized.
            if (currentObjectAttribute.LanguageDependent == LanguageDependent.Supported) //Then resize language class
            {
                Guid languageClassId = currentObjectAttribute.BelongsToSchemaObjectClass.LanguageClassID;
                ObjectClass objectClass = _schemaManager.GetClass(languageClassId);
                if (objectClass == null)
                {
                    throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass), "LanguageClassNotFound",
                                                     new object[] {spsAttribute.Name});
                }

                ObjectAttribute objectAttribute = objectClass.AttributeTable[currentObjectAttribute.Name];
                if (objectAttribute == null)
                {
                    throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass), "LanguageAttributeNotFound",
                                                     new object[] {spsAttribute.Name});
                }

                ResizeObjectAttribute(newSize, objectAttribute);
            }

            spsAttribute.AttributeLength = newSize;
        }

        /// <summary>
        /// Drops every index that contains the attribute, resizes the column, recreates those
        /// indexes from the same index table, and then updates the schema records. The indexes are
        /// rebuilt before the metadata is written, so the records still describe the old size if an
        /// index step throws.
        /// </summary>
        private void ResizeObjectAttribute(int newSize, ObjectAttribute objectAttribute)
        {
            // This index table is read both before and after the resize, so both loops see the
            // same set of indexes.
            SchemaClassTable<SchemaDataIndex> schemaClassTable = objectAttribute.BelongsToIndex;
            //First delete index if exists
            foreach (SchemaDataIndex schemaDataIndex in schemaClassTable)
            {
                // Each index is dropped from the table that stores the attribute, on the connector
                // of that table.
                _schemaBuilderDB.DeleteIndexFromDb(schemaDataIndex,
                                                   objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable,
                                                   objectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable
                                                                  .StoredIn);
          }

            //Resize in database
            _schemaBuilderDB.ResizeAttributeInDb(objectAttribute, newSize);

            //Now add index again
            foreach (SchemaDataIndex schemaDataIndex in schemaClassTable)
            {
                _schemaBuilderDB.AddIndexToDb(schemaDataIndex,
                                              objectAttribute.StoredInSchemaDataAttribute
                                                             .StoredInSchemaDataTable.StoredIn);
            }

            //Update AttributeLength Property in SchemaObjectAttribute-Instance
            objectAttribute.AttributeLength = newSize;
            // The stored data length is twice the character size, for example newSize 100 gives a
            // DataValueTypeLength of 200.
            objectAttribute.StoredInSchemaDataAttribute.DataValueTypeLength = newSize*2;
            // Both the object attribute and its stored data attribute are written back, since each
            // holds its own length value.
            objectAttribute.UpdateSelf(_schemaManager.WriteContext);
            objectAttribute.StoredInSchemaDataAttribute.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Blob, virtual relation end and unknown-typed attributes cannot take a default, and
        /// requesting one throws before any change is made. For other types the column default is
        /// set in the database first, then in the in-memory schema.
        /// </summary>
        internal void SetDefaultForSPSAttribute(SPSAttribute spsAttribute, object defaultValue)
        {
            //Check if valid
            if (spsAttribute.AttributeValueType == AttributeType.BlobType
                || spsAttribute.AttributeValueType == AttributeType.VirtualRelationEnd
                || spsAttribute.AttributeValueType == AttributeType.Unknown)
            {
                // The check comes first, so a rejected type leaves both the database and memory
                // unchanged.
                throw new SPSSchemaBuilderException(typeof (SchemaBuilderObjectClass), "IllegalDefaultValue");
            }

            ObjectAttribute currentObjectAttribute = spsAttribute.SchemaObjectAttribute;

            //Update Database
            _schemaBuilderDB.SetDefaultForColumn(currentObjectAttribute, defaultValue);

            //Update Memory Schema
            currentObjectAttribute.DefaultValue = defaultValue;
            // Only the object attribute record is updated; the stored data attribute is left as it
            // is.
            currentObjectAttribute.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// The changer for the owning class's type receives the internal ObjectAttribute here,
        /// whereas SetLanguageDependencySPSAttribute passes the SPSAttribute itself.
        /// </summary>
        internal void RemoveLanguageDependencySPSAttribute(SPSAttribute attribute)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            var ddChanger =
                ddCommandFactory.GetChanger(attribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ClassType);
            ddChanger.RemoveLanguageDependencySPSAttribute(attribute.SchemaObjectAttribute);
        }

        /// <summary>
        /// Language dependency is switched on by the changer for the owning class's type.
        /// </summary>
        internal void SetLanguageDependencySPSAttribute(SPSAttribute attribute)
        {
            var ddCommandFactory = new DdCommandFactory(this);
            var ddChanger =
                ddCommandFactory.GetChanger(attribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ClassType);
            ddChanger.SetLanguageDependencySPSAttribute(attribute);
        }

        /// <summary>
        /// Returns without doing anything if the class has no Expression-ObjectID attribute.
        /// Otherwise the attribute ID is captured before removal, because after the schema removal
        /// the name lookup can no longer be relied on to find it.
        /// </summary>
        internal void RemoveExpressionObjectIDColumn(SPSClass spsClass)
        {
            if (!spsClass.AttributeCollection.Contains("Expression-ObjectID")) return;

            Guid attributeIdForExpressionObjectId = spsClass.AttributeCollection.FromName("Expression-ObjectID").ID;
            // The ObjectClass overload removes the column and schema attribute; the public
            // collection entry is then removed by the captured ID.
            RemoveExpressionObjectIDColumn(spsClass.SchemaObjectClass);
            spsClass.AttributeCollection.RemoveOnlyFromCollection(attributeIdForExpressionObjectId);
        }

        /// <summary>
        /// Finds Expression-ObjectID by name, removes it through RemoveAttribute, and, when a
        /// schema builder is attached and has this class loaded, also drops it from that SPSClass's
        /// attribute collection; the null-conditional operators skip the last step if the builder
        /// or class entry is null.
        /// </summary>
        internal void RemoveExpressionObjectIDColumn(ObjectClass objectClass)
        {
            if (!objectClass.AttributeTable.Contains("Expression-ObjectID")) return;

            var expressionObjectId = objectClass.AttributeTable.FromName("Expression-ObjectID");
            RemoveAttribute(expressionObjectId, objectClass);

            // If either the builder or the class entry is absent, the null-conditional chain ends
            // without removing anything.
            _schemaBuilder?.Classes[objectClass.ID]?.AttributeCollection.RemoveOnlyFromCollection(expressionObjectId.ID);
        }

        /// <summary>
        /// Works on the class's internal ObjectClass; the SchemaBuilder collection is updated
        /// inside the ObjectClass overload.
        /// </summary>
        internal void AddExpressionObjectIDColumn(SPSClass newSPSClass)
        {
            AddExpressionObjectIDColumn(newSPSClass.SchemaObjectClass);
        }

        /// <summary>
        /// Adds the computed, read-only Expression-ObjectID attribute only when the class does not
        /// have one yet and is used in at least one type. The index step at the end runs in every
        /// case, so calling this on a class that already has the column still refreshes its index.
        /// </summary>
        internal void AddExpressionObjectIDColumn(ObjectClass schemaObjectClass)
        {
            if (!schemaObjectClass.AttributeTable.Contains("Expression-ObjectID") &&
                schemaObjectClass.UsedInTypeTable.Count > 0)
            {
                // A sequential GUID becomes the new attribute's ID; the attribute is marked
                // internal, read-only, nullable and proxy-facing, and is staged only when the
                // class itself is a staging object.
                var expressionObjectIDGuid = SequentialGuid.NewSqlGuid();
                var expressionObjectID = new ObjectAttribute(
                    expressionObjectIDGuid, "Expression-ObjectID", schemaObjectClass,
                    AttributeType.ExpressionGuidType, AttributeProxyRole.ForProxy, AttributeAllowNull.AllowNull,
                    _schemaManager
                    ) {
                            IsSchemaObject = InternalType.Internal,
                            Staging = schemaObjectClass.IsSchemaObject == InternalType.Staging,
                            ReadOnly = AttributeReadOnly.ReadOnly,
                            ProtectionLevel = ProtectionLevel.NotSet
                      };
                // The schema record is inserted before the database column is added, using the
                // expression built from the class's used-in-type columns.
                expressionObjectID.InsertSelf(_schemaManager.WriteContext);

                // The column's value is computed from the used-in-type columns chosen in
                // ConstructExpressionObjectId, and the column is placed in the class's first data
                // table.
                BaseExpression constructExpressionObjectId = ConstructExpressionObjectId(schemaObjectClass);

                SchemaDataTable schemaDataTable = schemaObjectClass.FirstTable;
                _schemaBuilderDB.AddAttributeToDb(expressionObjectID, constructExpressionObjectId, schemaDataTable,
                                                  schemaDataTable.StoredIn);
                // The public SPSAttribute is added only when a builder is attached and already
                // holds this class, so classes that have not been loaded are not affected.
                if (_schemaBuilder != null && _schemaBuilder.Classes.ContainsKey(schemaObjectClass.ID))
                {
                    var spsAttribute = new SPSAttribute(expressionObjectID, _schemaBuilder, _schemaManager);
                    _schemaBuilder.Classes[schemaObjectClass.ID].AttributeCollection.AddOnlyToCollection(spsAttribute);
                }
            }
            // Runs after the column exists, so the index method can find Expression-ObjectID by
            // name.
            AddExpressionObjectIDIndex(schemaObjectClass);
        }

        /// <summary>
        /// Builds the expression for Expression-ObjectID from the class's used-in-type columns,
        /// bound to the matching ObjectAttribute. Common classes read UsedInType, simple custom
        /// common classes read ID under the name UsedInType, a class used in exactly one type reads
        /// that type's column, and any other count builds a CASE.
        /// </summary>
        internal static BaseExpression ConstructExpressionObjectId(ObjectClass schemaObjectClass)
        {
            BaseExpression selectExpression;

            if (schemaObjectClass.ClassType == ObjectClassType.CustomCommonClass)
            {
                // For a custom common class, all types share the single UsedInType column, so it
                // is read directly.
                selectExpression = new AttributeExpression("UsedInType");
                ((AttributeExpression) selectExpression).ObjectAttribute =
                    schemaObjectClass.AttributeTable["UsedInType"];
            }
            else if (schemaObjectClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
            {
                // The expression keeps the name UsedInType but is bound to the class's ID
                // attribute.
                selectExpression = new AttributeExpression("UsedInType");
                ((AttributeExpression) selectExpression).ObjectAttribute = schemaObjectClass.AttributeTable["ID"];
            }
            else if (schemaObjectClass.UsedInTypeTable.Count == 1)
            {
                // With exactly one using type, its used-in-type column for this class is the value
                // directly and no CASE is needed.
                string attributeName = schemaObjectClass.UsedInTypeTable.GetFirst().GetUsedInTypeColumnName(schemaObjectClass.Name);
                selectExpression = new AttributeExpression(attributeName);
                ((AttributeExpression) selectExpression).ObjectAttribute =
                    schemaObjectClass.AttributeTable[attributeName];
            }
            else
            {
                // With types A and B this yields CASE WHEN colA IS NOT NULL THEN colA WHEN colB IS
                // NOT NULL THEN colB ELSE null, so the first filled column in table order wins.
                // With no types, only the ELSE null branch remains.
                var functionOperatorExpression = new FunctionOperatorExpression(OperatorType.CaseSearch);
                selectExpression = functionOperatorExpression;
                foreach (ObjectType relatedObjectType in schemaObjectClass.UsedInTypeTable)
                {
                    // The WHEN test is an IS NOT NULL check on this type's column, and the
                    // expression is bound to the schema attribute of the same name.
                    var emptyExpression = new UnaryOperatorExpression(OperatorType.LogicalIsNull,
                                                                      UnaryOperatorSubType.IsNotNull)
                                              {
                                                      Expression =
                                                              new AttributeExpression(relatedObjectType
                                                                                              .GetUsedInTypeColumnName
                                                                                              (schemaObjectClass.Name))
                                              };
                    ((AttributeExpression) emptyExpression.Expression).ObjectAttribute =
                        schemaObjectClass.AttributeTable[
                                relatedObjectType.GetUsedInTypeColumnName(schemaObjectClass.Name)];

                    // The THEN pair joins the test with the same column as the value, so a row
                    // takes the ID found in the first column that is set.
                    var thenExpression = new BinaryOperatorExpression(OperatorType.Then)
                                             {
                                                     LeftExpression = emptyExpression,
                                                     RightExpression =
                                                             new AttributeExpression(
                                                             relatedObjectType.GetUsedInTypeColumnName(
                                                                     schemaObjectClass.Name))
                                             };
                    ((AttributeExpression) thenExpression.RightExpression).ObjectAttribute =
                        schemaObjectClass.AttributeTable[
                                relatedObjectType.GetUsedInTypeColumnName(schemaObjectClass.Name)];

                    // Each WHEN is added to the CASE parameters in the iteration order of
                    // UsedInTypeTable.
                    var whenExpression = new UnaryOperatorExpression(OperatorType.When) {Expression = thenExpression};
                    functionOperatorExpression.Parameter.Add(whenExpression);
                }
                // The closing ELSE gives a literal null when no used-in-type column is set.
                var elseExpression = new UnaryOperatorExpression(OperatorType.Else)
                                         {Expression = new LiteralExpression("null", Query.AttributeType.Null)};
                functionOperatorExpression.Parameter.Add(elseExpression);
            }
            return selectExpression;
        }

        /// <summary>
        /// Rebuilds the index on Expression-ObjectID. Common and simple custom common classes, and
        /// classes without the attribute, are skipped. A unique index is dropped if the class is
        /// used more than once within a type, and a new index is created when none remains or when
        /// the existing one is neither unique nor needed for multiple use.
        /// </summary>
        private void AddExpressionObjectIDIndex(ObjectClass newObjectClass)
        {
            if (newObjectClass.ClassType == ObjectClassType.CustomCommonClass ||
                newObjectClass.ClassType == ObjectClassType.SimpleCustomCommonClass) return;

            ObjectAttribute expressionObjectIDAttribute;
            if (!newObjectClass.AttributeTable.TryGetValue("Expression-ObjectID",
                                                            out expressionObjectIDAttribute)) return;

            // isUniqueIndex records whether a fitting unique index is kept; hasMultipleUsing
            // starts from the class's own flag and may be set later by the row check.
            var isUniqueIndex = false;
            var hasMultipleUsing = newObjectClass.IsUsedMultipleInAnyType;

            var copiedSchemaIndexList = new List<SchemaDataIndex>();
            // The loop runs over a copy, so index removals made inside it do not change the
            // collection being enumerated.
            expressionObjectIDAttribute.BelongsToIndex.CopyTo(copiedSchemaIndexList);
            //Remove Index on Attribute Expression-ObjectID
            foreach (SchemaDataIndex schemaIndex in copiedSchemaIndexList)
            {
                // Only indexes whose first column is Expression-ObjectID are considered; composite
                // indexes led by another attribute are skipped.
                if (schemaIndex.ObjectAttributes[0] == null ||
                    schemaIndex.ObjectAttributes[0].Name != "Expression-ObjectID") continue;

                // A unique index conflicts with multiple use of the class within a type, so it is
                // removed from both the data index builder and the builder's index collection;
                // without multiple use, the unique index is kept and noted.
                if ((schemaIndex.IndexType == AttributeIndexType.UniqueIndex) & hasMultipleUsing)
                {
                    SPSIndex removeSPSIndex = _schemaBuilder.Index[schemaIndex.ID];
                    _schemaBuilderDataIndex.RemoveSPSIndex(removeSPSIndex);
                    _schemaBuilder.Index.RemoveOnlyFromCollection(schemaIndex.ID);
                }
                else if (schemaIndex.IndexType == AttributeIndexType.UniqueIndex)
                {
                    isUniqueIndex = true;
                }
            }

            // The name is made unique against all data indexes. For class Order, if
            // IX_Expression-ObjectID_Order is taken, IX_Expression-ObjectID_Order_0 is tried next,
            // then _Order_1, and so on.
            var indexName = "IX_Expression-ObjectID_" + newObjectClass.Name;

            var count = 0;
            while (SchemaManager.DataIndexTable.Any(i => i.Name == indexName))
            {
                indexName = string.Format("IX_Expression-ObjectID_{0}_{1}", newObjectClass.Name, count);
                count++;
            }

            // BelongsToIndex is read again after the removal loop. A new index is made when none
            // is attached, or when the kept index is not unique and the class is not used multiple
            // times.
            if (expressionObjectIDAttribute.BelongsToIndex.Count == 0 || (!isUniqueIndex && !hasMultipleUsing))
            {
                // If exactly one index is still attached, it is removed first so the new index
                // replaces it instead of sitting beside it.
                if (expressionObjectIDAttribute.BelongsToIndex.Count == 1)
                {
                    SchemaDataIndex removeSchemaDataIndex = expressionObjectIDAttribute.BelongsToIndex.GetFirst();
                    SPSIndex removeSPSIndex = _schemaBuilder.Index[removeSchemaDataIndex.ID];
                    _schemaBuilderDataIndex.RemoveSPSIndex(removeSPSIndex);
                    _schemaBuilder.Index.RemoveOnlyFromCollection(removeSPSIndex.ID);
                }
                // The default is a unique index; it becomes clustered for staging classes, and a
                // plain index when multiple use applies.
                var indexType = AttributeIndexType.UniqueIndex;

                // The filter selects rows where Expression-ObjectID IS NULL. If any exist, the
                // index is made non-unique, since those null values would clash under a unique
                // index.
                var whereExpression = new UnaryOperatorExpression(OperatorType.LogicalIsNull,
                                                                  UnaryOperatorSubType.IsNull)
                                          {
                                                  Expression =
                                                          AttributeExpression.BuildFromSchemaObjectAttribute(
                                                          expressionObjectIDAttribute)
                                          };

                //Permissions might lead to HasElements=false for non-multiple usage. But then the index wouldn't get Created on Common Class.
                if (_commandBuilder.ClassHasElements(newObjectClass, whereExpression))
                {
                    hasMultipleUsing = true;
                }

                // Staging classes always get a clustered index, whatever the multiple-use result.
                if (newObjectClass.ClassType == ObjectClassType.StagingClass)
                {
                    indexType = AttributeIndexType.Clustered;
                }
                else
                {
                    if (hasMultipleUsing)
                    {
                        indexType = AttributeIndexType.Index;
                    }
                }

                // The new index covers only Expression-ObjectID, has no include columns, and is
                // created on the connector of the class's first table.
                SchemaDataConnector firstSchemaDataTable = newObjectClass.FirstTable.StoredIn;
                var schemaDataIndexNew = SchemaDataIndex.CreateNewDataIndex(SequentialGuid.NewSqlGuid(), indexName, true,
                                                                            new List
                                                                                    <ObjectAttribute>(1)
                                                                                    {expressionObjectIDAttribute},
                                                                            new List<ObjectAttribute>(), indexType,
                                                                            _schemaManager.WriteContext,
                                                                            _schemaManager);
                _schemaBuilderDataIndex.AddIndex(schemaDataIndexNew, firstSchemaDataTable);
            }
        }

        /// <summary>
        /// Does nothing if history is already off; otherwise the flag is saved on the class before
        /// the history builder disables history for it.
        /// </summary>
        internal void DisableHistoryForClass(SPSClass spsClass)
        {
            ObjectClass spsObjectClass = spsClass.SchemaObjectClass;
            if (spsObjectClass.DisableHistory) return;
            spsObjectClass.DisableHistory = true;
            spsObjectClass.UpdateSelf(_schemaManager.WriteContext);
            _schemaBuilderHistory.DisableHistoryForClass(spsObjectClass);
        }

        /// <summary>
        /// For an attribute, the history builder is called before the flag is set and saved, unlike
        /// the class variant, which saves first.
        /// </summary>
        internal void DisableHistoryForAttribute(SPSAttribute spsAttribute)
        {
            ObjectAttribute spsObjectAttribute = spsAttribute.SchemaObjectAttribute;
            if (spsObjectAttribute.DisableHistory) return;
            _schemaBuilderHistory.DisableHistoryForAttribute(spsObjectAttribute);
            spsObjectAttribute.DisableHistory = true;
            spsObjectAttribute.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Does nothing if history is already on; otherwise the flag is cleared and saved, and the
        /// class is added to history again through AddClass.
        /// </summary>
        internal void EnableHistoryForClass(SPSClass spsClass)
        {
            ObjectClass spsObjectClass = spsClass.SchemaObjectClass;
            if (!spsObjectClass.DisableHistory) return;
            spsObjectClass.DisableHistory = false;
            spsObjectClass.UpdateSelf(_schemaManager.WriteContext);
            _schemaBuilderHistory.AddClass(spsObjectClass);
        }

        /// <summary>
        /// Clears and saves the attribute's flag first, then asks the history builder to enable
        /// history for the attribute.
        /// </summary>
        internal void EnableHistoryForAttribute(SPSAttribute spsAttribute)
        {
            ObjectAttribute spsObjectAttribute = spsAttribute.SchemaObjectAttribute;
            if (!spsObjectAttribute.DisableHistory) return;
            spsObjectAttribute.DisableHistory = false;
            spsObjectAttribute.UpdateSelf(_schemaManager.WriteContext);
            _schemaBuilderHistory.EnableHistoryForAttribute(spsObjectAttribute);
        }

        /// <summary>
        /// Only custom common classes get default indexes: one on TypeID including UsedInType, and
        /// one on UsedInType. For class Order the names are IX_Order_TypeID and
        /// IX_Order_UsedInType, and any index with that name is removed first so repeated calls do
        /// not leave duplicates.
        /// </summary>
        internal void AddDefaultIndicesToNewClass(SPSClass newSPSClass)
        {
            if (newSPSClass.ClassType == ObjectClassType.CustomCommonClass)
            {
                //Create Index on TypeID and Include UsedInType
                if (newSPSClass.AttributeCollection.Contains("TypeID"))
                {
                    SPSAttribute attribute = newSPSClass.AttributeCollection.FromName("TypeID");
                    // The format places the class name first, so the arguments give
                    // IX_<class>_TypeID.
                    var indexName = string.Format("IX_{1}_{0}", "TypeID", newSPSClass.Name);
                    RemoveIndexFromClass(newSPSClass, indexName);
                    var spsIndex = new SPSIndex(SequentialGuid.NewSqlGuid(), indexName, InternalType.Internal,
                                                AttributeIndexType.Index);
                    spsIndex.Attributes = new[] {attribute};
                    spsIndex.IncludeAttributes.Add(newSPSClass.AttributeCollection.FromName("UsedInType"));
                    // The index is built in the database by the data index builder and then added
                    // to the builder's index collection without further database work.
                    _schemaBuilderDataIndex.AddSPSIndex(spsIndex, false);
                    _schemaBuilder.Index.AddOnlyToCollection(spsIndex);
                }
                //Create Index on UsedInType
                if (newSPSClass.AttributeCollection.Contains("UsedInType"))
                {
                    SPSAttribute attribute = newSPSClass.AttributeCollection.FromName("UsedInType");
                    var indexName = string.Format("IX_{1}_{0}", "UsedInType", newSPSClass.Name);
                    RemoveIndexFromClass(newSPSClass, indexName);
                    // The UsedInType index goes through AddInternalIndexToAttribute, which takes
                    // the name and attribute instead of a prepared SPSIndex.
                    _schemaBuilderDataIndex.AddInternalIndexToAttribute(string.Format("IX_{1}_{0}", "UsedInType",
                                                                                      newSPSClass.Name), attribute);
                }
            }
        }

        /// <summary>
        /// Searches every attribute's indexes for the given name and removes the first match from
        /// both the data index builder and the builder's index collection, then stops, so at most
        /// one index is removed per call; no match leaves everything unchanged.
        /// </summary>
        private void RemoveIndexFromClass(SPSClass newSPSClass, string indexName)
        {
            foreach (var attribute in newSPSClass.SchemaObjectClass.AttributeTable)
            {
                foreach (var schemaIndex in attribute.BelongsToIndex)
                {
                    if (schemaIndex.Name == indexName)
                    {
                        var removeSPSIndex = _schemaBuilder.Index[schemaIndex.ID];
                        _schemaBuilderDataIndex.RemoveSPSIndex(removeSPSIndex);
                        _schemaBuilder.Index.RemoveOnlyFromCollection(schemaIndex.ID);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the base class's link to its language class and saves that change before removing
        /// the language class, so the base class no longer refers to a class being removed.
        /// </summary>
        private void RemoveLanguageClass(ObjectClass baseClass)
        {
            var languageClass = _schemaBuilder.Classes[baseClass.LanguageClassID];
            if (languageClass != null)
            {
                baseClass.LanguageClassID = Guid.Empty;
                baseClass.UpdateSelf(_schemaManager.WriteContext);
                SaveChanges();
                RemoveSPSClass(languageClass);
            }
        }

        /// <summary>
        /// Change nullability
        /// The database is updated directly.
        /// </summary>
        /// <param name="spsAttribute"></param>
        internal void ChangeAllowNullForAttribute(SPSAttribute spsAttribute)
        {
            // The current nullability is read from the schema manager's attribute and compared
            // with the requested value on spsAttribute; if they match, nothing happens.
            ObjectAttribute selectedSchemaObjectAttribute = _schemaManager.ObjectAttributes[spsAttribute.ID];
            if (selectedSchemaObjectAttribute.AllowNull == spsAttribute.AllowNull) return;

            ObjectClass selectedObjectClass = selectedSchemaObjectAttribute.BelongsToSchemaObjectClass;

            // Only a change to NOT NULL needs a data check: existing rows are counted where the
            // attribute IS NULL, and any count above zero throws before the column is altered.
            if (spsAttribute.AllowNull == AttributeAllowNull.NotAllowNull)
            {
                using (var transactionScope = new SPSTransactionScope(_commandBuilder.SPSTransaction))
                {
                    // The query counts every row of the owning class where this attribute is null,
                    // within the builder's transaction.
                    var queryCommand = new ScalarQueryCommand(selectedObjectClass.ID, "COUNT(all, base.*) AS Result",
                                                              spsAttribute.Name + " IS NULL", _schemaManager);
                    queryCommand.Execute();
                    if ((int) queryCommand.Result != 0)
                        throw new SPSSchemaBuilderException(
                                typeof (SchemaBuilderObjectClass),
                                "SetNullableColumnHasNullValues",
                                new object[] {selectedSchemaObjectAttribute.Name, selectedObjectClass.Name});
                    // The scope is completed only when no nulls were found; an exception leaves it
                    // uncompleted.
                    transactionScope.Complete();
                }
            }

            // The column is altered in the database before the schema record is updated, so a
            // database failure leaves the in-memory nullability as it was.
            _schemaBuilderDB.ChangeAllowNullForAttribute(selectedSchemaObjectAttribute, spsAttribute.AllowNull);

            selectedSchemaObjectAttribute.AllowNull = spsAttribute.AllowNull;
            selectedSchemaObjectAttribute.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Like ResizeDecimal, this delegates to the attribute command changer, which does not
        /// depend on class type.
        /// </summary>
        internal void ChangeDecimalAttributeToCurrency(SPSAttribute spsAttribute)
        {
            var attributeCommandFactory = new AttributeCommandFactory(this);
            var ddChanger = attributeCommandFactory.GetChanger();
            ddChanger.ChangeDecimalAttributeToCurrency(spsAttribute);
        }

        /// <summary>
        /// Only StringType is accepted here, not StringTypeShort. Language-dependent attributes
        /// also convert their same-named attribute in the language class, and the public type is
        /// set to TextType after all conversions succeed.
        /// </summary>
        internal void ChangeStringAttributeToText(SPSAttribute spsAttribute)
        {
            ObjectAttribute currentObjectAttribute = spsAttribute.SchemaObjectAttribute;
            if (currentObjectAttribute.AttributeValueType != AttributeType.StringType)
                throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass),
                                                 "AttributeNoStringAttributeNoChangeToText",
                                                 new object[] {spsAttribute.Name});

            ChangeStringAttributeToText(currentObjectAttribute);
            // The language class is looked up by the owning class's LanguageClassID; a missing
            // class or attribute throws after the base attribute has already been converted.
            if (currentObjectAttribute.LanguageDependent == LanguageDependent.Supported) //Then change language class
            {
                Guid languageClassId = currentObjectAttribute.BelongsToSchemaObjectClass.LanguageClassID;
                ObjectClass objectClass = _schemaManager.GetClass(languageClassId);
                if (objectClass == null)
                {
                    throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass), "LanguageClassNotFound",
                                                     new object[] {spsAttribute.Name});
                }

                ObjectAttribute objectAttribute = objectClass.AttributeTable[currentObjectAttribute.Name];
                if (objectAttribute == null)
                {
                    throw new SPSDataEngineException(typeof (SchemaBuilderObjectClass), "LanguageAttributeNotFound",
                                                     new object[] {spsAttribute.Name});
                }

                ChangeStringAttributeToText(objectAttribute);
            }

            spsAttribute.AttributeValueType = AttributeType.TextType;
        }

        /// <summary>
        /// Converts the column in the database, then records the text type on both schema records:
        /// length 128 on the attribute, and NVARCHAR(MAX) with data length 0 on the stored data
        /// attribute.
        /// </summary>
        internal void ChangeStringAttributeToText(ObjectAttribute objectAttribute)
        {
            _schemaBuilderDB.ChangeStringAttributeToTextInDb(objectAttribute);

            objectAttribute.AttributeValueType = AttributeType.TextType;
            objectAttribute.AttributeLength = 128;
            objectAttribute.StoredInSchemaDataAttribute.DataValueType = "NVARCHAR(MAX)";
            objectAttribute.StoredInSchemaDataAttribute.DataValueTypeLength = 0;
            objectAttribute.UpdateSelf(_schemaManager.WriteContext);
            objectAttribute.StoredInSchemaDataAttribute.UpdateSelf(_schemaManager.WriteContext);
        }

        /// <summary>
        /// Saves the class only when the protection level actually changes.
        /// </summary>
        internal void UpdateProtectionLevelSPSClass(SPSClass spsClass, ProtectionLevel protectionLevel)
        {
            if (protectionLevel == spsClass.SchemaObjectClass.ProtectionLevel) return;
            {
                spsClass.SchemaObjectClass.ProtectionLevel = protectionLevel;
                spsClass.SchemaObjectClass.UpdateSelf(_schemaManager.WriteContext);
            }
        }

        /// <summary>
        /// Saves the attribute only when the protection level actually changes.
        /// </summary>
        internal void UpdateProtectionLevelSPSAttribute(SPSAttribute spsAttribute, ProtectionLevel protectionLevel)
        {
            if (protectionLevel == spsAttribute.SchemaObjectAttribute.ProtectionLevel) return;
            {
                spsAttribute.SchemaObjectAttribute.ProtectionLevel = protectionLevel;
                spsAttribute.SchemaObjectAttribute.UpdateSelf(_schemaManager.WriteContext);
            }
        }

        /// <summary>
        /// Saves the attribute only when the DataProtectionIgnored value actually changes.
        /// </summary>
        internal void UpdateDataProtectionSPSAttribute(SPSAttribute spsAttribute, AttributeDataProtection attributeDataProtection)
        {
            if (attributeDataProtection == spsAttribute.SchemaObjectAttribute.DataProtectionIgnored) return;
            {
                spsAttribute.SchemaObjectAttribute.DataProtectionIgnored = attributeDataProtection;
                spsAttribute.SchemaObjectAttribute.UpdateSelf(_schemaManager.WriteContext);
            }
        }

        /// <summary>
        /// Turns a common class into a custom class. Used-in-type relations are removed and
        /// re-added under the new type, and the shared UsedInType value is copied into one
        /// UsedInType&lt;TypeName&gt; column per type. After that, Expression-ObjectID is rebuilt,
        /// common-class constraints, triggers and default indexes are replaced, and finally the
        /// UsedInType and TypeID attributes are removed.
        /// </summary>
        internal void ChangeToCustomClass(SPSClass spsClass)
        {
            foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
            {
                _schemaBuilderObjectType.RemoveUsedInTypeRelation(objectType, spsClass);
            }

            // The type is set on both the schema class and the public SPSClass before saving, so
            // the later relation and expression steps treat it as a custom class.
            spsClass.SchemaObjectClass.ClassType = ObjectClassType.CustomClass;
            spsClass.InternalClassType = ObjectClassType.CustomClass;
            spsClass.SchemaObjectClass.UpdateSelf(_schemaManager.WriteContext);

            foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
            {
                // Each relation is recreated with the cardinality that the type reports for this
                // class, read after the class type has changed.
                _schemaBuilderObjectType.AddUsedInTypeRelation(spsClass, objectType,
                                                               objectType.GetCardinality(
                                                               spsClass.SchemaObjectClass));
            }

            //Empty-Object-ID removal is now done before constraint removal because in change of SQL Collation
            //it is no more possible to remove constraints because the collumn can no more be updated since
            //name of data table sheme has been changed.

            RemoveExpressionObjectIDColumn(spsClass);

            //Move UsedInType Columns to Basic Column
            if (spsClass.SchemaObjectClass.UsedInTypeTable.Count > 0)
            {
                // For types Order and Invoice this builds CASE WHEN TypeId = '<Order ID>' THEN
                // UsedInType ELSE NULL END AS UsedInTypeOrder, and the same for Invoice, with
                // target columns UsedInTypeOrder, UsedInTypeInvoice. Each row therefore fills only
                // the column of its own type.
                var attributeExpression = new StringBuilder("");
                var attributeNames = new StringBuilder("");

                foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
                {
                    if (attributeExpression.Length != 0)
                    {
                        attributeExpression.Append(", ");
                    }
                    attributeExpression.AppendFormat("CASE WHEN TypeId = '{0}' THEN UsedInType ELSE NULL END AS UsedInType{1}",
                                                     objectType.ID, objectType.Name);

                    if (attributeNames.Length != 0)
                    {
                        attributeNames.Append(", ");
                    }
                    attributeNames.AppendFormat("UsedInType{0}", objectType.Name);
                }

                var updateQueryCommand = new UpdateQueryCommand(spsClass.ID, attributeNames.ToString(), attributeExpression.ToString(), "")
                                             {
                                                     SPSTransaction = _commandBuilder.SPSTransaction
                                             };
                // The copy must run while TypeId and UsedInType still exist, because they are
                // removed at the end of this method.
                updateQueryCommand.Execute();
            }

            // The Expression-ObjectID column is re-added while a ChangeInhibitor on the history
            // builder is in scope; it ends when the using block is disposed.
            using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
            {
                AddExpressionObjectIDColumn(spsClass);
            }

            //Remove all common class table constraints
            _schemaBuilderDbRules.DeleteRuleFromDb(spsClass.SchemaObjectClass,
                                                   RuleType.Constraint, SchemaRuleTarget.CommonClass);
            // Common-class triggers are dropped on the connector of the class's first table, after
            // the constraints.
            _schemaBuilderDbRules.DeleteCommonTriggersFromDb(spsClass.SchemaObjectClass,
                                                             spsClass.SchemaObjectClass.FirstTable.StoredIn);
            
            // Constraints are added again for each using type with forced deletion, so any that
            // remain are replaced.
            foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
            {
                _schemaBuilderObjectType.AddCommonClassConstraints(spsClass, objectType, forceConstraintDeletion: true);
            }
            // The two default common-class indexes are removed before their columns, using the
            // same IX_<class>_<attribute> names that AddDefaultIndicesToNewClass gives them.
            RemoveIndexFromClass(spsClass, string.Format("IX_{1}_{0}", "UsedInType", spsClass.Name));
            RemoveIndexFromClass(spsClass, string.Format("IX_{1}_{0}", "TypeID", spsClass.Name));

            // RemoveSPSAttribute drops the column and collection entry; this runs only if the
            // attribute is still present.
            if (spsClass.AttributeCollection.FromName("UsedInType") != null)
            {
                SPSAttribute removeAttribute = spsClass.AttributeCollection.FromName("UsedInType");
                RemoveSPSAttribute(removeAttribute, spsClass);
                spsClass.AttributeCollection.RemoveOnlyFromCollection(removeAttribute.ID);
            }

            if (spsClass.AttributeCollection.FromName("TypeID") != null)
            {
                SPSAttribute removeAttribute = spsClass.AttributeCollection.FromName("TypeID");
                RemoveSPSAttribute(removeAttribute, spsClass);
                spsClass.AttributeCollection.RemoveOnlyFromCollection(removeAttribute.ID);
            }
        }

        /// <summary>
        /// Turns a class into a custom common class. It refuses if UsedInType or TypeID already
        /// exist, adds both as nullable GUID attributes, and fills them from the per-type columns.
        /// Relations, constraints, Expression-ObjectID and default indexes are then rebuilt under
        /// the new type.
        /// </summary>
        internal void ChangeToCommonClass(SPSClass spsClass)
        {
            if(spsClass.AttributeCollection.FromName("UsedInType") != null)
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributeUsedInTypeExistsInNewCommonClass", new object[] { spsClass.Name });
            if (spsClass.AttributeCollection.FromName("TypeID") != null)
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributeTypeIdExistsInNewCommonClass", new object[] { spsClass.Name });
            // Both new attributes are internal, nullable GUIDs with length 0, added to the
            // database through the type-specific changer and then to the public collection.
            var attribUsedInType = new SPSAttribute(SequentialGuid.NewSqlGuid(), "UsedInType",
                                                    AttributeAllowNull.AllowNull, AttributeType.GuidType, 0,
                                                    AttributeProxyRole.ForProxy, InternalType.Internal, false);
            AddSPSAttributeToClass(attribUsedInType, spsClass.SchemaObjectClass);
            spsClass.AttributeCollection.AddOnlyToCollection(attribUsedInType);

            var attribTypeId = new SPSAttribute(SequentialGuid.NewSqlGuid(), "TypeID", AttributeAllowNull.AllowNull,
                                                AttributeType.GuidType, 0, AttributeProxyRole.ForProxy,
                                                InternalType.Internal, false);
            AddSPSAttributeToClass(attribTypeId, spsClass.SchemaObjectClass);
            spsClass.AttributeCollection.AddOnlyToCollection(attribTypeId);

            //Move UsedInType Columns to Basic Column
            if (spsClass.SchemaObjectClass.UsedInTypeTable.Count > 0)
            {
                // For types A and B this gives COALESCE(NULL , colA, colB) AS UsedInType and CASE
                // WHEN colA IS NOT NULL THEN '<A ID>' WHEN colB IS NOT NULL THEN '<B ID>' ELSE
                // NULL END AS TypeId, so the first filled column decides both values.
                var strAttributeExpressions = new StringBuilder("COALESCE(NULL ");
                var strTypeIdExpressions = new StringBuilder("CASE");
                foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
                {
                    string strCustomUsedInType = spsClass.SchemaObjectClass.GetUsedInTypeColumnName(objectType);
                    strAttributeExpressions.AppendFormat(", {0}", strCustomUsedInType);
                    strTypeIdExpressions.AppendFormat(" WHEN {0} IS NOT NULL THEN '{1}'",
                                                      strCustomUsedInType, objectType.ID);
                }
                strAttributeExpressions.Append(") AS UsedInType");
                strTypeIdExpressions.Append(" ELSE NULL END AS TypeId");

                var updateQueryCommand = new UpdateQueryCommand(spsClass.ID, "UsedInType, TypeID",
                                                                strAttributeExpressions + ", " +
                                                                strTypeIdExpressions, "")
                                             {
                                                     SPSTransaction = _commandBuilder.SPSTransaction
                                             };
                // The copy runs before Expression-ObjectID and the relations are removed, since it
                // reads the per-type columns.
                updateQueryCommand.Execute();

                // With no using types, the copy, the Expression-ObjectID removal and the relation
                // removal are all skipped.
                RemoveExpressionObjectIDColumn(spsClass);

                foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
                {
                    _schemaBuilderObjectType.RemoveUsedInTypeRelation(objectType, spsClass);
                }
            }

            // The new type is saved before relations are re-added, so they and the rebuilt
            // expression use the UsedInType branch for common classes.
            spsClass.SchemaObjectClass.ClassType = ObjectClassType.CustomCommonClass;
            spsClass.InternalClassType = ObjectClassType.CustomCommonClass;
            spsClass.SchemaObjectClass.UpdateSelf(_schemaManager.WriteContext);

            foreach (ObjectType objectType in spsClass.SchemaObjectClass.UsedInTypeTable)
            {
                _schemaBuilderObjectType.AddUsedInTypeRelation(spsClass, objectType, objectType.GetCardinality(spsClass.SchemaObjectClass));
                _schemaBuilderObjectType.AddCommonClassConstraints(spsClass, objectType, forceConstraintDeletion: true);
            }

            // Expression-ObjectID is rebuilt under the history change inhibitor; for a common
            // class its index step returns early, so only the column is added.
            using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
            {
                AddExpressionObjectIDColumn(spsClass);
            }

            // The TypeID and UsedInType default indexes are created last, once both columns hold
            // data.
            AddDefaultIndicesToNewClass(spsClass);
        }

        /// <summary>
        /// Adds only a TypeID GUID attribute and changes the type; unlike ChangeToCommonClass it
        /// moves no data and does not touch relations or Expression-ObjectID.
        /// </summary>
        internal void ChangeToSimpleCustomTypeClass(SPSClass spsClass)
        {
            if (spsClass.AttributeCollection.FromName("TypeID") != null)
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "AttributeTypeIdExistsInNewCommonClass", new object[] { spsClass.Name });
            var attribTypeId = new SPSAttribute(SequentialGuid.NewSqlGuid(), "TypeID", AttributeAllowNull.AllowNull,
                                                AttributeType.GuidType, 0, AttributeProxyRole.ForProxy,
                                                InternalType.Internal, false);
            AddSPSAttributeToClass(attribTypeId, spsClass.SchemaObjectClass);
            spsClass.AttributeCollection.AddOnlyToCollection(attribTypeId);

            spsClass.SchemaObjectClass.ClassType = ObjectClassType.SimpleCustomTypeClass;
            spsClass.InternalClassType = ObjectClassType.SimpleCustomTypeClass;
            spsClass.SchemaObjectClass.UpdateSelf(_schemaManager.WriteContext);
        }

        #region Hidden Columns: For Saplet Development

        /// <summary>
        /// The PrePhaseSchemaHidden meta value is always set; the database hide and the IsHidden
        /// flag follow only when the schema version is above 1.65. For example, 1.66 or 2.0
        /// qualifies and 1.65 does not.
        /// </summary>
        public void HideSPSAttribute(SPSAttribute changedAttribute)
        {
            ObjectAttribute schemaObjectAttribute = changedAttribute.SchemaObjectAttribute;

            SetMetaInfoToSchemaClass(schemaObjectAttribute, "PrePhaseSchemaHidden", "1");

            if (SchemaManager.VersionMain > 1 || SchemaManager.VersionMinor > 65)
            {
                // The object is hidden by its primary table name and ID on the connector of its
                // class's first table.
                _schemaBuilderDB.HideObjectInDb(schemaObjectAttribute.PrimaryTable,
                                                schemaObjectAttribute.ID,
                                                schemaObjectAttribute.BelongsToSchemaObjectClass.FirstTable.StoredIn);
                schemaObjectAttribute.IsHidden = true;
            }
        }

        /// <summary>
        /// Sets the flag on the attribute alone, using its primary table and the first-table
        /// connector of its owning class; language classes are not touched.
        /// </summary>
        public void SetFlagSPSAttribute(SPSAttribute changedAttribute, SchemaObjectFlag flag)
        {
            ObjectAttribute schemaObjectAttribute = changedAttribute.SchemaObjectAttribute;
            string table = schemaObjectAttribute.PrimaryTable;
            SchemaDataConnector schemaDataConnector =
                    schemaObjectAttribute.BelongsToSchemaObjectClass.FirstTable.StoredIn;

            SetFlag(flag, schemaObjectAttribute, table, schemaDataConnector);
        }

        /// <summary>
        /// Sets the flag on the class and removes its staging schema. If any attribute is
        /// language-dependent and the language class exists, the flag is also set on that language
        /// class and on each of its attributes.
        /// </summary>
        public void SetFlagSPSClass(SPSClass changedSpsClass, SchemaObjectFlag flag)
        {
            ObjectClass schemaObjectClass = changedSpsClass.SchemaObjectClass;

            string table = schemaObjectClass.PrimaryTable;
            SchemaDataConnector schemaDataConnector = schemaObjectClass.FirstTable.StoredIn;
            SetFlag(flag, schemaObjectClass, table, schemaDataConnector);

            // Staging schema removal happens before the language-class check, so it runs even when
            // that check returns early.
            StagingSchemaType.RemoveStagingSchema(changedSpsClass, this);
            //Now also Set Flag for Language class
            if (schemaObjectClass.AttributeTable.All(a => a.LanguageDependent != LanguageDependent.Supported) ||
                !_schemaManager.ContainsClass(schemaObjectClass.LanguageClassID)) return;
            var languageObjectClass = _schemaManager.GetClass(schemaObjectClass.LanguageClassID);
            if (languageObjectClass == null) return;
            // The language class and its attributes all use the language class's first-table
            // connector.
            SetFlag(flag, languageObjectClass, languageObjectClass.PrimaryTable, languageObjectClass.FirstTable.StoredIn);
            foreach (ObjectAttribute schemaObjectAttribute in languageObjectClass.AttributeTable)
            {
                SetFlag(flag, schemaObjectAttribute, schemaObjectAttribute.PrimaryTable,
                        languageObjectClass.FirstTable.StoredIn);
            }
        }

        /// <summary>
        /// The PrePhaseSchemaHidden meta value is always set; the database hide and IsHidden follow
        /// only when the schema version is above 1.65.
        /// </summary>
        public void HideSPSClass(SPSClass changeSpsClass)
        {
            ObjectClass schemaObjectClass = changeSpsClass.SchemaObjectClass;

            SetMetaInfoToSchemaClass(schemaObjectClass, "PrePhaseSchemaHidden", "1");

            if (SchemaManager.VersionMain > 1 || SchemaManager.VersionMinor > 65)
            {
                _schemaBuilderDB.HideObjectInDb(schemaObjectClass.PrimaryTable, schemaObjectClass.ID, schemaObjectClass.FirstTable.StoredIn);
                schemaObjectClass.IsHidden = true;
            }
        }

        #endregion
    }
}
