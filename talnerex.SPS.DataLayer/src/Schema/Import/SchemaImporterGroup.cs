/*
 * Imports one group definition from XML into the schema held by the SchemaBuilder. The public
 * entry point opens a transaction scope on the caller's transaction. The worker then opens a
 * Required scope with serializable isolation and prepares the schema DataSet with action, rename
 * and culture columns. It loads the XML into that DataSet and, under the schema writer lock,
 * deletes, inserts or updates the single group row it finds. Membership changes for primary and
 * secondary classes and types come from the child rows of that group row and are applied by
 * SetGroupMembersFromDataRow. Both scopes are completed only as the last step of their blocks, so
 * any exception leaves them without Complete.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Export;
using talnerex.SPS.DataLayer.Schema.Import;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using System.Linq;
using talnerex.SPS.DataLayer.Transaction;
#endregion

namespace talnerex.SPS.DataLayer.Schema.Import
{
    /// <summary>
    /// This class can be used to update the SPS Schema with XML elements of type group
    /// </summary>
    public class SchemaImporterGroup : SchemaImporter
    {
        public SchemaImporterGroup(SchemaBuilder schemaBuilder) : base(schemaBuilder)
        {
        }

        /// <summary>
        /// Runs the whole group import inside a scope bound to the caller's transaction; Complete
        /// is reached only when the worker returned without throwing.
        /// </summary>
        public override void UpdateSchemaFromXml(XmlReader xmlReader, SPSTransaction spsTransaction)
        {
            using (var scope = new SPSTransactionScope(spsTransaction))
            {
                UpdateGroupSchemaFromXml(xmlReader);
                scope.Complete();
            }
        }

        /// <summary>
        /// The order of the steps matters: every column and nested relation must be in the DataSet
        /// before ReadXml, because ReadXml only fills what the DataSet already describes, and the
        /// action columns must exist before the import reads them from the group row.
        /// </summary>
        private void UpdateGroupSchemaFromXml(XmlReader xmlReader)
        {
            // Options for the inner Required scope: the installation command timeout from the
            // engine and serializable isolation.
            var options = new SPSTransactionOptions(SPSDataEngine.Instance().InstallationCommandTimeOut,
                IsolationLevel.Serializable);
            var mgr = SchemaBuilder.SchemaManager;

            using var scope = new SPSTransactionScope(SPSTransactionScopeOption.Required, options);
            //create a dataset that can read the needed xml file
            DataSet = mgr.SchemaDataSetSchema.DataSet;
            // The factory is only used by the insert branch, to turn the group row into an
            // ObjectGroup.
            var factory = new SchemaClassDataSetFactory(mgr);

            //this makes all member relations from <x>Secondary<y>Member to <x>Members !
            SchemaExporterGroup.ChangeGroupMemberDataSet(DataSet);

            // This call may yield null. Only a returned column makes the parent relations of its
            // table nested, and nameParent stays null otherwise, which later skips the culture
            // update of an updated group.
            var nameAction = AddActionOnImportColumn("SchemaObjectGroup-CI");
            var nameTable = DataSet.Tables["SchemaObjectGroup"];

            DataTable nameParent = null;
            
            if (nameAction != null)
            {
                nameParent = nameAction.Table;

                // With nested relations, ReadXml takes the CI rows from elements inside their
                // parent element and links them to that parent row.
                foreach (DataRelation relation in nameParent.ParentRelations)
                    relation.Nested = true;
            }

            //add the group action column
            var groupAction = AddActionOnImportColumn("SchemaObjectGroup");

            //add the update action column
            var updateAction = AddActionOnUpdateColumn("SchemaObjectGroup");

            //add the update-Attributes
            var primaryClassAction = AddActionOnUpdateColumn("PrimaryClassMember");
            var primaryTypeAction = AddActionOnUpdateColumn("PrimaryTypeMember");
            var secondaryClassAction = AddActionOnUpdateColumn("SecondaryClassMember");
            var secondaryTypeAction = AddActionOnUpdateColumn("SecondaryTypeMember");

            //just be safe...this *is* necessary because the merge db-to-file operation uses a different configuration
            var updateAttributes = new[] {secondaryClassAction, secondaryTypeAction, primaryClassAction, primaryTypeAction};

            // The order of updateAttributes must match the parallel arrays in
            // SetGroupMembersFromDataRow: secondary class, secondary type, primary class, primary
            // type. Attribute mapping makes ReadXml take the member actions from XML attributes on
            // the member elements.
            foreach (var col in updateAttributes)
                col.ColumnMapping = MappingType.Attribute;

            //add a new rename column to the group table
            var newName = new DataColumn("NewName", typeof(string)) {MaxLength = 200, AllowDBNull = true};

            // NewName holds the target of a rename, while the Name column keeps the current name
            // for the check in the update branch.
            nameTable.Columns.Add(newName);

            //add the Schema-MetaInfo import column
            var metaAction = AddActionOnImportColumn("Schema-MetaInfo");

            //add the Schema-CultureInfo import column
            if (!DataSet.Tables.Contains("Schema-CultureInfo"))
            {
                // The culture table is created when the schema DataSet lacks it, so that the
                // culture action column below has a table to go into.
                AddCultureDataTable(DataSet);
            }

            var cultureAction = AddActionOnImportColumn("Schema-CultureInfo");


            //read in Dataset from xml
            DataSet.EnforceConstraints = false;
            // With constraints off, rows load without key checks. IgnoreSchema skips any inline
            // schema, and data that matches none of the prepared tables is not loaded.
            DataSet.ReadXml(xmlReader, XmlReadMode.IgnoreSchema);

            //remove the virtual role relations again
            SchemaExporterGroup.ResetGroupMemberDataSet(DataSet);

            //do the import
            try
            {
                // All checks and changes run while the schema writer lock is held. scope.Complete
                // sits inside that block, so the inner scope completes only when every step below
                // succeeded.
                using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                {
                    var groupTable = DataSet.Tables["SchemaObjectGroup"];

                    // Exactly one group per document: a missing table, an empty table or several
                    // group rows all raise XMLWithNoGroupDefinition.
                    if (groupTable == null || groupTable.Rows.Count != 1)
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithNoGroupDefinition");
                    }

                    // The action value selects the branch. Delete, then insert (or no action at
                    // all), then update are tested one after another against this row. Any other
                    // value, e.g. merge, matches no test, and the scope still completes with
                    // nothing changed.
                    var currentRow = groupTable.Rows[0];

                    // check deletion
                    if (currentRow[groupAction].ToString() == "delete")
                    {
                        // get guid of the group
                        var groupToDeleteID = (Guid)currentRow["ID"];

                        // Deleting an ID that the builder's groups do not contain changes nothing
                        // and raises no error.
                        if (SchemaBuilder.Groups.Contains(groupToDeleteID))
                        {
                            var group = SchemaBuilder.Groups.FromKey(groupToDeleteID);

                            SchemaBuilder.Groups.Remove(groupToDeleteID);
                        }
                    }

                    // check creation
                    if (currentRow[groupAction].ToString() == "insert" ||
                        currentRow.IsNull(groupAction))
                    {
                        // This branch is reached for insert and also when the action attribute is
                        // absent. In both cases ID and Name are mandatory.
                        if (currentRow.IsNull("ID"))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter), "GroupNoNullID");
                        }

                        if (currentRow.IsNull("Name"))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter), "GroupNoNullName");
                        }

                        var objectGroup = factory.CreateObjectGroup(currentRow);

                        // Uniqueness is checked against the schema manager's ObjectGroups, first
                        // by ID and then by name, before anything is added.
                        if (mgr.ObjectGroups.Contains(objectGroup.ID))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter), "GroupWithIDExists",
                                new object[] {objectGroup.ID});
                        }

                        if (mgr.ObjectGroups.Contains(objectGroup.Name))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter), "GroupWithNameExists",
                                new object[] {objectGroup.Name});
                        }

                        var myGroup = new SPSGroup(objectGroup, SchemaBuilder, mgr);

                        // Passing true adds every listed member row regardless of its own action
                        // value, skipping members already present.
                        SetGroupMembersFromDataRow(currentRow, updateAttributes, SchemaBuilder, myGroup, true);

                        SchemaBuilder.Groups.Add(myGroup);
                    }

                    // check update
                    if (currentRow[groupAction].ToString() == "update")
                    {
                        // For update, the ID must name an existing group in the builder; otherwise
                        // GroupIDNotExistsNoUpdate is thrown.
                        var groupToUpdateID = (Guid)currentRow["ID"];

                        if (SchemaBuilder.Groups.Contains(groupToUpdateID))
                        {
                            var group = SchemaBuilder.Groups.FromKey(groupToUpdateID);

                            // For a rename, Name must carry the current group name and NewName the
                            // target.
                            if (currentRow[updateAction].ToString() == "rename")
                            {
                                var newNameValue = currentRow["Name"].ToString();

                                // The comparison ignores case through ToUpper. For example, group
                                // Orders with Name ORDERS passes, while Name Sales throws.
                                if (group.Name.ToUpper() != newNameValue.ToUpper())
                                {
                                    throw new SPSSchemaBuilderException(typeof(SchemaImporter),
                                        "GroupIDAndNameNotExistsUpdateGroupNameFail",
                                        new object[] {groupToUpdateID, newNameValue});
                                }

                                var toRename = currentRow[newName].ToString();

                                // An empty NewName, or one that differs from Name only in case,
                                // leaves the group unrenamed without an error. For example,
                                // NewName orders with Name Orders is skipped.
                                if (toRename.Length > 0 && toRename.ToUpper() != newNameValue.ToUpper())
                                {
                                    // The new name must not belong to any group in the schema
                                    // manager.
                                    if (mgr.ObjectGroups.Contains(toRename))
                                    {
                                        throw new SPSSchemaBuilderException(typeof(SchemaImporter),
                                            "GroupNameExistsUpdateGroupNameFail", new object[] {toRename});
                                    }

                                    group.RenameSPSClassGroup(toRename);
                                }
                            }

                            // update the metainfo
                            UpdateMetaInfoFromXML(currentRow, group);

                            // ----------------------------- CI-Import ----------------------------------
                            UpdateCIFromOldXML(currentRow, group);

                            // Meta info and CI are applied on every update. Culture values are
                            // applied only when the CI import column was created above.
                            if (nameParent != null)
                            {
                                UpdateCultureValuesFromXML(currentRow, group);
                            }

                            //----------------------------- members Import -------------------------------
                            if (currentRow[updateAction].ToString() == "members")
                            {
                                // Passing false processes only member rows that carry an action,
                                // as insert or delete. Initialize then runs on the group after its
                                // member lists changed.
                                SetGroupMembersFromDataRow(currentRow, updateAttributes, SchemaBuilder, group, false);
                                group.Initialize();
                            }
                        }
                        else
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter), "GroupIDNotExistsNoUpdate",
                                new object[] {groupToUpdateID});
                        }
                    }

                    // ReSharper disable once HeapView.ObjectAllocation
                    scope.Complete();
                }
            }
            catch (DBConcurrencyException e)
            {
                // A concurrency failure is rethrown as the engine's own exception type, with the
                // original exception passed along.
                throw new SPSDataEngineConcurrencyException(typeof(SchemaImporter), e, "ObjectUpdatedByOtherProcess");
            }
        }

        /// <summary>
        /// Applies the member rows found under the group row to the group's primary and secondary
        /// member lists. The arrays are parallel: index i gives the relation name to the member
        /// rows, the collection the ID is looked up in, the column holding that ID and the target
        /// list. actionColumns must follow the same order.
        /// </summary>
        private void SetGroupMembersFromDataRow(DataRow rowGroup,
            DataColumn[] actionColumns, SchemaBuilder schemaBuilder,
            SPSGroup myGroup, bool insertToGroupOnly)
        {
            //the xml might contain 4 different member lists
            var allCollections = new SPSBaseCollection[]
            {
                schemaBuilder.Classes, schemaBuilder.Types, schemaBuilder.Classes, schemaBuilder.Types
            };
            var names = new[]
            {
                "SchemaObjectGroup.SecondaryClassMembers", "SchemaObjectGroup.SecondaryTypeMembers",
                "SchemaObjectGroup.PrimaryClassMembers", "SchemaObjectGroup.PrimaryTypeMembers"
            };
            // Secondary member rows carry the member ID in SecondaryGroups, primary ones in ID.
            var attributes = new[] {"SecondaryGroups", "SecondaryGroups", "ID", "ID"};
            var types = new[]
            {
                GroupMembershipType.Secondary, GroupMembershipType.Secondary, GroupMembershipType.Primary,
                GroupMembershipType.Primary
            };
            var groups = new[]
            {
                myGroup.SecondaryMembers, myGroup.SecondaryMembers, myGroup.PrimaryMembers, myGroup.PrimaryMembers
            };

            //loop through our 4 member lists
            for (var i = 0; i < 4; i++)
            {
                // Example: for i = 2, the rows under SchemaObjectGroup.PrimaryClassMembers are
                // read, each ID is looked up in schemaBuilder.Classes, and the member goes into
                // PrimaryMembers.
                var members = rowGroup.GetChildRows(names[i]);

                foreach (var row in members)
                {
                    // In update mode, a row without an action is skipped; in insert mode, every
                    // row is taken.
                    if (row.IsNull(actionColumns[i]) && !insertToGroupOnly)
                    {
                        continue; // no action? go to next 
                    }

                    var id = (Guid)row[attributes[i]];

                    // IDs unknown to the collection are skipped silently. An ID that is found but
                    // whose entry is not an ISPSGroupMember raises
                    // GroupWithNameMemberAddIllegalID.
                    if (allCollections[i].Contains(id))
                    {
                        //this will either be a class or a type
                        if (!(allCollections[i].InternalDictionary[id] is ISPSGroupMember member))
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter), "GroupWithNameMemberAddIllegalID",
                                myGroup.Name, id);

                        if (insertToGroupOnly)
                        {
                            // The Contains check keeps a member listed twice in the XML from being
                            // added twice.
                            if (!groups[i].Contains(member.ID))
                            {
                                groups[i].Add(member);
                            }
                        }
                        else
                        {
                            // Only insert and delete are acted on; any other action value leaves
                            // the list unchanged.
                            if (row[actionColumns[i]].ToString() == "insert")
                            {
                                groups[i].Add(member);
                            }

                            if (row[actionColumns[i]].ToString() == "delete")
                            {
                                groups[i].Remove(member.ID);
                            }
                        }
                    }
                }
            }
        }
    }
}
