/*
 * Fills a tree's parent-child table by running, inside the given transaction, the stored procedure
 * whose name the tree structure data supplies.
 */
using System;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommandExecution
{
    internal class TreeFillParentChildTable
    {
        private readonly DbTreeParentChildStructureData _treeStructureData;
        private readonly DirectSqlCommand _command;

        internal TreeFillParentChildTable(SPSTransactionSql transaction, String databaseName, DbTreeParentChildStructureData treeStructureData)
        {
            _command = new DirectSqlCommand(transaction, databaseName);
            _treeStructureData = treeStructureData;
        }

        internal void FillTable()
        {
            // The command is created once in the constructor and reused; the procedure is called
            // without arguments.
            _command.ExecuteCommand("Execute dbo.[" + _treeStructureData.DbFillParentChildTableProcedureName + "]");
        }
    }
}
