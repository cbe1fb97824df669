/*
 * Base for schema commands that each run one non-query statement. Execute gets a query command
 * from CommandFabric for the stored transaction and database, lets the subclass prepare it, runs
 * CommandText, then calls the PostExecute hook and returns the statement's result.
 */
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand
{
    internal abstract class BaseCommand
    {
        #region Privates

        readonly SPSTransactionSql _transaction;
        readonly string _databaseName;

        protected string CommandText;
        
        protected DbCommand BuildCommand;


        protected abstract void PrepareExecute(IQueryCommand command);
        #endregion

        #region .CTor

        internal BaseCommand(SPSTransactionSql transaction, string databaseName){
            _transaction = transaction;
            _databaseName = databaseName;
        }

        #endregion



        protected virtual void PostExecute(IQueryCommand command)
        {
        }

        protected int Execute()
        {
            var command = new CommandFabric().GetCommand(_transaction, _databaseName);

            // CommandText is read only after this call, so a subclass may set or change it inside
            // PrepareExecute.
            this.PrepareExecute(command);

            var result = command.ExecuteNonQuery(this.CommandText);

            this.PostExecute(command);

            return result;
        }

    }
}
