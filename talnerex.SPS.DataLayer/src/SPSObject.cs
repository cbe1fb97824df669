namespace talnerex.SPS.DataLayer
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;
    using Valnonex.Common;
    using Valnonex.Resources;
    using talnerex.SPS.DataLayer.Persistence;
    using static talnerex.SPS.DataLayer.Persistence.Connector.DataCommand;
    using talnerex.SPS.DataLayer.Schema;
    using talnerex.SPS.DataLayer.Schema.Internal;
    using talnerex.SPS.DataLayer.Serialize;
    using talnerex.SPS.DataLayer.Transaction;
    #endregion

    /// <summary>
    /// Class SPSObject.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SPSDataBaseConverter))]
    public class SPSObject : SPSDataRelationBase, ISPSObject
    {
        private IConfigurationItem _configurationItem;

        /// <summary>
        /// Creates the multi fragment.
        /// </summary>
        /// <param name="typeID">The type ID.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <returns>SPSFragment.</returns>
        /// <exception cref="SPSDataEngineException"></exception>
        public static SPSFragment CreateMultiFragment(Guid typeID, Guid objectID, string className, Guid fragmentID)
        {
            SchemaManager schema = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

            // The type is looked up in the schema of the actual context, not in the schema context
            // of any object.
            if (!schema.ObjectTypes.Contains(typeID))
            {
                throw new SPSDataEngineException(
                        typeof(SPSObject),
                        "TypeWithIDNotExists",
                        typeID);
            }

            ObjectType type = schema.ObjectTypes[typeID];
            if (!type.RelatedClasses.Contains(className))
            {
                throw new SPSDataEngineException(
                    typeof(SPSObject),
                    "TypeWithIDNotContainsClass",
                    typeID,
                    className);
            }

            ObjectClass objClass = type.RelatedClasses[className];
            var classCardinality = type.GetCardinality(objClass);
            // Only classes with a many-cardinality may get extra fragments here. One and ZeroOrOne
            // are rejected.
            if (classCardinality == Cardinality.One || classCardinality == Cardinality.ZeroOrOne)
            {
                throw new SPSDataEngineException(
                    typeof(SPSObject),
                    "OnlyMultiClasses");
            }

            SPSFragment newFragment = ObjectBroker.CreateFragment(objClass.ID, fragmentID);
            // Common classes store fragments of several types in one table, so the fragment
            // records its type ID as well.
            if (objClass.ClassType == ObjectClassType.CustomCommonClass
                || objClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
            {
                newFragment["TypeID"] = typeID;
            }

            // The owning object is set through the type's used-in-type column. The returned
            // fragment is not added to any object.
            newFragment[type.GetUsedInTypeColumnName(objClass)] = objectID;

            // The caller is in charge of attaching the fragment and saving it.
            return newFragment;
        }

        internal SPSObject()
        {
        }

        internal SPSObject(string value)
                : base(value)
        {
        }

        internal override string SerializeToString(SPSTypes spsTypes)
        {
            System.Text.StringBuilder dataString = new System.Text.StringBuilder(30000);
            dataString.Append(base.SerializeToString(spsTypes));

            return dataString.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSObject" /> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        private SPSObject(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>SPSObject.</returns>
        public SPSObject Copy()
        {
            // DataSet.Copy takes structure, rows and row states. IsNew keeps its default of false,
            // and the cached configuration item is resolved again on first use.
            SPSObject copy = new SPSObject
                                 {
                                     BaseDataSet = ObjectDataSet.Copy()
                                 };
            return copy;
        }

        /// <inheritdoc />
        ISPSObject ISPSObject.CreateCopy(bool isNew)
        {
            return CreateCopy(isNew);
        }

        /// <summary>
        /// Creates a copy of the represented SPSObject as a new one.
        /// Can only be invoked on SPSObjects loaded from repository (IsNew == false)
        /// </summary>
        public SPSObject CreateCopy(bool isNew = false)
        {
            // Copying requires exactly one type row in the Unchanged state, meaning a loaded
            // object without pending edits. Both a new object and a modified one throw here.
            if ((TypeClassTable.Rows.Count != 1) || !(TypeClassTable.Rows[0].RowState == DataRowState.Unchanged))
            {
                throw new SPSDataEngineException(typeof(SPSObject), "ObjectMustBeSaved");
            }

            // Clone takes the table structure without any rows. Rows are then rebuilt one by one
            // with fresh IDs instead of being taken over.
            DataSet dataSetCopy = ObjectDataSet.Clone();
            // Only tables of the Update kind remain in the copy. The mandatory check below must
            // therefore run after this removal, so it sees the tables the copy will really have.
            RemoveNonTypeTables(dataSetCopy);

            // object must contain mandatory classes:
            CheckMandatorySchema(dataSetCopy);

            Guid newTypeClassTableId = SequentialGuid.NewSqlGuid();

            DataTable typeClassTable = dataSetCopy.Tables[TypeClassTable.TableName];
            DataRow typeClassTableRowCopy = DataStructureHelper.GetNewInstanceOfOriginalRow(TypeClassTable.Rows[0],
                                                                      typeClassTable, newTypeClassTableId);
            typeClassTable.Rows.Add(typeClassTableRowCopy);

            CopyRelatedData(dataSetCopy, TypeClassTable.Rows[0], newTypeClassTableId);
            // The source ID is stored as a string in the data set's extended properties, so the
            // copy still knows which object it came from.
            dataSetCopy.ExtendedProperties.Add("IsCopyOf", ID.ToString());
            return new SPSObject { BaseDataSet = dataSetCopy, IsNew = isNew };
        }

        private void RemoveNonTypeTables(DataSet dataSetCopy)
        {
            List<DataTable> toBeRemoved = new List<DataTable>();
            foreach (DataTable table in dataSetCopy.Tables)
            {
                // Tables are first collected and only removed afterwards. Removing a table from
                // DataSet.Tables while enumerating that same collection throws an
                // InvalidOperationException.
                if (DataItemPropertyHelper.GetTableType(table) != DataItemPropertyHelper.TableType.Update)
                {
                    toBeRemoved.Add(table);
                }
            }

            foreach (DataTable table in toBeRemoved)
            {
                // Presence is checked again before each removal, so a table that is no longer in
                // the set is not handed to RemoveTable.
                if (dataSetCopy.Tables.Contains(table.TableName))
                {
                    DataStructureHelper.RemoveTable(dataSetCopy, table);
                }
            }
        }

        private static void CopyRelatedData(DataSet dataSetCopy, DataRow parentRow, Guid newParentId)
        {
            // go recurively over all child rows
            foreach (DataRelation childRelation in parentRow.Table.ChildRelations)
            {
                // Tables dropped from the copy are skipped together with everything below them,
                // because the recursion never reaches their children.
                if (!dataSetCopy.Tables.Contains(childRelation.ChildTable.TableName))
                {
                    continue;
                }

                DataTable newChildTable = dataSetCopy.Tables[childRelation.ChildTable.TableName];
                foreach (DataRow row in parentRow.GetChildRows(childRelation))
                {
                    // Only rows already in the stored state are copied. Rows added since loading
                    // have no stored counterpart, and rows marked deleted would otherwise come
                    // back to life in the copy.
                    if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }

                    Guid newChildFragmentId = SequentialGuid.NewSqlGuid();
                    DataRow copiedRow = DataStructureHelper.GetNewInstanceOfOriginalRow(row,
                                                              newChildTable,
                                                              newChildFragmentId);
                    // The first child column of the relation is the link to the parent. It is
                    // pointed at the parent's new ID, so the copied tree hangs under the copy and
                    // not under the source object.
                    copiedRow[childRelation.ChildColumns[0].ColumnName] = newParentId;
                    newChildTable.Rows.Add(copiedRow);

                    // The walk goes on over the source row's children while passing the new ID.
                    // Each level therefore rewires its copies to the copy made one level up.
                    CopyRelatedData(dataSetCopy, row, newChildFragmentId);
                }
            }
        }

        /// <summary>
        /// Gets the fragment of the given class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>DataRow.</returns>
        public DataRow this[string className]
        {
            get
            {
                CheckClassName(className);
                return DataStructureHelper[className];
            }
        }

        /// <summary>
        /// Gets the class table.
        /// </summary>
        public DataStructureHelper.ClassTableIndexer ClassTable
        {
            get { return DataStructureHelper.ClassTable; }
        }

        /// <summary>
        /// Gets the language table.
        /// </summary>
        public DataStructureHelper.LanguageTableIndexer LanguageTable
        {
            get { return DataStructureHelper.LanguageTable; }
        }

        IEnumerable<DataTable> ISPSObject.LanguageTable => DataStructureHelper.LanguageTable;

        /// <summary>
        /// Gets the type class table.
        /// </summary>
        /// <value>The type class table.</value>
        public DataTable TypeClassTable
        {
            // MasterTable -> TypeClassTable
            get { return MasterTable; }
        }

        /// <summary>
        /// Gets the object data set.
        /// </summary>
        /// <value>The object data set.</value>
        public DataSet ObjectDataSet
        {
            get
            {
                return BaseDataSet;
            }
        }

        /// <summary>
        /// Removes the class table and its relations from the object.
        /// </summary>
        public void RemoveClassTable(string tableName)
        {
            if (ObjectDataSet.Tables.Contains(tableName))
            {
                CheckClassName(tableName);

                // Remove possible relation between the class and any other class in the object
                foreach (IAttribute attrib in ConfigurationItem.RelatedClasses[tableName].AttributeTable)
                {
                    if (attrib.RoleInRelation != AttributeRelationRole.NoRelation)
                    {
                        if (Related.Contains(tableName, attrib.Name))
                        {
                            Related.Remove(tableName, attrib.Name);
                        }
                    }
                }

                // Remove the table itself
                DataStructureHelper.RemoveTable(ObjectDataSet.Tables[tableName]);
            }
        }

        /// <summary>
        /// Gets the SPS attribute.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <returns>SPS attribute</returns>
        public object GetAttribute(string className, string attributeName)
        {
            // Each attempt opens its own scope and calls Complete only after the read returned
            // without throwing. A failed attempt thus never completes its scope before the next
            // try.
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (var ts = new SPSTransactionScope())
                {
                var result = GetAttribute(className, attributeName, SPSTransaction.Current);
                ts.Complete();
                return result;
            }
            });
        }

        /// <summary>
        /// Gets the SPS attribute.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="spsTransaction">The SPS transaction.</param>
        /// <returns>SPS attribute</returns>
        public object GetAttribute(string className, string attributeName, SPSTransaction spsTransaction)
        {
            // Null comes back both when the class table is absent and when it does not hold
            // exactly one row. DataTable.Rows.Count also counts rows marked deleted.
            if (ClassTable[className] != null && ClassTable[className].Rows.Count == 1)
            {
                return GetAttribute(className, attributeName, (Guid)ClassTable[className].Rows[0]["ID"], spsTransaction);
            }

            return null;
        }

        /// <summary>
        /// Updates a SPS attribute with type conversion.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="value">The new value.</param>
        public void UpdateAttribute(string className, string attributeName, object value)
        {
            // One scope, completed after the update. This overload has no retry wrapper around it.
            using (var ts = new SPSTransactionScope())
            {
                UpdateAttribute(className, attributeName, value, SPSTransaction.Current);
                ts.Complete();
            }
        }

        /// <summary>
        /// Updates a SPS attribute with type conversion.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="value">The new value.</param>
        /// <param name="spsTransaction">The SPS transaction.</param>
        public void UpdateAttribute(string className, string attributeName, object value, SPSTransaction spsTransaction)
        {
            // Only a class with exactly one row can be updated without a fragment ID. A missing
            // table, zero rows or several rows all throw ClassUpdateMultiFragment.
            if (ClassTable[className] != null && ClassTable[className].Rows.Count == 1)
            {
                if (ClassTable[className].Rows[0].RowState == DataRowState.Deleted)
                {
                    throw new SPSDataEngineException(
                        typeof(SPSObject),
                        "ClassUpdateOfDeletedFragment",
                        className,
                        attributeName);
                }

                // The row is known not to be deleted at this point, so its Current version can be
                // read.
                Guid fragmentID = (Guid)ClassTable[className].Rows[0]["ID", DataRowVersion.Current];

                UpdateAttribute(className, attributeName, fragmentID, value, spsTransaction);
            }
            else
            {
                throw new SPSDataEngineException(
                    typeof(SPSObject),
                    "ClassUpdateMultiFragment",
                    className);
            }
        }

        /// <summary>
        /// Adds the new fragment.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="newFragment">The new fragment.</param>
        public void AddFragment(string className, DataRow newFragment)
        {
            // The name is checked against the schema first. A valid class whose table was never
            // loaded throws ClassTableNotLoaded.
            CheckClassName(className);

            if (!BaseDataSet.Tables.Contains(className))
            {
                throw new SPSDataEngineException(
                    typeof(SPSObject),
                    "ClassTableNotLoaded",
                    className
                );
            }

            // will throw an exception if no new fragment could be added
            ClassTable[className].Rows.Add(newFragment);
        }

        /// <summary>
        /// Creates the new fragment and adds it to the object.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>DataRow.</returns>
        public DataRow CreateFragment(string className)
        {
            return CreateFragment(className, SequentialGuid.NewSqlGuid());
        }

        /// <summary>
        /// Creates the new fragment and adds it to the object.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <returns>DataRow.</returns>
        public DataRow CreateFragment(string className, Guid fragmentID)
        {
            CheckClassName(className);

            if (!BaseDataSet.Tables.Contains(className))
                throw new SPSDataEngineException(
                    typeof(SPSObject),
                    "ClassTableNotLoaded",
                    className
                    );

            // NewRow gives a detached row with the table's columns. The row joins the table only
            // when it is passed to AddFragment.
            DataRow newRow = ClassTable[className].NewRow();
            newRow["ID"] = fragmentID;
            // The used-in-type column links the fragment to this object's ID.
            newRow[ConfigurationItem.GetUsedInTypeColumnName(className)] = ID;

            // all single common types have a TypeID
            if (ConfigurationItem.RelatedClasses[className].HasCommonClassSchema)
            {
                newRow["TypeID"] = ConfigurationItem.ID;
            }

            return newRow;
        }

        /// <summary>
        /// Returns the fragment count for the given class name.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>The count of fragments.</returns>
        public int GetFragmentCount(string className)
        {
            CheckClassName(className);

            if (!BaseDataSet.Tables.Contains(className))
                throw new SPSDataEngineException(
                    typeof(SPSObject),
                    "ClassTableNotLoaded",
                    className
                    );

            // Rows marked deleted are still included in this count until the changes are accepted.
            return ClassTable[className].Rows.Count;
        }

        /// <summary>
        /// Gets a fragment by ID.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentIdx">Index of the fragment.</param>
        /// <returns>SPSFragment.</returns>
        public DataRow this[string className, int fragmentIdx]
        {
            get
            {
                CheckClassName(className);
                return DataStructureHelper[className, fragmentIdx];
            }
        }

        /// <summary>
        /// Returns the specified fragment
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <returns>DataRow.</returns>
        public DataRow this[string className, Guid fragmentID]
        {
            get
            {
                CheckClassName(className);
                return DataStructureHelper[className, fragmentID];
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public IConfigurationItem ConfigurationItem
        {
            get
            {
                // ObjectType is looked up in the schema manager on every read. The first result is
                // cached and kept for the life of the instance.
                if (_configurationItem == null)
                {
                    _configurationItem = ObjectType;
                }

                return _configurationItem;
            }
        }

        /// <summary>
        /// Gets the SPS attribute.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <returns>SPS attribute</returns>
        public object GetAttribute(string className, string attributeName, Guid fragmentID)
        {
            // Same retried pattern as the read by class name, but for one fragment given by its
            // ID.
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () => {
                using (var ts = new SPSTransactionScope())
                {
                var result = GetAttribute(className, attributeName, fragmentID, SPSTransaction.Current);
                ts.Complete();
                return result;
            }
            });
        }

        /// <summary>
        /// Gets the SPS attribute.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="spsTransaction">The SPS transaction.</param>
        /// <returns>SPS attribute</returns>
        public object GetAttribute(string className, string attributeName, Guid fragmentID, SPSTransaction spsTransaction)
        {
            CheckClassName(className);

            return GetField(className, attributeName, fragmentID, spsTransaction);
        }

        /// <summary>
        /// Updates a SPS attribute with type conversion.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="value">The new value.</param>
        public void UpdateAttribute(string className, string attributeName, Guid fragmentID, object value)
        {
            // Each retry attempt opens a fresh scope. Complete is reached only after the update
            // returned without throwing.
            TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () => {
                using (var ts = new SPSTransactionScope())
                {
                UpdateAttribute(className, attributeName, fragmentID, value, SPSTransaction.Current);
                ts.Complete();
            }
            });
        }

        /// <summary>
        /// Updates a SPS attribute with type conversion.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="value">The new value.</param>
        /// <param name="spsTransaction">The SPS transaction.</param>
        public void UpdateAttribute(string className, string attributeName, Guid fragmentID, object value, SPSTransaction spsTransaction)
        {
            CheckClassName(className);

            UpdateField(className, attributeName, fragmentID, value, spsTransaction);
        }

        /// <inheritdoc />
        public void LoadRelations(ref DataRelation assocRelation, ref DataRelation dataRelation, string className,
                                  string attributeName)
        {
            CheckRefArguments(className, attributeName, null);

            FragmentRequestRelated reqLoadAssoc = Related[className, attributeName];
            // The request is reset to an unfiltered, unordered and unpaged load, with Count and
            // Start both 0. Settings left over from an earlier use of the same request therefore
            // cannot cut down the rows loaded here.
            reqLoadAssoc.AdditionalColumns = "";
            reqLoadAssoc.WhereExpression = null;
            reqLoadAssoc.Count = 0;
            reqLoadAssoc.Start = 0;
            reqLoadAssoc.OrderBy = null;
            reqLoadAssoc.ColumnSelectOption = ColumnSelectOption.All | ColumnSelectOption.List;
            // Called before Load, so it takes effect for this load.
            reqLoadAssoc.PersistAssocChangesInRelationDataSet();
            reqLoadAssoc.Load();
            // Both relations are handed back through the ref parameters, and their incoming values
            // are ignored.
            assocRelation = reqLoadAssoc.AssocRelation;
            dataRelation = reqLoadAssoc.DataRelation;
        }

        /// <summary>
        /// Gets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <returns>Guid.</returns>
        public Guid GetRefSingleID(string className, string attributeName)
        {
            // get all child fragments for the current object's type table
            CheckRefArguments(className, attributeName, null);
            DataRelation relAssoc = null;
            DataRelation relData = null;
            LoadRelations(ref relAssoc, ref relData, className, attributeName);

            // Relative to current row of type table get the linked (child) fragments
            DataRow[] rows = ObjectDataSet.Tables[className].Rows[0].GetChildRows(relAssoc);

            // Only exactly one association counts as a single reference. Zero or several
            // associations both give Guid.Empty.
            if (rows.Length == 1)
            {
                return (Guid)rows[0][relData.ChildColumns[0]];
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Gets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <returns>Guid.</returns>
        public DataRow GetRefSingleRow(string className, string attributeName)
        {
            // get all child fragments for the current object's type table
            CheckRefArguments(className, attributeName, null);
            DataRelation relAssoc = null;
            DataRelation relData = null;
            LoadRelations(ref relAssoc, ref relData, className, attributeName);

            // Relative to current row of type table get the linked (child) fragments
            DataRow[] rows = ObjectDataSet.Tables[className].Rows[0].GetChildRows(relAssoc);

            if (rows.Length == 1)
            {
                // The referenced fragment is the parent of the association row in the data
                // relation.
                DataRow objectClassTableRow = rows[0].GetParentRow(relData);
                return objectClassTableRow ?? null;
            }

            return null;
        }

        /// <summary>
        /// Gets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <returns>Guid.</returns>
        public DataTable GetRef(string className, string attributeName)
        {
            // get all child fragments for the current object's type table
            DataRelation relAssoc = null;
            DataRelation relData = null;
            LoadRelations(ref relData, ref relAssoc, className, attributeName);

            return relAssoc.ParentTable;
        }

        /// <summary>
        /// Sets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferenceID">The new reference ID.</param>
        public void SetRef(string className, string attributeName, Guid newReferenceID)
        {
            // Clearing before adding leaves exactly one reference afterwards, whatever was
            // referenced before.
            Related[className, attributeName].ClearRefs();
            Related[className, attributeName].AddRef(newReferenceID);
        }

        /// <summary>
        /// Sets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferenceClassName">The new class ID.</param>
        /// <param name="newReferenceID">The new reference ID.</param>
        public void SetRef(string className, string attributeName, string newReferenceClassName, Guid newReferenceID)
        {
            // The null checks run before any schema lookup or load, so a missing name is reported
            // as the parameter at fault.
            if (className == null)
                throw new ArgumentNullException("className");
            if (attributeName == null)
                throw new ArgumentNullException("attributeName");
            if (newReferenceClassName == null)
                throw new ArgumentNullException("newReferenceClassName");

            CheckRefArguments(className, attributeName, newReferenceClassName);
            // The referenced fragment is loaded from storage by class name and ID. An unknown ID
            // throws NoFragmentOfClassIDExists before any association is changed.
            SetRef(className, attributeName, GetRefFragment(newReferenceClassName, newReferenceID));
        }

        /// <summary>
        /// Sets the reference.
        /// </summary>
        /// <param name="assocRelation">The assoc relation.</param>
        /// <param name="dataRelation">The data relation.</param>
        /// <param name="newReferenceClassName">New name of the reference class.</param>
        /// <param name="newReferenceID">The new reference ID.</param>
        public void SetRefByRelations(DataRelation assocRelation, DataRelation dataRelation, string newReferenceClassName, Guid newReferenceID)
        {
            SetRefByRelations(assocRelation, dataRelation, GetRefFragment(newReferenceClassName, newReferenceID));
        }
        public void SetRefByRelations(DataRelation assocRelation, DataRelation dataRelation, System.Guid newReferenceClassID, Guid newReferenceID)
        {
            SetRefByRelations(assocRelation, dataRelation, GetRefFragment(newReferenceClassID, newReferenceID));
        }

        /// <inheritdoc />
        public void SetRefByRelations(DataRelation assocRelation, DataRelation dataRelation,
                                      DataRow newReferencedFragmentRow)
        {
            // The referencing fragment is taken as the first row of the association's parent
            // table, so that table must hold at least one row.
            SetRefByRelations(assocRelation, dataRelation, newReferencedFragmentRow, assocRelation.ParentTable.Rows[0]);
        }

        public void SetRefByRelations(DataRelation assocRelation, DataRelation dataRelation, DataRow newReferencedFragmentRow, DataRow referencingFragment)
        {
            // All association edits below run between BeginInit and EndInit on the object's data
            // set.
            ObjectDataSet.BeginInit();

            bool useExistingAssocTableRow = false;
            DataRow[] assocChildTableRows = referencingFragment.GetChildRows(assocRelation);
            // A single association row is reused in place and only its pointer changes. With zero
            // or several rows, every row that is not deleted is removed instead, then a new
            // association row is built below.
            if (assocChildTableRows.Length == 1)
            {
                useExistingAssocTableRow = true;
            }
            else
            {
                for (int i = 0; i < assocChildTableRows.Length; i++)
                {
                    if (assocChildTableRows[i].RowState == DataRowState.Deleted)
                    {
                        continue;
                    }

                    // Where the association still reaches a referenced data row, that data row is
                    // deleted. Otherwise the orphaned association row itself is deleted.
                    DataRow dataParentRow = assocChildTableRows[i].GetParentRow(dataRelation);
                    if (dataParentRow != null)
                    {
                        dataParentRow.Delete();
                    }
                    else
                        // if no longer a parent row exists, remove the association
                        assocChildTableRows[i].Delete();
                }
            }

            // If newReferencedFragmentRow == null and all pointers must be removed
            if ((newReferencedFragmentRow == null) & useExistingAssocTableRow)
            {
                // Setting the pointer to DBNull keeps the association row but makes it reference
                // nothing.
                assocChildTableRows[0][dataRelation.ChildColumns[0]] = DBNull.Value;
            }
            else if (newReferencedFragmentRow != null)
            {
                // Rows.Find works on the primary key, so the data parent table must have one. The
                // referenced fragment is only brought into the object's data set if its ID is not
                // there yet.
                if (dataRelation.ParentTable.Rows.Find(newReferencedFragmentRow["ID"]) == null)
                {
                    DataRow dataRow = dataRelation.ParentTable.NewRow();

                    // copy all data from newDataRow to dataRow: begin
                    foreach (DataColumn column in newReferencedFragmentRow.Table.Columns)
                    {
                        // Columns are matched by name. Columns missing from the target table are
                        // skipped, and target columns missing from the source keep their defaults.
                        if (dataRow.Table.Columns.Contains(column.ColumnName))
                            dataRow[column.ColumnName] = newReferencedFragmentRow[column];
                    }

                    // copy all data from newDataRow to dataRow: end
                    dataRelation.ParentTable.Rows.Add(dataRow);
                }

                if (useExistingAssocTableRow)
                {
                    // if it has been the DBNull/Guid.Empty value before, set it to the New fragment ID,
                    // otherwise just ignore the", this does not harm
                    assocChildTableRows[0][dataRelation.ChildColumns[0]] = newReferencedFragmentRow["ID"];
                }
                else
                {
                    DataRow assocRow = assocRelation.ChildTable.NewRow();
                    // The association row gets its own ID only when the table has an ID column
                    // that is not one of the two link columns. Otherwise a fresh value would
                    // overwrite a link.
                    if (assocRow.Table.Columns.Contains("ID")
                        && assocRelation.ChildColumns[0].ColumnName != "ID"
                        && dataRelation.ChildColumns[0].ColumnName != "ID")
                    {
                        assocRow["ID"] = SequentialGuid.NewSqlGuid();
                    }

                    // The first child column of each relation holds the link. One points back to
                    // the referencing fragment and the other to the referenced fragment.
                    assocRow[assocRelation.ChildColumns[0]] = referencingFragment["ID"];
                    assocRow[dataRelation.ChildColumns[0]] = newReferencedFragmentRow["ID"];
                    assocRelation.ChildTable.Rows.Add(assocRow);
                }
            }
            ObjectDataSet.EndInit();
        }

        /// <summary>
        /// Sets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferencedFragmentRow">The new reference row.</param>
        public void SetRef(string className, string attributeName, DataRow newReferencedFragmentRow)
        {
            SetRef(className, attributeName, newReferencedFragmentRow, null);
        }

        /// <summary>
        /// Sets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferencedFragmentRow">The new reference row.</param>
        /// <param name="referencingFragmentRow">The referencing fragment row.</param>
        public void SetRef(string className, string attributeName, DataRow newReferencedFragmentRow, DataRow referencingFragmentRow)
        {
            DataRelation assocRelation = null;
            DataRelation dataRelation = null;
            LoadRelations(ref dataRelation, ref assocRelation, className, attributeName);

            if (referencingFragmentRow != null)
            {
                SetRefByRelations(dataRelation, assocRelation, newReferencedFragmentRow, referencingFragmentRow);
            }
            else
            {
                SetRefByRelations(dataRelation, assocRelation, newReferencedFragmentRow);
            }
        }

        /// <summary>
        /// Adds the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferenceClassName">The new referenceclass name.</param>
        /// <param name="refID">The reference ID.</param>
        public void AddRef(string className, string attributeName, string newReferenceClassName, Guid refID)
        {
            CheckRefArguments(className, attributeName, newReferenceClassName);
            Related[className, attributeName].AddRef(refID);
        }

        /// <summary>
        /// Adds the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="refID">The reference ID.</param>
        public void AddRef(string className, string attributeName, Guid refID)
        {
            Related[className, attributeName].AddRef(refID);
        }

        /// <summary>
        /// Adds the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferenceClassName">The new referenceclass name.</param>
        /// <param name="refID">The reference ID.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        public void AddRef(string className, string attributeName, string newReferenceClassName, Guid refID, Guid fragmentID)
        {
            CheckRefArguments(className, attributeName, newReferenceClassName);
            Related[className, attributeName].AddRef(refID, fragmentID);
        }

        /// <summary>
        /// Adds the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="refID">The reference ID.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        public void AddRef(string className, string attributeName, Guid refID, Guid fragmentID)
        {
            Related[className, attributeName].AddRef(refID, fragmentID);
        }

        /// <summary>
        /// Adds the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferencedFragmentRow">The new referenced fragment row.</param>
        public void AddRef(string className, string attributeName, DataRow newReferencedFragmentRow)
        {
            DataRelation assocRelation = null;
            DataRelation dataRelation = null;
            LoadRelations(ref assocRelation, ref dataRelation, className, attributeName);
            AddRef(className, attributeName, newReferencedFragmentRow, assocRelation.ParentTable.Rows[0]);
        }

        /// <summary>
        /// Adds the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="newReferencedFragmentRow">The new reference row.</param>
        /// <param name="referencingFragmentRow">The referencing fragment row.</param>
        public void AddRef(string className, string attributeName, DataRow newReferencedFragmentRow, DataRow referencingFragmentRow)
        {
            CheckRefArguments(className, attributeName, null);
            DataRelation assocRelation = null;
            DataRelation dataRelation = null;
            LoadRelations(ref assocRelation, ref dataRelation, className, attributeName);

            AddRefByRelations(assocRelation, dataRelation, newReferencedFragmentRow, referencingFragmentRow);
        }

        public void AddRefByRelations(DataRelation assocRelation, DataRelation dataRelation,
                                      DataRow newReferencedFragmentRow, DataRow referencingFragmentRow)
        {
            var assocTable = assocRelation.ChildTable;
            string assocParentIdName = assocRelation.ChildColumns[0].ColumnName;

            string assocChildIdName = dataRelation.ChildColumns[0].ColumnName;
            Guid dataChildId = (Guid)newReferencedFragmentRow["ID"];
            Guid assocParentId = (Guid)referencingFragmentRow["ID"];
            // Guids are written into the filter in their standard hyphenated form and converted
            // back with Convert, so the comparison is made on Guid values rather than on strings.
            var existingReferences = assocTable.Select(
                $"[{assocParentIdName}]=Convert('{assocParentId}', 'System.Guid') AND [{assocChildIdName}]=Convert('{dataChildId}', 'System.Guid')");
            // An existing association with the same pair of IDs makes this call do nothing. Adding
            // the same reference twice therefore leaves one association row.
            if (existingReferences.Length != 0)
            {
                return;
            }

            if (dataRelation.ParentTable.Rows.Find(newReferencedFragmentRow["ID"]) == null)
            {
                DataRow dataRow = dataRelation.ParentTable.NewRow();

                // copy all data from newDataRow to dataRow: begin
                foreach (DataColumn column in newReferencedFragmentRow.Table.Columns)
                {
                    if (dataRow.Table.Columns.Contains(column.ColumnName))
                        dataRow[column.ColumnName] = newReferencedFragmentRow[column];
                }

                // copy all data from newDataRow to dataRow: end
                dataRelation.ParentTable.Rows.Add(dataRow);
            }
            DataRow assocRow = assocTable.NewRow();
            // As with SetRefByRelations, a new ID is written only into an ID column that is not
            // also a link column.
            if (assocTable.Columns.Contains("ID")
                && assocRelation.ChildColumns[0].ColumnName != "ID"
                && dataRelation.ChildColumns[0].ColumnName != "ID")
            {
                assocRow["ID"] = SequentialGuid.NewSqlGuid();
            }

            assocRow[assocRelation.ChildColumns[0]] = referencingFragmentRow["ID"];
            assocRow[dataRelation.ChildColumns[0]] = newReferencedFragmentRow["ID"];
            assocTable.Rows.Add(assocRow);
        }
        /// <summary>
        /// Removes the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="refID">The reference ID.</param>
        public void RemoveRef(string className, string attributeName, Guid refID)
        {
            CheckRefArguments(className, attributeName, null);
            Related[className, attributeName].RemoveRef(refID);
        }

        /// <summary>
        /// Removes the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <param name="refID">The reference ID.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        public void RemoveRef(string className, string attributeName, Guid refID, Guid fragmentID)
        {
            CheckRefArguments(className, attributeName, null);
            Related[className, attributeName].RemoveRef(refID, fragmentID);
        }

        /// <summary>
        /// Clears the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        public void ClearRef(string className, string attributeName)
        {
            DataRelation assocRelation = null;
            DataRelation dataRelation = null;
            LoadRelations(ref dataRelation, ref assocRelation, className, attributeName);

            for (int i = assocRelation.ParentTable.Rows.Count - 1; i >= 0; i--)
            {
                assocRelation.ParentTable.Rows[i].Delete();
            }
        }

        /// <summary>
        /// Gets the reference.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the column.</param>
        /// <returns>SPSObject.</returns>
        public SPSObject GetRefSingleObject(string className, string attributeName)
        {
            DataRow refRow = GetRefSingleRow(className, attributeName);
            if (refRow == null)
                return null;

            // The referenced row must carry the Expression-TypeID and Expression-ObjectID columns.
            // The whole object is then fetched through the broker.
            var result = ObjectBroker.GetObject((Guid)refRow["Expression-TypeID"], (Guid)refRow["Expression-ObjectID"]);
            // A result whose ID is Guid.Empty has no type row, and it is returned as null just
            // like a missing object.
            return result != null && result.ID != Guid.Empty ? result : null;
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public Guid ID
        {
            get
            {
                DataRow[] rows = TypeClassTable.Select("", "",
                                                   DataViewRowState.CurrentRows);
                DataRowVersion version = DataRowVersion.Current;

                // Current rows are tried first. When the object's type row is only marked deleted,
                // its Current version can no longer be read, so the lookup falls back to deleted
                // rows and their Original version. An object with no type row at all yields
                // Guid.Empty.
                if (rows.Length == 0)
                {
                    rows = TypeClassTable.Select("", "",
                                                 DataViewRowState.Deleted);
                    version = DataRowVersion.Original;
                }

                if (rows.Length != 0)
                {
                    return (Guid)rows[0]["ID", version];
                }
                else
                {
                    return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the type id.
        /// </summary>
        /// <value>The type id.</value>
        public override Guid TypeID
        {
            get
            {
                // The type ID is kept as a string in the data set's extended properties, and Guid
                // parsing throws if it is missing or malformed.
                return new Guid((string)ObjectDataSet.ExtendedProperties["DataSetContentGuid"]);
            }
        }

        /// <summary>
        /// Gets the schema context
        /// </summary>
        internal override string SchemaContext
        {
            get
            {
                return (string)ObjectDataSet.ExtendedProperties["DataSetSchemaContext"];
            }
        }

        /// <summary>
        /// Gets the SchemaContext for attributes or objects in archive like archive_attribute or archive_object.
        /// </summary>
        internal override ArchiveContext SchemaContextArchive
        {
            get
            {
                return (ArchiveContext)ObjectDataSet.ExtendedProperties["DataSetArchiveContext"];
            }
        }

        /// <summary>
        /// Gets the object id.
        /// </summary>
        /// <value>The object id.</value>
        public override Guid ObjectID
        {
            get
            {
                // An object's ID and its ObjectID are the same value, taken from the type row.
                return ID;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
        public bool IsNew { get; internal set; }

        /// <summary>
        /// Allows us to check whether the class has been loaded into the object without
        /// the need to catch exceptions or call GetFragmentCount()
        /// </summary>
        /// <param name="classTableName">Name of the class.</param>
        /// <returns><c>true</c> if the class table is loaded.</returns>
        public bool IsClassTableLoaded(string classTableName)
        {
            // A name outside the type's schema still throws, rather than returning false.
            CheckClassName(classTableName);

            return BaseDataSet.Tables.Contains(classTableName);
        }
        /// <summary>
        /// Gets a value indicating whether the type class table holds no rows.
        /// </summary>
        /// <returns><c>true</c> if the type class table is empty.</returns>
        public bool IsEmpty => TypeClassTable.Rows.Count == 0;

        internal override IList<ObjectClass> ContainedBaseClasses
        {
            get
            {
                // The schema object class always comes first. The filter keeps it from being
                // listed a second time.
                var classList = new List<ObjectClass> { ObjectType.SchemaObjectClass };
                foreach (ObjectClass c in ObjectType.RelatedClasses.Filter(c => c != ObjectType.SchemaObjectClass))
                {
                    classList.Add(c);
                }

                return classList;
            }
        }

        internal override void AddTablesToBuilderForChange(UpdateCommandBuilder builder)
        {
            AttributeSecurity attribSecurity = IsSecured == Security.IsSecured.Secured ? AttributeSecurity.Check : AttributeSecurity.NoCheck;
            // Any deleted type row switches attribute security off for the whole change.
            if (MasterTable.Select(null, null, DataViewRowState.Deleted).Length != 0)
            {
                attribSecurity = AttributeSecurity.NoCheck;
            }

            foreach (DataTable table in BaseDataSet.Tables)
            {
                var dataTableClass = DataItemPropertyHelper.GetTableClass(table, ObjectType.SchemaManager);
                DataItemPropertyHelper.TableType tableType = DataItemPropertyHelper.GetTableType(table);

                // Sent to the builder are Update tables of the type's own classes other than the
                // master table, plus language tables whose owning class belongs to the type.
                if ((tableType == DataItemPropertyHelper.TableType.Update)
                        && ((ObjectType.RelatedClasses.Contains(dataTableClass.ID) && (table != MasterTable))
                            || ((dataTableClass.ClassType == ObjectClassType.LanguageClass)
                                && ObjectType.RelatedClasses.Contains(dataTableClass.OwnerOfLanguageClassID))
                            )
                    )
                {
                    builder.AddTableInstructions(table, attribSecurity,
                    TypeID, PrePostSecurity.NoCheck, null);
                }
            }
        }

        internal override DataTable MasterTable
        {
            get
            {
                IDataDefinition dataDef = ConfigurationItem.BaseDataDefinition;
                // The type table is named after the base data definition. Every member built on
                // TypeClassTable or ID throws TypeTableNotPresent when that table is missing.
                if (!ObjectDataSet.Tables.Contains(dataDef.Name))
                {
                    throw new SPSDataEngineException(typeof(SPSObject), "TypeTableNotPresent");
                }

                return ObjectDataSet.Tables[dataDef.Name];
            }
        }

        internal override string GetInstanceAsql(ObjectClass forClass)
        {
            // Classes that hold several fragments per object are matched on Expression-ObjectID,
            // while type and simple classes are matched on their own ID. For example, a simple
            // custom class gives ID='<object ID>'. Any other class type throws WrongClassType.
            switch (forClass.ClassType)
            {
                case ObjectClassType.CustomClass:
                case ObjectClassType.CustomCommonClass:
                    return "[Expression-ObjectID]='" + ID + "'";

                case ObjectClassType.CustomTypeClass:
                case ObjectClassType.BasicSchemaTypeClass:
                case ObjectClassType.SimpleCustomCommonClass:
                    return "ID='" + ID + "'";
            }

            throw new SPSDataEngineException(typeof(SPSObject), "WrongClassType");
        }

        internal override ObjectClass BaseClass => ObjectType.SchemaObjectClass;

        internal override ObjectType ObjectType
        {
            get
            {
                // The type is resolved in the object's own schema context each time it is read,
                // and an unknown type ID throws IllegalObjectTypeID.
                SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForContext(SchemaContext);
                if (!sm.ObjectTypes.Contains(TypeID))
                {
                    throw new SPSDataEngineException(typeof(SPSObject), "IllegalObjectTypeID", TypeID);
                }

                return sm.ObjectTypes[TypeID];
            }
        }

        /// <summary>
        /// Checks the name of the class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        private void CheckClassName(string className)
        {
            // A name is accepted if the type lists it as a related class, or if it equals the
            // type's own name ignoring case.
            if (!ConfigurationItem.RelatedClasses.Contains(className)
                && string.Compare(className, ConfigurationItem.Name, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new SPSDataEngineException(typeof(SPSObject), "ClassNotMemberOfObject", className);
            }
        }

        private void CheckMandatorySchema(DataSet dataSetCopy)
        {
            var dataSetClassGuids = new List<Guid>();
            foreach (DataTable table in dataSetCopy.Tables)
            {
                dataSetClassGuids.Add(DataItemPropertyHelper.GetTableClassGuid(table));
            }

            // Only the presence of a table per mandatory class is checked, not whether it holds
            // rows. Single and multi mandatory classes are treated alike.
            foreach (ObjectClass singleSchemaClass in ObjectType.SingleMandatoryClasses)
            {
                if (!dataSetClassGuids.Contains(singleSchemaClass.ID))
                {
                    throw new SPSDataEngineException(typeof(SPSObject), "CopyMandatoryClassMissing");
                }
            }

            foreach (ObjectClass multiSchemaClass in ObjectType.MultiMandatoryClasses)
            {
                if (!dataSetClassGuids.Contains(multiSchemaClass.ID))
                {
                    throw new SPSDataEngineException(typeof(SPSObject), "CopyMandatoryClassMissing");
                }
            }
        }

        private DataRow GetRefFragment(string newReferenceClassName, Guid newReferenceID)
        {
            var newReferenceObjClass = SPSDataEngine.Instance().GetSchemaManagerForContext(SchemaContext)
                                                    .GetClass(newReferenceClassName);

            // will throw an exception if class is not member of schema

            // ColumnSelectOption.List is for OLE objects only
            FragmentRequest reqSingle = new FragmentRequest(newReferenceObjClass, newReferenceID,
                                                            ColumnSelectOption.All, "");
            // special argument necessary, otherwise the Fragment will not be read by transacted context
            reqSingle.SchemaContext = SchemaContext;

            reqSingle.Load();
            SPSFragment fragment = reqSingle.SpsFragment;

            if (fragment == null)
            {
                throw new SPSDataEngineException(typeof(SPSObject), "NoFragmentOfClassIDExists",
                                                 newReferenceClassName, newReferenceID);
            }

            // The fragment is expected to have its row as the first row of its first table.
            return fragment.FragmentDataSet.Tables[0].Rows[0];
        }

        private DataRow GetRefFragment(Guid newReferenceClassID, Guid newReferenceID)
        {
            // Resolved through the broker by class ID. Unlike the lookup by name, no schema
            // context is set here.
            var fragment = ObjectBroker.GetFragment(newReferenceClassID, newReferenceID);
            if (fragment == null)
            {
                throw new SPSDataEngineException(typeof(SPSObject), "NoFragmentOfClassIDExists",
                    newReferenceClassID, newReferenceID);
            }

            return fragment.FragmentDataSet.Tables[0].Rows[0];
        }
    }
}
