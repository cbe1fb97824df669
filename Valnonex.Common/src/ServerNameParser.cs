/*
 * Splits a SQL Server "server\instance" string at its first backslash and replaces "." or
 * "localhost" (in any case) with this machine's name. For example, ".\SQLEXPRESS" gives the
 * machine name as Server and SQLEXPRESS as Instance.
 */
using System;

using NLog.Config;

namespace Valnonex.Common
{
    /// <summary>
    /// Helps to parse a full SQL server instance name onto server and instance,
    /// equalizes a null/empty named instance to an empty instance name
    /// </summary>
    public class ServerNameParser
    {
        private readonly string _server;
        private readonly string _instance;

        public ServerNameParser(string serverInstance)
        {
            // Null or empty input leaves both fields null, so Server, Instance and FullName are
            // null and IsLocalServer is false.
            if (String.IsNullOrEmpty(serverInstance))
                return;

            var index = serverInstance.IndexOf("\\", StringComparison.Ordinal);

            if (index < 0)
            {
                _server = serverInstance;
            }
            else
            {
                _server = serverInstance.Substring(0, index);
                // Text after the first backslash is kept whole, so "SRV\" gives an empty instance
                // and FullName "SRV".
                _instance = serverInstance.Substring(index + 1);
            }

            if (_server == "." || String.Compare(_server, "localhost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _server = Environment.MachineName;
            }
        }

        public string Server => _server;

        public string Instance => _instance;

        public bool IsLocalServer => String.Compare(_server, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0;

        public string FullName => String.IsNullOrEmpty(_instance) ? _server : _server + "\\" + _instance;
    }
}
