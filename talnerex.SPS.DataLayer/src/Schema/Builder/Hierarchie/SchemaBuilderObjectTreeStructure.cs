/*
 * Creates, recreates and removes the database side of an object tree structure: a generated path
 * class and an optional parent-child class, trigger and helper procedure names built from class
 * and attribute names, connector calls that create those procedures, and schema rule records that
 * register them. The entry points that build store the structure in _objectTreeStructure first,
 * because the Prepare methods and GetStructureRootObjects read it from there rather than taking it
 * as a parameter. Root and lost-and-found IDs are loaded with the structure's expressions and go
 * into both the path and the parent-child data objects. Rules are always deleted by rule type and
 * target, and created again with fresh sequential GUIDs.
 */
using Valnonex.Resources;
using System;
using System.Data;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Builder.Hierarchie
{
    #region SchemaBuilderObjectTreeStructure
    /// <summary>
    /// The SchemaBuilderObjectTreeStructure class 
    /// </summary>
    class SchemaBuilderObjectTreeStructure : SchemaBuilderPublicSchemaClass
    {

        #region Fields

        /// <summary>
        /// Structure being processed, shared by the private helpers. RecreateStructureProcedures,
        /// AddStructure and AddParentChildStructure assign it before anything reads it;
        /// RemoveStructure neither sets nor reads it.
        /// </summary>
        private ObjectTreeStructure             _objectTreeStructure;

        /// <summary>
        /// Deletes structure rules from the database; it is bound to this builder instance by both
        /// constructors.
        /// </summary>
        private readonly SchemaBuilderDbRules   _schemaBuilderDbRules;
        #endregion

        #region Constructors
        /// <summary>
        /// Both constructors differ only in how the base class is set up; each creates its own
        /// rules helper bound to this instance.
        /// </summary>
        internal SchemaBuilderObjectTreeStructure(SchemaManager schemaManager, SPSTransaction spsTransaction, SchemaBuilder schemaBuilder) : base(schemaManager, spsTransaction, schemaBuilder)
        {
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }

        internal SchemaBuilderObjectTreeStructure(SchemaBuilderSchemaClass schemaBuilderSchemaClass) :  base (schemaBuilderSchemaClass)
        {
            _schemaBuilderDbRules = new SchemaBuilderDbRules(this);
        }
        #endregion

        #region RecreateStructureProcedures

        /// <summary>
        /// Recreates the stored procedures.
        /// </summary>
        /// <param name="objectTreeStructure">The object tree structure.</param>
        internal void RecreateStructureProcedures(ObjectTreeStructure objectTreeStructure)
        {
            // Must be set before PrepareDbTreeStructureData, which reads the root expressions from
            // this field.
            _objectTreeStructure = objectTreeStructure;

            // The root lookups run before any rule is dropped, so a root expression that fails or
            // matches no single row throws while the existing triggers and procedures are still in
            // place.
            DbTreeStructureData treeStructureData = PrepareDbTreeStructureData();

            DeleteStructureConstraints(objectTreeStructure.ParentObjectAttribute);
            // Both delete sets run even when no parent-child class exists, because both delete by
            // rule type and target on the attributes and not by name. The two sets differ only in
            // where the delete trigger is removed.
            DeleteParentChildStructureConstraints(objectTreeStructure.ParentObjectAttribute);

            // Reuses the path class the structure already has; no class is created during a
            // recreate.
            CreateStructureConstaints(treeStructureData, _objectTreeStructure.ParentObjectAttribute, _objectTreeStructure.PathClass);

            // Structures without a parent-child class get only the path procedures back.
            if (_objectTreeStructure.ParentChildClass != null)
            {
                // A separate data object is prepared for the parent-child procedures, so the root
                // and lost-and-found queries run a second time.
                DbTreeParentChildStructureData treeParentChildStructureData = PrepareDbTreeParentChildStructureData();
                CreateParentChildStructureConstraints(treeParentChildStructureData, _objectTreeStructure.ParentObjectAttribute, _objectTreeStructure.ParentChildClass);
            }
        }

        #endregion

        #region AddStructure

        internal void AddStructure(ObjectTreeStructure objectTreeStructure)
        {
            // Set first so that the path class name and the later data preparation use this
            // structure.
            _objectTreeStructure = objectTreeStructure;


            // Only the path class creation runs inside this ChangeInhibitor scope on
            // _schemaBuilderHistory; the parent-child class created later in
            // AddParentChildStructure is outside any such scope.
            using (new SchemaBuilderHistory.ChangeInhibitor(_schemaBuilderHistory))
            {
                PathClassBuilder pathClassBuilder = new PathClassBuilder(_objectTreeStructure.Name, this);
                SPSClass createdClass = pathClassBuilder.CreateClass();

                // PathClass must be assigned before CreateStructureConstaints below, which takes
                // its first table name and class name for the procedure names.
                _objectTreeStructure.PathClass = createdClass.SchemaObjectClass;
            }

            DbTreeStructureData treeStructureData = PrepareDbTreeStructureData();

            // The repair and initialize calls use the connector of the table that stores the
            // parent attribute, while CreateStructureConstaints looks up its connector through the
            // first table of the attribute's owning class.
            SchemaDataConnector connector = _objectTreeStructure.ParentObjectAttribute.StoredInSchemaDataAttribute.StoredInSchemaDataTable.StoredIn;

            _schemaBuilderDB.ConnectorAction(connector, delegate (ISchemaCreatorConnector c)
            {
                // Runs before the structure procedures are created, so the repair works on the
                // data as it is before the triggers exist.
                c.RepairTreeStructure(treeStructureData);
            });

            // Creates the triggers and helper procedures and registers them as schema rules; the
            // initialize call below runs only after this.
            CreateStructureConstaints(treeStructureData, _objectTreeStructure.ParentObjectAttribute, _objectTreeStructure.PathClass);

            _schemaBuilderDB.ConnectorAction(connector, delegate (ISchemaCreatorConnector c)
            {
                c.InitializeTreeStructureData(treeStructureData);
            });




            // The structure is written through the write context and only then added to the
            // in-memory collection of the schema manager.
            objectTreeStructure.InsertSelf(_schemaManager.WriteContext);
            _schemaManager.ObjectTreeStructures.Add(objectTreeStructure);

            // The null-conditional chain yields null when SchemaDataSet or the table is missing,
            // and ?? true then proceeds. The parent-child structure is skipped only when the table
            // exists and has no ParentChildClass column.
            if (_schemaManager.SchemaDataSet?.Tables["BasicSchemaObjectTreeStructure"]?.Columns.Contains("ParentChildClass") ?? true)
            {
                AddParentChildStructure(objectTreeStructure);
            }




        }
        #endregion



        #region AddParentChildStructure


        /// <summary>
        /// Also callable on its own for a structure that already has a path class; it creates the
        /// parent-child class, its procedures and rules, fills the data and writes the structure
        /// back.
        /// </summary>
        internal void AddParentChildStructure(ObjectTreeStructure treeStructure)
        {
            _objectTreeStructure = treeStructure;

            // The class is named from the structure name, as the path class is in AddStructure.
            ParentChildClassBuilder parentChildClassBuilder = new ParentChildClassBuilder(_objectTreeStructure.Name, this);
            SPSClass createdClass = parentChildClassBuilder.CreateClass();

            // Must be assigned before CreateParentChildStructureConstraints, which takes the table
            // and class name of this class for its names.
            _objectTreeStructure.ParentChildClass = createdClass.SchemaObjectClass;


            // Root and lost-and-found IDs are looked up again here, as for the path data.
            DbTreeParentChildStructureData treeStructureData = PrepareDbTreeParentChildStructureData();

            CreateParentChildStructureConstraints(treeStructureData, _objectTreeStructure.ParentObjectAttribute, _objectTreeStructure.ParentChildClass);



            // Initialization runs on the connector of the first table of the parent attribute's
            // owning class, the same connector used to create the procedures.
            _schemaBuilderDB.ConnectorAction(_objectTreeStructure.ParentObjectAttribute.BelongsToSchemaObjectClass.FirstTable.StoredIn, delegate (ISchemaCreatorConnector connector)
            {
                connector.InitializeParentChildTreeStructureData(treeStructureData);
            });

            // UpdateSelf rather than InsertSelf: inside AddStructure the structure was inserted
            // before this call, and here only the new ParentChildClass is written back.
            treeStructure.UpdateSelf(_schemaManager.WriteContext);
        }



        /// <summary>
        /// Order matters: names are set on the data object first, the connector then creates the
        /// procedures from it, and registration afterwards reads the Db-prefixed names from the
        /// same object together with the names set here.
        /// </summary>
        internal void CreateParentChildStructureConstraints(DbTreeParentChildStructureData treeStructureData, ObjectAttribute parentObjectAttribute, ObjectClass parentChildObjectClass)
        {
            PrepareParentChildConstraintsNames(treeStructureData, parentChildObjectClass, parentObjectAttribute);

            _schemaBuilderDB.ConnectorAction(parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable.StoredIn, delegate (ISchemaCreatorConnector connector)
            {
                connector.CreateTreeParentChildStructureProcedures(treeStructureData);
            });

            AddParentChildStructureConstraintsToSchema(treeStructureData, parentObjectAttribute);
        }

        /// <summary>
        /// Every name is prefix + class name + "_" + attribute name. For a parent-child class
        /// "NodePC" and attribute "Parent": insert trigger "TR_STR_I_NodePC_Parent", fill procedure
        /// "usp_STR_Fill_NodePC_Parent".
        /// </summary>
        private void PrepareParentChildConstraintsNames(DbTreeParentChildStructureData parentStructureData, ObjectClass parentChildObjectClass, ObjectAttribute parentObjectAttribute)
        {
            // The connector receives the physical table name of the parent-child class through
            // this property.
            parentStructureData.ParentChildClassTableName = parentChildObjectClass.FirstTable.Name;

            parentStructureData.TriggerInsertName = "TR_STR_I_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;
            parentStructureData.TriggerUpdateName = "TR_STR_U_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;
            parentStructureData.TriggerDeleteName = "TR_STR_D_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;

            parentStructureData.InsertProcedureName = "usp_STR_Insert_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;
            parentStructureData.UpdateProcedureName = "usp_STR_Update_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;
            parentStructureData.DeleteProcedureName = "usp_STR_Delete_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;
            parentStructureData.FillParentChildTableProcedureName = "usp_STR_Fill_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.Name;

            // When the attribute points back to its own class, no base insert trigger name is set.
            // Otherwise the name ends with the other side's first table name instead of the
            // attribute name.
            if (parentObjectAttribute.BelongsToSchemaObjectClass != parentObjectAttribute.RelationOtherSide)
            {
                parentStructureData.TriggerBaseInsertName = "TR_STR_I_" + parentChildObjectClass.Name + "_" + parentObjectAttribute.RelationOtherSide.FirstTable.Name;
            }
        }

        #endregion

        #region DeleteStructureConstraints

        /// <summary>
        /// Deletes the parent child structure constraints.
        /// </summary>
        /// <param name="parentObjectAttribute">The parent object attribute.</param>
        internal void DeleteParentChildStructureConstraints(ObjectAttribute parentObjectAttribute)
        {
            // Parent rules sit on the stored attribute of the parent reference; child rules sit on
            // the stored attribute of the other side's IDForVirtualRelation.
            SchemaDataAttribute parentAttribute = parentObjectAttribute.StoredInSchemaDataAttribute;
            SchemaDataAttribute childAttribute = parentObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.StoredInSchemaDataAttribute;

            // Each call removes the rules of one type with target Structure for the given class
            // and attribute, so both sets of triggers and procedures of that type go at once.
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.HelperFunction, SchemaRuleTarget.Structure);
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.InsertTrigger, SchemaRuleTarget.Structure);
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.RelationAttributeOtherSide.BelongsToSchemaObjectClass, childAttribute, RuleType.InsertTrigger, SchemaRuleTarget.Structure);
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.UpdateTrigger, SchemaRuleTarget.Structure);
            // The delete trigger is removed from the other side's class and child attribute, where
            // AddParentChildStructureConstraintsToSchema registers it.
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.RelationAttributeOtherSide.BelongsToSchemaObjectClass, childAttribute, RuleType.DeleteTrigger, SchemaRuleTarget.Structure);
        }


        /// <summary>
        /// Adds the structure constraints to schema.
        /// </summary>
        /// <param name="pathTreeStructureData">The structure data.</param>
        /// <param name="parentObjectAttribute">The object attribute.</param>
        private void AddParentChildStructureConstraintsToSchema(DbTreeParentChildStructureData pathTreeStructureData, ObjectAttribute parentObjectAttribute)
        {
            // Each rule gets a new sequential SQL GUID, the logical name, the database name, the
            // owning table and attribute, and target Structure. The update and insert triggers sit
            // on the first table of the parent attribute's class.
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerUpdateName, pathTreeStructureData.DbTriggerUpdateName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.UpdateTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerInsertName, pathTreeStructureData.DbTriggerInsertName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.InsertTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);

            // The base insert rule is registered only when its database name is filled; it sits on
            // the other side's first table and child attribute.
            if (!string.IsNullOrEmpty(pathTreeStructureData.DbTriggerBaseInsertName)) //Extra Basisinsert wenn Wert an Deriveat gespeichert ist.
            {
                SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerBaseInsertName, pathTreeStructureData.DbTriggerBaseInsertName, parentObjectAttribute.RelationOtherSide.FirstTable, parentObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.StoredInSchemaDataAttribute, null, RuleType.InsertTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
            }

            // Unlike in the path structure, the delete trigger rule is registered on the other
            // side's first table and child attribute.
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerDeleteName, pathTreeStructureData.DbTriggerDeleteName, parentObjectAttribute.RelationOtherSide.FirstTable, parentObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.StoredInSchemaDataAttribute, null, RuleType.DeleteTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);

            // The three helper procedures are all registered as HelperFunction rules on the parent
            // attribute.
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.InsertProcedureName, pathTreeStructureData.DbInsertProcedureName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.HelperFunction, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.UpdateProcedureName, pathTreeStructureData.DbUpdateProcedureName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.HelperFunction, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.DeleteProcedureName, pathTreeStructureData.DbDeleteProcedureName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.HelperFunction, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
        }
        #endregion

        #region PrepareStructureData

        /// <summary>
        /// Prepares the parent child structure data.
        /// Bestimmt die ParentData anhand der Localisations aus den SchemaObjects
        /// </summary>
        /// <returns></returns>
        private DbTreeParentChildStructureData PrepareDbTreeParentChildStructureData()
        {
            // The four IDs come from the current _objectTreeStructure, so the field must be set
            // before this is called.
            GetStructureRootObjects(out var curRootId, out var curRootAsParentId, out var curLostAndFoundId, out var curLostAndFoundAsParentId);

            var data = new DbTreeParentChildStructureData(curRootId,
                curRootAsParentId,
                curLostAndFoundId,
                curLostAndFoundAsParentId,
                _objectTreeStructure);

            return data;
        }


        /// <summary>
        /// Prepares the Data for the stored database procedures.
        /// </summary>
        /// <returns></returns>
        private DbTreeStructureData PrepareDbTreeStructureData()
        {
            // Same lookups as for the parent-child data; only the type of the returned data object
            // differs.
            GetStructureRootObjects(out var curRootId, out var curRootAsParentId, out var curLostAndFoundId, out var curLostAndFoundAsParentId);

            DbTreeStructureData data = new DbTreeStructureData(curRootId,
                curRootAsParentId,
                curLostAndFoundId,
                curLostAndFoundAsParentId,
                _objectTreeStructure);
            return data;
        }
        #endregion

        #region CreateStructureConstaints


        /// <summary>
        /// Creates the structure constaints.
        /// </summary>
        /// <param name="pathTreeStructureData">The structure data.</param>
        /// <param name="parentObjectAttribute">The object attribute.</param>
        /// <param name="pathObjectClass">The object class.</param>
        internal void CreateStructureConstaints(DbTreeStructureData pathTreeStructureData, ObjectAttribute parentObjectAttribute, ObjectClass pathObjectClass)
        {
            // The names must be set before the connector call, which creates the procedures from
            // this data object; the rules are registered only after the procedures exist.
            PrepareConstraintsNames(pathTreeStructureData, pathObjectClass, parentObjectAttribute);
            _schemaBuilderDB.ConnectorAction(parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable.StoredIn, delegate (ISchemaCreatorConnector connector)
            {
                connector.CreateTreeStructureProcedures(pathTreeStructureData);
            });
            AddStructureConstraintsToSchema(pathTreeStructureData, parentObjectAttribute);
        }
        #endregion


        #region PrepareConstraintsNames
        /// <summary>
        /// For a path class "NodePath" and attribute "Parent": insert/update trigger
        /// "TR_STR_UI_NodePath_Parent", delete trigger "TR_STR_D_NodePath_Parent", path stack
        /// procedure "usp_PathStack_NodePath_Parent". The delete prefix matches the parent-child
        /// one; the names differ only through the class name.
        /// </summary>
        private void PrepareConstraintsNames(DbTreeStructureData pathTreeStructureData, ObjectClass pathObjectClass, ObjectAttribute parentObjectAttribute)
        {
            // The physical table of the path class is passed to the connector with the names.
            pathTreeStructureData.PathClassTableName = pathObjectClass.FirstTable.Name;

            pathTreeStructureData.TriggerInsertUpdateName = "TR_STR_UI_" + pathObjectClass.Name + "_" + parentObjectAttribute.Name;
            pathTreeStructureData.TriggerDeleteName = "TR_STR_D_" + pathObjectClass.Name + "_" + parentObjectAttribute.Name;

            pathTreeStructureData.SingleInsertName = "usp_SingleInsert_" + pathObjectClass.Name + "_" + parentObjectAttribute.Name;
            pathTreeStructureData.UpdatePathStackName = "usp_PathStack_" + pathObjectClass.Name + "_" + parentObjectAttribute.Name;

            // As in the parent-child naming, a self-referencing attribute gets no base insert
            // trigger name.
            if (parentObjectAttribute.BelongsToSchemaObjectClass != parentObjectAttribute.RelationOtherSide)
            {
                pathTreeStructureData.TriggerBaseInsertName = "TR_STR_I_" + pathObjectClass.Name + "_" + parentObjectAttribute.RelationOtherSide.FirstTable.Name;
            }
        }
        #endregion

        #region AddStructureConstraintsToSchema


        /// <summary>
        /// Adds the structure constraints to schema.
        /// </summary>
        /// <param name="pathTreeStructureData">The structure data.</param>
        /// <param name="parentObjectAttribute">The object attribute.</param>
        private void AddStructureConstraintsToSchema(DbTreeStructureData pathTreeStructureData, ObjectAttribute parentObjectAttribute)
        {
            // The combined insert/update trigger is registered once, with rule type InsertTrigger
            // only.
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerInsertUpdateName, pathTreeStructureData.DbTriggerInsertUpdateName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.InsertTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);

            // Only when a base insert name is filled is a rule added on the other side's first
            // table, attached to the child ID attribute.
            if (!string.IsNullOrEmpty(pathTreeStructureData.DbTriggerBaseInsertName)) //ExtraRule für BaseInsert, wenn Path am DeriveAt gespeichert wird
            {
                SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerBaseInsertName, pathTreeStructureData.DbTriggerBaseInsertName, parentObjectAttribute.RelationOtherSide.FirstTable, parentObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.StoredInSchemaDataAttribute, null, RuleType.InsertTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
            }

            // The path delete trigger is registered on the parent attribute's own table, matching
            // the DeleteTrigger removal in DeleteStructureConstraints.
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.TriggerDeleteName, pathTreeStructureData.DbTriggerDeleteName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.DeleteTrigger, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);

            // The single-insert and path-stack procedures are both registered as HelperFunction
            // rules.
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.SingleInsertName, pathTreeStructureData.DbSingleInsertName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.HelperFunction, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
            SchemaDataTableRule.CreateNewDataTableRule(SequentialGuid.NewSqlGuid(), pathTreeStructureData.UpdatePathStackName, pathTreeStructureData.DbUpdatePathStackName, parentObjectAttribute.BelongsToSchemaObjectClass.FirstTable, parentObjectAttribute.StoredInSchemaDataAttribute, null, RuleType.HelperFunction, SchemaRuleTarget.Structure, _schemaManager.WriteContext, _schemaManager);
        }
        #endregion

        #region GetStructureRootObjects

        /// <summary>
        /// Gets the structure root objects.
        /// </summary>
        /// <param name="rootId">The root unique identifier.</param>
        /// <param name="rootAsParentId">The root unique identifier for AsParent</param>
        /// <param name="lostAndFoundId">The lost and found unique identifier.</param>
        /// <param name="lostAndFoundAsParentId">The lost and found unique identifier for AsParent</param>
        private void GetStructureRootObjects(out Guid rootId, out Guid rootAsParentId, out Guid lostAndFoundId, out Guid lostAndFoundAsParentId)
        {
            // With no root expression, all four IDs end up Guid.Empty: root is set to empty here,
            // and lost-and-found falls back to root below.
            if (!string.IsNullOrEmpty(_objectTreeStructure.RootAsql))
            {
                try
                {
                    // Loads the object's ID and, as RootAsParent, the ID of the related object on
                    // the relation's other side.
                    string sql = "ID, T(" + _objectTreeStructure.ParentObjectAttribute.RelationOtherSide.Name + ").ID as RootAsParent";
                    // The expression is evaluated in the type context of the structure's object
                    // type, unsecured and as an internal request.
                    DataTable dt = FragmentRequestBase.SimpleLoad(_objectTreeStructure.ParentObjectAttribute.BelongsToSchemaObjectClass.ID, sql, "TypeContext(" + _objectTreeStructure.ForObjectType.Name + ")." + _objectTreeStructure.RootAsql, _commandBuilder.SPSTransaction, IsSecured.Unsecured, RequestType.Internal);

                    // Exactly one match is required; zero rows and two or more rows both throw
                    // RootObjectNotFound.
                    if (dt.Rows.Count != 1)
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectTreeStructure), "RootObjectNotFound");
                    }

                    rootId = (Guid)dt.Rows[0]["ID"];

                    // A root without a related object on the other side cannot serve as parent and
                    // is rejected.
                    if (dt.Rows[0].IsNull("RootAsParent"))
                    {
                        throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectTreeStructure), "NoValidParentRoot");
                    }

                    rootAsParentId = (Guid)dt.Rows[0]["RootAsParent"];
                }
                catch (ExpressionParserException e)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectTreeStructure), e, "RootValidation");
                }
            }
            else
            {
                rootId = Guid.Empty;
                rootAsParentId = Guid.Empty;
            }

            // Lost-and-found is looked up only when both expressions are set; a lost-and-found
            // expression without a root expression is ignored.
            if (!string.IsNullOrEmpty(_objectTreeStructure.RootAsql) && !string.IsNullOrEmpty(_objectTreeStructure.LostAndFoundAsql))
            {
                string sql = "ID, T(" + _objectTreeStructure.ParentObjectAttribute.RelationOtherSide.Name + ").ID as RootAsParent";
                // No try block here, so a parser error in the lost-and-found expression propagates
                // unwrapped.
                DataTable dt = FragmentRequestBase.SimpleLoad(_objectTreeStructure.ParentObjectAttribute.BelongsToSchemaObjectClass.ID, sql, "TypeContext(" + _objectTreeStructure.ForObjectType.Name + ")." + _objectTreeStructure.LostAndFoundAsql, _commandBuilder.SPSTransaction, IsSecured.Unsecured, RequestType.Internal);

                // No match or a missing parent ID falls back to the root IDs. There is no count
                // check here: with three matching rows the first row is used.
                if (dt.Rows.Count == 0 || dt.Rows[0].IsNull("RootAsParent"))
                {
                    lostAndFoundId = rootId;
                    lostAndFoundAsParentId = rootAsParentId;
                }
                else
                {
                    lostAndFoundId = (Guid)dt.Rows[0]["ID"];
                    lostAndFoundAsParentId = (Guid)dt.Rows[0]["RootAsParent"];
                }
            }
            else
            {
                // Without a lost-and-found lookup, both lost-and-found IDs equal the root IDs,
                // which are Guid.Empty when no root expression is set.
                lostAndFoundId = rootId;
                lostAndFoundAsParentId = rootAsParentId;
            }
        }
        #endregion

        #region RemoveStructure
        /// <summary>
        /// Order: database rules first, then the generated classes, then the structure record and
        /// its in-memory entry.
        /// </summary>
        internal void RemoveStructure(ObjectTreeStructure objectTreeStructure)
        {
            // Both delete sets run, whether or not the structure has a parent-child class.
            DeleteStructureConstraints(objectTreeStructure.ParentObjectAttribute);
            DeleteParentChildStructureConstraints(objectTreeStructure.ParentObjectAttribute);


            #region Klasse removen.
            // The SPSClass is looked up by ID in the builder's collection, so it must be read
            // before RemoveOnlyFromCollection drops the entry.
            _schemaBuilderObjectClass.RemoveSPSClass(_schemaBuilder.Classes[objectTreeStructure.PathClass.ID]);
            _schemaBuilder.Classes.RemoveOnlyFromCollection(objectTreeStructure.PathClass.ID);

            // The parent-child class is optional and removed only when the structure has one.
            if (objectTreeStructure.ParentChildClass != null)
            {
                _schemaBuilderObjectClass.RemoveSPSClass(_schemaBuilder.Classes[objectTreeStructure.ParentChildClass.ID]);
                _schemaBuilder.Classes.RemoveOnlyFromCollection(objectTreeStructure.ParentChildClass.ID);
            }
            #endregion

            // Deleted through the write context first, then removed by ID from the manager's
            // collection.
            objectTreeStructure.DeleteSelf(_schemaManager.WriteContext);
            _schemaManager.ObjectTreeStructures.Remove(objectTreeStructure.ID);
        }
        #endregion

        #region DeleteStructureConstraints


        /// <summary>
        /// Deletes the structure constraints.
        /// </summary>
        /// <param name="parentObjectAttribute">The parent object attribute.</param>
        internal void DeleteStructureConstraints(ObjectAttribute parentObjectAttribute)
        {
            // Same attribute lookup as in DeleteParentChildStructureConstraints; the path rules
            // sit on the same attributes.
            SchemaDataAttribute parentAttribute = parentObjectAttribute.StoredInSchemaDataAttribute;
            SchemaDataAttribute childAttribute = parentObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.StoredInSchemaDataAttribute;

            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.HelperFunction, SchemaRuleTarget.Structure);
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.InsertTrigger, SchemaRuleTarget.Structure);
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.RelationAttributeOtherSide.BelongsToSchemaObjectClass, childAttribute, RuleType.InsertTrigger, SchemaRuleTarget.Structure);
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.UpdateTrigger, SchemaRuleTarget.Structure);
            // The path delete trigger is removed from the parent's own class and attribute, where
            // AddStructureConstraintsToSchema registers it.
            _schemaBuilderDbRules.DeleteRuleFromDb(parentObjectAttribute.BelongsToSchemaObjectClass, parentAttribute, RuleType.DeleteTrigger, SchemaRuleTarget.Structure);
        }
        #endregion
    }
    #endregion
}
