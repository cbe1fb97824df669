using System.Linq;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand
{
    internal class CreateTriggerCommand : CreateCommand
    {
        protected string _triggerName;
        protected string _triggerBody;
        private string _tableName;


        internal CreateTriggerCommand(SPSTransactionSql transaction, string databaseName) : base(transaction, databaseName) { }

        /// <summary>
        /// Creates a new trigger
        /// </summary>
        /// <param name="command">The connected query command</param>
        protected override void PrepareExecute(IQueryCommand command)
        {
            // TR is the sysobjects type for triggers; the free name is stored back so
            // CreateTrigger can return it.
            _triggerName = GetFreeElementName(command, _triggerName, "TR");
            // The table is always placed in dbo; the body follows the ON clause, so it must start
            // with FOR, AFTER or INSTEAD OF.
            this.CommandText = "CREATE TRIGGER  dbo.[" + EscapeIdentifier(_triggerName) + "] on dbo.[" + EscapeIdentifier(_tableName) + "]\r\n" + _triggerBody;

        }

        /// <summary>
        /// Creates a new trigger from the given body
        /// </summary>
        /// <param name="suggestedTriggerName">The suggested name - the real name may be different if this is already in use</param>
        /// <param name="triggerBody">The body of the trigger - eg its statements</param>
        /// <returns>The name of the newly created trigger</returns>
        internal string CreateTrigger(string suggestedTriggerName, string triggerBody, string tableName)
        {
            _triggerName = suggestedTriggerName;
            _triggerBody = triggerBody;
            _tableName = tableName;
            this.Execute();
            return _triggerName;
        }
    }
}
