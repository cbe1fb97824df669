using System.Linq;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand
{
    internal class CreateStoredProcedureCommand : CreateCommand
    {
        private string _procedureName;
        private string _procedureBody;


        internal CreateStoredProcedureCommand(SPSTransactionSql transaction, string databaseName) : base(transaction, databaseName) { }

        /// <summary>
        /// Replaces the suggested name with a free one before building the statement;
        /// CreateProcedure returns this field, so the caller gets the real name.
        /// </summary>
        protected override void PrepareExecute(IQueryCommand command)
        {
            _procedureName = GetFreeElementName(command, _procedureName, "P");
            // The body follows the header line, so it must start with the parameter list or AS.
            this.CommandText = "CREATE PROCEDURE [dbo].[" + EscapeIdentifier(_procedureName) + "]\r\n" + _procedureBody;
        }

        /// <summary>
        /// Creates a new stored procedure from the given body
        /// </summary>
        /// <param name="suggestedProcedureName">The new stored procedure name - the real name may be different if this is already in use</param>
        /// <param name="procedureBody">The body of the stored procedure - eg its statements</param>
        /// <returns>The name of the newly created stored procedure</returns>
        internal string CreateProcedure(string suggestedProcedureName, string procedureBody)
        {
            _procedureName = suggestedProcedureName;
            _procedureBody = procedureBody;

            this.Execute();
            return _procedureName;
        }
    }
}
