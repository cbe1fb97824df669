/*
 * Runs SQL text supplied by the caller, unchanged, through the base Execute. PrepareExecute adds
 * nothing, so no name lookup or rewriting happens before the text runs.
 */
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand
{
    internal class DirectSqlCommand : BaseCommand
    {
        internal DirectSqlCommand(SPSTransactionSql transaction, string database) : base(transaction, database) { }

        public void ExecuteCommand(string commandText)
        {
            this.CommandText = commandText;
            this.Execute();
        }

        protected override void PrepareExecute(IQueryCommand command)
        {
            //Do nothing
        }
    }
}
