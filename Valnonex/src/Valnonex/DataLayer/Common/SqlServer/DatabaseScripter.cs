/*
 * Generates SQL Server creation scripts for a database through SMO, and exports table data to XML.
 * A lazily opened Server connection feeds a lazily found Database and a cached Scripter whose
 * options depend on _minimalSet. Each Get...Script method scripts one kind of object into a string
 * of statements separated by GO. SMO output passes through ProcessScripts, which sets
 * check-constraint statements aside in _constraintsScripts, and GetFullScript emits them last.
 * Options that one method sets on the cached Scripter stay in force for later calls until
 * GetFullScript or GetDboTablesScript rebuilds it. CreateDataXml reads column metadata from the
 * catalog views, then writes each table that has rows, column by column.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Microsoft.SqlServer.Management.Smo;

// ReSharper disable CheckNamespace
namespace Valnonex.DataLayer.Common.SqlServer
{
    public class DatabaseScripter
    {
        /// <summary>
        /// Lists every column of each user base table with its schema, table and data type,
        /// skipping columns named timestamp and computed columns. The sys joins are what give
        /// access to sys.columns.is_computed. CreateDataXml relies on the ORDER BY (schema, then
        /// table, then column name) to group rows into tables. It also makes column order
        /// alphabetical rather than positional.
        /// </summary>
        private const string SchemaCommandString =
            @"
select t.table_Schema, t.table_name, c.column_name, data_type
from information_schema.tables t 
INNER JOIN information_schema.columns c 
on t.table_Schema=c.table_Schema and t.table_name=c.table_name
inner join sys.schemas si
ON t.TABLE_SCHEMA = si.name
INNER JOIN sys.tables st
on t.table_name=st.name and si.schema_id=st.schema_id
INNER JOIN sys.columns sc
on c.column_name=sc.name and sc.object_id=st.object_id
where table_type ='BASE TABLE' 
AND column_name <> 'timestamp' 
AND sc.is_computed = 0
Order by t.table_Schema, t.table_name, c.column_name
";
        /// <summary>
        /// Matches ALTER TABLE ... WITH CHECK ADD CONSTRAINT ... CHECK, ignoring case. Without
        /// RegexOptions.Singleline the dot stops at line breaks, so ALTER TABLE through the final
        /// CHECK must sit on one line for a statement to be deferred.
        /// </summary>
        private const string Expr = @"\s*ALTER\s+TABLE.+WITH\s+CHECK\s+ADD\s+CONSTRAINT.+CHECK.+";
        /// <summary>
        /// Holds the statements that ProcessScripts sets aside. It fills up across all scripting
        /// calls and is only replaced by a new empty collection in Init, so repeated calls on one
        /// instance add their statements again.
        /// </summary>
        private StringCollection _constraintsScripts;

        /// <summary>
        /// Each cached SMO object is created on first access by its property and then reused for
        /// the life of the instance.
        /// </summary>
        private Database _database;
        private Server _server;
        private Scripter _scripter;
        /// <summary>
        /// Optional export filter for CreateDataXml: when it has entries, only tables named in it
        /// are written; when it is null or empty, every table is written.
        /// </summary>
        public List<ImportTables> ImportTables { get; set; }

        /// <summary>
        /// Parts of the connection string, taken from the constructor; Init uses them to rebuild
        /// ConnectionString.
        /// </summary>
        private string _host;
        private string _databaseName;
        private string _userName;
        private string _password;

        private bool _useCurrentCredentials;

        /// <summary>
        /// Static, so all instances share it; each construction replaces it with a new compiled
        /// regex of the same pattern.
        /// </summary>
        private static Regex _constraintsCheck;

        /// <summary>
        /// Chooses the reduced option set in Scripter. GetDboTablesScript sets it to true and
        /// GetFullScript sets it to false; the other methods leave it as it is.
        /// </summary>
        private bool _minimalSet;

        /// <summary>
        /// Scans Server.Databases once for a name equal to the Initial Catalog and caches the
        /// match. The == comparison is ordinal and case-sensitive, so "sales" does not find
        /// "Sales", and the getter throws when nothing matches.
        /// </summary>
        protected Database Database
        {
            get
            {
                if (_database != null)
                    return _database;
                foreach (Database d in Server.Databases)
                {
                    if (d.Name == _databaseName)
                    {
                        _database = d;
                        break;
                    }
                }
                if (_database == null) throw new Exception("Wrong database name");
                return _database;

            }
        }

        /// <summary>
        /// On first access, opens a SqlConnection from ConnectionString and wraps it in a
        /// ServerConnection. The connection stays open and is reused for every later SMO call on
        /// this instance.
        /// </summary>
        protected Server Server
        {
            get
            {
                if (_server == null)
                {
                    SqlConnection connection = new SqlConnection(ConnectionString);
                    connection.Open();
                    ServerConnection con = new ServerConnection(connection);
                    _server = new Server(con);
                }
                return _server;
            }
        }

        /// <summary>
        /// Builds the Scripter once, with one of two option sets, and caches it. Setting _scripter
        /// to null is the only way a change to _minimalSet takes effect.
        /// </summary>
        protected Scripter Scripter
        {
            get
            {
                if (_scripter != null) return _scripter;
                // The minimal set keeps primary keys, clustered indexes and XML indexes, does not
                // turn on DriAll or Indexes, and turns off triggers and full-text objects.
                if (_minimalSet)
                {
                    _scripter = new Scripter(Server)
                                {
                                    Options =
                                    {
                                        IncludeHeaders = false,
                                        IncludeIfNotExists = false,
                                        DriPrimaryKey = true,
                                        ClusteredIndexes = true,
                                        FullTextCatalogs = false,
                                        FullTextIndexes = false,
                                        Triggers = false,
                                        XmlIndexes = true,
                                        TargetServerVersion = SqlServerVersion.Version130,
                                    }
                                };
                }
                else
                {
                    //Computed Columns cause problems!!!
                    _scripter = new Scripter(Server)
                                {
                                    Options =
                                    {
                                        IncludeHeaders = false,
                                        IncludeIfNotExists = false,
                                        DriAll = true,
                                        DriPrimaryKey = true,
                                        ClusteredIndexes = true,
                                        FullTextCatalogs = true,
                                        FullTextIndexes = true,
                                        Indexes = true,
                                        Triggers = true,
                                        XmlIndexes = true,
                                        TargetServerVersion = SqlServerVersion.Version130,
                                    }
                                };
                }

                return _scripter;
            }
        }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Splits the connection string into its parts for Init, then overwrites ConnectionString
        /// with the caller's own string. The string Init built is therefore replaced, and any extra
        /// keywords in the caller's string are kept.
        /// </summary>
        public DatabaseScripter(string connectionString)
        {
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connectionString);
            string host = sb.DataSource;
            string database = sb.InitialCatalog;
            string username = sb.UserID;
            string password = sb.Password;
            bool useCurrentCredentials = sb.IntegratedSecurity;
            Init(host, database, username, password, useCurrentCredentials);
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Builds ConnectionString from the parts, using SSPI when integrated security is set and a
        /// user id and password otherwise. It also creates the regex and the empty
        /// deferred-statement collection that ProcessScripts needs before any script call.
        /// </summary>
        private void Init(string host, string database, string username, string password, bool useCurrentCredentials)
        {
            _host = host;
            _databaseName = database;
            _userName = username;
            _password = password;
            _useCurrentCredentials = useCurrentCredentials;

            if (_useCurrentCredentials)
                ConnectionString = "Data Source=" + _host + ";Initial Catalog=" + _databaseName + ";Integrated Security=SSPI;";
            else
                ConnectionString = "Data Source=" + _host + ";Initial Catalog=" + _databaseName + ";User Id=" + _userName + ";Password=" + _password;

            _constraintsCheck = new Regex(Expr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            _constraintsScripts = new StringCollection();
        }

        /// <summary>
        /// Scripts SMO objects directly and passes the result to ProcessScripts. The Urn overload
        /// below serves the dependency-ordered view walk in the same way.
        /// </summary>
        private void AddScriptToStringBuilder(StringBuilder stringBuilder, Scripter scripter, SqlSmoObject[] objects, bool fixViewCreationBug = false)
        {
            var sc = scripter.Script(objects);

            ProcessScripts(sc, stringBuilder, fixViewCreationBug);
        }

        private void AddScriptToStringBuilder(StringBuilder stringBuilder, Scripter scripter, Urn[] objects, bool fixViewCreationBug)
        {
            var sc = scripter.Script(objects);

            ProcessScripts(sc, stringBuilder, fixViewCreationBug);
        }

        /// <summary>
        /// Appends each statement followed by a GO line. The exception is a match of Expr, which
        /// goes to _constraintsScripts together with the statement right after it, because last
        /// carries the previous match forward. For [A match, B, C], A and B are deferred and C is
        /// appended. For [A match, B match, C], all three are deferred.
        /// </summary>
        private void ProcessScripts(StringCollection sc, StringBuilder stringBuilder, bool fixViewCreationBug)
        {
            bool last = false;
            foreach (string sql in sc)
            {
                bool isMatch = _constraintsCheck.IsMatch(sql);
                if (last || isMatch)
                {
                    _constraintsScripts.Add(sql);
                    last = isMatch;
                }
                else
                {
                    // That has to be fixed for the [solvitra_RowCount] stored proc
                    string fixedSql = fixViewCreationBug ? Regex.Replace(sql, @"(\0)", "") : sql;

                    // When fixViewCreationBug is true, NUL characters have been stripped at this
                    // point. Each statement gets its own GO batch separator.
                    stringBuilder.Append(fixedSql + Environment.NewLine + "GO" + Environment.NewLine);
                }

            }

        }

        public TableCollection GetTables()
        {
            return Database.Tables;
        }

        public DatabaseCollection GetDatabases()
        {
            return Server.Databases;
        }

        /// <summary>
        /// Matches the name ignoring case and schema. If two schemas hold the same name, the first
        /// table in collection order is returned; null is returned when none matches.
        /// </summary>
        public Table GetTable(string name) => Database.Tables.Cast<Table>().FirstOrDefault(table => table.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Rebuilds the Scripter with the full option set, then joins the sections in creation
        /// order: schemas, full-text catalogs, tables, table types, views, procedures, sequences,
        /// functions, then deferred constraints. C# evaluates + operands left to right, so
        /// GetConstraintsScript runs last and sees every statement the earlier sections set aside.
        /// Placed earlier, it would miss them.
        /// </summary>
        public string GetFullScript()
        {
            _minimalSet = false;
            _scripter = null;
            return GetSchemasScript() + GetFullTextCatalogsScript() + GetTablesScript() + GetUdTypesScript() + GetViewScript() + GetStoreProcedureScript() + GetSequenceScript() +
                   GetUdfScript() + GetConstraintsScript();
        }

        /// <summary>
        /// Emits the deferred statements in the order they were set aside, each followed by GO.
        /// </summary>
        private string GetConstraintsScript()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string sql in _constraintsScripts)
            {
                stringBuilder.Append(sql + Environment.NewLine + "GO" + Environment.NewLine);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Skips system views, asks SMO for the views plus what they depend on, and walks that tree
        /// into dependency order, so a view is created after the views it reads. Only nodes of type
        /// View are scripted, one URN per call through the reused one-element array; tables and
        /// other objects in the tree are left to their own sections. With no user views, an empty
        /// string is returned.
        /// </summary>
        public string GetViewScript()
        {
            Console.WriteLine("Starting creation views script...");
            StringBuilder stringBuilder = new StringBuilder();
            Urn[] urns = new Urn[1];
            List<View> viewList = new List<View>();
            foreach (View view in Database.Views)
            {
                if (view.IsSystemObject == false)
                {
                    viewList.Add(view);
                }
            }
            View[] views = new View[viewList.Count];
            viewList.CopyTo(views, 0);
            if (viewList.Count > 0)
            {
                var rgChildren = Scripter.DiscoverDependencies(views, true);
                DependencyWalker dw = new DependencyWalker();
                var orderedDependencies = dw.WalkDependencies(rgChildren);
                foreach (DependencyCollectionNode dcn in orderedDependencies)
                {
                    if (dcn.Urn.Type == "View")
                    {
                        urns[0] = dcn.Urn;
                        AddScriptToStringBuilder(stringBuilder, Scripter, urns, true);
                    }
                }
            }
            Console.WriteLine("Creation views script completed");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Scripts every sequence in the database; unlike the other sections, no system-object
        /// filter is applied.
        /// </summary>
        public string GetSequenceScript()
        {
            Console.WriteLine("Starting creation sequence script...");
            StringBuilder stringBuilder = new StringBuilder();
            List<Sequence> sequenceList = new List<Sequence>();

            foreach (Sequence seq in Database.Sequences)
            {
                sequenceList.Add(seq);
            }
            AddScriptToStringBuilder(stringBuilder, Scripter, sequenceList.ToArray(), true);
            Console.WriteLine("Creation sequence script completed");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Collects the non-system stored procedures and scripts them all in one Script call.
        /// </summary>
        public string GetStoreProcedureScript()
        {
            Console.WriteLine("Starting creation stored procedures script...");
            StringBuilder stringBuilder = new StringBuilder();
            List<StoredProcedure> storedProceduresList = new List<StoredProcedure>();
            foreach (StoredProcedure sp in Database.StoredProcedures)
            {
                if (sp.IsSystemObject == false)
                {
                    storedProceduresList.Add(sp);
                }
            }
            StoredProcedure[] storedProcedures = new StoredProcedure[storedProceduresList.Count];
            storedProceduresList.CopyTo(storedProcedures, 0);
            AddScriptToStringBuilder(stringBuilder, Scripter, storedProcedures, true);
            Console.WriteLine("Creation stored procedures script completed");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only non-system functions implemented in T-SQL are scripted, so CLR functions are left
        /// out. Nothing is scripted when none qualify.
        /// </summary>
        public string GetUdfScript()
        {
            Console.WriteLine("Starting creation user defined functions script...");
            StringBuilder stringBuilder = new StringBuilder();
            List<UserDefinedFunction> udfList = new List<UserDefinedFunction>();
            foreach (UserDefinedFunction udf in Database.UserDefinedFunctions)
            {
                if (udf.IsSystemObject == false && udf.ImplementationType == ImplementationType.TransactSql)
                {
                    udfList.Add(udf);
                }
            }
            if (udfList.Count > 0)
            {
                UserDefinedFunction[] udfs = new UserDefinedFunction[udfList.Count];
                udfList.CopyTo(udfs, 0);
                AddScriptToStringBuilder(stringBuilder, Scripter, udfs, true);
            }

            Console.WriteLine("Creation user defined functions script completed");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Scripts every user-defined table type; other kinds of user-defined type are not
        /// collected here.
        /// </summary>
        public string GetUdTypesScript()
        {
            Console.WriteLine("Starting creation user defined types script...");
            StringBuilder stringBuilder = new StringBuilder();
            List<UserDefinedTableType> udfList = new List<UserDefinedTableType>();
            foreach (UserDefinedTableType udf in Database.UserDefinedTableTypes)
            {
                udfList.Add(udf);
            }

            if (udfList.Count > 0)
            {
                UserDefinedTableType[] udfs = new UserDefinedTableType[udfList.Count];
                udfList.CopyTo(udfs, 0);
                AddScriptToStringBuilder(stringBuilder, Scripter, udfs, true);
            }
            Console.WriteLine("Creation user defined type script completed");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Applies the same filter as GetUdfScript, narrowed to the function named
        /// sps_GuidListHelper compared without regard to case. The result holds that one function
        /// or is empty.
        /// </summary>
        public string GetGuidListHelperScript()
        {
            Console.WriteLine("Starting creation user defined functions script...");
            StringBuilder stringBuilder = new StringBuilder();
            List<UserDefinedFunction> udfList = new List<UserDefinedFunction>();
            foreach (UserDefinedFunction udf in Database.UserDefinedFunctions)
            {
                if (udf.IsSystemObject == false && udf.ImplementationType == ImplementationType.TransactSql &&
                    udf.Name.Equals("sps_GuidListHelper", StringComparison.InvariantCultureIgnoreCase))
                {
                    udfList.Add(udf);
                }
            }
            if (udfList.Count > 0)
            {
                UserDefinedFunction[] udfs = new UserDefinedFunction[udfList.Count];
                udfList.CopyTo(udfs, 0);
                AddScriptToStringBuilder(stringBuilder, Scripter, udfs, true);
            }

            Console.WriteLine("Creation user defined functions script completed");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Scripts every table with system objects and collation clauses turned off. These options
        /// are written onto the cached Scripter and stay set for later sections.
        /// </summary>
        public string GetTablesScript()
        {
            Console.WriteLine("Starting creation tables script...");
            StringBuilder stringBuilder = new StringBuilder();
            Table[] tables = new Table[Database.Tables.Count];
            Database.Tables.CopyTo(tables, 0);
            Scripter.Options.AllowSystemObjects = false;
            Scripter.Options.NoCollation = true;
            AddScriptToStringBuilder(stringBuilder, this.Scripter, tables, true);
            // The replace below handles trigger lines. For CREATE TRIGGER [dbo].[trg] ON
            // [Db].[dbo].[Orders], it keeps $1 = [dbo].[trg] and swaps ON [Db].[dbo] for on [dbo],
            // giving ... on [dbo].[Orders]. A line with no .dbo after ON is left unchanged.
            Console.WriteLine("Creation tables script completed");
            // It's imortant to fix SQL's stupidity with 'on database.dbo.table'
            return Regex.Replace(stringBuilder.ToString(), @"CREATE TRIGGER (.*?) ON .*\.\[?dbo\]?", @"CREATE TRIGGER $1 on [dbo]",
                                    RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// This method is used for getting only dbo defined tables
        /// To be used for views without schemabinding, etc
        /// </summary>
        /// <returns></returns>
        public string GetDboTablesScript()
        {
            Console.WriteLine("Starting creation tables script...");
            // Switches to the minimal option set and drops the cached Scripter so that the next
            // access rebuilds it. _minimalSet stays true afterwards, so later section calls also
            // use the minimal set until GetFullScript resets it.
            _minimalSet = true;
            _scripter = null;
            StringBuilder stringBuilder = new StringBuilder();
            var tableList = new List<Table>();
            foreach (Table table in Database.Tables)
            {
                // The comparison with dbo is exact and case-sensitive.
                if(table.Schema == "dbo")
                    tableList.Add(table);
            }
            Scripter.Options.AllowSystemObjects = false;
            Scripter.Options.NoCollation = true;
            AddScriptToStringBuilder(stringBuilder, this.Scripter, tableList.ToArray(), true);
            Console.WriteLine("Creation tables script completed");
            return Regex.Replace(stringBuilder.ToString(), @"CREATE TRIGGER (.*?) ON .*\.\[?dbo\]?", @"CREATE TRIGGER $1 on [dbo]",
                                    RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Reads schema names straight from sys.schemas rather than through SMO, keeping those
        /// whose principal_id is 1 other than dbo. Each name gets its own SET header, an unquoted
        /// CREATE SCHEMA and a GO. Scripter options do not apply to this section.
        /// </summary>
        public string GetSchemasScript()
        {
            Console.WriteLine("Starting creation Schema script...");
            StringBuilder stringBuilder = new StringBuilder();
            var dataSet = Database.ExecuteWithResults("select name from sys.schemas where principal_id=1 and name <> 'dbo'");
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                stringBuilder.Append("SET ANSI_NULLS ON\r\nGO\r\nSET QUOTED_IDENTIFIER ON\r\nGO\r\n");
                stringBuilder.AppendLine();
                stringBuilder.AppendFormat("CREATE SCHEMA {0}", row[0]);
                stringBuilder.AppendLine();
                stringBuilder.Append("GO");
                stringBuilder.AppendLine();
            }
            return stringBuilder.ToString();
        }

        public string GetFullTextCatalogsScript()
        {
            Console.WriteLine("Starting creation full-text catalogs script...");
            var stringBuilder = new StringBuilder();
            var fullTextCatalogs = new FullTextCatalog[Database.FullTextCatalogs.Count];
            Database.FullTextCatalogs.CopyTo(fullTextCatalogs, 0);
            Scripter.Options.AllowSystemObjects = false;
            Scripter.Options.NoCollation = true;
            // IncludeIfNotExists is turned on only for this call and reset afterwards, because the
            // cached Scripter would otherwise keep it for the sections that follow.
            // AllowSystemObjects and NoCollation remain set.
            Scripter.Options.IncludeIfNotExists = true;
            AddScriptToStringBuilder(stringBuilder, this.Scripter, fullTextCatalogs);
            Scripter.Options.IncludeIfNotExists = false;
            // The replace below removes an IN PATH clause only when its closing quote ends the
            // line and CRLF follows it. The dot does not cross line breaks, so at most one clause
            // per line is removed.
            Console.WriteLine("Creation full-text catalogs script completed");
            // Remove paths - not required for catalog creation, but required for someone to throw a toss if wanted path is not found
            return Regex.Replace(stringBuilder.ToString(), "IN PATH N'.*'\r\n", "");
        }

        /// <summary>
        /// Doubles each closing bracket so the name can sit inside [ ]: a]b becomes a]]b and is
        /// used as [a]]b]. Null is returned unchanged.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return identifier == null ? identifier : identifier.Replace("]", "]]");
        }

        /// <summary>
        /// Writes a Root element, then one Table element per exported table that has rows, holding
        /// ColumnSchema and Data. Row values are C0, C1... elements whose index follows the
        /// alphabetical column order of the schema query. It returns true whenever it finishes;
        /// errors surface as exceptions.
        /// </summary>
        public bool CreateDataXml(Stream stream)
        {
            List<TableStructure> tableStructures = new List<TableStructure>();
            // Connections for the schema query and for each table come from this object, which is
            // set up with ConnectionString.
            M42ConnectionFabric fabric = new M42ConnectionFabric();
            fabric.Init(this.ConnectionString, "SQLServer");
            using (var connection = fabric.CreateConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = SchemaCommandString;
                using (var reader = command.ExecuteReader())
                {
                    string currentSchema = "";
                    string currentTableName = "";
                    TableStructure currentTable = null;
                    while (reader.Read())
                    {
                        string readSchema = reader.GetString(0);
                        string readName = reader.GetString(1);
                        // Rows arrive sorted by schema and table, so a change in either one starts
                        // a new TableStructure. For example, rows (dbo,A,x), (dbo,A,y), (dbo,B,z)
                        // give A with x and y, and B with z.
                        if (readName != currentTableName || readSchema != currentSchema)
                        {
                            currentSchema = readSchema;
                            currentTableName = readName;
                            currentTable = new TableStructure(currentSchema, currentTableName);
                            tableStructures.Add(currentTable);
                        }
                        currentTable.AddColumn(reader.GetString(2), reader.GetString(3));
                    }
                    XmlWriterSettings settings = new XmlWriterSettings {Indent = true, IndentChars = "\t"};
                    using (var writer = XmlWriter.Create(stream, settings))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("Root");
                        foreach (var structure in tableStructures)
                        {
                            string whereCondition = "";
                            // When a filter list is given, tables not named in it are skipped. The
                            // match is by name only, ignoring case and schema, and the first entry
                            // found supplies the WHERE text.
                            if (this.ImportTables?.Count > 0)
                            {
                                ImportTables table = this.ImportTables.Find(t => t.TableName.Equals(structure.Name, StringComparison.OrdinalIgnoreCase));
                                if (table == null)
                                    continue;
                                whereCondition = table.WhereCondition;
                            }
                            Console.WriteLine("Table: " + structure.Name);
                            // Each table gets a fresh connection, disposed once that table is
                            // written, while the schema reader's connection stays open.
                            using (var tableConnection = fabric.CreateConnection())
                            {
                                tableConnection.Open();
                                var countCommand = tableConnection.CreateCommand();
                                // Counts every row and ignores the WHERE filter. An empty table
                                // writes nothing at all, while a table whose rows all fail the
                                // filter still gets a Table element with an empty Data.
                                countCommand.CommandText = "SELECT COUNT(*) FROM [" + QuoteIdentifier(structure.Schema) + "].[" + QuoteIdentifier(structure.Name) + "]";
                                if ((int)countCommand.ExecuteScalar() > 0)
                                {
                                    writer.WriteStartElement("Table");
                                    writer.WriteAttributeString("Name", structure.Name);
                                    writer.WriteAttributeString("Schema", structure.Schema);
                                    StringBuilder commandSelect = new StringBuilder("SELECT ");
                                    writer.WriteStartElement("ColumnSchema");
                                    // Columns are written and selected in the same order, so
                                    // reader index i in the row loop matches ColumnNames[i] and
                                    // ColumnTypes[i].
                                    for (int i = 0; i < structure.ColumnNames.Count; i++)
                                    {
                                        writer.WriteStartElement("Column");
                                        writer.WriteAttributeString("Name", structure.ColumnNames[i]);
                                        writer.WriteAttributeString("Type", structure.ColumnTypes[i]);
                                        writer.WriteAttributeString("Ordinal", i.ToString());
                                        commandSelect.AppendFormat(i == 0 ? "[{0}]" : ",[{0}]", QuoteIdentifier(structure.ColumnNames[i]));
                                        writer.WriteEndElement();
                                    }
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("Data");
                                    commandSelect.AppendFormat(" FROM [{0}].[{1}]", QuoteIdentifier(structure.Schema), QuoteIdentifier(structure.Name));
                                    if (!string.IsNullOrEmpty(whereCondition))
                                    {
                                        // The condition text is appended exactly as given.
                                        commandSelect.AppendFormat(" WHERE {0}", whereCondition);
                                    }
                                    var selectCommand = tableConnection.CreateCommand();
                                    selectCommand.CommandText = commandSelect.ToString();
                                    using (var dataReader = selectCommand.ExecuteReader())
                                    {
                                        while (dataReader.Read())
                                        {
                                            writer.WriteStartElement("Row");
                                            for (int i = 0; i < structure.ColumnNames.Count; i++)
                                            {
                                                writer.WriteStartElement("C" + i.ToString());
                                                // Nulls get IsNull and empty content, which tells
                                                // them apart from empty strings, since those carry
                                                // no attribute.
                                                if (dataReader.IsDBNull(i))
                                                {
                                                    writer.WriteAttributeString("IsNull", "true");
                                                    writer.WriteString("");
                                                }
                                                else
                                                {
                                                    switch (structure.ColumnTypes[i])
                                                    {
                                                        // Binary values are written as BinHex text. An empty
                                                        // array writes no content, which looks the same as
                                                        // an empty string without IsNull.
                                                        case "varbinary":
                                                        case "binary":
                                                        case "image":
                                                        case "timestamp":
                                                            byte[] value = dataReader.GetValue(i) as byte[];
                                                            if (value != null && value.Length > 0)
                                                            {
                                                                writer.WriteBinHex(value, 0, value.Length);
                                                            }
                                                            break;
                                                        // Uses the fixed layout yyyy-MM-ddTHH:mm:ss.fff with
                                                        // quoted separators, so the current culture's
                                                        // separators are not used. Fractions finer than
                                                        // milliseconds are cut off, not rounded.
                                                        case "datetime":
                                                            var dtime = dataReader.GetDateTime(i);
                                                            writer.WriteString(
                                                                       String.Format(dtime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff")));
                                                            break;
                                                        // The en-US culture makes the decimal separator a
                                                        // dot, so 1234.5 is written as 1234.5 even where the
                                                        // current culture uses a comma.
                                                        case "decimal":
                                                            var decval = dataReader.GetDecimal(i);
                                                            writer.WriteString(String.Format(decval.ToString(CultureInfo.CreateSpecificCulture("en-US"))));
                                                            break;
                                                        // All other types, such as float or datetime2, use
                                                        // ToString under the current culture.
                                                        default:
                                                            writer.WriteString(dataReader.GetValue(i).ToString());
                                                            break;
                                                    }
                                                    
                                                }
                                                writer.WriteEndElement();
                                            }
                                            writer.WriteEndElement();
                                        }
                                    }
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }
                            }
                        }
                        writer.WriteEndElement();
                        // Closing the writer ends the document. With the default CloseOutput of
                        // false, the caller's stream stays open.
                        writer.Flush();
                        writer.Close();
                    }
                    return true;
                }

            }
        }
    }
}
