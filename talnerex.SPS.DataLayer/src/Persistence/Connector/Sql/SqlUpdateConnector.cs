/*
 * Applies change commands to the database and runs their security checks. PreCheck and PostCheck
 * walk every command with a security-check visitor and throw SPSSecurityException when a check
 * query returns a value. Update renders each command with a SQL builder and runs at once those the
 * builder marks as single adapter commands. It collects the rest into one parameterized batch that
 * executes at the end.
 */
#region Using Directives

using System.Text;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

#endregion

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    /// <summary>
    /// Builds and executes UPDATE, DELETE or INSERT statements
    /// </summary>
    internal class SqlUpdateConnector : SqlConnectorBase, IUpdateConnector
    {
        #region IUpdateConnector Members

        void IUpdateConnector.PreCheck(DataCommandCollection instructions)
        {
            this.SecurityCheck(instructions, true, false);
        }

        void IUpdateConnector.PostCheck(DataCommandCollection instructions)
        {
            this.SecurityCheck(instructions, false, true);
        }

        void IUpdateConnector.Update(DataCommandCollection changeInstructions)
        {
            var changeData = new StringBuilder();
            var parameters = new SPSParameterCollection();
            for (int i = 0; i < changeInstructions.Count; ++i)
            {
                // A new builder per command writes into the shared text and the shared parameter
                // collection, so all batched commands use one set of parameters.
                foreach (DataCommand instruction in changeInstructions[i])
                {
                    DataCommandSqlBuilder changeSqlBuilder = new DataCommandSqlBuilder(changeData, parameters);
                    instruction.AcceptVisitor(changeSqlBuilder);

                    // Commands executed here run before the batched ones, even when they come
                    // later in the collection.
                    if (changeSqlBuilder.SingleAdapterCommand)
                    {
                        this._transaction.SetTransactionContext();
                        
                        changeSqlBuilder.Execute(this._transaction);
                    }
                }
            }

            // Nothing is sent when the collection is empty or every command ran individually;
            // otherwise parameter declarations are prepended so the statements can use them.
            if (changeData.Length > 0)
            {
                changeData.Insert(0, parameters.GetSqlForParameters());
                using (System.Data.Common.DbCommand cmd = this._transaction.DbConnection.CreateCommand())
                {
                    cmd.CommandText = changeData.ToString();
                    parameters.AddParametersToCommand(cmd);
                    ExecuteNonQuery(cmd, null);
                }
            }
        }

        #endregion

        #region Private

        private void SecurityCheck(DataCommandCollection changeInstructions, bool preCheck, bool postCheck)
        {
            SPSParameterCollection spsCollection = new SPSParameterCollection();
            DataCommandSecurityCheckSqlBuilder securityCheckSqlBuilder = new DataCommandSecurityCheckSqlBuilder(spsCollection);


            for (int i = 0; i < changeInstructions.Count; ++i)
            {
                foreach (DataCommand instruction in changeInstructions[i])
                {
                    instruction.AcceptVisitor(securityCheckSqlBuilder);

                    // If both flags were true, the post-check command would win because it is
                    // assigned last; PreCheck and PostCheck each pass exactly one.
                    string commandToExecute = null;
                    if (preCheck)
                    {
                        commandToExecute = securityCheckSqlBuilder.PreCheckCommand;
                    }
                    if (postCheck)
                    {
                        commandToExecute = securityCheckSqlBuilder.PostCheckCommand;
                    }

                    if (commandToExecute != null)
                    {
                        // Runs without a specific database, using the parameters the visitor
                        // collected; a non-null result stops the whole operation at the first
                        // failing command.
                        object result = ExecuteScalar(commandToExecute, null, spsCollection);

                        if (result != null)
                        {
                            throw new SPSSecurityException(typeof(SqlUpdateConnector), "SecurityTable", instruction.TableName);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
