/*
 * Runs SQL text through a DbCommand. Non-query, stored-procedure and scalar calls return their
 * result directly. Parameter arrays default to null, and CreateParameter overloads build
 * parameters with or without a size.
 */
using System;
using System.Data;
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
  internal interface IQueryCommand
  {
    Int32 ExecuteNonQuery(String commandText, DbParameter[] parameters = null);

    Int32 ExecuteNonQueryStoreProcedure(String commandText, DbParameter[] parameters = null);

    Object ExecuteScalar(String commandText, DbParameter[] parameters = null);

    /// <summary>
    /// Returns nothing, so all reading of results happens inside the processReader callback, which
    /// receives the DbDataReader.
    /// </summary>
    void ExecuteReader(String commandText, Action<DbDataReader> processReader, DbParameter[] parameters = null);

    DbParameter CreateParameter();

    DbParameter CreateParameter(String parameterName, DbType dbType, Object value);

    DbParameter CreateParameter(String parameterName, DbType dbType, Int32 size, Object value);

    DbCommand GetDbCommand();
  }
}
