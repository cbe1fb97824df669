/*
 * Imports one or more relation definitions from XML into the schema held by the SchemaBuilder.
 * UpdateSchemaFromXml first prepares the schema DataSet with a Structure table, action, rename,
 * side and culture columns and nested relations. It then reads the XML into that DataSet and,
 * inside a transaction scope and the schema writer lock, sends each relation row to delete,
 * update, merge or create. The current row, its ID and the relation being worked on are kept in
 * fields, so the handler methods and HandleStructure depend on the dispatch loop having set them.
 * The left and right attribute rows are found by ID or by their Side value.
 */
#region

using System;
using System.Data;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using talnerex.SPS.DataLayer.Transaction;

#endregion

namespace talnerex.SPS.DataLayer.Schema.Import
{
    public class SchemaImporterRelation : SchemaImporter
    {
        /// <summary>
        /// Per-row state, overwritten by the dispatch loop before each handler runs. The handlers
        /// read these fields instead of taking parameters.
        /// </summary>
        private Guid _relationId;
        /// <summary>
        /// This is the relation the current handler works on. MergeInsert, CreateRelation and
        /// UpdateRelation set it, and MergeRelationProperties, UpdateAttribute and HandleStructure
        /// read it; DeleteRelation leaves it untouched.
        /// </summary>
        private SPSRelation _spsRelation;
        private DataRow _rowRelation;

        public SchemaImporterRelation(SchemaBuilder schemaBuilder) : base(schemaBuilder)
        {
        }

        /// <summary>
        /// Every table, column and nested relation is added before ReadXml, since the prepared
        /// DataSet decides where the XML data ends up. The import then runs per relation row under
        /// the caller's transaction.
        /// </summary>
        public override void UpdateSchemaFromXml(XmlReader xmlReader, SPSTransaction spsTransaction)
        {
            var mgr = SchemaBuilder.SchemaManager;
            DataSet = mgr.SchemaDataSetSchema.DataSet;
            // The Structure table and its nested relation must exist before reading, or the
            // Structure elements inside a relation element would not be loaded into rows.
            AddStructureElementsToDataSet();

            //addtional columns in relation
            var tableName = new DataColumn("DBNMTableName", typeof(string))
            {
                MaxLength = 200,
                AllowDBNull = true
            };

            // DBNMTableName carries the table name of a many-to-many relation. CreateRelation uses
            // it only for that relation type.
            DataSet.Tables["BasicSchemaObjectRelation"].Columns.Add(tableName);

            // Element mapping makes the left and right attribute IDs come from child elements of
            // the relation element, not from XML attributes.
            DataSet.Tables["BasicSchemaObjectRelation"].Columns["LeftAttribute"].ColumnMapping = MappingType.Element;
            DataSet.Tables["BasicSchemaObjectRelation"].Columns["RightAttribute"].ColumnMapping = MappingType.Element;

            var actionOnImport = AddActionOnImportColumn("BasicSchemaObjectRelation");
            DataTable nameParent = null;

            // CultureInfo columns in SchemaBasicObjectRelation
            var nameAction = AddActionOnImportColumn("BasicSchemaObjectRelation-CI");

            if (nameAction != null)
            {
                nameParent = nameAction.Table;

                // With nested relations, ReadXml links the relation's CI rows to the enclosing
                // relation row.
                foreach (DataRelation relation in nameParent.ParentRelations)
                    relation.Nested = true;
            }

            var actionOnUpdate = AddActionOnUpdateColumn("BasicSchemaObjectRelation");

            // make a new column for the new name of the relation
            var newName = new DataColumn("NewName", typeof(string))
            {
                MaxLength = 200,
                AllowDBNull = true
            };

            // NewName holds the target of a relation rename, while the Name column must still
            // carry the current name.
            DataSet.Tables["BasicSchemaObjectRelation"].Columns.Add(newName);

            var tableAttr = DataSet.Tables["BasicSchemaAttributeClass"];

            var attributeActionOnImport = AddActionOnImportColumn("BasicSchemaAttributeClass");
            var attributeActionOnUpdate = AddActionOnUpdateColumn("BasicSchemaAttributeClass");

            // make a new column for the new name of the attribute 
            var attributeNewName = new DataColumn("NewName", typeof(string))
            {
                MaxLength = 200,
                AllowDBNull = true
            };
            // The attribute table gets its own NewName column, used by UpdateAttribute when an
            // attribute is renamed.
            tableAttr.Columns.Add(attributeNewName);

            //add a side column (with a restriction to Left and Right)
            //unlike many other colummns side is expected in the xml as an attribute
            var side = new DataColumn("Side", typeof(string))
            {
                MaxLength = 200,
                AllowDBNull = true,
                ColumnMapping = MappingType.Attribute
            };
            // Side lets an attribute row count as left or right even when its ID matches neither
            // LeftAttribute nor RightAttribute. Only the exact strings Left and Right are
            // recognized.
            tableAttr.Columns.Add(side);

            var metaAction = AddActionOnImportColumn("Schema-MetaInfo");

            // ColumInfo Columns for Attributes
            var tableMetaData = DataSet.Tables["BasicSchemaObjectRelation"];
            DataTable nameAttrParent = null;

            // CultureInfo columns in SchemaBasicObjectRelation
            var nameActionAttr = AddActionOnImportColumn("BasicSchemaAttributeClass-CI");

            if (nameActionAttr != null)
            {
                nameAttrParent = nameActionAttr.Table;

                // This nests the attribute CI rows inside their attribute element, just as for the
                // relation CI above.
                foreach (DataRelation relation in nameAttrParent.ParentRelations)
                    relation.Nested = true;
            }

            if (!DataSet.Tables.Contains("Schema-CultureInfo"))
            {
                AddCultureDataTable(DataSet);
            }

            var cultureAction = AddActionOnImportColumn("Schema-CultureInfo");

            // MetaInfo rows must sit inside the relation element to be linked to their relation
            // row.
            DataSet.Relations["BasicSchemaObjectRelation.MetaInfo"].Nested = true;

            // load data from xml file into the DataSet
            DataSet.EnforceConstraints = false;

            // ReadSchema also reads an inline schema if the XML carries one. With constraints off,
            // rows load without key or foreign key checks.
            DataSet.ReadXml(xmlReader, XmlReadMode.ReadSchema);
            SetMissingDefaultValues();

            try
            {
                var relations = DataSet.Tables["BasicSchemaObjectRelation"];

                // At least one relation row is required. A missing or empty table is rejected
                // before any transaction scope is opened.
                if (relations == null || relations.Rows.Count == 0)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithNoRelationDefinition");
                }

                // The scope is bound to the caller's transaction and completed only after every
                // row has been handled; a throw from any row leaves it without Complete.
                using var scope = new SPSTransactionScope(spsTransaction);

                using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                {
                    // Rows are handled in document order. Each iteration overwrites the fields
                    // that the handlers read.
                    foreach (DataRow rowRelation in relations.Rows)
                    {
                        _rowRelation = rowRelation;

                        // A missing ID makes this cast throw an InvalidCastException, since the
                        // cell then holds DBNull.
                        _relationId = (Guid)_rowRelation["ID"];

                        //do the specified action (check which operation)
                        switch (_rowRelation[actionOnImport].ToString().ToLowerInvariant())
                        {
                            // The action is lowered first, so Delete or DELETE match as well.
                            case "delete":
                                DeleteRelation();
                                break;
                            case "update":
                                UpdateRelation();

                                break;

                            // Any other action value, including none, means insert. In merge mode,
                            // a relation with the same ID that already exists is merged; otherwise
                            // a new relation is created.
                            default:
                                if (MergeMode && SchemaBuilder.Relations.Contains(_relationId))
                                {
                                    MergeInsert();
                                }
                                else
                                {
                                    CreateRelation();
                                }

                                break;
                        }
                    }
                    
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
        /// Merges the imported row into the existing relation with the same ID. Name and protection
        /// level come from the row. CI and culture values are then applied to the relation's
        /// existing left and right attributes.
        /// </summary>
        private void MergeInsert()
        {
            _spsRelation = SchemaBuilder.Relations.FromKey(_relationId);

            // retrieve left and right attribute rows
            GetLeftRightAttributeRows(out var leftAttributeRow, out var rightAttributeRow);

            // Both attribute rows are required here, although only their CI and culture data are
            // used.
            if (leftAttributeRow == null || rightAttributeRow == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLAttributeNoLeftOrRightAttribute");
            }

            var factory = new SchemaClassDataSetFactory(SchemaBuilder.SchemaManager);
            var newRelationInfo = factory.CreateObjectRelation(_rowRelation);

            MergeRelationProperties(newRelationInfo, _spsRelation);

            UpdateCIFromOldXML(leftAttributeRow, _spsRelation.LeftAttribute);

            UpdateCultureValuesFromXML(leftAttributeRow, _spsRelation.LeftAttribute);
            UpdateCultureValuesFromXML(rightAttributeRow, _spsRelation.RightAttribute);

            UpdateCIFromOldXML(rightAttributeRow, _spsRelation.RightAttribute);
        }

        /// <summary>
        /// A differing name is applied only when SchemaManager.ContainsClass reports no class under
        /// the imported name; otherwise the current name stays and no error is raised.
        /// </summary>
        private void MergeRelationProperties(ObjectRelation importedRelation, SPSRelation spsRelation)
        {
            if (importedRelation.Name != spsRelation.Name)
            {
                if (!SchemaBuilder.SchemaManager.ContainsClass(importedRelation.Name))
                {
                    _spsRelation.RenameSPSRelation(importedRelation.Name);
                }
            }

            // Protection level is only touched when the column exists and holds a value. A change
            // is refused while the engine reports IsProtected, but an equal value passes even
            // then.
            if (_rowRelation.Table.Columns.Contains("ProtectionLevel") && !_rowRelation.IsNull("ProtectionLevel"))
            {
                var newProtection = (ProtectionLevel)_rowRelation["ProtectionLevel"];

                if (spsRelation.ProtectionLevel != newProtection)
                {
                    if (SPSDataEngine.Instance().IsProtected)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSRelation), "ProtectionLevelChangeNotAllowed");
                    }

                    _spsRelation.ProtectionLevel = newProtection;
                }
            }

            MergeCommonProperties(importedRelation, spsRelation);
        }

        /// <summary>
        /// Builds a new SPSRelation from the first relation row and the two attribute rows and
        /// registers it with the builder. It then applies CI, culture and meta info to the relation
        /// and to both attributes, looked up by name on their classes. Finally it handles the
        /// Structure table and sets the Hidden flag.
        /// </summary>
        private void CreateRelation()
        {
            // retrieve left and right attribute rows
            GetLeftRightAttributeRows(out var leftAttributeRow, out var rightAttributeRow);

            if (leftAttributeRow == null || rightAttributeRow == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLAttributeNoLeftOrRightAttribute");
            }

            //load left and right attribute
            var leftAttribName = (string)leftAttributeRow["Name"];
            // Name and owning class are cast without null checks, so a row lacking either of them
            // makes the cast throw.
            var leftAttribClass = (Guid)leftAttributeRow["BelongsToSchemaObjectClass"];

            var rightAttribName = (string)rightAttributeRow["Name"];
            var rightAttribClass = (Guid)rightAttributeRow["BelongsToSchemaObjectClass"];

            // The default parent ID comes from the right attribute row and stays Guid.Empty when
            // no value is given.
            var defaultValue = Guid.Empty;

            if (!rightAttributeRow.IsNull("DefaultValue"))
            {
                try
                {
                    // Text that does not parse as a Guid, e.g. abc, throws inside the try and is
                    // reported as RelationDefaultNoGuid.
                    defaultValue = new Guid(rightAttributeRow["DefaultValue"]?.ToString() ?? throw new Exception());
                }
                catch
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationDefaultNoGuid");
                }
            }

            //create relation
            var factory = new SchemaClassDataSetFactory(SchemaBuilder.SchemaManager);
            var table = DataSet.Tables["BasicSchemaObjectRelation"];
            // The relation itself is built from row 0 of the relation table.
            var relationInfo = factory.CreateObjectRelation(table.Rows[0]);

            string dbnmTable = null;

            // The NM table name is kept only for many-to-many relations; for any other type a
            // given DBNMTableName is ignored.
            if (relationInfo.RelationClass == ObjectRelationType.ManyToMany)
            {
                if (!table.Rows[0].IsNull("DBNMTableName"))
                    dbnmTable = (string)table.Rows[0]["DBNMTableName"];
            }

            SPSClass leftClass;

            // Both classes must already exist in the builder. A missing one raises
            // RelationLeftClassNotFound or RelationRightClassNotFound with the relation name.
            if (SchemaBuilder.Classes.Contains(leftAttribClass))
                leftClass = SchemaBuilder.Classes[leftAttribClass];
            else
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationLeftClassNotFound",
                    relationInfo.Name);

            SPSClass rightClass;

            if (SchemaBuilder.Classes.Contains(rightAttribClass))
                rightClass = SchemaBuilder.Classes[rightAttribClass];
            else
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationRightClassNotFound",
                    relationInfo.Name);

            // The constructor receives only attribute names and classes. The attribute objects are
            // fetched afterwards by name from the classes' attribute collections.
            _spsRelation = new SPSRelation(
                relationInfo.ID, relationInfo.Name,
                leftAttribName, leftClass,
                rightAttribName, rightClass,
                relationInfo.RelationClass,
                relationInfo.IsSchemaObject);

            // Unlike UpdateRelation and MergeRelationProperties, this path makes no IsProtected
            // check before setting the protection level.
            _spsRelation.InternalProtectionLevel = relationInfo.ProtectionLevel;
            _spsRelation.DefaultParentID = defaultValue;

            _spsRelation.NMTableName = dbnmTable;

            // The relation is registered before the CI, culture and meta info steps, which then
            // work on the registered object.
            SchemaBuilder.Relations.Add(_spsRelation);

            UpdateCIFromOldXML(_rowRelation, _spsRelation);

            UpdateCultureValuesFromXML(_rowRelation, _spsRelation);
            UpdateMetaInfoFromXML(_rowRelation, _spsRelation);

            if (!SchemaBuilder.Relations.Contains(_spsRelation.ID))
                SchemaBuilder.Relations.Add(_spsRelation);

            //get left attribute
            var leftAttribute = leftClass.AttributeCollection.FromName(leftAttribName);

            // The left attribute receives CI first, then culture values through the default
            // relation and through BasicSchemaAttributeClass-Left.CultureInfo, then meta info.
            UpdateCIFromOldXML(leftAttributeRow, leftAttribute);

            UpdateCultureValuesFromXML(leftAttributeRow, leftAttribute);
            // The second call reads culture rows nested through the left-side relation name, in
            // addition to the default one.
            UpdateCultureValuesFromXML(leftAttributeRow, leftAttribute, "BasicSchemaAttributeClass-Left.CultureInfo");

            UpdateMetaInfoFromXML(leftAttributeRow, leftAttribute);

            //get right attribute
            var rightAttribute = rightClass.AttributeCollection.FromName(rightAttribName);

            // The right attribute is handled the same way, using the right-side culture relation.
            UpdateCIFromOldXML(rightAttributeRow, rightAttribute);

            UpdateCultureValuesFromXML(rightAttributeRow, rightAttribute);
            UpdateCultureValuesFromXML(rightAttributeRow, rightAttribute, "BasicSchemaAttributeClass-Right.CultureInfo");

            UpdateMetaInfoFromXML(rightAttributeRow, rightAttribute);

            // Manager and Builder are set before HandleStructure, which may create or remove a
            // tree structure on this relation.
            _spsRelation.Manager = SchemaBuilder.SchemaManager;
            _spsRelation.Builder = SchemaBuilder;

            HandleStructure();
            // The Hidden flag is set last, after the structure step.
            SetFlag(_spsRelation, SchemaObjectFlag.Hidden);
        }
        
        /// <summary>
        /// Finds which of the two attribute rows is the left attribute and which the right. Each
        /// row must match one side, either by an ID equal to the first relation row's LeftAttribute
        /// or RightAttribute or by its Side value. Left is tested first, so a row matching both
        /// sides counts as left.
        /// </summary>
        private void GetLeftRightAttributeRows(out DataRow leftAttributeRow, out DataRow rightAttributeRow)
        {
            var relationTable = DataSet.Tables["BasicSchemaObjectRelation"];
            var attrTable = DataSet.Tables["BasicSchemaAttributeClass"];

            // An empty or missing attribute table raises XMLWithNoAttributeDefinitions.
            if (attrTable == null || attrTable.Rows.Count == 0)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithNoAttributeDefinitions");
            }

            // Exactly two rows are needed. One row, or three or more, raise
            // XMLWithMoreThanTwoAttributeDefinitions.
            if (attrTable.Rows.Count != 2)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithMoreThanTwoAttributeDefinitions");
            }

            // get the guids of the left and right attribute, defined to be in the XML
            if (!relationTable.Columns.Contains("LeftAttribute") ||
                !relationTable.Columns.Contains("RightAttribute"))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithoutLeftRightAttribute");
            }

            // Null IDs are written back into the first relation row as Guid.Empty, so that the
            // casts below succeed and matching relies on Side. For example, with LeftAttribute
            // absent, a row with Side Left still becomes the left row.
            if (relationTable.Rows[0].IsNull("LeftAttribute"))
                relationTable.Rows[0]["LeftAttribute"] = Guid.Empty;

            if (relationTable.Rows[0].IsNull("RightAttribute"))
                relationTable.Rows[0]["RightAttribute"] = Guid.Empty;

            var leftAttributeID = (Guid)relationTable.Rows[0]["LeftAttribute"];
            var rightAttributeID = (Guid)relationTable.Rows[0]["RightAttribute"];

            leftAttributeRow = null;
            rightAttributeRow = null;

            // assign the DataRows to the variables
            foreach (DataRow row in attrTable.Rows)
            {
                var attrId = (Guid)row["ID"];

                // If both rows match left, the later one wins and the right row stays null, which
                // the callers reject.
                if (attrId == leftAttributeID || (!row.IsNull("Side") && row["Side"].ToString() == "Left"))
                {
                    leftAttributeRow = row;
                    continue;
                }

                if (attrId == rightAttributeID || (!row.IsNull("Side") && row["Side"].ToString() == "Right"))
                {
                    rightAttributeRow = row;
                    continue;
                }

                // A row that matches neither side by ID nor by Side stops the whole import.
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLAttributeNoLeftOrRightAttribute");
            }
        }

        /// <summary>
        /// An ID that is not in the builder is ignored, so deleting an absent relation changes
        /// nothing.
        /// </summary>
        private void DeleteRelation()
        {
            if (SchemaBuilder.Relations.Contains(_relationId))
            {
                SchemaBuilder.Relations.Remove(_relationId);
            }
        }

        /// <summary>
        /// Updates an existing relation: rename, protection level, meta info, CI and culture, then
        /// each side attribute and the structure. An unknown ID leaves the schema unchanged without
        /// an error.
        /// </summary>
        private void UpdateRelation()
        {
            var relationTable = DataSet.Tables["BasicSchemaObjectRelation"];
            var attrTable = DataSet.Tables["BasicSchemaAttributeClass"];

            if (SchemaBuilder.Relations.Contains(_relationId))
            {
                _spsRelation = SchemaBuilder.Relations.FromKey(_relationId);

                // This rename test is case-sensitive, unlike the lowered import action in the
                // dispatch loop.
                if (_rowRelation["ActionOnUpdate"].ToString() == "rename")
                {
                    var toRename = _rowRelation["Name"].ToString();

                    // Name must match the current relation name ignoring case, while NewName holds
                    // the target.
                    if (_spsRelation.Name.ToUpper() != toRename.ToUpper())
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter),
                            "RelationIDAndNameNotExistsUpdateRelationNameFail", _relationId,
                            toRename);

                    var newName = _rowRelation["NewName"].ToString();

                    // An empty NewName, or one equal to Name ignoring case, skips the rename.
                    // Otherwise the new name must not belong to any relation in the schema
                    // manager.
                    if (newName.Length > 0 && String.Compare(newName, toRename, true) != 0)
                    {
                        if (SchemaBuilder.SchemaManager.ObjectRelations.Contains(newName))
                        {
                            throw new SPSSchemaBuilderException(typeof(SchemaImporter),
                                "RelationNameExistsUpdateRelationNameFail", newName);
                        }

                        _spsRelation.RenameSPSRelation(newName);
                    }
                }

                // The same protection rules apply as in a merge: a change is refused while the
                // engine is protected.
                if (_rowRelation.Table.Columns.Contains("ProtectionLevel") && !_rowRelation.IsNull("ProtectionLevel"))
                {
                    var newProtection = (ProtectionLevel)_rowRelation["ProtectionLevel"];

                    if (_spsRelation.ProtectionLevel != newProtection)
                    {
                        if (SPSDataEngine.Instance().IsProtected)
                        {
                            throw new SPSSchemaBuilderException(typeof(SPSRelation), "ProtectionLevelChangeNotAllowed");
                        }

                        _spsRelation.ProtectionLevel = newProtection;
                    }
                }

                UpdateMetaInfoFromXML(_rowRelation, _spsRelation);

                UpdateCIFromOldXML(_rowRelation, _spsRelation);

                UpdateCultureValuesFromXML(_rowRelation, _spsRelation);

                // Null side IDs become Guid.Empty here without being written back, so such rows
                // can match only through Side.
                var leftAttributeId = Guid.Empty;

                if (!relationTable.Rows[0].IsNull("LeftAttribute"))
                {
                    leftAttributeId = (Guid)relationTable.Rows[0]["LeftAttribute"];
                }

                var rightAttributeID = Guid.Empty;
                if (!relationTable.Rows[0].IsNull("RightAttribute"))
                {
                    rightAttributeID = (Guid)relationTable.Rows[0]["RightAttribute"];
                }

                // Each attribute row is tested for both sides independently. A row matching
                // neither is skipped, and a row matching both is updated twice.
                foreach (DataRow rowLeftAttribute in attrTable.Rows)
                {
                    var id = (Guid)rowLeftAttribute["ID"];

                    if (id == leftAttributeId ||
                        (!rowLeftAttribute.IsNull("Side") && rowLeftAttribute["Side"].ToString() == "Left"))
                    {
                        // The left side passes withDefault false, so an updateDefault action on it
                        // raises RelationLeftAttributeNoDefault.
                        UpdateAttribute(rowLeftAttribute, false);
                    }

                    if (id == rightAttributeID ||
                        (!rowLeftAttribute.IsNull("Side") && rowLeftAttribute["Side"].ToString() == "Right"))
                    {
                        UpdateAttribute(rowLeftAttribute, true);
                    }
                }

                HandleStructure();
            }
        }

        /// <summary>
        /// Applies rename, default value, meta info, CI and culture values from one attribute row
        /// to the existing attribute it names. The attribute is found by Name within the class
        /// given by BelongsToSchemaObjectClass, and both must exist. withDefault is true only for
        /// the right side.
        /// </summary>
        private void UpdateAttribute(DataRow rowAttribute, bool withDefault)
        {
            // check if name and class are definied
            if (rowAttribute.IsNull("Name") || rowAttribute.IsNull("BelongsToSchemaObjectClass"))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationNameBelongsToSchemaObjectClassNotNull");
            }

            // get values from XML
            var leftAttributeName = (string)rowAttribute["Name"];
            // Both casts are safe from DBNull because of the null check above.
            var leftClassId = (Guid)rowAttribute["BelongsToSchemaObjectClass"];

            if (!SchemaBuilder.Classes.Contains(leftClassId))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationUpdateClassIDNotExists", leftClassId);
            }

            var leftClass = SchemaBuilder.Classes[leftClassId];
            // The attribute is looked up by name, not by the row's ID, so the row must carry the
            // current attribute name.
            var leftAttribute = leftClass.AttributeCollection.FromName(leftAttributeName);

            if (leftAttribute == null)
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationUpdateAtrributeNameNotExists",
                    leftAttributeName);

            //check if we could/should rename..
            if (rowAttribute["ActionOnImport"].ToString() == "update" &&
                rowAttribute["ActionOnUpdate"].ToString() == "rename")
            {
                // Timestamp attributes and the attribute named ID cannot be renamed.
                if (leftAttribute.SchemaObjectAttribute.IsTimeStamp == AttributeTimeStamp.TimeStamp ||
                    leftAttribute.Name == "ID")
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationUpdateAtrtributeCannotRename",
                        leftAttribute.Name);
                }

                // gibt es einen neuen Namen?
                if (rowAttribute.IsNull("NewName"))
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationUpdateAttributeRenameNoNewName");
                }

                // gibt es unterschiede...
                var newName = rowAttribute["NewName"].ToString();
                // An empty NewName, or one differing only in case, changes nothing; e.g. code for
                // Code leaves the name as it is.
                if (newName.Length > 0 && newName.ToUpper() != leftAttribute.Name.ToUpper())
                {
                    // The target name must not already exist in the class's attribute table.
                    if (leftClass.SchemaObjectClass.AttributeTable.Contains(newName))
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter),
                            "RelationUpdateClassNameAttributeNameExists",
                            leftClass.Name, newName);
                    }

                    leftAttribute.RenameSPSAttribute(newName);
                }
            }

            // default action?
            if (rowAttribute["ActionOnImport"].ToString() == "update" &&
                rowAttribute["ActionOnUpdate"].ToString() == "updateDefault")
            {
                // Defaults are refused for the left attribute and for many-to-many relations.
                if (withDefault == false)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationLeftAttributeNoDefault");
                }

                // untersuchen, ob der importmode NM ist
                if (_spsRelation.RelationClass == ObjectRelationType.ManyToMany)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationNMNoDefault");
                }

                // A null DefaultValue resets the default to Guid.Empty, and unparsable text raises
                // RelationDefaultNoGuid.
                var newDefaultValue = Guid.Empty;

                if (!rowAttribute.IsNull("DefaultValue"))
                {
                    try
                    {
                        newDefaultValue = new Guid(rowAttribute["DefaultValue"]?.ToString() ?? throw new Exception());
                    }
                    catch
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationDefaultNoGuid");
                    }
                }

                leftAttribute.DefaultValue = newDefaultValue;
            }

            var factory = new SchemaClassDataSetFactory(SchemaBuilder.SchemaManager);

            //MetaInfo
            var children = rowAttribute.GetChildRows("BasicSchemaAttributeClass.MetaInfo");
            // Each MetaInfo child replaces an entry of the same name by removing it first and then
            // adding it, so a name repeated in the XML ends with its last value.
            foreach (var row in children)
            {
                var metainfo = factory.CreateMetaInfo(row, null);
                if (leftAttribute.SPSMetaInfo.Contains(metainfo.Name))
                    leftAttribute.SPSMetaInfo.Remove(metainfo.Name);
                leftAttribute.SPSMetaInfo.Add(metainfo.Name, metainfo.Value);
            }

            // ----------------------------- CI-Import ----------------------------------
            UpdateCIFromOldXML(rowAttribute, leftAttribute);

            // ----------------------------- Cultureinfo-Import ----------------------------------
            UpdateCultureValuesFromXML(rowAttribute, leftAttribute);
        }

        /// <summary>
        /// this adds a child relation "Structure" containing the structure information to our dataset
        /// originally this existed as an option ("structure") in the update of relations, quite buried in the code,
        /// now this became a real relation that also works for an insert-operation.
        /// </summary>
        private void AddStructureElementsToDataSet()
        {
            // The table is built without size limits except that TypeId must be non-null.
            var structureTable = new DataTable("Structure");

            //this is a required column...the othe  ones don't need a size limit
            var typeId = new DataColumn("TypeId", typeof(Guid)) {AllowDBNull = false};
            var rootExpression = new DataColumn("RootExpression", typeof(string));
            var lostAndFoundExpression = new DataColumn("LostAndFoundExpression", typeof(string));

            //add this column to know where the information belongs
            var relationColumn = new DataColumn("RelatedRelation", typeof(Guid));

            structureTable.Columns.Add(typeId);
            structureTable.Columns.Add(rootExpression);
            structureTable.Columns.Add(lostAndFoundExpression);
            structureTable.Columns.Add(relationColumn);

            DataSet.Tables.Add(structureTable);

            //we do need the importMode for this special table, so we add it real late here
            AddActionOnImportColumn("Structure");

            //add the relation ("Nested" makes the structure a childrelation)
            var r = new DataRelation("StructureRelation",
                DataSet.Tables["BasicSchemaObjectRelation"].Columns["ID"], relationColumn,
                false) {Nested = true};

            // Passing false for createConstraints adds no foreign key. Nested makes ReadXml read
            // Structure elements inside a BasicSchemaObjectRelation element and fill
            // RelatedRelation with that row's ID.
            DataSet.Relations.Add(r);
        }


        /// <summary>
        /// handle structure expects a <Structure.. ActionOnImport="definition || delete"> element in our
        /// BasicSchemaObjectRelation element (<BasicSchemaObjectRelation ..><Structure ActionOnImport="..">)
        /// If the mode is definition we will include a structure.. we also delete the structure if requested.
        /// </summary>
        private void HandleStructure()
        {
            // The whole Structure table is read, not only rows under the current relation. Zero
            // rows leave the structure as it is.
            var structure = DataSet.Tables["Structure"];

            //too many structures?
            if (structure.Rows.Count > 1)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "RelationOnlyOneStructure",
                    _spsRelation.Name);
            }

            if (structure.Rows.Count == 1)
            {
                var row = structure.Rows[0];

                // Only the exact value delete removes a structure; any other value, including a
                // missing one, defines a structure.
                if (row["ActionOnImport"].ToString() == "delete")
                {
                    // A delete is ignored when the relation defines no tree structure.
                    if (_spsRelation.DefinesTreeStructure)
                    {
                        _spsRelation.RemoveStructure();
                    }
                }
                else //definition!
                {
                    // TypeId is cast directly, so a row without it fails here. The root and
                    // lost-and-found expressions default to null.
                    var typeId = (Guid)row["TypeId"];
                    string root = null;

                    if (!row.IsNull("RootExpression"))
                    {
                        root = row["RootExpression"] as string;
                    }

                    string lostFound = null;

                    if (!row.IsNull("LostAndFoundExpression"))
                    {
                        lostFound = row["LostAndFoundExpression"] as string;
                    }

                    _spsRelation.CreateTreeStructure(typeId, root, lostFound);
                }

                // Initialize is called after both delete and definition, but not when there is no
                // Structure row.
                _spsRelation.Initialize();
            }
        }
    }
}
