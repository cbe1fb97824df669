/*
 * Reads SQL Server instance facts through SMO, connecting with integrated security or with a login
 * and password, and reads the server version string through SqlClient.
 */
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace Valnonex.DataLayer.Common.SqlServer
{
    public static class SqlServerHelper
    {
        public static bool IsFullSearchTextInstalled(string serverName, bool isIntegratedSecurity, string login = null, string password = null)
        {
            return GetSqlServer(serverName, isIntegratedSecurity, login, password).IsFullTextInstalled;
        }

        public static bool IsSupportedSqlServerVersion(string serverName, bool isIntegratedSecurity, string login = null, string password = null)
        {
            Server server = GetSqlServer(serverName, isIntegratedSecurity, login, password);
            // Major version 14 or higher passes; major 13 needs build 6300 or higher, so 13.0.6300
            // passes and 13.0.5026 fails, while any major version of 12 or lower fails.
            return server.VersionMajor >= 14 ||  (server.VersionMajor == 13 && server.BuildNumber >= 6300);
        }

        private static Server GetSqlServer(string serverName, bool isIntegratedSecurity, string login, string password)
        {
            // Login and password are ignored when integrated security is chosen.
            return new Server(isIntegratedSecurity ? new ServerConnection(serverName) : new ServerConnection(serverName, login, password));
        }

        public static string GetSqlServerVersion(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                var version = connection.ServerVersion;
                connection.Close();
                return version;
            }
        }
    }
}
