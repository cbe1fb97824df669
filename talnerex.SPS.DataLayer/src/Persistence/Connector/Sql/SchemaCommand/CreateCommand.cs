/*
 * Base for commands that create schema objects. Before a subclass builds its CREATE text,
 * GetFreeElementName finds a name that dbo.sysobjects does not yet hold for the given type code.
 * The escape helpers let names sit inside quoted literals and bracketed identifiers.
 */
using System;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand
{
    internal abstract class CreateCommand : BaseCommand
    {
        internal CreateCommand(SPSTransactionSql transaction, string databaseName) : base(transaction, databaseName) { }

        protected string GetFreeElementName(IQueryCommand command, string name, string sqlType)
        {
            // Check name length so we dont get an error
            if (name.Length > 125)
                name = name.Substring(0, 125);

            // Test if name exists and change it until it is unique
            int number = 0;
            string testName = name;
            // Each taken name is retried with the next counter added to the truncated base. For
            // example, if "Orders" and "Orders0" are taken, the result is "Orders1".
            while (DoesElementExist(command, testName, sqlType))
            {
                testName = name;
                if (testName.Length > 125)
                    testName = testName.Substring(0, 125) + number.ToString();
                else
                    testName += number.ToString();
                number++;
            }
            return testName;
        }


        protected bool DoesElementExist(IQueryCommand command, string testName, string sqlType)
        {

            // Any nonzero count of rows with this exact name and type means the name is taken.
            int numberOfTables = (int)command.ExecuteScalar(@"SELECT COUNT(*) FROM dbo.sysobjects
				WHERE name = '" + EscapeLiteral(testName) + "' AND type = '" + EscapeLiteral(sqlType) + "'");
            return (numberOfTables != 0);

        }

        protected static string EscapeLiteral(string value)
        {
            // Doubling each single quote keeps the value inside a '...' literal; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        protected static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

    }
}
