/*
 * Runs select queries. Fill first executes the security prechecks collected by the query builder.
 * It then takes the builder's complete SQL, logs it with the request type, and passes it with the
 * builder's parameters to FillDataSet for materialization. A precheck that returns a value aborts
 * the fill with an SPSSecurityException before the main query runs.
 */
#region Using Directives

using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Persistence.Connector;

#endregion

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class SqlSelectConnector : SqlConnectorBase, ISelectConnector
    {
        #region ISelectConnector Members

        /// <summary>
        /// Defaults to External until a caller sets it through the interface; in this class it is
        /// used only when logging the SQL.
        /// </summary>
        private RequestType _requestType = RequestType.External;
        
        RequestType ISelectConnector.RequestType
        {
            set
            {
                this._requestType = value;
            }
        }

        void ISelectConnector.Fill(ISelectQueryBuilder selectQueryBuilder, IMaterializer materializer)
        {
            string querySql = this.PreFill(selectQueryBuilder);
            this.FillDataSet(querySql, materializer, selectQueryBuilder.SpsParameters);
        }

        #endregion

        #region Private

        private string PreFill(ISelectQueryBuilder selectQueryBuilder)
        {
            SPSParameterCollection spsCollection = new SPSParameterCollection();
            DataCommandSecurityCheckSqlBuilder securityCheckSqlBuilder = new DataCommandSecurityCheckSqlBuilder(spsCollection);
            
            foreach (DataCommandQuery commandQuery in selectQueryBuilder.SecurityPrecheckList)
            {
                // Prechecks run only for secured users; for other users the list is skipped.
                if (SecurityHelper.IsSecuredUser)
                {
                    commandQuery.AcceptVisitor(securityCheckSqlBuilder);
                    if (securityCheckSqlBuilder.PreCheckCommand != null)
                    {
                        // The check SQL runs in the query's own database with the parameters the
                        // visitor collected; any non-null scalar means the table may not be read.
                        object result = ExecuteScalar(securityCheckSqlBuilder.PreCheckCommand, commandQuery.DBName, spsCollection);

                        if (result != null)
                        {
                            throw new SPSSecurityException(typeof(SqlSelectConnector), "SecurityTable", commandQuery.TableName);
                        }
                    }
                }
            }

            string querySql = selectQueryBuilder.GetSql();

            Profiler.LogSelectSql(querySql, _requestType);

            return querySql;
        }

        #endregion
    }
}
