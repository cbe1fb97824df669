/*
 * Abstracts how ADO.NET connections, commands, data adapters and structured parameters are
 * created, configured through Init with a connection string and a connector type that defaults to
 * "SQLServer".
 */
using System.Data.Common;

namespace Valnonex.DataLayer.Common
{
    public interface IM42ConnectionFabric
    {
        void Init(string connectionString, string connectorType = "SQLServer");
        DbConnection CreateConnection();
        DbCommand CreateCommand();
        DbDataAdapter GetDataAdapter();
        DbParameter GetStructuredParameter(string parameterName,string typeName,object value);
        void ClearConnectionPools();
    }
}
