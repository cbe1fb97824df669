using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
#if PortableBuild
#endif

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    ///   SchemaBuilderDbRules handles all rules in the SchemaDefinitionDb.
    /// </summary>
    internal class SchemaBuilderDbRules : SchemaBuilderDbCore
    {
        /// <summary>
        ///   Initialize a new instance of the
        ///   class.
        /// </summary>
        /// <param name="schemaManager"> Actual schema manager instance.</param>
        /// <param name="commandBuilder">Actual command builder instance.</param>
        public SchemaBuilderDbRules(SchemaManager schemaManager, QueryCommandBuilder commandBuilder)
            : base(schemaManager, commandBuilder)
        {
        }

        /// <summary>
        ///   Initialize a new instance of the
        ///   class.
        /// </summary>
        /// <param name="classBuilder"> The actual class builder instance.</param>
        public SchemaBuilderDbRules(SchemaBuilderSchemaClass classBuilder)
            : base(classBuilder.SchemaManager, classBuilder.CommandBuilder)
        {
        }

        internal void DeleteCommonTriggersFromDb(ObjectClass objectClass, SchemaDataConnector connector)
        {
            DeleteRuleFromDb(objectClass, RuleType.InsteadInsertTrigger, SchemaRuleTarget.CommonClass);
            DeleteRuleFromDb(objectClass, RuleType.InsteadUpdateTrigger, SchemaRuleTarget.CommonClass);
            DeleteRuleFromDb(objectClass, RuleType.InsteadDeleteTrigger, SchemaRuleTarget.CommonClass);
        }

        internal void AddTypeCommonConstraintToDb(
            ObjectType objectType, SchemaDataConnector connector)
        {
            //Delete common constraint for type first
            DeleteTypeCommonContraintFromDb(objectType, connector);

            var relatedCommonClasses = new ArrayList();

            foreach (var relatedClass in objectType.RelatedClasses)
            {
                if (relatedClass.ClassType == ObjectClassType.CustomCommonClass || relatedClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
                {
                    relatedCommonClasses.Add(relatedClass);
                }
            }

            if (relatedCommonClasses.Count == 0)
            {
                return;
            }

            //get all tables and assoziate it with a typeID
            var classTables = new string[relatedCommonClasses.Count];

            var i = 0;

            foreach (ObjectClass relatedCommonClass in relatedCommonClasses)
            {
                classTables[i] = relatedCommonClass.FirstTable.Name;
                i++;
            }

            var typeObjectClass = objectType.SchemaObjectClass;

            const string deleteTriggerName = "TR_DCT_";
            var dbTriggerName = deleteTriggerName + typeObjectClass.Name;


            string cmd = ConnectorFunction(typeObjectClass.FirstTable.StoredIn, c =>
                                                                               c.CreateTypeDeleteTrigger(typeObjectClass.FirstTable.Name, objectType.ID, classTables,
                                                                                                            "UsedInType", "TypeID", dbTriggerName));


            //Now add the trigger to our internal schema

            SchemaDataTableRule.CreateNewDataTableRule(
                SequentialGuid.NewSqlGuid(),
                dbTriggerName,
                cmd,
                typeObjectClass.FirstTable,
                null,
                null,
                RuleType.InsteadDeleteTrigger,
                SchemaRuleTarget.CommonClass,
                _schemaManager.WriteContext,
                _schemaManager);
        }

        internal void DeleteTypeCommonContraintFromDb(ObjectType objectType, SchemaDataConnector connector)
        {
            DeleteRuleFromDb(objectType.SchemaObjectClass, RuleType.InsteadDeleteTrigger, SchemaRuleTarget.CommonClass);
        }


        internal void AddCommonRulesToDb(ObjectClass objectClass, bool forceContraintDeletion, SchemaDataConnector connector)
        {
            SecuritySchema securitySchema = null;

            if (_schemaManager.IsSecurityInitialized)
            {
                securitySchema = _schemaManager.SecurityManager.SecuritySchema;
            }

            AddCommonTriggersToDb(objectClass, securitySchema, connector);

            AddCommonConstraintsToDb(objectClass, forceContraintDeletion, connector);
        }

        internal void AddCommonTriggersToDb(ObjectClass objectClass, SecuritySchema securitySchema, SchemaDataConnector connector)
        {
            DeleteCommonTriggersFromDb(objectClass, connector);



            if (objectClass.UsedInTypeTable.Count == 0)
            {
                return;
            }

            const string insertTrigerName = "TR_ICT_";

            var insertTriggerName = insertTrigerName + objectClass.Name;

            var usedInTypeColumnName =
                objectClass.ClassType == ObjectClassType.CustomCommonClass ? "UsedInType" : "ID";

            SchemaDefinitionSecurityStructure securityStructure =
                SecurityStructureBuilder.CreateSchemaSecurityStructure(securitySchema, objectClass);

            SchemaDataTable classTable = objectClass.FirstTable;

            var columns = objectClass.AttributeTable
                .Where(attribute => attribute.IsUsedInCommonConstraints)
                .Select(attribute => attribute.StoredInSchemaDataAttribute.Name).ToList();

            var typeArrayList = new SchemaDefinitionCommonClassType[objectClass.UsedInTypeTable.Count];

            int i = 0;

            foreach (ObjectType type in objectClass.UsedInTypeTable)
            {
                typeArrayList[i] = new SchemaDefinitionCommonClassType(type.SchemaObjectClass.FirstTable.Name, type.ID);
                i++;
            }

            string cmd = ConnectorFunction(connector, c => c.CreateCommonClassInsertTrigger(classTable.Name, typeArrayList, columns, usedInTypeColumnName, securityStructure, insertTriggerName));

            //Now add Insert Instead of Trigger to our internal schema

            SchemaDataTableRule.CreateNewDataTableRule(
                SequentialGuid.NewSqlGuid(),
                insertTriggerName,
                cmd,
                classTable,
                null,
                null,
                RuleType.InsteadInsertTrigger,
                SchemaRuleTarget.CommonClass,
                _schemaManager.WriteContext,
                _schemaManager);

            //Now add Update Instead Of Trigger to our instance
            const string updateTriggerStr = "TR_UCT_";

            var updateTriggerName = updateTriggerStr + objectClass.Name;
            string cmdUpdate = ConnectorFunction(connector, c => c.CreateCommonClassUpdateTrigger(classTable.Name, typeArrayList, columns, usedInTypeColumnName, securityStructure, updateTriggerName));

            //Now add the trigger to our internal schema

            SchemaDataTableRule.CreateNewDataTableRule(
                SequentialGuid.NewSqlGuid(),
                updateTriggerName,
                cmdUpdate,
                classTable,
                null,
                null,
                RuleType.InsteadUpdateTrigger,
                SchemaRuleTarget.CommonClass,
                _schemaManager.WriteContext,
                _schemaManager);

        }

        internal void AddCommonConstraintsToDb(ObjectClass objectClass, bool forceContraintDeletion, SchemaDataConnector connector)
        {
            var fieldExists = ConnectorFunction(connector, c => c.ConstraintFunctionExists(objectClass.ID));

            if (!forceContraintDeletion)
            {
                if (!fieldExists)
                {
                    forceContraintDeletion = true;
                }
            }

            if (forceContraintDeletion)
            {
                DeleteRuleFromDb(objectClass, RuleType.Constraint, SchemaRuleTarget.CommonClass);
            }

            if (objectClass.UsedInTypeTable.Count == 0)
            {
                return;
            }


            SchemaDataTable classTable = objectClass.FirstTable;

            var typesArray = new SchemaDefinitionCommonClassType[objectClass.UsedInTypeTable.Count];
            int i = 0;

            foreach (ObjectType type in objectClass.UsedInTypeTable)
            {
                typesArray[i] = new SchemaDefinitionCommonClassType(type.SchemaObjectClass.FirstTable.Name, type.ID);
                i++;
            }

            if (forceContraintDeletion)
            {
                //Add Field check constraint (to make sure that type contains type id)
                const string fieldCheckConstraintStr = "CK_CommonClass_TypeID_UsedInType_";

                var constraintName = fieldCheckConstraintStr + objectClass.Name;

                string cmdField;
                if (objectClass.ClassType == ObjectClassType.SimpleCustomCommonClass || objectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                {
                    cmdField = ConnectorFunction(connector, c => c.CreateSimpleCommonClassConstraint(classTable.Name, objectClass.ID, typesArray, constraintName));
                }
                else
                {
                    cmdField = ConnectorFunction(connector, c => c.CreateCommonClassConstraint(classTable.Name, objectClass.ID, typesArray, constraintName));
                }
                SchemaDataTableRule.CreateNewDataTableRule(
                    SequentialGuid.NewSqlGuid(),
                    constraintName,
                    cmdField,
                    classTable,
                    null,
                    null,
                    RuleType.Constraint,
                    SchemaRuleTarget.CommonClass,
                    _schemaManager.WriteContext,
                    _schemaManager);
            }
        }

        internal void RemoveAutoNumberTriggerFromDb(ObjectType objectType, ObjectAttribute autoNumberAttribute, SchemaDataConnector connector)
        {
            var autoNumberDataAttribute = autoNumberAttribute.StoredInSchemaDataAttribute;
            DeleteRuleFromDb(autoNumberAttribute.BelongsToSchemaObjectClass, autoNumberDataAttribute, objectType, RuleType.InsertTrigger, SchemaRuleTarget.AutoNumber);
            DeleteRuleFromDb(objectType.SchemaObjectClass, null, objectType, RuleType.InsertTrigger, SchemaRuleTarget.AutoNumber);
        }

        internal void RefreshAutoNumberTriggerInDb(ObjectType objectType, ObjectAttribute autoNumberAttribute, SchemaDataConnector connector)
        {
            RefreshAutoNumberTriggerInDb(objectType.SchemaObjectClass.FirstTable, objectType, "AutoNumber-Base", autoNumberAttribute, connector);
        }

        internal void AddSequence(ObjectType objectType, long seed, SchemaDataConnector connector)
        {
            string sequenceName = string.Format("SEQ-{0}", objectType.ID);

            ConnectorAction(connector, c => c.CreateSequence(seed, sequenceName));

            //create sequence rule
            SchemaDataTableRule.CreateNewDataTableRule(
                SequentialGuid.NewSqlGuid(),
                sequenceName,
                sequenceName,
                objectType.SchemaObjectClass.FirstTable,
                null,
                objectType,
                RuleType.Sequence,
                SchemaRuleTarget.AutoNumber,
                _schemaManager.WriteContext,
                _schemaManager);
        }

        internal void RemoveSequence(ObjectType objectType, SchemaDataConnector connector)
        {
            DeleteRuleFromDb(objectType.SchemaObjectClass, RuleType.Sequence, SchemaRuleTarget.AutoNumber);
        }

        internal void RefreshAutoNumberTriggerInDb(
            SchemaDataTable typeClassDataTable,
            ObjectType objectType,
            string typeClassAutoNumberColumn, ObjectAttribute autoNumberAttribute, SchemaDataConnector connector)
        {
            var digits = objectType.AutoNumberDigits;
            var prefix = objectType.AutoNumberPrefix;
            string sequenceName = null;

            SchemaDataTableRule dataRule = typeClassDataTable.DataTableRules.FindRuleType(RuleType.Sequence, SchemaRuleTarget.AutoNumber);

            if (dataRule != null) sequenceName = dataRule.DbName;

            var autoNumberDataAttribute = autoNumberAttribute.StoredInSchemaDataAttribute;

            //First remove Trigger from internal schema definition in DB
            DeleteRuleFromDb(autoNumberAttribute.BelongsToSchemaObjectClass, autoNumberDataAttribute, objectType, RuleType.InsertTrigger, SchemaRuleTarget.AutoNumber);
            DeleteRuleFromDb(objectType.SchemaObjectClass, null, objectType, RuleType.InsertTrigger, SchemaRuleTarget.AutoNumber);

            var typeClassTableName = typeClassDataTable.Name;

            const string typeTableTrigger = "TR_PL_ANT_";
            const string classTableTrigger = "TR_PL_ANC_";

            var dbTypeTableTriggerName = typeTableTrigger + objectType.Name;

            var dbClassTableTriggerName = classTableTrigger + objectType.Name;

            ConnectorAction(connector, c => c.CreateAutoNumberInsertTriggers(autoNumberDataAttribute.StoredInSchemaDataTable.Name,
                                        autoNumberDataAttribute.Name,
                                        objectType.GetUsedInTypeColumnName(autoNumberAttribute.BelongsToSchemaObjectClass),
                                        typeClassTableName, typeClassAutoNumberColumn,
                                        prefix, digits, sequenceName, ref dbTypeTableTriggerName, ref dbClassTableTriggerName));

            //Now add the trigger rule to our internal schema
            if (!string.IsNullOrEmpty(dbTypeTableTriggerName))
            {
                SchemaDataTableRule.CreateNewDataTableRule(
                    SequentialGuid.NewSqlGuid(),
                    dbTypeTableTriggerName,
                    dbTypeTableTriggerName,
                    objectType.SchemaObjectClass.FirstTable,
                    null,
                    objectType,
                    RuleType.InsertTrigger,
                    SchemaRuleTarget.AutoNumber,
                    _schemaManager.WriteContext,
                    _schemaManager);
            }
            
            SchemaDataTableRule.CreateNewDataTableRule(
                SequentialGuid.NewSqlGuid(),
                dbClassTableTriggerName,
                dbClassTableTriggerName,
                autoNumberDataAttribute.StoredInSchemaDataTable,
                autoNumberDataAttribute,
                objectType,
                RuleType.InsertTrigger,
                SchemaRuleTarget.AutoNumber,
                _schemaManager.WriteContext,
                _schemaManager);
        }

        internal void AddHistoryTriggerToDb(string dbSchemaName, string className, ObjectClass objectClass, List<string> columns, List<string> mandatoryColumns, List<string> updateCheckColumns, SchemaDataConnector connector)
        {
            DeleteHistoryTriggerFromDb(objectClass);

            SchemaDataTable classTable = objectClass.FirstTable;


            var dbTriggerName = new[]
                                 {
                                    "TR_HI_" + className,
                                    "TR_HD_" + className,
                                    "TR_HU_" + className
                                 };

            var types = new[]
                                 {
                                    RuleType.InsertTrigger,
                                    RuleType.DeleteTrigger,
                                    RuleType.UpdateTrigger
                                 };

            ConnectorAction(connector, c => c.CreateHistoryTriggers(
                                        className,
                                        dbSchemaName,
                                        classTable.Name,
                                        columns,
                                        mandatoryColumns,
                                        updateCheckColumns,
                                        types,
                                        dbTriggerName
                                        ));

            //Now add the trigger to our internal schema

            for (var i = 0; i < 3; i++)
            {
                SchemaDataTableRule.CreateNewDataTableRule(
                                SequentialGuid.NewSqlGuid(),
                                dbTriggerName[i],
                                dbTriggerName[i],
                                classTable,
                                null,
                                null,
                                types[i],
                                SchemaRuleTarget.History,
                                _schemaManager.WriteContext,
                                _schemaManager);
            }
        }

        internal void DeleteHistoryTriggerFromDb(ObjectClass objectClass)
        {
            DeleteRuleFromDb(objectClass, RuleType.InsertTrigger, SchemaRuleTarget.History);
            DeleteRuleFromDb(objectClass, RuleType.DeleteTrigger, SchemaRuleTarget.History);
            DeleteRuleFromDb(objectClass, RuleType.UpdateTrigger, SchemaRuleTarget.History);
        }

        internal void DeleteRuleFromDb(ObjectClass objectClass, RuleType ruleType, SchemaRuleTarget schemaRuleTarget)
        {
            DeleteRuleFromDb(objectClass, null, ruleType, schemaRuleTarget);
        }

        public void DeleteRuleFromDb(ObjectClass objectClass, SchemaDataAttribute dataAttribute, RuleType ruleType, SchemaRuleTarget schemaRuleTarget)
        {
            DeleteRuleFromDb(objectClass, dataAttribute, null, ruleType, schemaRuleTarget);
        }

        private void DeleteRuleFromDb(ObjectClass objectClass, SchemaDataAttribute dataAttribute, ObjectType objectType, RuleType ruleType, SchemaRuleTarget schemaRuleTarget)
        {
            SchemaDataTable classTable = objectClass.FirstTable;

            SchemaDataTableRule dataRule;

            do
            {
                if (dataAttribute == null)
                {
                    dataRule = classTable.DataTableRules.FindRuleType(ruleType, schemaRuleTarget);
                }
                else
                {
                    dataRule = classTable.DataTableRules.FindRuleType(ruleType, schemaRuleTarget, dataAttribute, objectType);
                }


                if (dataRule != null)
                {
                    var dbRuleName = dataRule.DbName;
                    switch (schemaRuleTarget)
                    {
                        case SchemaRuleTarget.History:
                        case SchemaRuleTarget.AutoNumber:
                            if (ruleType == RuleType.Sequence)
                            {
                                ConnectorAction(classTable.StoredIn, c => c.DropSequence(dbRuleName));
                            }
                            else
                            {
                                ConnectorAction(classTable.StoredIn, c => c.DropTrigger(dbRuleName));
                            }

                            break;
                        case SchemaRuleTarget.CommonClass:
                            switch (ruleType)
                            {
                                case RuleType.Constraint:
                                    ConnectorAction(classTable.StoredIn, c => c.DropConstraint(classTable.Name, dbRuleName));
                                    ConnectorAction(classTable.StoredIn, c => c.DropConstraintFunction(objectClass.ID, dbRuleName));
                                    break;
                                case RuleType.InsteadInsertTrigger:
                                case RuleType.InsteadDeleteTrigger:
                                case RuleType.InsteadUpdateTrigger:
                                    ConnectorAction(classTable.StoredIn, c => c.DropTrigger(dbRuleName));
                                    break;
                                default:
                                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDb), "RuleTypeCommonClassConstraint");
                            }
                            break;
                        case SchemaRuleTarget.Structure:
                            switch (ruleType)
                            {
                                case RuleType.DeleteTrigger:
                                case RuleType.InsertTrigger:
                                case RuleType.UpdateTrigger:
                                    ConnectorAction(classTable.StoredIn, c => c.DropTrigger(dbRuleName));
                                    break;
                                case RuleType.HelperFunction:
                                    ConnectorAction(classTable.StoredIn, c => c.DropStoredProcedure(dbRuleName));
                                    break;
                                default:
                                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDb), "RuleTypeStructureConstraint");
                            }
                            break;
                        default:
                            throw new SPSSchemaBuilderException(typeof(SchemaBuilderDb), "RuleType");
                    }

                    dataRule.DeleteSelf(_schemaManager.WriteContext);
                }
            }
            while (dataRule != null);
        }
    }
}
