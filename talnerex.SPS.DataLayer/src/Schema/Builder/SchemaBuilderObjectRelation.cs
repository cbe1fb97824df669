/*
 * Adds, removes, renames and changes relations between object classes in the data engine schema.
 * To add a relation, the code builds a relation-end attribute on each side, creating a side's
 * class if the schema lacks it. A many-to-many relation also gets a helper class holding the two
 * link columns. The code then creates the ObjectRelation, adds join indexes and a database
 * relation where they apply, persists it, and registers it with the archive builder and the schema
 * manager. Removal first drops it from the archive, then removes the database relation, helper
 * class and attributes, and finally the relation. Rename and cascade changes update the database
 * through GetDataConnector before UpdateSelf.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Valnonex.Hosting.Contracts;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Staging;
using talnerex.SPS.DataLayer.Transaction;
#endregion

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    /// Schema Builder for relations of object classes
    /// </summary>
    internal class SchemaBuilderObjectRelation : SchemaBuilderPublicSchemaClass
    {
        #region SchemaBuilderObjectRelation(SchemaManager schemaManager, SPSTransaction tr, SchemaBuilder schemaBuilder)

        /// <summary>
        /// Constructor (schemaManager, spsTransaction, schemaBuilder)
        /// </summary>
        /// <param name="schemaManager"></param>
        /// <param name="spsTransaction"></param>
        /// <param name="schemaBuilder"></param>
        internal SchemaBuilderObjectRelation(SchemaManager schemaManager, SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
            : base (schemaManager, spsTransaction, schemaBuilder)
        {

        }

        #endregion

        #region SchemaBuilderObjectRelation(SchemaBuilderClass baseClass)

        /// <summary>
        /// Constructor (schemaBuilderSchemaClass)
        /// </summary>
        /// <param name="schemaBuilderSchemaClass"></param>
        internal SchemaBuilderObjectRelation(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base (schemaBuilderSchemaClass)
        { }

        #endregion

        #region public void AddSPSRelation(SPSRelation newSPSRelation)

        /// <summary>
        /// Add a relation (SPSRelation) to the object model of the data engine
        /// </summary>
        /// <param name="newSPSRelation"></param>
        public void AddSPSRelation(SPSRelation newSPSRelation)
        {
            // Both sides refer to their class's "ID" attribute. PrepareClassForRelation uses this
            // name to set IDForVirtualRelation on a virtual relation end.
            string leftBaseAttribute = "ID";
            string rightBaseAttribute = "ID";

            // A view-based class is allowed only on the right side and only outside many-to-many
            // relations, as the checks below enforce. It also suppresses the right-side index and
            // marks the relation with no database relation.
            bool isViewbasedTarget = (newSPSRelation.RightSPSClass.ClassType == ObjectClassType.ViewBasedClass);

            // Relation names must be unique in the schema manager.
            if (_schemaManager.ObjectRelations.Contains(newSPSRelation.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation), "RelationWithNameExists", new object[] { newSPSRelation.Name });
            }

            if (newSPSRelation.LeftSPSClass.ClassType == ObjectClassType.ViewBasedClass)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation), "ViewbasedClassInRelation");
            }
            if (isViewbasedTarget && newSPSRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation), "ViewbasedClassInNMRelation");
            }

            ObjectRelation newRelation;

            ObjectAttribute leftAttribute = null;
            ObjectAttribute rightAttribute = null;
            // Any value other than Staging becomes Internal, so every attribute and helper class
            // created here is either staging or internal.
            InternalType internalType = newSPSRelation.IsInternalType == InternalType.Staging ?
                InternalType.Staging : InternalType.Internal;
            //
            // Creates attribute for left relation
            //
            // Create a new SPSAttribute with the same name as the new relation
            SPSAttribute leftRelationAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(),
                newSPSRelation.LeftAttributeName, AttributeAllowNull.AllowNull,
                AttributeType.VirtualRelationEnd, 0, AttributeProxyRole.ForProxy, internalType, false);
            leftRelationAttribute.Manager = _schemaManager;       // engine schemaManager for schema internal SPSAttribute
            // 
            PrepareClassForRelation(newSPSRelation, newSPSRelation.LeftSPSClass, leftRelationAttribute, leftBaseAttribute, out leftAttribute);

            //
            // Creates attribute for right relation
            //
            SPSAttribute rightRelationAttribute = GetRightRelationAttribute(newSPSRelation, leftAttribute);

            // The right side is prepared after the left one because GetRightRelationAttribute
            // copies type and length from the left attribute's IDForVirtualRelation, which the
            // first PrepareClassForRelation call sets.
            PrepareClassForRelation(newSPSRelation, newSPSRelation.RightSPSClass, rightRelationAttribute, rightBaseAttribute, out rightAttribute);

            // Both stay null except in many-to-many relations, where they end up referring to the
            // helper class's two columns.
            ObjectAttribute m_attrib = null;
            ObjectAttribute n_attrib = null;

            if (newSPSRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                // generate nameForCreate for NMTable, if not configured 
                string nameForCreate;
                // Example: left class "Order" and right class "Item" give
                // "SchemaRelation-Order2Item".
                if (newSPSRelation.NMTableName == null)
                    nameForCreate = String.Format("SchemaRelation-{0}2{1}", newSPSRelation.LeftSPSClass.Name, newSPSRelation.RightSPSClass.Name);
                else
                    nameForCreate = newSPSRelation.NMTableName;
                // check for existance of name
                if (_schemaManager.ContainsClass(nameForCreate))
                {
                    // A configured table name that already exists is an error. Only a generated
                    // name is made unique.
                    if (newSPSRelation.NMTableName != null)
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation), "NMTableNameExists",
                        new object[] { newSPSRelation.NMTableName });
                    }
                    // generate a new table name
                    int i = 0;
                    // Appends the first free number. If "SchemaRelation-Order2Item" is taken, it
                    // tries "SchemaRelation-Order2Item0", then "SchemaRelation-Order2Item1", and
                    // so on until ContainsClass returns false.
                    while (true)
                    {
                        if (!_schemaManager.ContainsClass(nameForCreate + i.ToString()))
                        {
                            nameForCreate += i.ToString();
                            break;
                        }
                        else
                            i++;
                    }
                }

                // create relation class and set internal protection level
                SPSClass relationClass = new SPSClass(SequentialGuid.NewSqlGuid(), nameForCreate,
                    internalType, ObjectClassType.BasicSchemaRelationHelperClass)
                { InternalProtectionLevel = ProtectionLevel.Internal };

                // Each helper column takes value type and length from the ID attribute its
                // relation end points to, and does not allow null.
                SPSAttribute leftAttrib = new SPSAttribute(SequentialGuid.NewSqlGuid(), 
                    newSPSRelation.LeftAttributeName, AttributeAllowNull.NotAllowNull, 
                    leftAttribute.IDForVirtualRelation.AttributeValueType, 
                    leftAttribute.IDForVirtualRelation.AttributeLength, 
                    AttributeProxyRole.ForProxy, internalType, false);
                leftAttrib.Manager = _schemaManager;
                relationClass.AttributeCollection.AddOnlyToCollection(leftAttrib);

                SPSAttribute rightAttrib = new SPSAttribute(SequentialGuid.NewSqlGuid(), 
                    newSPSRelation.RightAttributeName, AttributeAllowNull.NotAllowNull,
					rightAttribute.IDForVirtualRelation.AttributeValueType, 
                    rightAttribute.IDForVirtualRelation.AttributeLength, 
                    AttributeProxyRole.ForProxy, internalType, false);
                rightAttrib.Manager = _schemaManager;
                relationClass.AttributeCollection.AddOnlyToCollection(rightAttrib); 

                relationClass.InternalProtectionLevel = ProtectionLevel.Internal;
                // The helper class is created in the schema with a clustered primary key, after
                // both columns were added to its builder collection.
                _schemaBuilderObjectClass.AddSPSClass(relationClass, PrimaryKeyIndex.PrimaryKeyClustered, true);

                // The helper class is added to the builder's class list only if AddSPSClass did
                // not put it there already.
                if (!_schemaBuilder.Classes.Contains(relationClass.ID))
                    _schemaBuilder.Classes.AddOnlyToCollection(relationClass);

                // The two link columns are fetched from the created schema class by the configured
                // attribute names.
                ObjectClass createdTable = _schemaManager.GetClass(relationClass.ID);
                m_attrib = createdTable.AttributeTable[newSPSRelation.LeftAttributeName];
                n_attrib = createdTable.AttributeTable[newSPSRelation.RightAttributeName];
                // store nameForCreate in relation for save
                newSPSRelation.NMTableName = createdTable.FirstTable.Name;
            }
            // A staging class on either side, or a view-based target, marks the builder relation
            // as having no database relation. The single "|" evaluates both operands, with no
            // short-circuit.
            if (((leftAttribute.BelongsToSchemaObjectClass.IsSchemaObject == InternalType.Staging) ||
                (rightAttribute.BelongsToSchemaObjectClass.IsSchemaObject == InternalType.Staging)) | isViewbasedTarget)
            {
                newSPSRelation.InternalDBRelation = DBRelation.NoRelation;
            }

            // A many-to-many relation passes the helper columns as m_attrib and n_attrib. All
            // other relation types pass null for them.
            newRelation = ObjectRelation.CreateNewRelationType(
                newSPSRelation.ID,
                newSPSRelation.Name,
                _schemaManager.WriteContext,
                leftAttribute,
                m_attrib,
                rightAttribute,
                n_attrib,
                newSPSRelation.RelationClass,
                newSPSRelation.DBRelation,
                newSPSRelation.RelationCascade,
                newSPSRelation.IsInternalType,
                _schemaManager);

            // These values are set after creation and persisted by UpdateSelf further down.
            newRelation.TypeRelation = newSPSRelation.TypeRelation;
            newRelation.ProtectionLevel = newSPSRelation.ProtectionLevel;

            newSPSRelation.InternalObject = newRelation;

            // Stays null for common class type relations. Those are also excluded from
            // AddRelationToDb below, so a null table is never passed there.
            SchemaDataConnector table = null;
            SetInfosToSchemaClass(newSPSRelation, newRelation);

            if (newRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                // A many-to-many relation's indexes and database relation belong on the helper
                // class's table.
                table = newRelation.LeftNMAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;

                List<ObjectAttribute> objAttribsLeft = new List<ObjectAttribute>();
                objAttribsLeft.Add(newRelation.LeftNMAttribute);
                objAttribsLeft.Add(newRelation.RightNMAttribute);

                // A unique index on left then right stops the same pair from being linked twice.
                // The name joins the two column names, for example "OrderID_ItemID".
                SchemaDataIndex leftJoinIndex = SchemaDataIndex.CreateNewDataIndex(
                    SequentialGuid.NewSqlGuid(), newRelation.LeftNMAttribute.Name+"_"+newRelation.RightNMAttribute.Name,
                     true, objAttribsLeft, null, AttributeIndexType.UniqueIndex,
                    _schemaManager.WriteContext, _schemaManager);
                _schemaBuilderDB.AddIndexToDb(leftJoinIndex, table);

                List<ObjectAttribute> objAttribsRight = new List<ObjectAttribute>();
                objAttribsRight.Add(newRelation.RightNMAttribute);
                objAttribsRight.Add(newRelation.LeftNMAttribute);

                // The same two columns in reverse order, non-unique, so the pair can be searched
                // starting from the right column.
                SchemaDataIndex rightJoinIndex = SchemaDataIndex.CreateNewDataIndex(
                    SequentialGuid.NewSqlGuid(), newRelation.RightNMAttribute.Name+"_"+newRelation.LeftNMAttribute.Name,
                     true, objAttribsRight, null, AttributeIndexType.Index,
                    _schemaManager.WriteContext, _schemaManager);
                _schemaBuilderDB.AddIndexToDb(rightJoinIndex, table);
            }
            else if (newRelation.TypeRelation != TypeRelation.CommonClassTypeRelation && !isViewbasedTarget)
            {
                // In one-to-many and one-to-one relations, the right relation end lives in the
                // right class's table, and that column gets its own index.
                table = rightAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;

                List<ObjectAttribute> objAttribsRight = new List<ObjectAttribute>();
                objAttribsRight.Add(rightAttribute);

                SchemaDataIndex rightJoinIndex = SchemaDataIndex.CreateNewDataIndex(
                    SequentialGuid.NewSqlGuid(), rightAttribute.Name, true, objAttribsRight,
                    null, AttributeIndexType.Index,
                    _schemaManager.WriteContext, _schemaManager);
                _schemaBuilderDB.AddIndexToDb(rightJoinIndex, table);
            }
            // A database-level relation is created only when one is configured and the relation is
            // not a common class type relation.
            if (newRelation.DBRelation != DBRelation.NoRelation && 
                !(newRelation.TypeRelation == TypeRelation.CommonClassTypeRelation))
            {
                _schemaBuilderDB.AddRelationToDb(newRelation, table);
            }

            // Persists the relation after its indexes and database relation exist.
            newRelation.UpdateSelf(_schemaManager.WriteContext);

            // The archive builder learns of the relation before it becomes visible in the schema
            // manager's collection.
            _schemaBuilderArchive.AddRelation(newRelation);
            _schemaManager.ObjectRelations.Add(newRelation);
        }

        #endregion

        #region public void RemoveSPSRelation(SPSRelation deleteSPSRelation)

        /// <summary>
        /// Delete a relation (SPSRelation) from the object model of the data engine
        /// </summary>
        /// <param name="deleteSPSRelation"></param>
        public void RemoveSPSRelation(SPSRelation deleteSPSRelation)
        {
            // Delegates to RemoveRelation using the internal relation behind the builder relation.
            RemoveRelation(deleteSPSRelation.SchemaObjectRelation);
        }

        #endregion

        #region public void RemoveRelation(ObjectRelation deleteSPSRelation)

        /// <summary>
        /// Delete a relation (ObjectRelation) from the object model of the data engine
        /// Supports recursive deletion of relations.
        /// </summary>
        /// <param name="deleteSPSRelation"></param>
        public void RemoveRelation(ObjectRelation deleteSPSRelation)
        {
            // The relation must be registered by ID in the schema manager, otherwise the removal
            // stops before anything is changed.
            if (!_schemaManager.ObjectRelations.Contains(deleteSPSRelation.ID))
            {
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectRelation),
                    "RelationNotFoundInInternalSchema",
                    new object[] { deleteSPSRelation.ID });
            }
            ObjectRelation checkRelation = _schemaManager.ObjectRelations[deleteSPSRelation.ID];

            // Removed from the archive first, the reverse of AddSPSRelation, where the archive is
            // informed near the end.
            _schemaBuilderArchive.RemoveRelation(checkRelation);

            if (checkRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                SchemaDataConnector relationTarget =
                    checkRelation.LeftNMAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;

                // The database relation is dropped only if one was created.
                if (checkRelation.DBRelation != DBRelation.NoRelation)
                {
                    _schemaBuilderDB.DeleteRelationFromDb(checkRelation, relationTarget);
                }

                // The helper class is found in the builder through the class that owns the left
                // helper column.
                SPSClass relationClass = _schemaBuilder.Classes.FromKey(checkRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID);

                foreach (SPSAttribute spsAttribute in relationClass.AttributeCollection)
                {
                    // The relation role of every helper column is reset before the helper class
                    // itself is removed.
                    spsAttribute.SchemaObjectAttribute.RoleInRelation = AttributeRelationRole.NoRelation;
                }

                // The helper class is removed from the schema and then from the builder's class
                // list.
                _schemaBuilderObjectClass.RemoveSPSClass(relationClass);
                _schemaBuilder.Classes.RemoveOnlyFromCollection(relationClass.ID);
            }
            else
            {
                SchemaDataConnector relationTarget;

                // For a virtual left end, the table connector comes from the ID attribute it
                // points to. Otherwise it comes from the left attribute itself.
                if (checkRelation.LeftAttribute.IsVirtual)
                {
                    relationTarget =
                        checkRelation.LeftAttribute.IDForVirtualRelation.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
                }
                else
                {
                    relationTarget =
                        checkRelation.LeftAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
                }

                if (checkRelation.DBRelation != DBRelation.NoRelation)
                {
                    _schemaBuilderDB.DeleteRelationFromDb(checkRelation, relationTarget);
                }
            }
            // ImplementedRelation is cleared before the attribute is removed from its internal
            // class.
            ObjectAttribute m_attrib = deleteSPSRelation.LeftAttribute;
            m_attrib.ImplementedRelation = null;

            _schemaBuilderObjectClass.RemoveAttribute(m_attrib, m_attrib.BelongsToSchemaObjectClass);

            // The builder copy of the owning class is cleaned only when a builder exists and has
            // that class loaded.
            if (_schemaBuilder != null && _schemaBuilder.Classes.ContainsKey(m_attrib.BelongsToSchemaObjectClass.ID))
            {
                _schemaBuilder.Classes[m_attrib.BelongsToSchemaObjectClass.ID].AttributeCollection.RemoveOnlyFromCollection(m_attrib.ID);
            }

            // A common class type relation reuses an existing right attribute, as
            // GetRightRelationAttribute shows, so that attribute is kept.
            if (checkRelation.TypeRelation != TypeRelation.CommonClassTypeRelation)
            {
                ObjectAttribute n_attrib = deleteSPSRelation.RightAttribute;

                n_attrib.ImplementedRelation = null;

                _schemaBuilderObjectClass.RemoveAttribute(n_attrib, n_attrib.BelongsToSchemaObjectClass);
                if (_schemaBuilder != null && _schemaBuilder.Classes.ContainsKey(n_attrib.BelongsToSchemaObjectClass.ID))
                {
                    _schemaBuilder.Classes[n_attrib.BelongsToSchemaObjectClass.ID].AttributeCollection.RemoveOnlyFromCollection(n_attrib.ID);
                }
            }
            // The relation leaves the collection by name before it is deleted through the write
            // context.
            _schemaManager.ObjectRelations.Remove(checkRelation.Name);
            checkRelation.DeleteSelf(_schemaManager.WriteContext);
        }

        #endregion

        #region internal void RenameSPSRelation(SPSRelation spsRelation, string newName)
        /// <summary>
        /// renames a relation
        /// </summary>
        /// <param name="spsRelation">SPSRelation</param>
        /// <param name="newName">the new Name</param>
        internal void RenameSPSRelation(SPSRelation spsRelation, string newName)
        {
            // get my internal relation
            ObjectRelation relation = _schemaManager.ObjectRelations[spsRelation.ID];
            // do nothing if names are equal
            if (relation.Name == newName) return;
            // if there ist another relation with newName throw exception
            if (_schemaManager.ObjectRelations.Contains(newName))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectRelation), "RelationWithNameExists",
                        new object[] { newName });
            // remove me internal from cache or collections
            _schemaManager.ObjectRelations.Remove(relation.ID);
            // store old name for restore in spsRelation
            string oldName = relation.Name;
            // rename me
            relation.Name = newName;
            // rename concrete in db
            _schemaBuilderDB.UpdateRelationInDb(relation, GetDataConnector(relation));
            // update in memory state
            relation.UpdateSelf(_schemaManager.WriteContext);
            // add me to cache/ collections
            _schemaManager.ObjectRelations.Add(relation);
            // restore old state of spsRelation
            spsRelation.Name = oldName;
            // remove outdated spsRelation from list
            _schemaBuilder.Relations.RemoveOnlyFromCollection(spsRelation.ID);
            // rename spsRelation 
            spsRelation.Name = newName;
            // add to list
            _schemaBuilder.Relations.AddOnlyToCollection(spsRelation);
        }
        #endregion

        #region internal void UpdateCascadeSPSRelation(SPSRelation spsRelation, RelationCascade newCascade)
        /// <summary>
        /// updates the cascade for a SPSRelation and update in db
        /// </summary>
        /// <param name="spsRelation">SPSRelation</param>
        /// <param name="newCascade">the new cascade</param>
        internal void UpdateCascadeSPSRelation(SPSRelation spsRelation, RelationCascade newCascade)
        {
            // get my internal relation
            ObjectRelation relation = _schemaManager.ObjectRelations[spsRelation.ID];
            // do nothing if cascade are equal
            if (relation.RelationCascade == newCascade) return;
            // change it and update in db
            relation.RelationCascade = newCascade;
            // update concrete in db
            _schemaBuilderDB.UpdateRelationInDb(relation, GetDataConnector(relation));
            // update in memory state
            relation.UpdateSelf(_schemaManager.WriteContext);
            // update SPSRelation
            spsRelation.InternalRelationCascade = newCascade;
        }
        #endregion

        /// <summary>
        /// Helper function to get data connector of the given relation.
        /// </summary>
        /// <param name="relation">ObjectRelation</param>
        /// <returns></returns>
        private SchemaDataConnector GetDataConnector(ObjectRelation relation)
        {
            // Returns the table connector that relation changes are written to.
            SchemaDataConnector dc;
            // Many-to-many relations use the helper table. All others use the table storing the
            // right attribute, the same table AddSPSRelation indexes.
            if (relation.RelationClass == ObjectRelationType.ManyToMany)
            {
                dc = relation.LeftNMAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            }
            else
            {
                    dc = relation.RightAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;
            }
            return dc;
        }

        /// <summary>
        /// Returns the schema attribute for one relation end. For a custom common class in a common
        /// class type relation, nothing is created and the given attribute's existing schema
        /// attribute is returned. If the class is already in the schema, the attribute is added to
        /// it after checks for a duplicate ID and name. Otherwise the whole class is created,
        /// including the attribute.
        /// </summary>
        private void PrepareClassForRelation(SPSRelation spsRelation,
            SPSClass spsClass, SPSAttribute spsAttribute, string baseAttribute, out ObjectAttribute newAttribute)
        {
            if ((
                (spsClass.ClassType == ObjectClassType.CustomCommonClass ||
                spsClass.ClassType == ObjectClassType.SimpleCustomCommonClass) && 
                spsRelation.TypeRelation == TypeRelation.CommonClassTypeRelation))
            {
                // no creation for base classes
                newAttribute = spsAttribute.SchemaObjectAttribute;
            } else
            {
                ObjectClass schemaClass;

                // A class already present in the schema only gains one new attribute, on both the
                // internal and the builder side.
                if (_schemaManager.ContainsClass(spsClass.ID))
                {
                    // relation to an schema class only creates a new attribute
                    schemaClass = _schemaManager.GetClass(spsClass.ID);

                    if (spsClass.AttributeCollection.Contains(spsAttribute.ID))
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation), "AttributeIDAlreadyInClass",
                            new object[] { spsAttribute.ID, spsClass.Name });
                    }
                    if (spsClass.AttributeCollection.FromName(spsAttribute.Name) != null)
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation), "AttributeNameAlreadyInClass",
                            new object[] { spsAttribute.Name, spsClass.Name });
                    }
                    newAttribute = _schemaBuilderObjectClass.AddSPSAttributeToClass(spsAttribute, schemaClass);
                    spsClass.AttributeCollection.AddOnlyToCollection(spsAttribute);
                }
                else
                {
                    // The attribute goes into the builder class before AddSPSClass, so the created
                    // schema class contains it and can be found by name below.
                    spsClass.AttributeCollection.AddOnlyToCollection(spsAttribute);
                    _schemaBuilderObjectClass.AddSPSClass(spsClass, PrimaryKeyIndex.PrimaryKeyClustered, true);
                    _schemaBuilder.Classes.AddOnlyToCollection(spsClass);

                    // relation to an external class creates the target table
                    newAttribute = spsClass.SchemaObjectClass.AttributeTable[spsAttribute.Name];
                    schemaClass = spsClass.SchemaObjectClass;
                }
                //
                // if the attribute is virtual, we have to set the IDForVirtualRelation attribute
                // for inside engine use
                //
                if (newAttribute.IsVirtual && baseAttribute != null && schemaClass.AttributeTable.Contains(baseAttribute))
                {
                    // For example, a left VirtualRelationEnd attribute is pointed at its class's
                    // "ID" attribute. Later code takes type and length for the other side from
                    // that attribute.
                    newAttribute.IDForVirtualRelation = schemaClass.AttributeTable[baseAttribute];
                }
            }
        }

        /// <summary>
        /// Builds or finds the right relation end. Common class type relations must name an
        /// existing attribute of the right class, otherwise the code throws. In other cases a new
        /// attribute is created, with type, nullability and default chosen from the relation type
        /// and the left end.
        /// </summary>
        private SPSAttribute GetRightRelationAttribute(SPSRelation newSPSRelation,
            ObjectAttribute leftAttribute)
        {
            // Holds the result of ClassHasElements, which throws below when true.
            bool hasNoAttributes;
            SPSClass spsClass = newSPSRelation.RightSPSClass;

            if (newSPSRelation.TypeRelation == TypeRelation.CommonClassTypeRelation)
            {
                //
                // handle RelationEnd for relation to a common class (1:n, 1:1)
                //
                if (spsClass.AttributeCollection.Contains(newSPSRelation.RightAttributeName))
                {
                    // check wether the given attribute exists in the schema
                    return spsClass.AttributeCollection.FromName(newSPSRelation.RightAttributeName);
                }

                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation),
                    "PredefinedAttributeNotInClass",
                    new object[] { newSPSRelation.RightAttributeName, newSPSRelation.RightSPSClass.Name });
            }
            // default value NULL is no valid value for new rightRelationAttribute
            AttributeType attType = AttributeType.GuidType;
            // Stays 0 unless it is copied from the left end's ID attribute.
            int attLength = 0;
            AttributeAllowNull allowNull = AttributeAllowNull.AllowNull;
            object defaultValue = null;

            InternalType internalType = newSPSRelation.IsInternalType == InternalType.Staging ?
                                                InternalType.Staging : InternalType.Internal;

            //
            // If handling N:M relation the right attribute is another virtual relation end
            // If handling 1:n or 1:1 relations, the target attribute is determined by
            // the type of the left relatio attribute
            //
            if (newSPSRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                // In a many-to-many relation the right end is itself virtual and not nullable,
                // with the GUID type replaced.
                attType = AttributeType.VirtualRelationEnd;
                allowNull = AttributeAllowNull.NotAllowNull;
            }
            else
            {
                // One-to-many and one-to-one relation ends must not be null. Other relation types
                // keep AllowNull.
                if (newSPSRelation.RelationClass == ObjectRelationType.OneToMany ||
                    newSPSRelation.RelationClass == ObjectRelationType.OneToOne)
                {
                    allowNull = AttributeAllowNull.NotAllowNull;
                }
                // if there is no reference yet, we are creating a new relation.
                // if there allready is a reference, we simply create a new relation end.
                if (leftAttribute.IDForVirtualRelation != null)
                {
                    // The right end copies the left ID attribute's type and length, so both link
                    // columns match.
                    attType = leftAttribute.IDForVirtualRelation.AttributeValueType;
                    attLength = leftAttribute.IDForVirtualRelation.AttributeLength;
                }
                // the 0 is a problem with relation, because default value is not allowed for guid attributes
                if (attType == AttributeType.GuidType && 
                    newSPSRelation.DefaultParentID != System.Guid.Empty)
                {
                    // Only a GUID-typed end takes DefaultParentID as its default, and only when it
                    // is not Guid.Empty.
                    defaultValue = newSPSRelation.DefaultParentID;
                }

                // Check if there will be a problem with the new target type
                // 1. :n relation with empty table - relation is not mandatory
                // 2. :n relation with default value
                //
                if (allowNull == AttributeAllowNull.NotAllowNull && // type new attribute not nullable
                    defaultValue == null)                           // no default value
                {
                    // The check applies only if the target class is already in the schema. A class
                    // that does not exist yet skips it.
                    if (spsClass.InternalObject != null)
                    {
                        // target class exists
                        hasNoAttributes = _commandBuilder.ClassHasElements(spsClass.SchemaObjectClass, null);
                        // Throws when ClassHasElements returns true, because the new column allows
                        // no null and has no default for existing rows.
                        if (hasNoAttributes)
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectRelation),
                                "OneToRelationNotPossibleWithoutDefault",
                                new object[] { newSPSRelation.RightSPSClass.Name });
                        }
                    }
                }
                //
            }
            SPSAttribute rightRelationAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), 
                newSPSRelation.RightAttributeName, allowNull, attType, attLength,
                AttributeProxyRole.ForProxy, internalType, false);
            // Null unless a default parent ID was assigned above.
            rightRelationAttribute.DefaultValue = defaultValue;
            rightRelationAttribute.Manager = _schemaManager;       // engine schemaManager for schema internal SPSAttribute
            return rightRelationAttribute;
        }

        /// <summary>
        /// updates the protection level of a SPSRelation
        /// </summary>
        /// <param name="spsRelation">SPSRelation</param>
        /// <param name="protectionLevel"></param>
        internal void UpdateProtectionLevelSPSRelation(SPSRelation spsRelation, ProtectionLevel protectionLevel)
        {
            // An unchanged protection level is neither changed nor persisted.
            if (protectionLevel == spsRelation.SchemaObjectRelation.ProtectionLevel)
            {
                // do nothing
            }
            else
            {
                // put the level down and save
                spsRelation.SchemaObjectRelation.ProtectionLevel = protectionLevel;
                // Only the internal relation is updated and persisted. Unlike rename and cascade
                // changes, no database relation update is issued.
                spsRelation.SchemaObjectRelation.UpdateSelf(_schemaManager.WriteContext);
            }
        }

        /// <summary>
        /// The table name and connector are read from the relation before RemoveStagingSchema runs,
        /// and SetFlag receives those values together with the flag.
        /// </summary>
        public void SetFlagSPSRelation(SPSRelation spsRelation, SchemaObjectFlag flag)
        {   // handle flags
            ObjectRelation relation = spsRelation.SchemaObjectRelation;

            string tableName = relation.PrimaryTable;
            SchemaDataConnector table = GetDataConnector(relation);
            StagingSchemaType.RemoveStagingSchema(spsRelation, this.SchemaBuilderObjectClass);
            SetFlag(flag, relation, tableName, table);
        }
    }
}
