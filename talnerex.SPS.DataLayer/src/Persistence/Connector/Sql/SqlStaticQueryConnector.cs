/*
 * Reads and writes a product version string kept in a one-column SchemaProductVersion table of a
 * given schema, creating the table on first write. Names go into the SQL text through QuoteName,
 * which doubles closing brackets. QuoteLiteral also doubles single quotes for use inside N''
 * literals. The version value itself travels as a parameter.
 */
using System;
using System.Data;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    /// <summary>
    /// connector which has limited functionality. this connector will be used when it's not allowed 
    /// to access the database from the back-end
    /// </summary>
    internal class SqlStaticQueryConnector : SqlConnectorBase, IStaticQueryConnector
    {
      
        #region IStaticQueryConnector Members

        public string GetProductVersion(string databaseSchema, string database)
        {
            // Placeholders 0 and 1 take the bracket-quoted schema and database names, and 2 and 3
            // the literal-quoted ones for OBJECT_ID. When the table is missing, the query yields
            // NULL and the method returns null, as it does for any non-string result.
            var commandText = String.Format(
@"
IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[{3}].[{2}].[SchemaProductVersion]') AND type in (N'U'))
SELECT [Version] FROM [{1}].[{0}].[SchemaProductVersion]
ELSE
SELECT NULL", QuoteName(databaseSchema), QuoteName(database), QuoteLiteral(databaseSchema), QuoteLiteral(database));

            return ExecuteScalar(commandText, database, null) as string;
        }

        public void SetProductVersion(string version, string databaseSchema, string database)
        {
            var spsParameters = new SPSParameterCollection();
            spsParameters.Add(DbType.String, version, "Version");
            var spsParameterName = spsParameters.GetParameterName("Version");
            var schemaName = QuoteName(databaseSchema);

            // Creates the table if absent, then updates every existing row or inserts one, so
            // after a call the table holds only the given version.
            var commandText = @"
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[" + QuoteLiteral(database) + @"].[" + QuoteLiteral(databaseSchema) + @"].[SchemaProductVersion]') AND type in (N'U'))
CREATE TABLE [" + schemaName + @"].[SchemaProductVersion](
	[Version] [nvarchar](200) NOT NULL
)
IF EXISTS (SELECT * FROM [" + schemaName + @"].[SchemaProductVersion])
UPDATE [" + schemaName + @"].[SchemaProductVersion] SET [Version] = " + spsParameterName + @"
ELSE
INSERT INTO [" + schemaName + @"].[SchemaProductVersion] ([Version]) VALUES (" + spsParameterName + @")
";
            ExecuteNonQuery(commandText, database, spsParameters);
        }

        #endregion      

        private static string QuoteName(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Brackets are doubled first, then quotes; for example, a'b]c becomes a''b]]c.
        /// </summary>
        private static string QuoteLiteral(string name)
        {
            var quoted = QuoteName(name);
            return quoted == null ? null : quoted.Replace("'", "''");
        }
    }
}
