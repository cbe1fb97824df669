/*
 * Builds the SQL for a tree's parent-child procedures and triggers from one
 * DbTreeParentChildStructureData and installs it through a stored-procedure command and a trigger
 * command that share the given transaction. The constructor turns the tree's expressions into SQL
 * fragments once, and each create step then fills a resource script template with those fragments
 * through String.Format. Every step writes the name returned by the command back into the
 * structure data, and later steps embed those names, so the steps must run in the order Create
 * fixes. Whether RootObjectId is Guid.Empty picks the with-root or without-root scripts.
 */
using System;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Resources;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommandExecution
{
    /// <summary>
    /// Creates the stored procedures and the base and parent table triggers that keep a tree's
    /// parent-child table in step with it.
    /// </summary>
    internal class TreeParentChildCreator
    {
        /// <summary>
        /// Passed as the alias to both expression builders and as the first template argument of
        /// the triggers, so the fragments and the templates name the same row source.
        /// </summary>
        private const String AliasName = "tcs";
        private readonly DbTreeParentChildStructureData _treeStructureData;
        /// <summary>
        /// These fragment fields hold SQL text and are set only in PrepareColumnSql, which the
        /// constructor runs before any create step can read them.
        /// </summary>
        private String _baseToParentColumn;
        private String _baseParentIdColumn;
        private String _baseParentObjectIdColumn;
        private String _fromClause;
        private String _baseUsedInTypeCondition;
        private String _parentUsedInTypeCondition;
        private String _nodeIdFromCondition;
        private String _parentBaseToParentColumn;
        private String _nodeIdFromConditionBase;
        /// <summary>
        /// One instance of each command is reused for every procedure and trigger, all in the
        /// constructor's transaction and database.
        /// </summary>
        private readonly CreateStoredProcedureCommand _procedureCommand;
        private readonly CreateTriggerCommand _triggerCommand;

        internal TreeParentChildCreator(SPSTransactionSql transaction, String databaseName, DbTreeParentChildStructureData treeStructureData)
        {
            // The structure data is changed by this class: each create step stores the returned
            // database name in one of its Db... properties.
            _treeStructureData = treeStructureData;
            PrepareColumnSql();
            _procedureCommand = new CreateStoredProcedureCommand(transaction, databaseName);
            _triggerCommand = new CreateTriggerCommand(transaction, databaseName);
        }

        /// <summary>
        /// Procedures are created before triggers because each trigger body embeds the
        /// Db...ProcedureName set by its procedure step.
        /// </summary>
        internal void Create()
        {
            CreateUpdateProcedure();
            CreateInsertProcedure();
            CreateDeleteProcedure();
            CreateInsertTrigger();
            CreateUpdateTrigger();
            CreateDeleteTrigger();
            CreateBaseInsertTrigger();
            CreateFillParentChildProcedure();
        }

        /// <summary>
        /// The six arguments must match the placeholder order of the fill template; _fromClause
        /// brings the joins collected on the base table, so the procedure can evaluate the
        /// translated expressions against it.
        /// </summary>
        private void CreateFillParentChildProcedure()
        {
            // The fill procedure name is stored back into the structure data, where
            // TreeFillParentChildTable reads it.
            _treeStructureData.DbFillParentChildTableProcedureName = _procedureCommand.CreateProcedure(_treeStructureData.FillParentChildTableProcedureName,
                                                                                                       String.Format(ScriptResources.ReadScriptResource("StructureProcedureFillParentChildTable"),
                                                                                                       _treeStructureData.ParentChildClassTableName,
                                                                                                       _baseParentIdColumn,
                                                                                                       _baseToParentColumn,
                                                                                                       _fromClause,
                                                                                                       _baseUsedInTypeCondition,
                                                                                                       _baseParentObjectIdColumn
                ));
        }

        /// <summary>
        /// The delete and update procedure templates take only the parent-child table name, as {0}.
        /// </summary>
        private void CreateDeleteProcedure()
        {
            _treeStructureData.DbDeleteProcedureName = _procedureCommand.CreateProcedure(_treeStructureData.DeleteProcedureName, 
                String.Format(ScriptResources.ReadScriptResource("StructureProcedureDeleteParentChild"), _treeStructureData.ParentChildClassTableName));
        }

        private void CreateUpdateProcedure()
        {
            _treeStructureData.DbUpdateProcedureName = _procedureCommand.CreateProcedure(_treeStructureData.UpdateProcedureName,
                String.Format(ScriptResources.ReadScriptResource("StructureProcedureUpdateParentChild"), _treeStructureData.ParentChildClassTableName));
        }

        /// <summary>
        /// The name passed to CreateProcedure is the configured InsertProcedureName of the
        /// structure data, while the template comes from this class's property of the same name.
        /// </summary>
        private void CreateInsertProcedure()
        {
            // Which resource script is used depends on RootObjectId; see InsertProcedureName.
            _treeStructureData.DbInsertProcedureName = _procedureCommand.CreateProcedure(_treeStructureData.InsertProcedureName, 
                String.Format(ScriptResources.ReadScriptResource(InsertProcedureName), _treeStructureData.ParentChildClassTableName));
        }

        /// <summary>
        /// Installed on the base table; its body calls DbInsertProcedureName, so
        /// CreateInsertProcedure must have run first.
        /// </summary>
        private void CreateInsertTrigger()
        {
            var body = String.Format(ScriptResources.ReadScriptResource("StructureTriggerInsertParentChild"), AliasName, _baseUsedInTypeCondition, _baseParentIdColumn,
                                     _baseToParentColumn, _nodeIdFromCondition, _treeStructureData.DbInsertProcedureName);

            _treeStructureData.DbTriggerInsertName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerInsertName, body, _treeStructureData.BaseTableName);
        }

        private void CreateBaseInsertTrigger()
        {
            // The parent table insert trigger is optional and is created only when a name is given
            // for it.
            if (_treeStructureData.TriggerBaseInsertName != null)
            {
                // Same template as the base insert trigger, but with fragments built over
                // inserted; the literal tcs.ID stands where the base parent id column goes and
                // must stay equal to AliasName.
                var body = String.Format(ScriptResources.ReadScriptResource("StructureTriggerInsertParentChild"), AliasName, _parentUsedInTypeCondition,
                                         "tcs.ID",
                                         _parentBaseToParentColumn,
                                         _nodeIdFromConditionBase, _treeStructureData.DbInsertProcedureName);
                _treeStructureData.DbTriggerBaseInsertName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerBaseInsertName, body, _treeStructureData.ParentTableName);
            }
        }

        /// <summary>
        /// Unlike the insert template, this one takes ParentColumnName first and the alias second,
        /// and it calls the update procedure.
        /// </summary>
        private void CreateUpdateTrigger()
        {
            var body = String.Format(ScriptResources.ReadScriptResource("StructureTriggerUpdateParentChild"), _treeStructureData.ParentColumnName,AliasName, _baseUsedInTypeCondition, _baseParentIdColumn, 
                _nodeIdFromCondition, _treeStructureData.DbUpdateProcedureName);

            _treeStructureData.DbTriggerUpdateName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerUpdateName, body, _treeStructureData.BaseTableName);
        }

        /// <summary>
        /// This trigger is installed on the parent table, not the base table, and uses the
        /// inserted-based type condition.
        /// </summary>
        private void CreateDeleteTrigger()
        {

            // Which script is used depends on RootObjectId; RootAsParentId is passed to the
            // template as well.
            var body = String.Format(ScriptResources.ReadScriptResource(DeleteTriggerResource),
                                      AliasName, _parentUsedInTypeCondition, _treeStructureData.DbDeleteProcedureName, _treeStructureData.RootAsParentId);

            _treeStructureData.DbTriggerDeleteName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerDeleteName, body, _treeStructureData.ParentTableName);
        }

        private void PrepareColumnSql()
        {
            // Expressions on the base table are translated with alias tcs; the joins they need are
            // collected into _fromClause.
            var expressionBuilder = new ExpressionStatementBuilder(_treeStructureData.BaseTableName, null, "dbo", AliasName, DbContext.NoAdd);
            // All four expressions go through the same builder, and the join text is read only
            // after the last one, so _fromClause holds whatever joins the builder gathered across
            // them.
            _baseParentIdColumn = expressionBuilder.BuildStatement(_treeStructureData.BaseParentIdExpression).ToString();
            _baseParentObjectIdColumn = expressionBuilder.BuildStatement(_treeStructureData.BaseParentObjectIdExpression).ToString();
            _baseToParentColumn = expressionBuilder.BuildStatement(_treeStructureData.BaseToParentExpression).ToString();
            _baseUsedInTypeCondition = expressionBuilder.BuildStatement(_treeStructureData.BaseUsedInTypeCondition).ToString();
            _fromClause = expressionBuilder.JoinStringBuilder.ToString();
            // The second builder works on inserted, so trigger conditions read the rows being
            // changed; its join text is cleared before each use so each captured join string
            // belongs to one expression.
            var secondExpressionBuilder = new ExpressionStatementBuilder("inserted", null, "dbo", AliasName, DbContext.NoAdd);
            secondExpressionBuilder.JoinStringBuilder.Length = 0;
            // Only the condition text is kept here; the joins collected for it are dropped by the
            // next clear.
            _parentUsedInTypeCondition = secondExpressionBuilder.BuildStatement(_treeStructureData.ParentUsedInTypeConditionExpression).ToString();
            secondExpressionBuilder.ReInit();
            secondExpressionBuilder.JoinStringBuilder.Length = 0;
            // The translated column text is discarded; this call is made only for the joins it
            // adds, which become _nodeIdFromCondition.
            secondExpressionBuilder.BuildStatement(_treeStructureData.BaseParentIdExpression);
            _nodeIdFromCondition = secondExpressionBuilder.JoinStringBuilder.ToString();
            // ReInit and the cleared join text keep the parent expression's joins apart from those
            // already taken for _nodeIdFromCondition.
            secondExpressionBuilder.ReInit();
            secondExpressionBuilder.JoinStringBuilder.Length = 0;
            _parentBaseToParentColumn = secondExpressionBuilder.BuildStatement(_treeStructureData.ParentBaseToParentExpression).ToString();
            // Joins needed by the parent expression, used as the node id source in the parent
            // table insert trigger.
            _nodeIdFromConditionBase = secondExpressionBuilder.JoinStringBuilder.ToString();
        }

        /// <summary>
        /// Returns a script resource key, not a database name; only CreateInsertProcedure reads it.
        /// </summary>
        private String InsertProcedureName
        {
            get
            {
                // A Guid.Empty RootObjectId means the tree has no root object, so the scripts
                // without root handling are used.
                if (_treeStructureData.RootObjectId == Guid.Empty)
                {
                    return "StructureProcedureInsertParentChildWithoutRoot";
                }
                return "StructureProcedureInsertParentChildWithRoot"; 
            }
        }

        /// <summary>
        /// Uses the same Guid.Empty test as InsertProcedureName, so the insert procedure and delete
        /// trigger always come from the same with-root or without-root pair.
        /// </summary>
        private String DeleteTriggerResource
        {
            get
            {
                if (_treeStructureData.RootObjectId == Guid.Empty)
                {
                    return "StructureTriggerDeleteParentChildWithoutRoot";
                }
                return "StructureTriggerDeleteParentChildWithRoot"; 
            }
        }
    }
}
