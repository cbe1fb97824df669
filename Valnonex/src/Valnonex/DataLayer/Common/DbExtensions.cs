/*
 * Extension helpers for ADO.NET commands and exceptions. The AddParameter family creates a
 * parameter from the command itself and fills in its name, value, type or direction. Each one
 * appends the parameter to the command's collection and returns it, so callers can adjust or read
 * it later. The error helpers pull SQL Server error numbers out of a DbException and fall back to
 * -1 for other providers.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Valnonex.DataLayer.Common {
  public static class DbExtensions {
    public static DbParameter AddParameter (
      this DbCommand command, string parameterName, object value) {
      DbParameter parameter = command.CreateParameter ();
      parameter.ParameterName = parameterName;
      parameter.Value = value;
      command.Parameters.Add (parameter);
      return parameter;
    }

    public static DbParameter AddParameter (
      this DbCommand command, string parameterName, DbType dbType,
      int size, object value) {
      // Reuses the name/value overload, then sets DbType and Size afterwards, so the explicit type
      // replaces whatever the provider inferred from the value.
      DbParameter parameter = command.AddParameter (parameterName, value);
      parameter.DbType = dbType;
      parameter.Size = size;
      return parameter;
    }

    public static DbParameter AddParameterWithType (
      this DbCommand command, 
      string parameterName, DbType dbType) {
      // No value is assigned here, so callers set Value on the returned parameter before the
      // command executes.
      DbParameter parameter = command.CreateParameter ();
      parameter.ParameterName = parameterName;
      parameter.DbType = dbType;
      command.Parameters.Add (parameter);
      return parameter;
    }

    public static DbParameter AddOutputParameter (
      this DbCommand command,
      string parameterName, DbType dbType) {
      DbParameter parameter = command.CreateParameter ();
      parameter.ParameterName = parameterName;
      parameter.DbType = dbType;
      // With Output direction, the value is read from the returned parameter after the command has
      // executed.
      parameter.Direction = ParameterDirection.Output;
      command.Parameters.Add (parameter);
      return parameter;
    }

    public static int GetErrorNumber (this DbException exception) {
      if (exception is SqlException sqlException)
        return sqlException.Number;
      return -1;
    }
    /// <summary>
    /// Yields one number per SqlError, so a batch raising two errors yields two numbers, while any
    /// other provider yields a single -1.
    /// </summary>
    public static IEnumerable<int> GetDbErrors (this DbException exception) {
      if (exception is SqlException sqlException)
        foreach (SqlError error in sqlException.Errors)
          yield return error.Number;
      else
        yield return -1;
    }
  }
}
