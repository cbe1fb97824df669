using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.SchemaBizLogic
{
    /// <summary>
    /// Implement Object trasmute.
    /// </summary>
    /// <remarks>
    /// Object Transmute is moving data alongside the object 'tree'.
    /// </remarks>
    public class ObjectTransmute
    {        
        private readonly Guid _sourceCiId = Guid.Empty;
        private Guid _objectId = Guid.Empty;
        private SPSObject _spsObject;        

        private readonly SchemaManager _manager = null;
        private readonly ObjectType _sourceObjectType = null;
        private ObjectType _targetObjectType = null;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sourceCiId">Schema Id of the source CI, the data model part of the object to begin with</param>
        /// <exception cref="ArgumentException">CI with schema id {0} does not exist.</exception>
        public ObjectTransmute(Guid sourceCiId)
        {
            _sourceCiId = sourceCiId;
            _manager = SPSDataEngine.Instance().BaseSchemaManager;
            // Fails early, so a Transmute call can rely on the source type existing in the base
            // schema.
            if (!_manager.ObjectTypes.Contains(_sourceCiId))
            {
                throw new ArgumentException($"CI with schema id {_sourceCiId} does not exist.", "sourceCiId");
            }
            _sourceObjectType = _manager.ObjectTypes[_sourceCiId];
        }

        /// <summary>
        /// Move data alongside the object 'tree', from the old to the new CI, starting with the root CI 
        /// (in the source CI and in the target CI).
        /// </summary>
        /// <param name="targetCiId">Schema Id of the target CI, the Data Model Part of the object to move to.</param>
        /// <param name="objectId">Root Data Model Part of the object, Root Data Model Part is everytime a Base DD</param>
        /// <param name="dataLoss">Should the data volume in the target model be checked</param>
        /// <exception cref="ArgumentException">
        ///     Target CI for transmute with schema id {0} does not exist
        ///     or
        ///     Source CI for transmute with schema id {0} is a simple Type. The target CI must be based on the same simple DD
        ///     to perform a transmute
        ///     or
        ///     Object with schema id {0} and object id {1} does not exist or you have no right to access it
        /// </exception>
        /// <exception cref="SPSDataEngineException">
        /// Transmute not possible, mandatory DD {mandatoryClass.Name} has mandatory
        /// attribute withiout default value
        /// </exception>
        /// <remarks>
        /// Doing the transmute, a next DD dataset is added and the RelationIDs of the old DD must be initialized. After that is the old base dd(DD).
        /// Follow the steps, step 4. is optional for a transmute.
        /// 1. Check for data loss, if dataLoss param is true 
        /// 2. Check for a mandatory constraint
        /// 3. Delete not existing DDs
        /// 4. Move and add fragments
        /// 5. First is a dataset as a new Base DD (DD) added. Next old base DD(DD) is deleted. After the object is updated, it does a synchronized data.
        /// </remarks>
        public void Transmute(Guid targetCiId, Guid objectId, AllowDataLoss dataLoss)
        {
            // These per-call fields are reset after the scope ends, so one instance can run
            // several transmutes in sequence, but not in parallel.
            _objectId = objectId;            

            //Transaction for securing safety data in case on error.
            using (SPSTransactionScope transaction = new SPSTransactionScope())
            {
                // Every check runs inside the scope before any data changes, so a thrown exception
                // disposes the scope without Complete and nothing is committed.
                if (!_manager.ObjectTypes.Contains(targetCiId))
                {
                    throw new System.ArgumentException(string.Format("Target CI for transmute with schema id {0} does not exist", targetCiId));
                }
                _targetObjectType = _manager.ObjectTypes[targetCiId];

                // A simple type stores its type only in the TypeID column of one shared class, so
                // it can move only to a type that uses that same class.
                if (_sourceObjectType.SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                {
                    if (_sourceObjectType.SchemaObjectClass != _targetObjectType.SchemaObjectClass)
                    {
                        throw new System.ArgumentException(string.Format("Source CI for transmute with schema id {0} is a simple Type.", _sourceCiId) + 
                            " The target CI must be based on the same simple DD to perform a transmute");
                    }
                }
                if (!LoadObject())
                {
                    throw new System.ArgumentException(string.Format("Object with schema id {0} and object id {1} does not exist or you have no right to access it", _sourceCiId, _objectId));
                }

                // Runs before DeleteNonExistingDd, because the rows it counts are exactly the rows
                // that step would delete.
                if (dataLoss == AllowDataLoss.NotAllow)
                {
                    this.CheckForDataLoss();
                }

                // Checked for every transmute whatever the dataLoss setting, because new mandatory
                // rows must be creatable with default values alone.
                this.CheckForMandatoryConstraints();

                this.DeleteNonExistingDd();

                //Adding new base Dd is nessesary, because a next dataset DD for some DD-Relations.
                this.AddNewBaseDd();
                // Runs after AddNewBaseDd so that the moved rows point at a base table that
                // already exists in the dataset.
                this.MoveExistingFragments();

                //old DataSetRelations are RelationIDs for the old DD so there must be emptied for later use.
                this.RemoveOldDataSetRelations();

                //old base DD is empty and can be deleted.
                this.DeleteOldBaseDd();

                //Initalizing new DD
                this.CreateNewBaseDd();

                // The first Update persists the moves and deletions; the content GUID is then
                // switched to the target type so that the new fragments and relations are written
                // as part of the target CI.
                _spsObject.Update();
                _spsObject.ObjectDataSet.ExtendedProperties["DataSetContentGuid"] = _targetObjectType.ID.ToString();
                this.AddNewFragments();

                this.AddNewDataSetRelations();
                // A second Update saves the added mandatory rows and the relations built on the
                // new base table.
                _spsObject.Update();
                
                // If Complete is never reached, for instance after a failed Update, disposing the
                // scope discards all changes.
                transaction.Complete();
            }
            _targetObjectType = null;
            _objectId = Guid.Empty;
            _spsObject = null;
        }

        private void CreateNewBaseDd()
        {
            // For a simple type the base row is kept and only its TypeID changes, so no fragment
            // is created.
            if (_targetObjectType.SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                //NO DATABASE interaction at this point!!
            }
            else
            {
                SPSFragment fragment = FragmentRequest.CreateFragment(_targetObjectType.SchemaObjectClass.ID, _objectId);
                fragment.Update();
            }
        }

        /// <summary>
        /// Add new dataset relations for the new DD(DD). It search for foreigen constraint and add a
        /// new relationID for the new DD dataset
        /// </summary>
        private void AddNewDataSetRelations()
        {
            foreach (ObjectAttribute objectAttribute in _targetObjectType.ObjectTypeToClassAttributes)
            {
                // A relation is added only when the other side's table was loaded; attributes
                // whose table is absent are skipped.
                if (_spsObject.ObjectDataSet.Tables.Contains(objectAttribute.RelationOtherSide.Name))
                     ObjectBroker.AddRelationToDataset(_spsObject.ObjectDataSet, objectAttribute);
            }            
        }

        /// <summary>
        /// This method remove an dataset (DD) and all the fragments from the old DD.
        /// </summary>
        private void RemoveOldDataSetRelations()
        {
            //x is the old DD. relationID is the id to remove the old fragments from the old dataset. This is important because, the fragments need the relation to the new dataset !!  
            var dataTable = _spsObject.ObjectDataSet.Tables[_sourceObjectType.SchemaObjectClass.Name];
            //As long as its a child its teh relationID and the statement need to proceed (while loop).
            while (dataTable.ChildRelations.Count > 0)
            {
                // Always index 0, because removing a relation shrinks ChildRelations; the loop
                // stops once the collection is empty.
                var childTable = dataTable.ChildRelations[0].ChildTable;
                var childConstraint = dataTable.ChildRelations[0].ChildKeyConstraint;
                _spsObject.ObjectDataSet.Relations.Remove(dataTable.ChildRelations[0]);
                // The foreign key constraint is removed separately, so that deleting the old base
                // row does not cascade into or block the child rows that were moved.
                if(childConstraint != null)
                    childTable.Constraints.Remove(childConstraint);
            }
        }

        private bool LoadObject()
        {
            ObjectRequest request = new ObjectRequest(_sourceCiId, _objectId, FragmentSelectOption.All);
            foreach (FragmentRequestBase requestBase in request.FragmentRequestList)
            {
                // Only basic and list columns are loaded; common and simple-type classes also need
                // TypeID so that MoveExistingFragments can rewrite it.
                requestBase.ColumnSelectOption = ColumnSelectOption.Basic | ColumnSelectOption.List;
                ObjectClass objectClass = requestBase.ObjectClass;
                if (objectClass.ClassType == ObjectClassType.CustomCommonClass ||
                    objectClass.ClassType == ObjectClassType.SimpleCustomCommonClass ||
                    objectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                {
                    requestBase.AdditionalColumns = "TypeID";
                }
            }
            request.Load();

            _spsObject = request.SpsObject;

            // An empty object means not found or not permitted; the caller turns false into an
            // ArgumentException.
            return !_spsObject.IsEmpty;
        }

        private void MoveExistingFragments()
        {
            foreach (DataTable objectDataTable in _spsObject.ObjectDataSet.Tables)
            {
                // Tables whose class does not belong to the target type are left as they are;
                // DeleteNonExistingDd has already marked their rows as deleted.
                if (_targetObjectType.RelatedClasses.Contains(objectDataTable.TableName))
                {
                    ObjectClass objectClass = _targetObjectType.RelatedClasses[objectDataTable.TableName];
                    if (objectClass.ClassType == ObjectClassType.CustomCommonClass ||
                        objectClass.ClassType == ObjectClassType.SimpleCustomCommonClass ||
                        objectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                    {
                        foreach (DataRow objectDataRow in objectDataTable.Rows)
                        {
                            // Common classes are shared between types and tell them apart by
                            // TypeID, so only that column changes.
                            objectDataRow["TypeID"] = _targetObjectType.ID;
                        }
                    }
                    else
                    {
                        foreach (DataRow objectDataRow in objectDataTable.Rows)
                        {
                            // Other classes link to the object through a type-specific column, so
                            // the link moves from the source column to the target column.
                            objectDataRow[_targetObjectType.GetUsedInTypeColumnName(objectClass)] = _objectId;
                            objectDataRow[_sourceObjectType.GetUsedInTypeColumnName(objectClass)] = DBNull.Value;
                        }
                    }
                }
            }
        }

        private void CheckForMandatoryConstraints()
        {
            // Pairs [target, source]: a class counts as newly mandatory when the target requires
            // it and the source did not, once for multi and once for single relations.
            SchemaClassTable<ObjectClass>[][] mandatoryClasses = { new[]{_targetObjectType.RelatedClassesMultiMandatory, _sourceObjectType.RelatedClassesMultiMandatory},
                                                 new[]{_targetObjectType.RelatedClassesSingleMandatory, _sourceObjectType.RelatedClassesSingleMandatory}};

            foreach (SchemaClassTable<ObjectClass>[] mandatoryClass in mandatoryClasses)
            {
                foreach (ObjectClass newMandatoryClass in mandatoryClass[0].Where(c => !mandatoryClass[1].Contains(c.ID)))
                {
                    // An attribute blocks the transmute when it is non-null, has no default, is
                    // not virtual and is not ID, because no value could be supplied for it.
                    if (newMandatoryClass.AttributeTable.Count
                        (a => a.AllowNull == AttributeAllowNull.NotAllowNull && a.DefaultValue == null && a.IsVirtual == false && a.Name != "ID") > 0)
                    {
                        throw new SPSDataEngineException($"Transmute not possible, mandatory DD {newMandatoryClass.Name} has mandatory attribute without default value");
                    }
                }
            }
        }

        private void DeleteNonExistingDd()
        {
            foreach (ObjectClass oldClass in _sourceObjectType.RelatedClasses.Where(d => !_targetObjectType.RelatedClasses.Contains(d.ID)))
            {
                // The indexer assumes a table was loaded for every source class; rows are only
                // marked Deleted, so enumerating the collection stays valid.
                foreach (DataRow oldDataRow in _spsObject.ObjectDataSet.Tables[oldClass.Name].Rows)
                {
                    oldDataRow.Delete();
                }
            }
        }

        /// <summary>
        /// Add the new dataset DD and add to the operation.
        /// </summary>
        private void AddNewFragments()
        {
            DataSetSchemaCreator dataSetSchemaCreator = new DataSetSchemaCreator(_spsObject.ObjectDataSet);

            SchemaClassTable<ObjectClass>[][] mandatoryClasses = {new[]{_targetObjectType.RelatedClassesMultiMandatory, _sourceObjectType.RelatedClassesMultiMandatory},
                                                 new[]{_targetObjectType.RelatedClassesSingleMandatory, _sourceObjectType.RelatedClassesSingleMandatory}};

            foreach (SchemaClassTable<ObjectClass>[] mandatoryClass in mandatoryClasses)
            {
                // Uses the same pairing as CheckForMandatoryConstraints, which has already ensured
                // these classes can be filled with defaults.
                foreach (ObjectClass newMandatoryClass in mandatoryClass[0].Where(c => !mandatoryClass[1].Contains(c.ID)))
                {
                    // Add new DD (XE, X1 or XM Table)
                    ExpressionTable expressionTable = new ExpressionTable();
                    foreach (ObjectAttribute objectAttribute in newMandatoryClass.AttributeTable)
                    {
                        if (!objectAttribute.IsVirtual && objectAttribute.IsBasicAttribute)
                        {
                            expressionTable.Add(AttributeExpression.BuildFromSchemaObjectAttribute(objectAttribute));
                        }
                    }
                    
                    //add AttributeExpression as DataTable way SQL Table save dataTable. Should be this in the dataset way, because no save on the database.
                    dataSetSchemaCreator.AddExpressionsToDataSet(newMandatoryClass.Name, expressionTable);


                    //Is different that the normal Fragment way. Its the new Dataset of DD
                    DataTable updateTable = _spsObject.ObjectDataSet.Tables[newMandatoryClass.Name];
                    // Depth 1 marks a table beneath the base table, which AddNewBaseDd registers
                    // at depth 0.
                    this.AddExtendedTableProperties(updateTable, newMandatoryClass.ID, 1);

                    DataRow newDataRow = updateTable.NewRow();
                    // Each new mandatory row gets a sequential GUID as its own key and is linked
                    // to the object through the target's usage column.
                    newDataRow["ID"] = SequentialGuid.NewSqlGuid();
                    newDataRow[_targetObjectType.GetUsedInTypeColumnName(newMandatoryClass)] = _objectId;

                    if (newMandatoryClass.ClassType == ObjectClassType.CustomCommonClass ||
                        newMandatoryClass.ClassType == ObjectClassType.SimpleCustomCommonClass ||
                        newMandatoryClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                    {
                        newDataRow["TypeID"] = _targetObjectType.ID;
                    }
                    updateTable.Rows.Add(newDataRow);
                }
            }
        }

        /// <summary>
        /// The Method add a new Dataset. This is important to support a data transmute. <remarks>Remember, the old dataset DD (DD) must deleted.</remarks>
        /// </summary>
        private void AddNewBaseDd()
        {
            if (_targetObjectType.SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                //only set the TypeID to the new DD's GUID
                _spsObject[_targetObjectType.SchemaObjectClass.Name]["TypeID"] = _targetObjectType.ID;
                //NO DATABASE interaction at this point!! 
            }
            else
            {
                // Add new DD (XE, X1 or XM Table)
                ExpressionTable expressionTable = new ExpressionTable
                                                      {
                                                          AttributeExpression.
                                                              BuildFromSchemaObjectAttribute(
                                                              _targetObjectType.SchemaObjectClass.AttributeTable["ID"])
                                                      };

                DataSetSchemaCreator dataSetSchemaCreator = new DataSetSchemaCreator(_spsObject.ObjectDataSet);
                dataSetSchemaCreator.AddExpressionsToDataSet(_targetObjectType.SchemaObjectClass.Name, expressionTable); //add AttributeExpression

                DataTable updateTable = _spsObject.ObjectDataSet.Tables[_targetObjectType.SchemaObjectClass.Name];
                this.AddExtendedTableProperties(updateTable, _targetObjectType.SchemaObjectClass.ID, 0);

                DataRow newDataRow = updateTable.NewRow();
                // The new base row reuses the object id, so existing references to the object stay
                // valid.
                newDataRow["ID"] = _objectId;
                updateTable.Rows.Add(newDataRow);
                // AcceptChanges marks the row as unchanged, so this row is not inserted at this
                // point; CreateNewBaseDd persists it later.
                updateTable.AcceptChanges();
            }
        }

        private void AddExtendedTableProperties(DataTable updateTable, Guid classId, int tableDepth)
        {
            // Add throws on a duplicate key, so each table may receive these properties only once.
            updateTable.ExtendedProperties.Add("TableAccessType", DataItemPropertyHelper.TableType.Update.ToString());
            updateTable.ExtendedProperties.Add("TableClassGuid", classId.ToString());
            updateTable.ExtendedProperties.Add("TableDepth", tableDepth.ToString());
        }

        private void DeleteOldBaseDd()
        {
            if (_targetObjectType.SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                //NO need to delete this Dd because we have updated the TypeID 
            }
            else
            {
                //Delete dataset
                var dataTable = _spsObject.ObjectDataSet.Tables[_sourceObjectType.SchemaObjectClass.Name];
                foreach (DataRow objectRow in dataTable.Rows)
                {
                    objectRow.Delete();
                }
            }
        }

        private void CheckForDataLoss()
        {
            var tables = _spsObject.ObjectDataSet.Tables;
            if (
                _sourceObjectType.RelatedClasses.Where(oldClass => !_targetObjectType.RelatedClasses.Contains(oldClass.ID)).
                    Any(oldClass => tables.Contains(oldClass.Name) && tables[oldClass.Name].Rows.Count > 0))
            {
                throw new SPSDataEngineException($"Transmute would result in dataloss. sourceCiId {_sourceCiId}, objectId {_objectId}, targetCiId {_targetObjectType.ID}.");
            }
        }
    }
}
