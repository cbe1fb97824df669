/*
 * Tests the SQL Server data-layer helpers that work without a database. It covers the connection
 * fabric before it is initialized, the helpers that build table-valued and command parameters, and
 * error numbers from exceptions of other providers. It also covers the argument checks in
 * IndexScripter and BulkCopy, and how DatabaseScripter post-processes generated scripts, reached
 * by reflection.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.SqlClient;
using Valnonex.DataLayer.Common;
using Valnonex.DataLayer.Common.SqlServer;
using Xunit;

namespace Valnonex.Tests
{
    public class DataLayerCommonTests
    {
        /// <summary>
        /// Only stored or parsed by the tests below; no test opens a connection with it.
        /// </summary>
        private const string ConnStr = "Data Source=127.0.0.1;Initial Catalog=Portal;User Id=sa;Password=pw";

        /// <summary>
        /// A DbException that is not a SqlException, used to reach the fallback error number.
        /// </summary>
        private class OtherDbException : DbException
        {
            public OtherDbException() : base("other") { }
        }

        [Fact]
        public void FabricRefusesConnectionsBeforeInit()
        {
            // SqlConnection itself cannot be created under Mono (its event source calls kernel32).
            var e = Assert.Throws<Exception>(() => new M42ConnectionFabric().CreateConnection());
            Assert.Contains("initialize", e.Message);
        }

        [Fact]
        public void FabricBuildsTableValuedParameter()
        {
            // The parameter is of type Structured, carries the given table type name and has Input
            // direction.
            var parameter = (SqlParameter)new M42ConnectionFabric().GetStructuredParameter("@ids", "dbo.GuidList", new DataTable());
            Assert.Equal(SqlDbType.Structured, parameter.SqlDbType);
            Assert.Equal("dbo.GuidList", parameter.TypeName);
            Assert.Equal(ParameterDirection.Input, parameter.Direction);
        }

        [Fact]
        public void CommandExtensionsAddTypedAndOutputParameters()
        {
            var command = new M42ConnectionFabric().CreateCommand();
            // The arguments are name, DbType, size 40 and value 12. Each helper returns the
            // parameter it created and appends it to the command in call order.
            var typed = command.AddParameter("@name", DbType.AnsiString, 40, 12);
            var output = command.AddOutputParameter("@id", DbType.Guid);

            Assert.Equal(new[] { typed, output }, command.Parameters.Cast<DbParameter>());
            Assert.Equal(DbType.AnsiString, typed.DbType);
            Assert.Equal(40, typed.Size);
            Assert.Equal(12, typed.Value);
            Assert.Equal(ParameterDirection.Output, output.Direction);
        }

        [Fact]
        public void ErrorNumbersOfOtherProvidersAreMinusOne()
        {
            var exception = new OtherDbException();
            // For an exception from another provider the error number is -1, and the error list is
            // the single entry -1.
            Assert.Equal(-1, exception.GetErrorNumber());
            Assert.Equal(new[] { -1 }, exception.GetDbErrors());
        }

        [Fact]
        public void ScripterAndBulkCopyRejectNonSqlConnections()
        {
            // A null connection is refused with ArgumentException, while BulkCopy throws a plain
            // Exception.
            Assert.Throws<ArgumentException>(() => new IndexScripter(null, null));
            Assert.Throws<Exception>(() => new BulkCopy().Run(null, "dbo", "T", new DataTable()));
        }

        [Fact]
        public void IndexScriptingRequiresConnect()
        {
            // Building the scripter from a connection string does not connect. GetCreationScript
            // before Connect() throws a message that names Connect().
            using (var scripter = new IndexScripter(ConnStr))
            {
                var e = Assert.Throws<Exception>(() => scripter.GetCreationScript("T", "IX_T"));
                Assert.Contains("Connect()", e.Message);
            }
        }

        [Fact]
        public void DatabaseScripterHoldsBackCheckConstraintsAndStripsNul()
        {
            var scripter = new DatabaseScripter(ConnStr);
            Assert.Equal(ConnStr, scripter.ConnectionString);

            // A table, a CHECK constraint being added, the same constraint being enabled, and a
            // view that ends in a NUL character.
            var scripts = new StringCollection
            {
                "CREATE TABLE [dbo].[T]([X] int)",
                "ALTER TABLE [dbo].[T]  WITH CHECK ADD  CONSTRAINT [CK_T] CHECK  (([X]>(0)))",
                "ALTER TABLE [dbo].[T] CHECK CONSTRAINT [CK_T]",
                "CREATE VIEW [dbo].[V] AS SELECT 1 AS A\0",
            };
            var sb = new StringBuilder();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // ProcessScripts is non-public, so it is called by reflection and appends its output
            // to the StringBuilder.
            typeof(DatabaseScripter).GetMethod("ProcessScripts", flags).Invoke(scripter, new object[] { scripts, sb, true });
            var constraints = (string)typeof(DatabaseScripter).GetMethod("GetConstraintsScript", flags).Invoke(scripter, null);

            var nl = Environment.NewLine;
            // Each kept script is followed by a newline, "GO" and a newline. The two CHECK
            // constraint statements are left out of this output, and the NUL at the end of the
            // view is removed.
            Assert.Equal(scripts[0] + nl + "GO" + nl + "CREATE VIEW [dbo].[V] AS SELECT 1 AS A" + nl + "GO" + nl, sb.ToString());
            // GetConstraintsScript returns the held-back statements in their original order,
            // separated by GO in the same way.
            Assert.Equal(scripts[1] + nl + "GO" + nl + scripts[2] + nl + "GO" + nl, constraints);
        }
    }
}
