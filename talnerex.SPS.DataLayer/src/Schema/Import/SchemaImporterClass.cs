/*
 * Imports class definitions from an XML schema document into the live schema. The public entry
 * point switches the thread to the invariant culture. The worker then adds action, rename, resize
 * and pickup columns to the schema manager's shared DataSet, reads the XML into it and fills
 * values older documents lack. Each class row is sent by its action text to an insert, update,
 * merge or delete path, all inside one transaction scope and under the schema writer lock; the
 * actions reinit and initsecurity end the import early. The fields _classId, _spsClass and
 * _updateGroupMembership carry per-row state from the dispatcher into the helpers and decide
 * whether group membership is rewritten after each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Export;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Import
{
    /// <summary>
    /// Handles class rows of a schema import. The column fields below are created while the dataset
    /// is prepared and must exist before any row helper reads them.
    /// </summary>
    public class SchemaImporterClass
        : SchemaImporter
    {
        #region private member variables

        /// <summary>
        /// Live class the current row acts on. Insert, update and merge helpers set it, and delete
        /// leaves it null. The dispatcher checks it after each row to decide whether membership is
        /// rewritten.
        /// </summary>
        private SPSClass _spsClass;
        /// <summary>
        /// ID of the class row being processed, read from the row's ID column before dispatch and
        /// used by the helpers instead of the row.
        /// </summary>
        private Guid _classId;

        /// <summary>
        /// Table of class culture rows; stays null when the dataset has no class culture table,
        /// which skips culture updates for classes.
        /// </summary>
        private DataTable _classCiTable;

        /// <summary>
        /// Column on the class table carrying the row's action text; a null cell is treated as
        /// insert.
        /// </summary>
        private DataColumn _actionOnClassImport;
        /// <summary>
        /// Column on the attribute table carrying each attribute's action (insert, update or
        /// delete); a null cell counts as insert in the insert paths.
        /// </summary>
        private DataColumn _actionOnAttribute;
        /// <summary>
        /// Column of update sub-actions for attributes, such as rename, resize, resizeDecimal,
        /// changeToText or languageDependent.
        /// </summary>
        private DataColumn _actionOnAttributeUpdate;
        /// <summary>
        /// Target name for an attribute rename, read only when the rename sub-action is present.
        /// </summary>
        private DataColumn _attributeNewName;
        /// <summary>
        /// Requested string length for the resize sub-action; only lengths larger than the current
        /// one are applied.
        /// </summary>
        private DataColumn _attributeNewLength;
        /// <summary>
        /// Requested decimal scale for resizeDecimal, used only together with a non-null precision.
        /// </summary>
        private DataColumn _attributeNewScale;
        /// <summary>
        /// Requested decimal precision for resizeDecimal, used only together with a non-null scale.
        /// </summary>
        private DataColumn _attributeNewPrecision;
        /// <summary>
        /// When set, marks an attribute row as implemented by a relation, so the live attribute is
        /// matched by name and checked against this relation ID.
        /// </summary>
        private DataColumn _attributeRelationId;
        /// <summary>
        /// Table of attribute culture rows; null when the dataset has none, which skips culture
        /// updates for attributes.
        /// </summary>
        private DataTable _attributeCiTable;
        /// <summary>
        /// Target name for a class rename, read only when the rename sub-action is present on the
        /// class row.
        /// </summary>
        private DataColumn _classNewName;

        /// <summary>
        /// Reset to true for every class row; only UpdateClass clears it, when its row does not ask
        /// for the membership sub-action.
        /// </summary>
        private bool _updateGroupMembership = true;
        #endregion

        public SchemaImporterClass(SchemaBuilder schemaBuilder)
            : base(schemaBuilder)
        {
        }

        /// <summary>
        /// Both cultures are set to invariant so that numbers, dates and other culture-sensitive
        /// text in the XML are parsed the same way on every machine. The finally block restores the
        /// caller's cultures even when the import throws.
        /// </summary>
        public override void UpdateSchemaFromXml(XmlReader xmlReader, SPSTransaction spsTransaction)
        {
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            var currentUiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                NeutralUpdateClassSchemaFromXML(xmlReader, spsTransaction);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = currentUiCulture;
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }

        #region private methods

        /// <summary>
        /// Updates the or creates a class scheme out of an xml with exactly one 
        /// class and their attributes
        /// </summary>
        /// <param name="xmlReader">the xml to use to create the class</param>     
        /// <exception cref="SPSSchemaBuilderException">If the method receives an invalid XML format</exception>
        private void NeutralUpdateClassSchemaFromXML(XmlReader xmlReader, SPSTransaction spsTransaction)
        {
            // get the appropriate Schema
            SchemaManager schemaManager = SchemaBuilder.SchemaManager;
            // Works on the schema manager's shared dataset, so the columns and relation flags
            // added below change that dataset itself.
            DataSet = schemaManager.SchemaDataSetSchema.DataSet;
            // Change the BasicSchemaObjectClass with the relation SecondaryClassMembers to a column and the data in group member table
            SchemaExporterGroup.ChangeMemberOfGroupDataSet(DataSet, "BasicSchemaObjectClass", "SecondaryClassMembers", out _);
            
            // Pickup columns must exist before ReadXml so that PickupClass and PickupAttribute
            // values in the document are read into typed columns.
            AddNewPickupColumns(); 

            // Check if the SPS class localized over the culture info table  
            var classCiDataColumn = AddActionOnImportColumn("BasicSchemaObjectClass-CI");

            // If yes the class table need an extra set of columns for the culture informations
            if (classCiDataColumn != null)
            {
                // Remembered so that UpdateClassProperties reads culture values for classes only
                // when this table exists.
                _classCiTable = classCiDataColumn.Table;
                // It is not allowed that a table with a nested relation has columns which are refered by the relation
                foreach (DataRelation relation in _classCiTable.ParentRelations)
                    relation.Nested = true;
            }

            // For import do nothing, create, replace, update (create + delete), merge
            _actionOnClassImport = AddActionOnImportColumn("BasicSchemaObjectClass");
            // The update sub-action column lets a class row ask for rename, SetObsolete,
            // ChangeType or membership.
            AddActionOnUpdateColumn("BasicSchemaObjectClass");
            // NewName holds the target of a class rename; it may be null, and it is read only when
            // the rename sub-action is present.
            _classNewName = new DataColumn("NewName", typeof(string))
            {
                MaxLength = 200, 
                AllowDBNull = true
            };
            // Added to the class table by name, so the column must not already exist in the shared
            // dataset.
            DataSet.Tables["BasicSchemaObjectClass"].Columns.Add(_classNewName);
                
            // add new columns to the attribute table
            AddAttributeChangeColumns();

            // Meta info rows get their own action column, like the class and attribute tables.
            AddActionOnImportColumn("Schema-MetaInfo");

            // Before version 5.5U3 the export didn't contain the culture information so we create for older imports an empty table
            if (!DataSet.Tables.Contains("Schema-CultureInfo"))
            {
                SchemaImporter.AddCultureDataTable(DataSet);
            }
            // The culture table is made certain to exist just above, so its action column can
            // always be added.
            AddActionOnImportColumn("Schema-CultureInfo");

            // allow nested relations
            DataSet.Relations["BasicSchemaObjectClass.Attributes"].Nested = true;
            // Meta info for classes and attributes is read as nested elements under their owning
            // rows.
            DataSet.Relations["BasicSchemaObjectClass.MetaInfo"].Nested = true;
            DataSet.Relations["BasicSchemaAttributeClass.MetaInfo"].Nested = true;

            // disable enforce constraints to read the xml
            DataSet.EnforceConstraints = false;

            // Constraints were switched off just above so the read does not fail on partial or
            // out-of-order data; the dataset is populated from the document's rows into the
            // prepared schema, and defaults for missing columns are filled right after.
            DataSet.ReadXml(xmlReader, XmlReadMode.IgnoreSchema);
            // Fills values older documents lack before any row is interpreted; the attribute-table
            // defaults come from SetImportSpecificMissingDefaultValues below.
            SetMissingDefaultValues();
            // Without a class table the document holds no class to act on, so the import is
            // rejected before the transaction begins.
            var classDataTable = DataSet.Tables["BasicSchemaObjectClass"];
            if (classDataTable == null)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithNoClassDefinition");
            }

            // Concurrency failures raised while the schema is written are turned into the engine's
            // concurrency exception; other exceptions pass through unchanged.
            try
            {
                // Complete is called only on the success paths below; an exception leaves the
                // using block without calling it.
                using (var spsTransactionScope = new SPSTransactionScope(spsTransaction))
                {
                    // schema change gets now on central place a lock
                    using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                    {
                        // Method Call for every class
                        foreach (DataRow rowClass in classDataTable.Rows)
                        {
                            // A class row without an action is treated as an insert.
                            var actionOnClass = "insert";

                            if (!rowClass.IsNull(_actionOnClassImport))
                            {
                                actionOnClass = rowClass[_actionOnClassImport].ToString();
                            }

                            // reinit rebuilds the engine and rebinds the builder to the fresh base
                            // schema, then completes and returns, so class rows after this one are
                            // not processed.
                            if (actionOnClass == "reinit")
                            {
                                SPSDataEngine.Instance().ReInitialize();
                                SchemaBuilder.Init(SPSDataEngine.Instance().BaseSchemaManager);
                                spsTransactionScope.Complete();
                                return;
                            }

                            // initsecurity builds security for the class ID from the names of its
                            // attribute rows, then completes and returns like reinit, ending the
                            // loop.
                            if (actionOnClass == "initsecurity")
                            {
                                var classID = (Guid)rowClass["ID"];
                                var securitySchemaBuilder = new SecuritySchemaBuilder(schemaManager, SPSTransaction.Current);
                                securitySchemaBuilder.Build(classID, rowClass.GetChildRows("BasicSchemaObjectClass.Attributes").Select(rowClassAttribute => rowClassAttribute["Name"] as string).ToArray(), SPSTransaction.Current);

                                 spsTransactionScope.Complete();
                                 return;
                            }

                            // Set before dispatch because every helper reads the class ID from
                            // this field rather than from the row.
                            _classId = (Guid) rowClass["ID"];
                            _spsClass = null;
                            _updateGroupMembership = true;
                            switch (actionOnClass)
                            {
                                // Deletion is refused in the pre-phase. In the final phase a class
                                // ID that is not in the builder is ignored.
                                case "delete": // Really delete only in the final
                                    if (IsPrePhase)
                                        throw new SPSSchemaBuilderException("Schema.Import.ClassDeletionInPrePhase");
                                    DeleteClass();
                                    break;
                                // In merge mode an update of an absent class is skipped by
                                // MergeUpdate without error, while UpdateClass throws for it.
                                case "update":
                                    if (MergeMode)
                                    {
                                        if (IsPrePhase)
                                            throw new SPSSchemaBuilderException("Schema.Import.ClassMergeInPrePhase");
                                        MergeUpdate(rowClass);
                                    }
                                    else
                                        UpdateClass(rowClass);
                                    break;
                                // An insert of a class that already exists becomes a merge only in
                                // merge mode; otherwise InsertClass runs and rejects any ID or
                                // name clash.
                                case "insert":
                                    if (MergeMode && SchemaBuilder.Classes.Contains(_classId))//already exists?
                                    {
                                        if (IsPrePhase)
                                            throw new SPSSchemaBuilderException("Schema.Import.ClassMergeInPrePhase");
                                        MergeInsert(rowClass);
                                    }
                                    else
                                        InsertClass(rowClass);
                                    break;
                                // Any other action text, for example replace, fails the whole
                                // import.
                                default:
                                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "UnknownActionClassAttribute", actionOnClass);
                            }
                            // _spsClass and _updateGroupMembership are reset for every row, so
                            // neither carries over across rows of the same import.
                            if (_spsClass != null && _updateGroupMembership)
                            {
                                // Delete leaves _spsClass null, and UpdateClass may clear the
                                // flag, so membership is rewritten only for inserted, merged or
                                // updated classes that request it.
                                UpdateGroupMemberShip(_spsClass, classDataTable, rowClass);
                            }
                        }
                        spsTransactionScope.Complete();
                    }
                }
            }
            catch (DBConcurrencyException ex)
            {
                throw new SPSDataEngineConcurrencyException(typeof(SchemaImporter), ex, "ObjectUpdatedByOtherProcess");
            }
        }

        /// <summary>
        /// Merges an imported class into the existing class with the same ID: class properties
        /// first, then each non-internal attribute is merged when its ID exists in the live class
        /// or added when it does not. Live attributes the import lacks are left in place.
        /// </summary>
        private void MergeInsert(DataRow rowClass)
        {
            _spsClass = SchemaBuilder.Classes.FromKey(_classId);
            var importedClass = GetObjectClassFromRow(rowClass);
            MergeClassProperties(importedClass, _spsClass);

            foreach (var rowClassAttribute in rowClass.GetChildRows("BasicSchemaObjectClass.Attributes"))
            {
                if (IsInternalAttribute(rowClass, rowClassAttribute))
                    continue;
                // The lookup by ID works because GetObjectClassFromRow built importedClass from
                // these same rows with the same internal attributes skipped.
                var importedAttribute = importedClass.AttributeTable[(Guid)rowClassAttribute["ID"]];
                if(_spsClass.AttributeCollection.ContainsKey(importedAttribute.ID))
                {
                    MergeAttributeProperties(importedAttribute, _spsClass.AttributeCollection[importedAttribute.ID]);
                }
                else
                {
                    InsertAttribute(importedAttribute, _spsClass, rowClassAttribute);
                }
            }
        }

        /// <summary>
        /// A change from string to text is the only type change a merge applies. After it, any
        /// remaining type mismatch stops the merge for this attribute and leaves its other
        /// properties unchanged.
        /// </summary>
        private void MergeAttributeProperties(ObjectAttribute importedAttribute, SPSAttribute spsClassAttribute)
        {
            // convert inner field to text attribute
            if (spsClassAttribute.AttributeValueType == AttributeType.StringType && importedAttribute.AttributeValueType == AttributeType.TextType)
            {
                spsClassAttribute.ConvertToText();
            }
            if (spsClassAttribute.AttributeValueType != importedAttribute.AttributeValueType)
            {
                return; // No other attribute changes allowed
                
            }

            // Common properties are merged only once the value types agree.
            MergeCommonProperties(importedAttribute, spsClassAttribute);

            if (importedAttribute.DefaultValue != null) // no sql update input for null allowed
                spsClassAttribute.DefaultValue = importedAttribute.DefaultValue;

            // The language setting is copied even when it equals the current one.
            spsClassAttribute.LanguageDependent = importedAttribute.LanguageDependent;

            // A decimal is resized when either scale or precision differs, for example live scale
            // 2 against imported scale 4.
            if (spsClassAttribute.AttributeValueType == AttributeType.DecimalType && (spsClassAttribute.Scale != importedAttribute.Scale || spsClassAttribute.Precision != importedAttribute.Precision))
                spsClassAttribute.ResizeDecimal(importedAttribute.Scale, importedAttribute.Precision);

            // Strings only grow here: live length 50 with imported length 100 is resized to 100,
            // while imported length 30 leaves 50 in place.
            if ((spsClassAttribute.AttributeValueType == AttributeType.StringType ||
                 spsClassAttribute.AttributeValueType == AttributeType.StringTypeShort) &&
                spsClassAttribute.AttributeLength < importedAttribute.AttributeLength)
                spsClassAttribute.ResizeSPSAttribute(importedAttribute.AttributeLength);            
        }

        /// <summary>
        /// A rename happens only when the imported name is not used by any class; a taken name
        /// leaves the old name without error.
        /// </summary>
        private void MergeClassProperties(ObjectClass importedClass, SPSClass spsClass)
        {
            if (importedClass.Name != spsClass.Name && !SchemaBuilder.SchemaManager.ContainsClass(importedClass.Name))
                _spsClass.RenameSPSClass(importedClass.Name);

            // History and protection level are copied from the imported class without further
            // checks.
            spsClass.DisableHistory = importedClass.DisableHistory;
            spsClass.ProtectionLevel = importedClass.ProtectionLevel;
            
            // Class type changes only between custom kinds: a CustomClass or CustomCommonClass may
            // become either of those or a SimpleCustomTypeClass. Any other combination is ignored
            // here, whereas UpdateClassProperties throws for it.
            if (importedClass.ClassType != spsClass.ClassType)
            {
                if ((spsClass.ClassType == ObjectClassType.CustomCommonClass || spsClass.ClassType == ObjectClassType.CustomClass) &&
                    (importedClass.ClassType == ObjectClassType.CustomCommonClass || importedClass.ClassType == ObjectClassType.CustomClass || importedClass.ClassType == ObjectClassType.SimpleCustomTypeClass))
                {
                    spsClass.ChangeClassType(importedClass.ClassType);
                }
            }

            // Common properties are merged after name, history, protection and type.
            MergeCommonProperties(importedClass, spsClass);
        }


        /// <summary>
        /// Applies an update row in merge mode. Class properties and deletions run first; then each
        /// attribute row is updated, merged or inserted depending on whether a live attribute is
        /// found for it.
        /// </summary>
        private void MergeUpdate(DataRow rowClass)
        {
            if (!SchemaBuilder.Classes.Contains(_classId))
                return;
            _spsClass = SchemaBuilder.Classes.FromKey(_classId);
            // One factory serves every attribute row of this class.
            var schemaClassDataSetFactory = new SchemaClassDataSetFactory(SchemaBuilder.SchemaManager);
            UpdateClassProperties(rowClass);
            // Deletions run before the attribute loop; a deleted row, whose action is delete, is
            // not added again by the insert branch below.
            DeleteAttributes(rowClass);
            foreach (var rowClassAttribute in rowClass.GetChildRows("BasicSchemaObjectClass.Attributes"))
            {
                // With getForMerge the lookup returns null instead of throwing when the row cannot
                // be matched.
                var spsAttribute = GetSpsAttributeForUpdate(rowClassAttribute, true);
                if (spsAttribute != null)
                {
                    // An explicit update runs the full update and rename steps; any other action
                    // on a found attribute is merged from an ObjectAttribute built from the row.
                    if (rowClassAttribute[_actionOnAttribute].ToString() == "update")
                    {
                        UpdateAttributes(rowClassAttribute, spsAttribute);
                        RenameAttributes(rowClassAttribute, spsAttribute);                        
                    }
                    else
                    {
                        var importedAttribute = schemaClassDataSetFactory.CreateObjectAttribute(rowClassAttribute);
                        MergeAttributeProperties(importedAttribute, spsAttribute);
                    }
                }
                else
                {
                    // Unmatched rows are added only for insert or no action; unmatched update rows
                    // are skipped.
                    if (rowClassAttribute.IsNull(_actionOnAttribute) || rowClassAttribute[_actionOnAttribute].ToString() == "insert")
                    {
                        var tmpObjectAttribute = schemaClassDataSetFactory.CreateObjectAttribute(rowClassAttribute);
                        InsertAttribute(tmpObjectAttribute, _spsClass, rowClassAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Strict update path: the class must exist, and attribute inserts, deletions and updates
        /// each throw on conflicts instead of being skipped.
        /// </summary>
        private void UpdateClass(DataRow rowClass)
        {
            if (!SchemaBuilder.Classes.Contains(_classId))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassIDNotExistsNoUpdate", _classId);
            }
            _spsClass = SchemaBuilder.Classes.FromKey(_classId);

            // Group membership is rewritten after an update only when the row asks for it with the
            // membership sub-action.
            if (!ContainsActionOnUpdate(rowClass, "membership"))
            {
                _updateGroupMembership = false;
            }
            
            UpdateClassProperties(rowClass);

            // Deletions run before inserts, so the name check in InsertAttributes sees the class
            // without the attributes removed here.
            DeleteAttributes(rowClass);

            InsertAttributes(rowClass);           
            
            // Update rows are collected first so that the pre-phase check can reject them before
            // any of them is applied.
            var updateList = rowClass.GetChildRows("BasicSchemaObjectClass.Attributes").Where(r => r[_actionOnAttribute].ToString() == "update").ToList();
            if(updateList.Count != 0 && IsPrePhase)
                throw new SPSSchemaBuilderException("Schema.Import.AttributeUpdateInPrePhase");
            foreach (var rowClassAttribute in updateList)
            {
                // Strict lookup: a missing name, a missing ID or an ID carrying another name
                // throws.
                var spsAttribute = GetSpsAttributeForUpdate(rowClassAttribute);
                UpdateAttributes(rowClassAttribute, spsAttribute);

                // check if spsAttribute should be renamed                
                RenameAttributes(rowClassAttribute, spsAttribute);                
            }
        }

        /// <summary>
        /// Applies each requested sub-action to the live attribute in a fixed order.
        /// removeDefaultValue runs before the DefaultValue column is read, so a row carrying both
        /// ends with the new default.
        /// </summary>
        private void UpdateAttributes(DataRow rowClassAttribute, SPSAttribute spsAttribute)
        {
            if (ContainsActionOnUpdate(rowClassAttribute, "removeDefaultValue"))
            {
                spsAttribute.DefaultValue = null;
            }
            // The default text is converted using the live attribute's current value type.
            if (rowClassAttribute.Table.Columns.Contains("DefaultValue") && !rowClassAttribute.IsNull("DefaultValue"))
            {
                var strDefaultValue = (string)rowClassAttribute["DefaultValue"];
                var defaultValue = ObjectAttribute.GetDefaultFromString(strDefaultValue, spsAttribute.AttributeValueType);
                spsAttribute.DefaultValue = defaultValue;
            }
            // Resize applies only to string kinds and only grows: a new length of 100 over 50
            // resizes, 40 over 50 is ignored, and a null NewAttributeLength does nothing.
            if (ContainsActionOnUpdate(rowClassAttribute, "resize"))
            {
                if (spsAttribute.AttributeValueType != AttributeType.StringType &&
                    spsAttribute.AttributeValueType != AttributeType.StringTypeShort)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeNameNoStringNoResize", spsAttribute.Name);
                }
                if (!rowClassAttribute.IsNull(_attributeNewLength))
                {
                    var newAttributeLength = (int)rowClassAttribute[_attributeNewLength];
                    if (newAttributeLength > spsAttribute.AttributeLength)
                    {
                        spsAttribute.ResizeSPSAttribute(newAttributeLength);
                    }
                }
            }
            // The AllowNull cell defaults to the current setting, so a null cell leaves the
            // attribute unchanged.
            if (ContainsActionOnUpdate(rowClassAttribute, "changeAllowNull"))
            {
                if (rowClassAttribute.Table.Columns.Contains("AllowNull"))
                {
                    var allowNull = spsAttribute.AllowNull;
                    if (!rowClassAttribute.IsNull("AllowNull"))
                    {
                        allowNull = (AttributeAllowNull)rowClassAttribute["AllowNull"];
                    }
                    spsAttribute.AllowNull = allowNull;
                }
            }

            // Both the new scale and the new precision must be present; with either missing, the
            // resize is skipped after the type check.
            if (ContainsActionOnUpdate(rowClassAttribute, "resizeDecimal"))
            {
                if(spsAttribute.AttributeValueType != AttributeType.DecimalType)
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeNameNoDecimalNoResize", spsAttribute.Name);

                if (!rowClassAttribute.IsNull(_attributeNewScale) && !rowClassAttribute.IsNull(_attributeNewPrecision))
                {
                    var newScale = (int)rowClassAttribute[_attributeNewScale];
                    var newPrecision = (int)rowClassAttribute[_attributeNewPrecision];
                    spsAttribute.ResizeDecimal(newScale, newPrecision);
                }
            }
            // Currency conversion requires a decimal whose scale already equals the currency
            // scale; otherwise the check throws before ChangeToCurrency.
            if (ContainsActionOnUpdate(rowClassAttribute, "changeToCurrency"))
            {
                if(spsAttribute.AttributeValueType != AttributeType.DecimalType || spsAttribute.Scale != SchemaManager.CurrencyScale)
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeNameNoDecimalNoCurrencyChange", spsAttribute.Name);
                spsAttribute.ChangeToCurrency();
            }
            // Only StringType converts to text here; StringTypeShort is rejected.
            if (ContainsActionOnUpdate(rowClassAttribute, "changeToText"))
            {
                if (spsAttribute.AttributeValueType != AttributeType.StringType)
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeNameNoStringNoChangeToText", spsAttribute.Name);
                spsAttribute.ConvertToText();
            }
            // A null LanguageDependent cell resets the attribute to NotSupported instead of
            // leaving it as it was.
            if (ContainsActionOnUpdate(rowClassAttribute, "languageDependent"))  
            {
                if (rowClassAttribute.Table.Columns.Contains("LanguageDependent"))
                {
                    var languageDependent = LanguageDependent.NotSupported;
                    if (!rowClassAttribute.IsNull("LanguageDependent"))
                    {
                        languageDependent = (LanguageDependent)rowClassAttribute["LanguageDependent"];
                    }
                    spsAttribute.LanguageDependent = languageDependent;
                }
            }
            // Stored as an int and applied whenever present, without a sub-action: 0 keeps history
            // on, any other value such as 1 disables it.
            if (rowClassAttribute.Table.Columns.Contains("DisableHistory") && !rowClassAttribute.IsNull("DisableHistory"))
            {
                var disableHistory = ((int)rowClassAttribute["DisableHistory"]) != 0;
                spsAttribute.DisableHistory = disableHistory;
            }
            // A protection level change is refused on a protected engine; sending the current
            // level again passes because equal values skip the check.
            if (rowClassAttribute.Table.Columns.Contains("ProtectionLevel") && !rowClassAttribute.IsNull("ProtectionLevel"))
            {
                var protectionLevel = (ProtectionLevel)rowClassAttribute["ProtectionLevel"];
                if (!spsAttribute.ProtectionLevel.Equals(protectionLevel))
                {
                    if (SPSDataEngine.Instance().IsProtected)
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ProtectionLevelChangeNotAllowed");
                    spsAttribute.ProtectionLevel = protectionLevel;
                }
            }
            // Same rule as protection level: a changed value throws on a protected engine, an
            // equal value is ignored.
            if (rowClassAttribute.Table.Columns.Contains("DataProtectionIgnored") && !rowClassAttribute.IsNull("DataProtectionIgnored"))
            {
                var dataProtectionIgnore = (AttributeDataProtection)rowClassAttribute["DataProtectionIgnored"];
                if (!spsAttribute.DataProtectionIgnored.Equals(dataProtectionIgnore))
                {
                    if (SPSDataEngine.Instance().IsProtected)
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DataProtectionChangeNotAllowed");
                    spsAttribute.DataProtectionIgnored = dataProtectionIgnore;
                }
            }
            // Meta info and culture values are refreshed last; culture rows are read only when the
            // dataset has an attribute culture table.
            UpdateMetaInfoFromXML(rowClassAttribute, spsAttribute);
            UpdateCIFromOldXML(rowClassAttribute, spsAttribute);
            if (_attributeCiTable != null)
            {
                UpdateCultureValuesFromXML(rowClassAttribute, spsAttribute);
            }
        }

        /// <summary>
        /// Finds the live attribute for an update row by ID, or by name for relation attributes. In
        /// strict mode every mismatch throws; with getForMerge the name checks are skipped and some
        /// unmatched rows return null.
        /// </summary>
        private SPSAttribute GetSpsAttributeForUpdate(DataRow rowClassAttribute, bool getForMerge = false)
        {
            SPSAttribute spsAttribute;

            // Both ID and Name are read from the row and must be non-null for the casts.
            var attributeServerID = (Guid)rowClassAttribute["ID"];
            var attributeName = (String)rowClassAttribute["Name"];

            // check if attribute exists with name
            if (!_spsClass.AttributeCollection.Contains(attributeName) && !getForMerge)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeNameNotExistsNoUpdate", attributeName);
            }

            // check if attribute exists with new ID or is relation attribute            
            if (!_spsClass.AttributeCollection.Contains(attributeServerID) || !SchemaBuilder.SchemaManager.ObjectAttributes.Contains(attributeServerID))
            {
                // Without a relation ID the row can only be matched by ID, so a miss ends here.
                if (rowClassAttribute.IsNull(_attributeRelationId))
                {
                    if (getForMerge)
                        return null;
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeWithIDNotExistsNoUpdate", attributeServerID);
                }
                                    
                // if it is a relation attribute then check if the name exists as attribute in the class
                spsAttribute = _spsClass.AttributeCollection.FromName(attributeName);
                if (spsAttribute == null && getForMerge)
                    return null;
                // The attribute found by name must implement exactly the relation given in the
                // row, and that relation must exist in the schema.
                var attributeRelationID = (Guid)rowClassAttribute[_attributeRelationId];
                if (!SchemaBuilder.SchemaManager.ObjectRelations.Contains(attributeRelationID) || spsAttribute.SchemaObjectAttribute.ImplementedRelation == null || spsAttribute.SchemaObjectAttribute.ImplementedRelation.ID != attributeRelationID)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeWithNameNotFromRelationNoUpdate", attributeName, attributeRelationID);
                }
            }
            else
            {
                // Found by ID in the class and in the schema-wide attribute set.
                spsAttribute = _spsClass.AttributeCollection[attributeServerID];

                // check if attribute with new ID has new Name                  
                if (spsAttribute.Name != attributeName && !getForMerge)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeIDExistsWithNameNoUpdate", attributeServerID, attributeName);
                }
            }
            return spsAttribute;
        }

        /// <summary>
        /// Does nothing unless the rename sub-action is present; timestamp attributes and the ID
        /// attribute can never be renamed.
        /// </summary>
        private void RenameAttributes(DataRow rowClassAttribute, SPSAttribute spsAttribute)
        {
            if (!ContainsActionOnUpdate(rowClassAttribute, "rename"))
                return;
            if (spsAttribute.SchemaObjectAttribute.IsTimeStamp == AttributeTimeStamp.TimeStamp || spsAttribute.Name == "ID")
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeWithNameNoRename", spsAttribute.Name);
            }
            var newName = rowClassAttribute[_attributeNewName].ToString();
            // The comparison ignores case, so renaming Name to NAME does nothing; an empty NewName
            // also skips the rename, but meta and culture values are still refreshed below.
            if (!string.IsNullOrEmpty(newName) && newName.ToUpper() != spsAttribute.Name.ToUpper())
            {
                // The new name must not be used by another attribute of the owning class.
                if (spsAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.AttributeTable.Contains(newName))
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassWithNameAlreadyHasAttributeWithName", spsAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.Name, newName);
                }

                spsAttribute.RenameSPSAttribute(newName);
            }
            UpdateMetaInfoFromXML(rowClassAttribute, spsAttribute);
            UpdateCIFromOldXML(rowClassAttribute, spsAttribute);
            if (_attributeCiTable != null)
            {
                UpdateCultureValuesFromXML(rowClassAttribute, spsAttribute);
            }
        }

        /// <summary>
        /// Adds attribute rows with insert or no action. Name and ID must be unused, and
        /// currency-code attributes are refused here.
        /// </summary>
        private void InsertAttributes(DataRow rowClass)
        {
            foreach (var rowClassAttribute in rowClass.GetChildRows("BasicSchemaObjectClass.Attributes"))
            {
                if (rowClassAttribute.IsNull(_actionOnAttribute) || rowClassAttribute[_actionOnAttribute].ToString() == "insert")
                {
                    var attributeID = (Guid)rowClassAttribute["ID"];
                    var attributeName = (String)rowClassAttribute["Name"];

                    // A name already in the class fails the insert instead of turning it into an
                    // update.
                    if (_spsClass.AttributeCollection.FromName(attributeName) != null)
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeWithNameExists", attributeName);
                    }
                    // check if attribute exists with new ID
                    if (_spsClass.AttributeCollection.Contains(attributeID) || SchemaBuilder.SchemaManager.ObjectAttributes.Contains(attributeID))
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeWithIDExists", attributeID);
                    }

                    // A new factory is created for each inserted row.
                    var schemaClassDataSetFactory = new SchemaClassDataSetFactory(SchemaBuilder.SchemaManager);
                    var tmpObjectAttribute = schemaClassDataSetFactory.CreateObjectAttribute(rowClassAttribute);
                    // Adding a currency-code attribute explicitly throws here, whereas
                    // InsertAttribute, also used by merges, skips such attributes without error.
                    if (tmpObjectAttribute.AttributeValueType == AttributeType.CurrencyCode)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSAttributeCollection), "AttributeCurrencyCodeAdd", tmpObjectAttribute.Name);
                    }
                    InsertAttribute(tmpObjectAttribute, _spsClass, rowClassAttribute);
                }
            }
        }

        /// <summary>
        /// Wraps the imported definition in a live attribute, applies pickup settings before adding
        /// it to the class, and marks it hidden. Currency-code attributes are skipped.
        /// </summary>
        private void InsertAttribute(ObjectAttribute tmpObjectAttribute, SPSClass spsClass, DataRow rowClassAttribute)
        {
            if (tmpObjectAttribute.AttributeValueType == AttributeType.CurrencyCode)
                return;
            var spsAttribute = new SPSAttribute(tmpObjectAttribute, SchemaBuilder, SchemaBuilder.SchemaManager)
            {
                InternalObject = null
            };
            // Pickup settings are applied before the attribute is added to the collection.
            MakePickupAttribute(rowClassAttribute, spsAttribute);
            spsClass.AttributeCollection.Add(spsAttribute);
            SetFlag(spsAttribute, SchemaObjectFlag.Hidden);
        }

        /// <summary>
        /// An attribute becomes a pickup only when both PickupClass and PickupAttribute are set; a
        /// single filled cell is ignored.
        /// </summary>
        private void MakePickupAttribute(DataRow rowClassAttribute, SPSAttribute spsAttribute)
        {
            if (!rowClassAttribute.IsNull("PickupClass") && !rowClassAttribute.IsNull("PickupAttribute"))
            {
                var pickupClassID = (Guid)rowClassAttribute["PickupClass"];
                spsAttribute.InternalPickupClass = SchemaBuilder.Classes[pickupClassID];
                // The class is looked up by ID in the builder; when the lookup yields no class,
                // the import fails naming the ID and attribute.
                if (spsAttribute.PickupClass == null)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "PickupClassWithIDNotExists", pickupClassID, spsAttribute.Name);
                }
                spsAttribute.InternalPickupAttributeName = (String)rowClassAttribute["PickupAttribute"];
                spsAttribute.PickupAttribute = PickupAttribute.Pickup;
            }
        }

        /// <summary>
        /// Removes attributes whose row action is delete. An ID not in the class is ignored, and a
        /// null action cell reads as an empty string and is skipped.
        /// </summary>
        private void DeleteAttributes(DataRow rowClass)
        {
            foreach (var rowClassAttribute in rowClass.GetChildRows("BasicSchemaObjectClass.Attributes"))
            {
                if (rowClassAttribute[_actionOnAttribute].ToString() == "delete")
                {
                    var attributeID = (Guid)rowClassAttribute["ID"];

                    if (_spsClass.AttributeCollection.Contains(attributeID))
                    {
                        _spsClass.AttributeCollection.Remove(attributeID);
                    }
                }
            }
        }

        /// <summary>
        /// Applies class-level sub-actions and properties from the row to the live class, then
        /// refreshes meta info and culture values.
        /// </summary>
        private void UpdateClassProperties(DataRow rowClass)
        {
            if (ContainsActionOnUpdate(rowClass, "rename"))
            {
                var oldName = rowClass["Name"].ToString();
                // The row's Name must match the live class name ignoring case, so a rename names
                // the class by both ID and old name.
                if (!String.Equals(_spsClass.Name, oldName, StringComparison.InvariantCultureIgnoreCase))
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassIDAndNameNotExistsUpdateClassNameFail", _classId, oldName);
                var newName = rowClass[_classNewName].ToString();
                // A rename to the same name in another case is ignored; a name used by another
                // class throws.
                if (!string.IsNullOrEmpty(newName) && newName.ToUpper() != oldName.ToUpper())
                {
                    if (SchemaBuilder.SchemaManager.ContainsClass(newName))
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassNameExistsUpdateClassNameFail", newName);
                    _spsClass.RenameSPSClass(newName);
                }
            }
            // SetObsolete only sets the flag; nothing else of the class changes.
            if (ContainsActionOnUpdate(rowClass, "SetObsolete"))
            {
                SetFlag(_spsClass, SchemaObjectFlag.Obsolete);
            }
            // Same int encoding as for attributes: 0 keeps history on, any other value disables
            // it.
            if (rowClass.Table.Columns.Contains("DisableHistory") && !rowClass.IsNull("DisableHistory"))
            {
                _spsClass.DisableHistory = ((int)rowClass["DisableHistory"]) != 0;
            }
            // Applied whenever the cell is present, without a sub-action.
            if (rowClass.Table.Columns.Contains("ProtectionLevel") && !rowClass.IsNull("ProtectionLevel"))
            {
                _spsClass.ProtectionLevel = (ProtectionLevel)rowClass["ProtectionLevel"];
            }
            // Unlike merging, an illegal type change throws here: the current type must be
            // CustomClass or CustomCommonClass, and the target one of those or
            // SimpleCustomTypeClass.
            if (ContainsActionOnUpdate(rowClass, "ChangeType"))
            {
                if (rowClass.Table.Columns.Contains("ClassType") && !rowClass.IsNull("ClassType"))
                {
                    var newClassType = (ObjectClassType)rowClass["ClassType"];
                    if (_spsClass.ClassType != newClassType)
                    {
                        if (_spsClass.ClassType != ObjectClassType.CustomCommonClass && _spsClass.ClassType != ObjectClassType.CustomClass)
                            throw new SPSSchemaBuilderException(typeof(SPSClass), "ChangeFromClassTypeIllegal");
                        if (newClassType != ObjectClassType.CustomCommonClass && newClassType != ObjectClassType.CustomClass && newClassType != ObjectClassType.SimpleCustomTypeClass )
                            throw new SPSSchemaBuilderException(typeof(SPSClass), "ChangeToClassTypeIllegal");
                        _spsClass.ChangeClassType(newClassType);
                    }
                }
            }
            // Meta info and old-format culture values are refreshed for every updated class,
            // culture rows only when a class culture table exists.
            UpdateMetaInfoFromXML(rowClass, _spsClass);
            UpdateCIFromOldXML(rowClass, _spsClass);
            if (_classCiTable != null)
            {
                UpdateCultureValuesFromXML(rowClass, _spsClass);
            }
        }

        /// <summary>
        /// Inserts a class scheme out of   
        /// </summary>
        /// <param name="rowClass">the xml to use to create the class</param>     
        /// <exception cref="SPSSchemaBuilderException">If the method receives an invalid XML format</exception>
        private void InsertClass(DataRow rowClass)
        {
            // create ObjectClass
            var objectClass = GetObjectClassFromRow(rowClass);

            // check all attributes before inserting them
            foreach (var objectAttribute in objectClass.AttributeTable)
            {
                // Every attribute is validated before any schema change, so one invalid attribute
                // aborts the insert with nothing added.
                ValidToAdd(objectAttribute);
            }

            // Three checks in turn: same ID with another name, same name with another ID, and same
            // ID and name each throw their own message; only a class unknown by both ID and name
            // passes.
            if (SchemaBuilder.SchemaManager.ContainsClass(objectClass.ID) && SchemaBuilder.SchemaManager.GetClass(objectClass.ID).Name != objectClass.Name)
            {                
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassIDExistsWithName", objectClass.ID, SchemaBuilder.SchemaManager.GetClass(objectClass.ID).Name);
            }

            if (SchemaBuilder.SchemaManager.ContainsClass(objectClass.Name) && SchemaBuilder.SchemaManager.GetClass(objectClass.Name).ID != objectClass.ID)
            {                
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassNameExistsWithID", objectClass.Name, SchemaBuilder.SchemaManager.GetClass(objectClass.Name).ID);
            }            

            if (SchemaBuilder.SchemaManager.ContainsClass(objectClass.ID) && SchemaBuilder.SchemaManager.GetClass(objectClass.ID).Name == objectClass.Name)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "ClassWithNameAndIDExists", objectClass.ID, objectClass.Name);
            }

            // do the import
            _spsClass = new SPSClass(objectClass, SchemaBuilder, SchemaBuilder.SchemaManager);
            // Pickup settings are applied to the new class's attributes, looked up by each row's
            // ID.
            foreach (var rowClassAttribute in rowClass.GetChildRows("BasicSchemaObjectClass.Attributes"))
            {
                MakePickupAttribute(rowClassAttribute, _spsClass.AttributeCollection[(Guid)rowClassAttribute["ID"]]);
            }
            _spsClass.InternalObject = null;
            // The class is added to the builder first and marked hidden afterwards.
            SchemaBuilder.Classes.Add(_spsClass);
            SetFlag(_spsClass, SchemaObjectFlag.Hidden);
        }

        /// <summary>
        /// Return an ObjectClass for the datarow
        /// This method is needed to get the old export with UpdateClass and UpdateClassAttribute
        /// </summary>
        /// <param name="rowClass"></param>
        /// <returns></returns>
        private ObjectClass GetObjectClassFromRow(DataRow rowClass)
        {           
            // Builds the class from the row, then adds one attribute per child row except the
            // internal ones.
            var schemaClassDataSetFactory = new SchemaClassDataSetFactory(SchemaBuilder.SchemaManager);  
            var objectClass = schemaClassDataSetFactory.CreateObjectClass(rowClass);
            foreach (var rowClassAttribute in rowClass.GetChildRows("BasicSchemaObjectClass.Attributes"))
            {
                // for correct rebuilding of objects certain attribute must not be inserted
                if (IsInternalAttribute(rowClass,rowClassAttribute))
                {
                    continue;
                }
                // this call creates an objectAttribute and adds it to the objectAttributeTable
                schemaClassDataSetFactory.CreateObjectAttribute(rowClassAttribute, objectClass);
            }
            return objectClass;
        }

        /// <summary>
        /// Removes the class with _classId if present; an unknown ID is ignored.
        /// </summary>
        private void DeleteClass()
        {
            if (SchemaBuilder.Classes.Contains(_classId))
            {
                SchemaBuilder.Classes.Remove(_classId);
            }
        }

        private void AddAttributeChangeColumns()
        {
            // Sets up the attribute table like the class table: a culture table with nested parent
            // relations, action columns, and helper columns for rename, relation, resize and
            // decimal resize.
            var attributeCiDataColumn = AddActionOnImportColumn("BasicSchemaAttributeClass-CI");

            if (attributeCiDataColumn != null)
            {
                _attributeCiTable = attributeCiDataColumn.Table;
                foreach (DataRelation relation in _attributeCiTable.ParentRelations)
                    relation.Nested = true;
            }

            var attributeDataTable = DataSet.Tables["BasicSchemaAttributeClass"];

            // For import do nothing, create, replace, update (create + delete), merge
            _actionOnAttribute = AddActionOnImportColumn("BasicSchemaAttributeClass");
            // The update sub-action column is kept in its field, matching the import action
            // column.
            _actionOnAttributeUpdate = AddActionOnUpdateColumn("BasicSchemaAttributeClass");
            _attributeNewName = new DataColumn("NewName", typeof(string))
            {
                MaxLength = 200, 
                AllowDBNull = true
            };
            attributeDataTable.Columns.Add(_attributeNewName);
           
            // RelationId is typed as a Guid and may be null for ordinary attributes.
            _attributeRelationId = new DataColumn("RelationId", typeof(Guid)) { AllowDBNull = true };
            attributeDataTable.Columns.Add(_attributeRelationId);

            _attributeNewLength = new DataColumn("NewAttributeLength", typeof(int)) { AllowDBNull = true };
            attributeDataTable.Columns.Add(_attributeNewLength);

            _attributeNewScale = new DataColumn("NewAttributeScale", typeof(int)) { AllowDBNull = true };
            attributeDataTable.Columns.Add(_attributeNewScale);

            _attributeNewPrecision = new DataColumn("NewAttributePrecision", typeof(int)) { AllowDBNull = true };
            attributeDataTable.Columns.Add(_attributeNewPrecision);
        }

        /// <summary>
        /// Adds nullable PickupClass and PickupAttribute columns to the attribute table; the
        /// attribute name may hold up to 400 characters.
        /// </summary>
        private void AddNewPickupColumns()
        {
            var pickupClass = new DataColumn("PickupClass", typeof(Guid)) { AllowDBNull = true };
            DataSet.Tables["BasicSchemaAttributeClass"].Columns.Add(pickupClass);

            var pickupAttribute = new DataColumn("PickupAttribute", typeof(string)) { AllowDBNull = true, MaxLength = 400};
            DataSet.Tables["BasicSchemaAttributeClass"].Columns.Add(pickupAttribute);             
        }

        /// <summary>
        /// Names are compared ignoring case, so id or Timestamp count too. The three Query_ names
        /// count only when the class row has a non-null ReferenceClass.
        /// </summary>
        private bool IsInternalAttribute(DataRow rowClass, DataRow rowClassAttribute)
        {
            var attributeName = rowClassAttribute["Name"].ToString();

            if (String.Compare(attributeName, "Expression-ObjectID", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(attributeName, "ID", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(attributeName, "TIMESTAMP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            // das class with attribute -> Schema.Query_...
            if (rowClass.Table.Columns.Contains("ReferenceClass") && !rowClass.IsNull("ReferenceClass") && 
                (String.Compare(attributeName, "Query_NewDate", StringComparison.OrdinalIgnoreCase) == 0 ||
                 String.Compare(attributeName, "Query_RemoveDate", StringComparison.OrdinalIgnoreCase) == 0 ||
                 String.Compare(attributeName, "Query_State", StringComparison.OrdinalIgnoreCase) == 0)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Missing attribute cells get defaults: not used for proxy, not a primary key, not a
        /// timestamp, length 0 and value type code 2.
        /// </summary>
        protected override void SetImportSpecificMissingDefaultValues()
        {
            if (DataSet.Tables.Contains("BasicSchemaAttributeClass"))
            {
                var basicSchemaAttributeDataTable = DataSet.Tables["BasicSchemaAttributeClass"];
                
                SetMissingValue(basicSchemaAttributeDataTable, "UsedForProxy", (int)AttributeProxyRole.NotForProxy);
                SetMissingValue(basicSchemaAttributeDataTable, "PrimaryKey", (int)AttributePrimaryKey.NotPrimaryKey);
                SetMissingValue(basicSchemaAttributeDataTable, "IsTimeStamp", (int)AttributeTimeStamp.NotTimeStamp);
                SetMissingValue(basicSchemaAttributeDataTable, "AttributeLength", 0);
                SetMissingValue(basicSchemaAttributeDataTable, "ValueType", 2);
            }
        }

        /// <summary>
        /// Checks all values from ObjectAttribute
        /// </summary>
        /// <param name="objectAttribute"></param>
        /// <exception cref="SPSSchemaBuilderException"></exception>
        private void ValidToAdd(ObjectAttribute objectAttribute)
        {
            // Rejects a null attribute, an empty name, timestamp and primary-key attributes, then
            // checks the value type and, for strings, the length.
            if (objectAttribute == null)
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationObjectAttributeNull");
            if (String.IsNullOrEmpty(objectAttribute.Name))
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationNameEmpty");
            if (objectAttribute.IsTimeStamp == AttributeTimeStamp.TimeStamp)
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationTimestampInvalid");
            if (objectAttribute.PrimaryKey != AttributePrimaryKey.NotPrimaryKey)
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationPrimaryKeyInvalid");
            switch (objectAttribute.AttributeValueType)
            {
                case AttributeType.GuidType:
                case AttributeType.IntType:
                case AttributeType.DateType:
                case AttributeType.LongType:
                case AttributeType.FloatType:
                case AttributeType.BlobType:
                case AttributeType.TextType:
                case AttributeType.BoolType:
                case AttributeType.DecimalType:
                case AttributeType.BitType:
                case AttributeType.Currency:
                    break;
                case AttributeType.StringType:
                    // String length must be 1 to 4000: 4000 passes, while 0 or 4001 throws.
                    if (objectAttribute.AttributeLength <= 0 || objectAttribute.AttributeLength > 4000)
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationStringLengthInvalid", objectAttribute.Name);
                    break;
                case AttributeType.StringTypeShort:
                    // Short strings allow lengths of 1 to 8000.
                    if (objectAttribute.AttributeLength <= 0 || objectAttribute.AttributeLength > 8000)
                        throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationStringLengthInvalid", objectAttribute.Name);
                    break;
                // Types not listed above, such as CurrencyCode, are rejected.
                default:
                    throw new SPSSchemaBuilderException(typeof(SchemaImporter), "AttributeValidationTypeInvalid", objectAttribute.Name);
            }
        }

        #endregion // private methods
    }
}
