/*
 * Produces SQL Server ADO.NET objects behind provider-neutral base types. Init must run first to
 * store the connection string, and CreateConnection throws until it has. The other factory methods
 * return fresh SqlClient instances that do not depend on that state.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
namespace Valnonex.DataLayer.Common {
  public class M42ConnectionFabric : IM42ConnectionFabric {
    private string _connectionString;
    private string _connectorType;

    public void Init (string connectionString, string connectorType = "SQLServer") {
      _connectionString = connectionString;
      _connectorType = connectorType;
    }

    public DbConnection CreateConnection () {
      if (_connectionString == null)
        throw new Exception ("You must initialize the fabric before using it.");

      // Each call returns a new, unopened connection that the caller must open and dispose.
      return new SqlConnection (_connectionString);
    }

    public DbCommand CreateCommand () {
      // The command comes back with no connection attached, so the caller must set one before
      // executing it.
      return new SqlCommand ();
    }

    public DbDataAdapter GetDataAdapter () {
      return new SqlDataAdapter ();
    }

    public DbCommandBuilder GetCommandBuilder (DbDataAdapter adapter) {
      var commandBuilder = new SqlCommandBuilder ();
      // The adapter must be a SqlDataAdapter, as GetDataAdapter returns; any other type makes this
      // cast throw.
      commandBuilder.DataAdapter = (SqlDataAdapter) adapter;
      return commandBuilder;
    }

    public void DeriveParameters (DbCommand command) {
      SqlCommandBuilder.DeriveParameters (command as SqlCommand);
    }

    /// <summary>
    /// Structured with TypeName passes a table-valued parameter, where typeName names the
    /// server-side table type.
    /// </summary>
    public DbParameter GetStructuredParameter (string parameterName, string typeName, Object value) {
      return
        new SqlParameter {
          ParameterName = parameterName,
          SqlDbType = System.Data.SqlDbType.Structured,
          TypeName = typeName,
          Value = value,
          Direction = ParameterDirection.Input
        };
    }
    public void ClearConnectionPools () {
      SqlConnection.ClearAllPools ();
    }
  }
}
