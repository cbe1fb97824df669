/*
 * Builds and installs the SQL procedures and triggers that maintain a path table for a tree
 * structure described by DbTreeStructureData. The constructor first turns the structure's
 * expressions into SQL column and join fragments, which every script except the base insert
 * trigger is formatted with. Create then installs two procedures and up to three triggers in a
 * fixed order. Each install writes the database name it returns back into the shared
 * DbTreeStructureData, where later scripts read it. Whether a root object id is set selects
 * between two variants of the single-path procedure and of the delete trigger.
 */
using System;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Resources;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommandExecution
{
    internal class TreePathCreator
    {
        /// <summary>
        /// The expression builder uses this alias for the fragments it generates, and the same
        /// alias is passed into the scripts that embed those fragments, so both refer to one table
        /// alias.
        /// </summary>
        private const string AliasName = "tcs";
        private  readonly SPSTransactionSql _transaction;
        private readonly string _databaseName;
        private readonly DbTreeStructureData _treeStructureData;
        /// <summary>
        /// These fragments are filled once by PrepareColumnSql. Each from clause holds the joins
        /// needed by the columns built in the same group.
        /// </summary>
        private string _baseIdColumn;
        private string _baseIdFromClause;
        private string _parentColumn;
        private string _usedInTypeColumn;
        private string _parentUsedInTypeColumn;
        private string _fromClause;
        private string _childColumn;
        private string _childUsedInTypeColumn;
        private string _childFromClause;
        private readonly CreateStoredProcedureCommand _procedureCommand;
        private readonly CreateTriggerCommand _triggerCommand;

        internal TreePathCreator(SPSTransactionSql transaction, string databaseName, DbTreeStructureData treeStructureData)
        {
            _transaction = transaction;
            _databaseName = databaseName;
            _treeStructureData = treeStructureData;
            // This must run before Create, because every script except the base insert trigger is
            // formatted from these fragments.
            PrepareColumnSql();
            _procedureCommand = new CreateStoredProcedureCommand(transaction, databaseName);
            _triggerCommand = new CreateTriggerCommand(transaction, databaseName);
        }

        internal void Create()
        {
            // The order is required: the single-path script embeds DbUpdatePathStackName, and the
            // insert/update trigger embeds DbSingleInsertName, and each name is only set by the
            // step before it.
            CreateUpdatePathStackProcedure();
            CreateSinglePathProcedure();
            CreateInsertUpdateTrigger();
            CreateDeleteTrigger();
            CreateBaseInsertTrigger();
        }

        private void CreateSinglePathProcedure()
        {
            // The argument order must match the {0} to {10} placeholders in both single-path
            // script variants, since either variant can be chosen.
            string commandText = string.Format(ScriptResources.ReadScriptResource(SinglePathProcedureResource),
                _parentColumn, _fromClause, _parentUsedInTypeColumn, AliasName, _treeStructureData.PathClassTableName,
                _treeStructureData.DbUpdatePathStackName, _treeStructureData.RootObjectId,
                _treeStructureData.ParentColumnName, _treeStructureData.BaseTableName, _baseIdColumn,
                _baseIdFromClause);
            // The returned database name is stored because CreateInsertUpdateTrigger embeds it in
            // its trigger body.
            _treeStructureData.DbSingleInsertName = _procedureCommand.CreateProcedure(_treeStructureData.SingleInsertName, commandText);
        }

        private void CreateUpdatePathStackProcedure()
        {
            string commandText = string.Format(ScriptResources.ReadScriptResource("StructureUpdatePathStack"), _childFromClause, _childColumn, _childUsedInTypeColumn, AliasName,
                _treeStructureData.PathClassTableName, _treeStructureData.ParentColumnName, _baseIdColumn, _baseIdFromClause);
            _treeStructureData.DbUpdatePathStackName = _procedureCommand.CreateProcedure(_treeStructureData.UpdatePathStackName, commandText);
        }

        private void CreateInsertUpdateTrigger()
        {
            string commandText =
                string.Format(ScriptResources.ReadScriptResource("StructureTriggerInsertUpdate"), _treeStructureData.ParentColumnName, AliasName, _usedInTypeColumn, _treeStructureData.DbSingleInsertName);
            // This trigger is created on the base table, so inserts and updates there call the
            // single-path procedure.
            _treeStructureData.DbTriggerInsertUpdateName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerInsertUpdateName, commandText, _treeStructureData.BaseTableName);
        }

        private void CreateDeleteTrigger()
        {
            string commandText = string.Format(ScriptResources.ReadScriptResource(DeleteTriggerResource),
                _treeStructureData.PathClassTableName, AliasName, _usedInTypeColumn);
            _treeStructureData.DbTriggerDeleteName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerDeleteName, commandText, _treeStructureData.BaseTableName);
        }

        private void CreateBaseInsertTrigger()
        {
            // The base insert trigger is optional: with no name configured it is skipped and
            // DbTriggerBaseInsertName is not set.
            if (!string.IsNullOrEmpty(_treeStructureData.TriggerBaseInsertName))
            {
                string commandText =
                    string.Format(ScriptResources.ReadScriptResource("StructureTriggerBaseInsert"), _treeStructureData.PathClassTableName);
                // Unlike the other triggers, this one is attached to the parent table, not the
                // base table.
                _treeStructureData.DbTriggerBaseInsertName = _triggerCommand.CreateTrigger(_treeStructureData.TriggerBaseInsertName, commandText, _treeStructureData.ParentTableName);
            }
        }

        private void PrepareColumnSql()
        {
            var sqlVisitor = new ExpressionStatementBuilder(_treeStructureData.BaseTableName, _databaseName, "dbo", AliasName, DbContext.NoAdd);
            this._baseIdColumn = sqlVisitor.BuildStatement(_treeStructureData.BaseParentIdExpression).ToString();
            this._baseIdFromClause = sqlVisitor.JoinStringBuilder.ToString();
            // Each group of expressions is built between ReInit calls, and the builder's join text
            // is read at the end of the group, giving that group its own from clause.
            sqlVisitor.ReInit();
            this._parentColumn = sqlVisitor.BuildStatement(_treeStructureData.BaseToParentBaseIdExpression).ToString();
            this._usedInTypeColumn = sqlVisitor.BuildStatement(_treeStructureData.BaseUsedInTypeCondition).ToString();
            this._parentUsedInTypeColumn = sqlVisitor.BuildStatement(_treeStructureData.BaseToParentBaseUsedInTypeCondition).ToString();
            this._fromClause = sqlVisitor.JoinStringBuilder.ToString();
            sqlVisitor.ReInit();
            this._childColumn = sqlVisitor.BuildStatement(_treeStructureData.BaseParentToChildIdExpression).ToString();
            this._childUsedInTypeColumn = sqlVisitor.BuildStatement(_treeStructureData.BaseParentToChildUsedInTypeCondition).ToString();
            this._childFromClause = sqlVisitor.JoinStringBuilder.ToString();
        }

        private string SinglePathProcedureResource
        {
            // Guid.Empty means no root object, so the script without a root is used; any other id
            // selects the script that also receives RootObjectId as a placeholder.
            get { return _treeStructureData.RootObjectId == Guid.Empty ? "StructureSinglePathWithoutRoot" : "StructureSinglePathWithRoot"; }
        }

        private string DeleteTriggerResource
        {
            // Same choice as for the single-path procedure: Guid.Empty selects the delete trigger
            // script without a root.
            get { return _treeStructureData.RootObjectId == Guid.Empty ? "StructureTriggerDeleteWithoutRoot" : "StructureTriggerDeleteWithRoot"; }
        }
    }
}
