/*
 * Imports type definitions from a class-definition XML document into the schema being built. It
 * first adds helper columns and nested relations to the schema DataSet so that ReadXml can load
 * type rows, related-class rows, meta-info and culture rows in one pass. It then handles each type
 * row inside a transaction scope and a schema writer lock. Each row runs an insert, update or
 * delete action, with separate merge paths for types that already exist. The per-row fields carry
 * the type being handled and two follow-up switches, for group membership and for resetting
 * permissions, from the action methods back to the main loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Export;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Import
{
    /// <summary>
    /// Schema importer for type definitions.
    /// </summary>
    public class SchemaImporterType : SchemaImporter
    {
        #region Fields

        /// <summary>
        /// ID of the type row being handled; set before each action so every helper works on the
        /// same type.
        /// </summary>
        Guid _typeId;
        /// <summary>
        /// Type instance the current row's action worked on. It stays null when the action did
        /// nothing, for example a delete or an update of an unknown ID, so the main loop skips
        /// membership and permission steps.
        /// </summary>
        SPSType _spsType;
        /// <summary>
        /// Import-action column of the type-to-class table; each helper reads the per-class insert,
        /// update or delete action from it.
        /// </summary>
        DataColumn _actionOnTypeToClass;
        /// <summary>
        /// Starts true for each row; UpdateTypePropertiesByAction clears it unless the row asks for
        /// a "membership" update, so update paths change group membership only on request.
        /// </summary>
        bool _updateGroupMembership;
        /// <summary>
        /// Optional target name used by the "rename" update action.
        /// </summary>
        DataColumn _typeNewNameColumn;
        /// <summary>
        /// Optional class ID a new type is based on; InsertType requires it to name a simple custom
        /// type class.
        /// </summary>
        DataColumn _basedOnTypeClassColumn;
        /// <summary>
        /// Culture table of the type, set only when its import-action column could be added; null
        /// disables UpdateCultureValuesFromXML.
        /// </summary>
        DataTable _typeCiTable;
        /// <summary>
        /// Meta-info table, later filtered by BelongsToRelationToRelatedClass to attach meta-info
        /// to relations.
        /// </summary>
        DataTable _metaInfoTable;
        /// <summary>
        /// Set only by InsertType; the main loop resets the new type's security rules to default
        /// when this is set.
        /// </summary>
        bool _resetPermissions;

        #endregion

        /// <summary>
        /// Initializes a new instance of the SchemaImporterType class.
        /// </summary>
        /// <param name="schemaBuilder">SchemaBuilder to access the schema objects from.</param>
        public SchemaImporterType(SchemaBuilder schemaBuilder)
            : base(schemaBuilder)
        {
        }

        #region Methods

        /// <summary>
        /// Updates the schema by using the 'ClassDefinitionSchema' XML.
        /// </summary>
        /// <param name="xmlReader">XML reader instance containing the 'ClassDefinitionSchema' XML.</param>
        /// <param name="spsTransaction">The SPSTransaction to enroll the actions to or null if there no transaction should be used (normal operation always need a transaction).</param>
        public override void UpdateSchemaFromXml(XmlReader xmlReader, SPSTransaction spsTransaction)
        {
            // The column and relation changes below all go to the DataSet taken from the schema
            // manager, and ReadXml later fills that same DataSet.
            var schemaManager = this.SchemaBuilder.SchemaManager;

            base.DataSet = schemaManager.SchemaDataSetSchema.DataSet;
            // Constraints stay off while columns and relations are added and while ReadXml loads
            // rows that may reference rows not yet read.
            base.DataSet.EnforceConstraints = false;

            string unused_dummy;
            SchemaExporterGroup.ChangeMemberOfGroupDataSet(base.DataSet, "BasicSchemaObjectType", "SecondaryTypeMembers",
                out unused_dummy);

            this._metaInfoTable = base.DataSet.Tables["Schema-MetaInfo"];

            // Extra key column that lets meta-info rows nested under a related-class element be
            // linked to that element.
            DataColumn foreignHomeKeyDataColumn = new DataColumn("BelongsToRelationToRelatedClass", typeof(Guid));
            foreignHomeKeyDataColumn.AllowDBNull = true;
            this._metaInfoTable.Columns.Add(foreignHomeKeyDataColumn);

            DataTable relationToClassTable = base.DataSet.Tables["BasicSchemaObjectTypeToClass"];
            DataColumn sourceKeyDataColumn = relationToClassTable.Columns["RelatedSchemaObjectClass"];
            // New relation from RelatedSchemaObjectClass in the type-to-class table to the
            // meta-info key column; once it is nested, ReadXml fills the key of nested meta-info
            // rows from their parent element.
            base.DataSet.Relations.Add(sourceKeyDataColumn, foreignHomeKeyDataColumn);

            foreach (DataRelation dataRelation in this._metaInfoTable.ParentRelations)
            {
                // Nested relations make ReadXml expect meta-info elements inside their parent
                // elements instead of at the top level.
                dataRelation.Nested = true;
            }

            DataTable typeTable = base.DataSet.Tables["BasicSchemaObjectType"];
            // Import-action column on the type table; a null value in a row later means "insert".
            DataColumn actionOnImportTypeColumn = AddActionOnImportColumn("BasicSchemaObjectType");

            DataColumn actionOnImportTypeCiColumn = AddActionOnImportColumn("BasicSchemaObjectType-CI");
            // The CI table is optional; when its action column is not created, culture values are
            // neither nested nor imported.
            if (actionOnImportTypeCiColumn != null)
            {
                this._typeCiTable = actionOnImportTypeCiColumn.Table;

                foreach (DataRelation dataRelation in this._typeCiTable.ParentRelations)
                {
                    dataRelation.Nested = true;
                }
            }

            this._actionOnTypeToClass = AddActionOnImportColumn("BasicSchemaObjectTypeToClass");
            // Adds the column that ContainsActionOnUpdate checks for update keywords such as
            // "rename" or "membership".
            AddActionOnUpdateColumn("BasicSchemaObjectType");

            this._typeNewNameColumn = new DataColumn("NewName", typeof(string));
            // New names are limited to 200 characters by the DataColumn.
            this._typeNewNameColumn.MaxLength = 200;
            this._typeNewNameColumn.AllowDBNull = true;
            typeTable.Columns.Add(this._typeNewNameColumn);

            this._basedOnTypeClassColumn = new DataColumn("BasedOnTypeClass", typeof(Guid));
            this._basedOnTypeClassColumn.AllowDBNull = true;
            typeTable.Columns.Add(this._basedOnTypeClassColumn);

            AddActionOnImportColumn("Schema-MetaInfo");

            // The culture table must exist before its action column can be added.
            if (!base.DataSet.Tables.Contains("Schema-CultureInfo"))
            {
                SchemaImporter.AddCultureDataTable(base.DataSet);
            }

            AddActionOnImportColumn("Schema-CultureInfo");

            // Related-class rows are read from inside their type element; GetChildRows with this
            // relation name gives each type its classes.
            base.DataSet.Relations["BasicSchemaObjectType.RelatedSchemaObjectClass"].Nested = true;

            base.DataSet.EnforceConstraints = false;
            // ReadSchema mode also applies any inline schema in the document to the prepared
            // DataSet.
            base.DataSet.ReadXml(xmlReader, XmlReadMode.ReadSchema);

            // A document without type rows is rejected before any transaction or lock is taken.
            if (typeTable.Rows.Count == 0)
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "XMLWithNoTypeDefinition");
            }

            try
            {
                // Schema changes from all rows share one transaction scope. Complete is reached
                // only after every row succeeded; an exception from any row skips it.
                using (SPSTransactionScope transaction = new SPSTransactionScope(spsTransaction))
                {
                    // The writer lock is taken inside the scope and released before the scope is
                    // disposed.
                    using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                    {
                        foreach (DataRow rowType in typeTable.Rows)
                        {
                            // Rows without an explicit action are treated as inserts.
                            string actionOnImportType = "insert";

                            if (!rowType.IsNull(actionOnImportTypeColumn))
                            {
                                actionOnImportType = rowType[actionOnImportTypeColumn].ToString();
                            }

                            // Per-row state is reset so values from the previous type cannot leak
                            // into this row's follow-up steps.
                            this._spsType = null;
                            this._resetPermissions = false;
                            this._updateGroupMembership = true;
                            this._typeId = (Guid)rowType["ID"];

                            // Action names are matched case-insensitively; for example "Update"
                            // and "UPDATE" both select the update branch, and anything else
                            // throws.
                            switch (actionOnImportType.ToLower(CultureInfo.InvariantCulture))
                            {
                                case "insert":
                                    // In merge mode an insert of an already known type ID becomes
                                    // a merge, adding or adjusting classes instead of failing in
                                    // InsertType's duplicate checks.
                                    if (this.MergeMode && this.SchemaBuilder.Types.ContainsKey(this._typeId))
                                    {
                                        MergeInsert(rowType);
                                    }
                                    else
                                    {
                                        InsertType(rowType);
                                    }

                                    break;

                                case "update":
                                    // In merge mode an update also inserts related classes;
                                    // without merge mode, UpdateType handles insert and update
                                    // actions per class.
                                    if (this.MergeMode)
                                    {
                                        MergeUpdate(rowType);
                                    }
                                    else
                                    {
                                        UpdateType(rowType);
                                    }

                                    break;

                                case "delete":
                                    DeleteType();

                                    break;

                                default:
                                    throw new SPSSchemaBuilderException(
                                         typeof(SchemaImporter),
                                         "UnknownActionTypeAttribute",
                                         actionOnImportType);
                            }

                            // Runs after the action so that membership is applied to the resulting
                            // type; update paths may have cleared the switch.
                            if (this._spsType != null && this._updateGroupMembership)
                            {
                                UpdateGroupMemberShip(this._spsType, typeTable, rowType);
                            }

                            // Only a plain InsertType sets _resetPermissions, so default security
                            // rules are applied only to newly created types and only when security
                            // is initialized.
                            if (schemaManager.IsSecurityInitialized && this._resetPermissions && this._spsType != null)
                            {
                                schemaManager.SecurityManager.ResetSecurityRulesToDefault(
                                    this._spsType.SchemaObjectType, SPSTransaction.Current);
                            }
                        }

                        transaction.Complete();
                    }
                }
            }
            catch (DBConcurrencyException ex)
            {
                // A concurrency failure while writing is rethrown as the engine's concurrency
                // exception.
                throw new SPSDataEngineConcurrencyException(typeof(SchemaImporter), ex, "ObjectUpdatedByOtherProcess");
            }
        }

        /// <summary>
        /// Merge version of update: removes classes marked delete, applies the action-driven
        /// property changes, then adds or updates the remaining classes. An unknown type ID is
        /// ignored and _spsType stays null.
        /// </summary>
        private void MergeUpdate(DataRow rowType)
        {
            if (!this.SchemaBuilder.Types.Contains(this._typeId))
            {
                return;
            }

            // get the type
            this._spsType = SchemaBuilder.Types.FromKey(this._typeId);

            // first remove all related classes that should be removed
            DeleteRelatedClasses(rowType);

            // then udpate type properties (i.e. NewName, AutoNumber, ..)
            UpdateTypePropertiesByAction(rowType);

            // then do the insert part
            MergeInsert(rowType);
        }

        /// <summary>
        /// Expects the type ID to be present in SchemaBuilder.Types; both callers check this first.
        /// Classes already in the type keep their cardinality and only get protection and on-demand
        /// settings updated.
        /// </summary>
        private void MergeInsert(DataRow rowType)
        {
            // get the type
            this._spsType = SchemaBuilder.Types.FromKey(this._typeId);

            // update the type properties, the cardinality of already related classes is not changed
            UpdateTypeProperties(rowType);

            // now update the related classes
            DataRow[] relatedClasses = rowType.GetChildRows("BasicSchemaObjectType.RelatedSchemaObjectClass");
            foreach (DataRow relatedClass in relatedClasses)
            {
                // Rows marked delete are handled by DeleteRelatedClasses; the comparison is exact
                // and case-sensitive.
                if (relatedClass[this._actionOnTypeToClass].ToString() == "delete")
                {
                    // we skip delete action here
                    continue;
                }

                Guid classId = (Guid)relatedClass["RelatedSchemaObjectClass"];
                // An existing class goes to UpdateClassInType, a new one to AddClassToType, which
                // checks cardinality and on-demand rules.
                if (this._spsType.SchemaObjectType.RelatedClasses.Contains(classId))
                {
                    UpdateClassInType(relatedClass, classId);
                }
                else
                {
                    AddClassToType(relatedClass, classId);
                }
            }

            // Unlike UpdateType, merge enables autonumbering whenever an autonumber attribute is
            // given, without needing the "enableAutonumber" action.
            if (rowType.Table.Columns.Contains("AutoNumberAttribute") && !rowType.IsNull("AutoNumberAttribute"))
            {
                EnableAutonumbering(rowType);
            }

            // Runs after the class changes so that relations of newly added classes also get their
            // meta-info.
            UpdateMetaInfoClassInType();
        }


        /// <summary>
        /// Builds a new SPSType from the row, fills its four class collections by cardinality,
        /// checks that neither its ID nor its name is already an object type, registers it, then
        /// imports culture, meta-info, autonumber and flags, and marks it for permission reset.
        /// </summary>
        private void InsertType(DataRow rowType)
        {
            SPSType spsType;
            // With a based-on class the type is created from that class, which must exist and be a
            // SimpleCustomTypeClass.
            if (!rowType.IsNull(this._basedOnTypeClassColumn))
            {
                Guid typeClassId = (Guid)rowType[this._basedOnTypeClassColumn];

                if (!this.SchemaBuilder.Classes.ContainsKey(typeClassId))
                {
                    throw new SPSSchemaBuilderException(
                        typeof(SPSType),
                        "SimpleTypeClassNotExists",
                        typeClassId);
                }

                SPSClass typeClass = this.SchemaBuilder.Classes[typeClassId];

                if (typeClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
                {
                    throw new SPSSchemaBuilderException(
                        typeof(SPSType),
                        "NotSimpleTypeClass",
                        typeClassId);
                }

                spsType = new SPSType(this._typeId, (string)rowType["Name"], typeClass);
            }
            else
            {
                spsType = new SPSType(this._typeId, (string)rowType["Name"]);
            }

            if (rowType.Table.Columns.Contains("ProtectionLevel") && !rowType.IsNull("ProtectionLevel"))
            {
                spsType.ProtectionLevel = (ProtectionLevel)(rowType["ProtectionLevel"]);
            }

            DataRow[] relatedClasses = rowType.GetChildRows("BasicSchemaObjectType.RelatedSchemaObjectClass");

            foreach (DataRow relatedClass in relatedClasses)
            {
                Guid classId = (Guid)relatedClass["RelatedSchemaObjectClass"];
                Cardinality cardinality = (Cardinality)relatedClass["Cardinality"];

                // Defaults when the column is absent or null: on-demand load disabled and
                // protection level Custom.
                OnDemandLoad onDemandLoad = OnDemandLoad.Disabled;

                if (relatedClass.Table.Columns.Contains("OnDemandLoad") && !relatedClass.IsNull("OnDemandLoad"))
                {
                    onDemandLoad = (OnDemandLoad)relatedClass["OnDemandLoad"];
                }

                // On-demand loading is allowed only for optional classes; for example
                // Cardinality.One with OnDemandLoad.Enabled throws, while ZeroOrMany with Enabled
                // is accepted.
                if (onDemandLoad == OnDemandLoad.Enabled && (cardinality == Cardinality.One || cardinality == Cardinality.OneOrMany))
                {
                    throw new SPSSchemaBuilderException(typeof(SPSType), "OnDemandLoadForMandatoryClassInType");
                }

                ProtectionLevel protectionLevel = ProtectionLevel.Custom;
                if (relatedClass.Table.Columns.Contains("ProtectionLevel") && !relatedClass.IsNull("ProtectionLevel"))
                {
                    protectionLevel = (ProtectionLevel)(relatedClass["ProtectionLevel"]);
                }

                if (this.SchemaBuilder.Classes.Contains(classId))
                {
                    SPSClass spsClass = (this.SchemaBuilder.Classes[classId]);

                    // The cardinality selects which collection receives the class: One is
                    // mandatory, OneOrMany is mandatory multi, ZeroOrOne is optional, ZeroOrMany
                    // is optional multi. Any other value throws.
                    switch (cardinality)
                    {
                        case Cardinality.One:

                            spsType.ClassesManadatory.Add(spsClass);

                            break;

                        case Cardinality.OneOrMany:

                            spsType.ClassesManadatoryMulti.Add(spsClass);

                            break;

                        case Cardinality.ZeroOrOne:

                            spsType.ClassesOptional.Add(spsClass);

                            break;

                        case Cardinality.ZeroOrMany:

                            spsType.ClassesOptionalMulti.Add(spsClass);

                            break;

                        default:

                            throw new SPSSchemaBuilderException(
                                typeof(SchemaImporter),
                                "TypeIllegalCardinalityValue");
                    }

                    // Protection level and on-demand setting are stored per class ID next to the
                    // collections.
                    spsType.ProtectionLevelForClassId.Add(spsClass.ID, protectionLevel);
                    spsType.OnDemandLoadForClassId.Add(spsClass.ID, onDemandLoad);
                }
                else
                {
                    throw new SPSSchemaBuilderException(
                        typeof(SchemaImporter),
                        "TypeNewWithNameClassWithIDNotExists",
                        classId,
                        spsType.Name);
                }
            }

            // Taken together, these three checks reject the insert whenever the ID already exists
            // as an object type, with either the same or another name, and whenever the name
            // exists under another ID. The insert proceeds only if both are unused.
            if (this.SchemaBuilder.SchemaManager.ObjectTypes.Contains(spsType.ID) &&
                this.SchemaBuilder.SchemaManager.ObjectTypes[spsType.ID].Name != spsType.Name)
            {
                throw new SPSSchemaBuilderException(
                   typeof(SchemaImporter),
                   "TypeNameExistsUpdateTypeNameFail",
                   spsType.ID,
                   this.SchemaBuilder.SchemaManager.ObjectTypes[spsType.ID].Name);
            }

            if (this.SchemaBuilder.SchemaManager.ObjectTypes.Contains(spsType.Name) &&
                this.SchemaBuilder.SchemaManager.ObjectTypes[spsType.Name].ID != spsType.ID)
            {
                throw new SPSSchemaBuilderException(
                    typeof(SchemaImporter),
                    "TypeNameExistsWithID",
                    spsType.Name,
                    this.SchemaBuilder.SchemaManager.ObjectTypes[spsType.Name].ID);
            }

            if (this.SchemaBuilder.SchemaManager.ObjectTypes.Contains(spsType.ID) &&
                this.SchemaBuilder.SchemaManager.ObjectTypes[spsType.ID].Name == spsType.Name)
            {
                throw new SPSSchemaBuilderException(
                   typeof(SchemaImporter),
                   "TypeNameExistsWithID",
                   spsType.Name,
                   this.SchemaBuilder.SchemaManager.ObjectTypes[spsType.Name].ID);
            }

            // The type is added to the builder only if its ID is not there yet.
            if (!this.SchemaBuilder.Types.Contains(spsType.ID))
            {
                this.SchemaBuilder.Types.Add(spsType);
            }

            // Reads the type back from the builder so that later steps and the main loop work on
            // the registered instance.
            this._spsType = this.SchemaBuilder.Types[spsType.ID];

            UpdateCIFromOldXML(rowType, this._spsType);

            if (this._typeCiTable != null)
            {
                UpdateCultureValuesFromXML(rowType, this._spsType);
            }

            UpdateMetaInfoFromXML(rowType, this._spsType);

            // For each attribute that implements a relation, meta-info rows keyed by the ID of the
            // relation's other side are copied into that relation's SPSMetaInfo.
            foreach (ObjectAttribute objectAttribute in this._spsType.SchemaObjectType.SchemaObjectClass.AttributeTable)
            {
                if (objectAttribute.ImplementedRelation == null)
                {
                    continue;
                }

                Guid partOfTypeRelationId = objectAttribute.RelationOtherSide.ID;
                ObjectRelation objectRelation = objectAttribute.ImplementedRelation;
                SPSRelation spsRelation = this.SchemaBuilder.Relations[objectRelation.ID];

                DataRow[] dataRows = this._metaInfoTable.Select(
                  String.Format("BelongsToRelationToRelatedClass=Convert('{0}', 'System.Guid')", partOfTypeRelationId));

                foreach (DataRow dataRow in dataRows)
                {
                    spsRelation.SPSMetaInfo.Add(dataRow["Name"].ToString(), dataRow["Value"].ToString());
                }
            }

            if (rowType.Table.Columns.Contains("AutoNumberAttribute") && !rowType.IsNull("AutoNumberAttribute"))
            {
                EnableAutonumbering(rowType);
            }

            // New types are passed to SetFlag with the Hidden flag.
            SetFlag(this._spsType, SchemaObjectFlag.Hidden);

            // Tells the main loop to reset security rules for this new type.
            this._resetPermissions = true;
        }

        #region Update


        /// <summary>
        /// Unknown type IDs are ignored. The order is action-driven changes, plain properties,
        /// class removals, then class additions and updates. Removing first lets a class listed
        /// once as delete and once as insert be added again with a new cardinality, where
        /// AddClassToType would otherwise throw.
        /// </summary>
        private void UpdateType(DataRow rowType)
        {
            if (!this.SchemaBuilder.Types.Contains(this._typeId))
            {
                return;
            }

            this._spsType = this.SchemaBuilder.Types.FromKey(this._typeId);

            UpdateTypePropertiesByAction(rowType);
            UpdateTypeProperties(rowType);
            DeleteRelatedClasses(rowType);
            UpdateRelatedClasses(rowType);
        }

        /// <summary>
        /// Shared by UpdateType and MergeInsert: protection level, obsolete flag, meta-info and
        /// culture values of the type.
        /// </summary>
        private void UpdateTypeProperties(DataRow rowType)
        {
            if (rowType.Table.Columns.Contains("ProtectionLevel") && !rowType.IsNull("ProtectionLevel"))
            {
                ProtectionLevel newTypeProtection = (ProtectionLevel)(rowType["ProtectionLevel"]);

                // Resending the current protection level is allowed on a protected engine; only a
                // real change throws there.
                if (this._spsType.ProtectionLevel != newTypeProtection)
                {
                    if (SPSDataEngine.Instance().IsProtected)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSType), "ProtectionLevelChangeNotAllowed");
                    }

                    this._spsType.ProtectionLevel = newTypeProtection;
                }
            }

            if (ContainsActionOnUpdate(rowType, "SetObsolete"))
            {
                SetFlag(this._spsType, SchemaObjectFlag.Obsolete);
            }

            UpdateMetaInfoFromXML(rowType, this._spsType);
            UpdateCIFromOldXML(rowType, this._spsType);

            if (this._typeCiTable != null)
            {
                UpdateCultureValuesFromXML(rowType, this._spsType);
            }
        }

        /// <summary>
        /// Applies the keywords found in the row's update-action column. Disable runs before
        /// enable, so a row carrying both ends with autonumbering enabled.
        /// </summary>
        private void UpdateTypePropertiesByAction(DataRow rowType)
        {
            if (!ContainsActionOnUpdate(rowType, "membership"))
            {
                this._updateGroupMembership = false;
            }

            if (ContainsActionOnUpdate(rowType, "disableAutonumber"))
            {
                this._spsType.DisableAutoNumbering();
            }

            if (ContainsActionOnUpdate(rowType, "enableArchiveSchema"))
            {
                this._spsType.EnableArchiveSchema();
            }

            if (ContainsActionOnUpdate(rowType, "enableAutonumber"))
            {
                EnableAutonumbering(rowType);
            }

            if (ContainsActionOnUpdate(rowType, "updateAutonumber"))
            {
                // Defaults when the row leaves them null: 4 digits and an empty prefix, the same
                // as EnableAutonumbering.
                int digitsForAutonumbering = 4;
                string prefix = "";

                if (!rowType.IsNull("AutoNumberDigit"))
                {
                    digitsForAutonumbering = (int)rowType["AutoNumberDigit"];
                }

                if (!rowType.IsNull("AutoNumberPrefix"))
                {
                    prefix = rowType["AutoNumberPrefix"] as string;
                }

                this._spsType.UpdateAutoNumberAttribute(digitsForAutonumbering, prefix);
            }

            if (ContainsActionOnUpdate(rowType, "rename"))
            {
                string name = rowType["Name"].ToString();

                // Rename needs Name to match the current name ignoring case; for example the
                // current name "Invoice" with Name "INVOICE" passes, and any other name throws.
                if (this._spsType.Name.ToUpper() != name.ToUpper())
                {
                    throw new SPSSchemaBuilderException(
                       typeof(SchemaImporter),
                       "TypeIDAndNameNotExistsUpdateTypeNameFail",
                       this._typeId,
                       name);
                }

                // A null NewName turns into an empty string here, which skips the rename. So does
                // a NewName that differs from Name only in case.
                string newName = rowType[this._typeNewNameColumn].ToString();

                if (newName != null && newName.Length > 0 && newName.ToUpper() != name.ToUpper())
                {
                    // The new name must not already belong to another object type.
                    if (this.SchemaBuilder.SchemaManager.ObjectTypes.Contains(newName))
                    {
                        throw new SPSSchemaBuilderException(
                            typeof(SchemaImporter),
                            "TypeNameExistsUpdateTypeNameFail",
                            newName);
                    }

                    this._spsType.RenameSPSType(newName);
                }
            }
        }

        /// <summary>
        /// Only class rows whose action is exactly "delete" are removed. The class is taken from
        /// the first of the four collections that holds it, and a class found in none of them is
        /// ignored.
        /// </summary>
        private void DeleteRelatedClasses(DataRow rowType)
        {
            DataRow[] relatedClasses = rowType.GetChildRows("BasicSchemaObjectType.RelatedSchemaObjectClass");

            foreach (DataRow relatedClass in relatedClasses)
            {
                Guid classId = (Guid)relatedClass["RelatedSchemaObjectClass"];

                if (relatedClass[this._actionOnTypeToClass].ToString() != "delete")
                {
                    continue;
                }

                if (this._spsType.ClassesManadatory.Contains(classId))
                {
                    this._spsType.ClassesManadatory.Remove(classId);
                }
                else if (this._spsType.ClassesManadatoryMulti.Contains(classId))
                {
                    this._spsType.ClassesManadatoryMulti.Remove(classId);
                }
                else if (this._spsType.ClassesOptional.Contains(classId))
                {
                    this._spsType.ClassesOptional.Remove(classId);
                }
                else if (this._spsType.ClassesOptionalMulti.Contains(classId))
                {
                    this._spsType.ClassesOptionalMulti.Remove(classId);
                }
            }
        }

        /// <summary>
        /// Rows with no action or "insert" are added; rows with "update" are updated. A null action
        /// turns into an empty string, so such a row is only added, never also updated.
        /// </summary>
        private void UpdateRelatedClasses(DataRow rowType)
        {
            DataRow[] relatedClasses = rowType.GetChildRows("BasicSchemaObjectType.RelatedSchemaObjectClass");

            foreach (DataRow relatedClass in relatedClasses)
            {
                Guid classId = (Guid)relatedClass["RelatedSchemaObjectClass"];

                if ((relatedClass.IsNull(this._actionOnTypeToClass)) ||
                    (relatedClass[this._actionOnTypeToClass].ToString() == "insert"))
                {
                    AddClassToType(relatedClass, classId);
                }

                if (relatedClass[this._actionOnTypeToClass].ToString() == "update")
                {
                    UpdateClassInType(relatedClass, classId);
                }
            }

            UpdateMetaInfoClassInType();
        }

        /// <summary>
        /// Same relation and meta-info matching as in InsertType, but each row goes through
        /// UpdateSingleMetaInfoFromXML instead of being added.
        /// </summary>
        private void UpdateMetaInfoClassInType()
        {
            foreach (ObjectAttribute objectAttribute in this._spsType.SchemaObjectType.SchemaObjectClass.AttributeTable)
            {
                if (objectAttribute.ImplementedRelation == null)
                {
                    continue;
                }

                Guid partOfTypeRelationId = objectAttribute.RelationOtherSide.ID;
                SPSRelation spsRelation = this.SchemaBuilder.Relations[objectAttribute.ImplementedRelation.ID];

                DataRow[] dataRows = this._metaInfoTable.Select(
                  String.Format("BelongsToRelationToRelatedClass=Convert('{0}', 'System.Guid')", partOfTypeRelationId));

                foreach (DataRow dataRow in dataRows)
                {
                    UpdateSingleMetaInfoFromXML(dataRow, spsRelation);
                }
            }
        }

        /// <summary>
        /// Cardinality must be given. On-demand loading is refused for mandatory cardinalities, as
        /// in InsertType. The class must exist in the builder.
        /// </summary>
        private void AddClassToType(DataRow rowRelatedClass, Guid classGuid)
        {
            if (rowRelatedClass.IsNull("Cardinality"))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaImporter), "TypeCardinalityValueNotSet");
            }

            Cardinality cardinality = (Cardinality)rowRelatedClass["Cardinality"];
            ProtectionLevel protectionLevel = ProtectionLevel.Custom;
            if (rowRelatedClass.Table.Columns.Contains("ProtectionLevel") && !rowRelatedClass.IsNull("ProtectionLevel"))
            {
                protectionLevel = (ProtectionLevel)(rowRelatedClass["ProtectionLevel"]);
            }

            OnDemandLoad onDemandLoad = OnDemandLoad.Disabled;

            if (rowRelatedClass.Table.Columns.Contains("OnDemandLoad") && !rowRelatedClass.IsNull("OnDemandLoad"))
            {
                onDemandLoad = (OnDemandLoad)rowRelatedClass["OnDemandLoad"];
            }

            if (onDemandLoad == OnDemandLoad.Enabled && (cardinality == Cardinality.One || cardinality == Cardinality.OneOrMany))
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "OnDemandLoadForMandatoryClassInType");
            }

            if (this.SchemaBuilder.Classes.Contains(classGuid))
            {
                SPSClass spsClass = this.SchemaBuilder.Classes[classGuid];

                // A class already in the type is accepted only with its existing cardinality, and
                // its protection and on-demand settings are then overwritten. A different
                // cardinality throws.
                if (!this._spsType.SchemaObjectType.RelatedClasses.Contains(classGuid))
                {
                    switch (cardinality)
                    {
                        case Cardinality.One:

                            this._spsType.ClassesManadatory.Add(spsClass);

                            break;

                        case Cardinality.OneOrMany:

                            this._spsType.ClassesManadatoryMulti.Add(spsClass);

                            break;

                        case Cardinality.ZeroOrOne:

                            this._spsType.ClassesOptional.Add(spsClass);

                            break;

                        case Cardinality.ZeroOrMany:

                            this._spsType.ClassesOptionalMulti.Add(spsClass);

                            break;

                        default:

                            throw new SPSSchemaBuilderException(
                                typeof(SchemaImporter),
                                "TypeIllegalCardinalityValue");
                    }
                }
                else if (this._spsType.SchemaObjectType.GetCardinality(spsClass.SchemaObjectClass) != cardinality)
                {
                    throw new SPSSchemaBuilderException(
                                typeof(SchemaImporter),
                                "TypeWithNameAlreadyContainsClassWithID",
                                classGuid.ToString(),
                                this._spsType.Name);
                }

                this._spsType.SetProtectionLevelForClass(spsClass, protectionLevel);
                this._spsType.SetOnDemandLoadForClass(spsClass, onDemandLoad);

                // Passes Hidden to SetFlag for this class within the type.
                SetFlag(this._spsType, spsClass, SchemaObjectFlag.Hidden);
            }
            else
            {
                throw new SPSSchemaBuilderException(
                    typeof(SchemaImporter),
                    "TypeWithNameClassWithIDNotExists",
                    classGuid.ToString(),
                    this._spsType.Name);
            }
        }

        /// <summary>
        /// Changes protection level and on-demand load of a class already in the type, and leaves
        /// its cardinality unchanged. Each part runs only when its column is present and non-null.
        /// </summary>
        private void UpdateClassInType(DataRow rowRelatedClass, Guid classGuid)
        {
            if (rowRelatedClass.Table.Columns.Contains("ProtectionLevel") && !rowRelatedClass.IsNull("ProtectionLevel"))
            {
                if (this.SchemaBuilder.Classes.Contains(classGuid))
                {
                    if (this._spsType.SchemaObjectType.RelatedClasses.Contains(classGuid))
                    {
                        SPSClass spsClass = this.SchemaBuilder.Classes[classGuid];
                        ProtectionLevel newClassProtection = (ProtectionLevel)(rowRelatedClass["ProtectionLevel"]);

                        // Nothing is checked or written when the level is unchanged.
                        if (this._spsType.GetProtectionLevelForClass(spsClass) != newClassProtection)
                        {
                            // Allow to change protection level of a class in a type to INHERITED,
                            // if the type was custom. Do not allow to change protection level to 
                            // OWNED_BY_VALNONEX.
                            if (SPSDataEngine.Instance().IsProtected)
                            {
                                // On a protected engine a class inside a type may only move to
                                // Custom or NotSet (inherited), and only when the type itself is Custom.
                                if (this._spsType.ProtectionLevel != ProtectionLevel.Custom ||
                                    ((newClassProtection != ProtectionLevel.Custom) && (newClassProtection != ProtectionLevel.NotSet)))
                                {
                                    // For example, if the type is Custom and the class moves to
                                    // NotSet, this is allowed. If the type is not Custom, any
                                    // change throws here.
                                    throw new SPSSchemaBuilderException(typeof(SPSType), "ProtectionLevelChangeClassInTypeNotAllowed");
                                }
                            }

                            this._spsType.SetProtectionLevelForClass(spsClass, newClassProtection);
                        }
                    }
                    else
                    {
                        throw new SPSSchemaBuilderException(
                            typeof(SchemaImporter),
                            "TypeWithNameContainsNoClassWithIDUpdateFails",
                            classGuid.ToString(),
                            this._spsType.Name);
                    }
                }
                else
                {
                    throw new SPSSchemaBuilderException(
                        typeof(SchemaImporter),
                        "TypeWithNameClassWithIDNotExistsUpdateFails",
                        classGuid.ToString(),
                        this._spsType.Name);
                }
            }

            if (rowRelatedClass.Table.Columns.Contains("OnDemandLoad") && !rowRelatedClass.IsNull("OnDemandLoad"))
            {
                OnDemandLoad newOnDemandLoad = (OnDemandLoad)(rowRelatedClass["OnDemandLoad"]);
                ObjectClass spsObjectClass = this.SchemaBuilder.SchemaManager.ObjectClasses[classGuid];
                // The existing cardinality decides whether on-demand loading may be enabled, the
                // same rule that AddClassToType applies to new classes.
                Cardinality oldCardinality = this._spsType.SchemaObjectType.GetCardinality(spsObjectClass);

                if (newOnDemandLoad != this._spsType.SchemaObjectType.GetOnDemandLoad(classGuid))
                {
                    if (newOnDemandLoad == OnDemandLoad.Enabled && (oldCardinality == Cardinality.One || oldCardinality == Cardinality.OneOrMany))
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSType), "OnDemandLoadForMandatoryClassInType");
                    }

                    this._spsType.SetOnDemandLoadForClass(this.SchemaBuilder.Classes[classGuid], newOnDemandLoad);
                }
            }
        }

        /// <summary>
        /// The row must name an autonumber attribute. Digits default to 4 and the prefix to an
        /// empty string.
        /// </summary>
        private void EnableAutonumbering(DataRow rowType)
        {
            if (rowType.IsNull("AutoNumberAttribute"))
            {
                throw new SPSSchemaBuilderException(
                    typeof(SchemaImporter),
                    "TypeAutoNumberAttributeNullForEnableAutonumber");
            }

            Guid attributeId = (Guid)rowType["AutoNumberAttribute"];

            int digitsForAutonumbering = 4;
            string prefix = "";

            if (!rowType.IsNull("AutoNumberDigit"))
            {
                digitsForAutonumbering = (int)rowType["AutoNumberDigit"];
            }

            if (!rowType.IsNull("AutoNumberPrefix"))
            {
                prefix = rowType["AutoNumberPrefix"] as string;
            }

            // The attribute is looked up only in classes with single mandatory cardinality; the
            // first class whose attribute table contains the ID is used, and none found throws.
            ObjectClass autoNumberObjectClass = this._spsType.SchemaObjectType.RelatedClassesSingleMandatory.Find(
                delegate(ObjectClass testclass)
                {
                    return testclass.AttributeTable.Contains(attributeId);
                });

            if (autoNumberObjectClass == null)
            {
                throw new SPSSchemaBuilderException(
                    typeof(SchemaImporter),
                    "TypeAutoNumberAttributeNotInMandatoryClassForEnableAutonumber",
                    this._spsType.Name);
            }

            SPSClass autoNumberClass = this.SchemaBuilder.Classes[autoNumberObjectClass.ID];

            // The attribute object is taken from the builder's class so that the autonumber
            // setting refers to the builder's instance.
            this._spsType.SetAutoNumberAttribute(
                autoNumberClass.AttributeCollection[attributeId], digitsForAutonumbering, prefix);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Removes the type from the builder if present; unknown IDs are ignored. _spsType stays
        /// null, so no membership or permission step follows.
        /// </summary>
        private void DeleteType()
        {
            if (this.SchemaBuilder.Types.Contains(this._typeId))
            {
                this.SchemaBuilder.Types.Remove(this._typeId);
            }
        }

        #endregion

        #endregion
    }
}
