/*
 * Runs the SQL Server DDL and catalog queries that build and change a database schema. This covers
 * tables, columns, defaults, indexes, foreign keys, check constraints with their helper functions,
 * triggers, sequences, security views and tree-structure data. A caller must first attach a
 * transaction, which sets its command timeout and creates the one query command that every later
 * method sends its SQL through. All changes therefore run on that transaction's connection. Most
 * create and drop methods first query INFORMATION_SCHEMA or sys catalog views. They use the result
 * to skip missing objects, throw when a precondition fails, or find a free object name by
 * appending a counter. Larger trigger, tree and security scripts come from helper builders or
 * resource scripts and run in a fixed order.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Valnonex.Hosting.Contracts;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Resources;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.History;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommandExecution;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    /// <summary>
    /// Implements both the schema-creator and the security-creator interfaces on top of a single
    /// IQueryCommand. The class opens no connection of its own. AttachTransaction must run before
    /// any other member, because until then _command is null and every method that touches it
    /// fails. Helper objects such as CommonClassInsteadTriggerCommand, TreePathCreator and
    /// TreeFillParentChildTable receive the same Transaction and database name, so their SQL joins
    /// the caller's transaction as well.
    /// </summary>
    internal class SqlSchemaCreatorConnector : ISchemaCreatorConnector, ISchemaCreatorSecurity
    {
        /// <summary>
        /// Set by AttachTransaction. It is null when the attached object is not an
        /// SPSTransactionSql, because the `as` cast yields null rather than throwing. It is handed
        /// on unchanged to the trigger, tree and command helpers.
        /// </summary>
        protected SPSTransactionSql Transaction;
        /// <summary>
        /// Fixed at construction. It is passed to CommandFabric and to every helper builder so that
        /// they target the same database.
        /// </summary>
        readonly string _databaseName;
        /// <summary>
        /// The single command through which this class runs all of its SQL, both the catalog probes
        /// and the DDL. It is replaced on each call to AttachTransaction.
        /// </summary>
        IQueryCommand _command;

        public SqlSchemaCreatorConnector(string databaseName)
        {
            _databaseName = databaseName;
        }

        #region IDisposable Members

        private bool _isDisposed;

        /// <summary>
        /// Only records that disposal happened. It does not dispose the attached transaction or the
        /// command, so the caller that supplied the transaction keeps ownership of it. Calling it
        /// again has no further effect.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        #endregion

        #region IConnector Members
        void IConnector.AttachTransaction(IConnectorTransaction transaction)
        {
            Transaction = transaction as SPSTransactionSql;
            if (Transaction != null)
            {
                // This writes the installation timeout from the engine singleton onto the shared
                // transaction object. Any other code that uses the same transaction afterwards
                // sees this timeout too.
                Transaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;
            }

            // The command is created after the timeout is set. It is built from the transaction,
            // so each re-attach swaps in a new command bound to the new transaction.
            _command = new CommandFabric().GetCommand(Transaction, _databaseName);


		}

        /// <summary>
        /// This is a no-op when the constraint is absent. DoesConstraintExist only matches CHECK
        /// constraints, so constraints of other kinds with this name are never dropped here.
        /// </summary>
        void ISchemaCreatorConnector.DropConstraint(string tableName, string constraintName)
        {
            if (DoesConstraintExist(tableName, constraintName))
            {
                _command.ExecuteNonQuery("ALTER TABLE dbo.[" + tableName + "] DROP CONSTRAINT [" + constraintName + "]");
            }
        }

        /// <summary>
        /// Returning early makes the drop idempotent. The existence probe searches sysobjects by
        /// name only, while the DROP targets the dbo schema.
        /// </summary>
        void ISchemaCreatorConnector.DropTrigger(string triggerName)
        {
            if (!DoesTriggerExist(triggerName))
            {
                return;
            }

            _command.ExecuteNonQuery("DROP TRIGGER dbo.[" + triggerName + "]");
        }

        /// <summary>
        /// Works like DropTrigger, using the sequence object type. Calling it for a sequence that
        /// does not exist does nothing.
        /// </summary>
        public void DropSequence(string sequenceName)
        {
            if (!DoesSequenceExist(sequenceName))
            {
                return;
            }

            _command.ExecuteNonQuery("DROP SEQUENCE dbo.[" + sequenceName + "]");
        }

        /// <summary>
        /// The schema name is appended without brackets. It is created only when sys.schemas has no
        /// row with that name, so repeated calls are harmless.
        /// </summary>
        void ISchemaCreatorConnector.CreateSchema(string schemaName)
        {
            if (DoesSchemaExist(schemaName))
            {
                return;
            }

            _command.ExecuteNonQuery("Create Schema " + schemaName);
        }

        /// <summary>
        /// Marks one row as hidden by its ID. The ID is sent as a Guid parameter, while the table
        /// name is concatenated into the statement as given. If no row matches, the update simply
        /// affects nothing.
        /// </summary>
        void ISchemaCreatorConnector.SetHiddenColumn(string objectPrimaryTable, Guid id)
        {
            var param = _command.CreateParameter("@ID", DbType.Guid, id);
            _command.ExecuteNonQuery("UPDATE " + objectPrimaryTable + " SET Hidden = 1 WHERE ID = @ID",
                new DbParameter[] { param });
        }

        /// <summary>
        /// The same as SetHiddenColumn, but it sets the Obsolete flag for the row with the given
        /// ID.
        /// </summary>
        void ISchemaCreatorConnector.SetObsoleteColumn(string objectPrimaryTable, Guid id)
        {
            var param = _command.CreateParameter("@ID", DbType.Guid, id);
            _command.ExecuteNonQuery("UPDATE " + objectPrimaryTable + " SET Obsolete = 1 WHERE ID = @ID",
                new DbParameter[] { param });
        }

        /// <summary>
        /// Passes arbitrary DML straight to the shared command. Parameters built by
        /// CreateMetaParameter come from that same command and fit this call.
        /// </summary>
        void ISchemaCreatorConnector.ExecuteMetaDml(string commandText, params DbParameter[] parameters)
        {
            _command.ExecuteNonQuery(commandText, parameters);
        }

        /// <summary>
        /// Builds the parameter on the shared command so it matches the provider that
        /// ExecuteMetaDml uses.
        /// </summary>
        DbParameter ISchemaCreatorConnector.CreateMetaParameter(string name, DbType dbType, object value)
        {
            return _command.CreateParameter(name, dbType, value);
        }

        /// <summary>
        /// Looks up the schema name in sys.schemas. COUNT(*) returns an int, so the cast to int is
        /// exact, and any non-zero count means the schema exists.
        /// </summary>
        private bool DoesSchemaExist(string schema)
        {
            var schemaParam = _command.CreateParameter("@schema", DbType.String, 255, schema);

            var result = (int) _command.ExecuteScalar("SELECT COUNT(*) FROM sys.schemas WHERE NAME=@schema", new[]{schemaParam});
            return result != 0;
        }

        /// <summary>
        /// Checks for the per-class check function whose name GetCommonConstraintFunctionName
        /// derives from the Guid.
        /// </summary>
        public bool ConstraintFunctionExists(Guid tableId)
        {
            return DoesFunctionExist(GetCommonConstraintFunctionName(tableId));
        }

        /// <summary>
        /// Drops the per-class check function that CreateConstraint creates, and does nothing when
        /// it is absent. The function name comes only from tableId.
        /// </summary>
        void ISchemaCreatorConnector.DropConstraintFunction(Guid tableId, string dbName)
        {
            var functionName = GetCommonConstraintFunctionName(tableId);
            if (!DoesFunctionExist(functionName))
            {
                return;
            }

            _command.ExecuteNonQuery("DROP FUNCTION dbo.[" + functionName + "]");
        }

        /// <summary>
        /// string.Format renders the Guid in its default 36-character hyphenated form. The result
        /// is a 31-character fixed prefix plus the Guid, which is 67 characters in total. One
        /// function therefore exists per class id, and several tables can share it.
        /// </summary>
        private string GetCommonConstraintFunctionName(Guid classId)
        {
            return string.Format("udf_SchemaCommonClassConstraint{0}", classId);
        }

        void ISchemaCreatorConnector.DropStoredProcedure(string procedureName)
        {
            if (!DoesStoredProcedureExist(procedureName))
            {
                return;
            }

            _command.ExecuteNonQuery("DROP PROCEDURE dbo.[" + procedureName + "]");
        }

        /// <summary>
        /// Counts every row of the table. AddColumnToTable uses this to decide whether a NOT NULL
        /// column without a default can still be added.
        /// </summary>
        private bool TableHasRows(string dbSchemaName, string tableName)
        {
            var result = (int) _command.ExecuteScalar("Select COUNT(*) FROM [" + dbSchemaName + "].[" + tableName + "]", null);
            return result != 0;
        }

        /// <summary>
        /// Matches the name against every schema in sysobjects with type 'TR'. GetFreeTriggerName
        /// relies on this when it looks for an unused name.
        /// </summary>
        private bool DoesTriggerExist(string triggerName)
        {
            var nameParam = _command.CreateParameter("@name", DbType.String, 250, triggerName);

            var result = (int) _command.ExecuteScalar("SELECT COUNT(*) FROM dbo.sysobjects WHERE name = @name AND type = 'TR'", new[] { nameParam });
            return result != 0;
        }

        /// <summary>
        /// The same probe as DoesTriggerExist, but with the sysobjects type 'SO', which SQL Server
        /// uses for sequence objects.
        /// </summary>
        private bool DoesSequenceExist(string sequenceName)
        {
            var nameParam = _command.CreateParameter("@name", DbType.String, 250, sequenceName);

            var result = (int) _command.ExecuteScalar("SELECT COUNT(*) FROM dbo.sysobjects WHERE name = @name AND type = 'SO'", new[] { nameParam });
            return result != 0;
        }

        private bool DoesFunctionExist(string functionName)
        {
            return DoesRoutineTypeExist(functionName, "FUNCTION");
        }

        private bool DoesStoredProcedureExist(string storedProcedureName)
        {
            return DoesRoutineTypeExist(storedProcedureName, "PROCEDURE");
        }

        /// <summary>
        /// Shared by the function and procedure checks. It matches SPECIFIC_NAME and ROUTINE_TYPE
        /// ('FUNCTION' or 'PROCEDURE') in INFORMATION_SCHEMA.ROUTINES, without filtering by schema.
        /// </summary>
        private bool DoesRoutineTypeExist(string storedProcedureName, string routineType)
        {
            var pName = _command.CreateParameter("@spName", DbType.String, 250, storedProcedureName);
            var pType = _command.CreateParameter("@type", DbType.String, 250, routineType);

            var result = (int) _command.ExecuteScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE SPECIFIC_NAME=@spName AND ROUTINE_TYPE=@type", new[] { pName, pType });
            return result != 0;
        }

        /// <summary>
        /// Only CHECK constraints on the named table count. Foreign keys, defaults and primary keys
        /// with the same name are ignored.
        /// </summary>
        private bool DoesConstraintExist(string tableName, string dbConstraintName)
        {
            var pTable = _command.CreateParameter("@tableName", DbType.String, 250, tableName);
            var pCName = _command.CreateParameter("@constraintName", DbType.String, 250, dbConstraintName);

            var result = (int) _command.ExecuteScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME=@tableName AND CONSTRAINT_NAME=@constraintName AND CONSTRAINT_TYPE='CHECK'", new[] { pTable, pCName });
            return result != 0;
        }

        /// <summary>
        /// Binds the class check function to the table's ID column instead of a used-in-type
        /// column. Otherwise it behaves like CreateCommonClassConstraint.
        /// </summary>
        string ISchemaCreatorConnector.CreateSimpleCommonClassConstraint(string tableName, Guid ddId,
            SchemaDefinitionCommonClassType[] commonClassType, string dbConstraintName)
        {
            return CreateConstraint(tableName, ddId, dbConstraintName, "ID");
        }

        /// <summary>
        /// Binds the class check function to the UsedInType column together with TypeID.
        /// </summary>
        string ISchemaCreatorConnector.CreateCommonClassConstraint(string tableName, Guid ddId,
            SchemaDefinitionCommonClassType[] commonClassType, string dbConstraintName)
        {
            return CreateConstraint(tableName, ddId, dbConstraintName, "UsedInType");
        }

        /// <summary>
        /// Creates the shared per-class check function, then adds a CHECK constraint that calls it
        /// with the chosen column and TypeID. It returns the constraint name that was actually
        /// used.
        /// </summary>
        private string CreateConstraint(string tableName, Guid ddId, string dbConstraintName, string usedInTypeColumn)
        {
            var commonConstraintFunctionName = GetCommonConstraintFunctionName(ddId);

            if (DoesFunctionExist(commonConstraintFunctionName))
            {
                return commonConstraintFunctionName;
            }

            // The requested name is cut to 125 characters before any numeric suffix is appended.
            if (dbConstraintName.Length > 125)
                dbConstraintName = dbConstraintName.Substring(0, 125);

            var dbSuffix = 0;
            // Keeps appending the counter until the table has no CHECK constraint with that name.
            while (DoesConstraintExist(tableName, dbConstraintName))
            {
                if (dbConstraintName.Length > 125)
                    dbConstraintName = dbConstraintName.Substring(0, 125) + dbSuffix;
                else
                    dbConstraintName += dbSuffix;
                dbSuffix++;
            }

            // The function must exist before the ALTER TABLE runs, because the CHECK expression
            // references it by name.
            CreateCommonConstraintFunction(commonConstraintFunctionName, ddId);
            
            // For example, with usedInTypeColumn "UsedInType" this yields CHECK
            // (dbo.[udf_SchemaCommonClassConstraint<guid>]([UsedInType],[TypeID])=1). Any insert
            // or update that makes the function return 0 then fails.
            _command.ExecuteNonQuery("ALTER TABLE dbo.[" + tableName + "] ADD CONSTRAINT [" + dbConstraintName +
                      "] CHECK (dbo.[" + commonConstraintFunctionName + "]([" + usedInTypeColumn + "],[TypeID])=1)");
            return dbConstraintName;
        }

        private void CreateCommonConstraintFunction(string commonConstraintFunctionName, Guid ddId)
        {
            // The IF NOT EXISTS guard makes this index creation a one-time step. Every later
            // constraint function creation skips it. The index covers the class and type columns
            // that the function body filters on.
            _command.ExecuteNonQuery(@"if (not exists(select * from sys.indexes where name = 'IX_SchemaObjectTypeToClass_RelatedOptimized'))
begin
CREATE NONCLUSTERED INDEX [IX_SchemaObjectTypeToClass_RelatedOptimized] ON [dbo].[SchemaObjectTypeToClass]
(
	[RelatedSchemaObjectClass] ASC,
	[RelatedSchemaObjectType] ASC
)WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
end
");
            // The class Guid is written into the function body as a literal, so each class gets
            // its own function. The function returns 1 when both arguments are null. It also
            // returns 1 when both are set and SchemaObjectTypeToClass maps this class to @typeId.
            // Any other case returns 0, for example a set usedInType with a null typeId.
            string functionCode =
                "CREATE FUNCTION [" + commonConstraintFunctionName + @"] 
(
	-- Add the parameters for the function here
	@usedInType uniqueidentifier, @typeId uniqueidentifier
)
RETURNS bit
AS
BEGIN
	-- Declare the return variable here
	if((@usedInType IS NULL AND @typeId IS NULL OR
	 @usedInType IS NOT NULL AND @typeId IS NOT NULL AND
	 EXISTS(SELECT * FROM dbo.SchemaObjectTypeToClass WHERE RelatedSchemaObjectClass='" +
                ddId + @"' and RelatedSchemaObjectType=@typeId)))
	BEGIN
		RETURN 1
	END
	RETURN 0
END
";
            _command.ExecuteNonQuery(functionCode);
        }

        string ISchemaCreatorConnector.CreateCommonClassUpdateTrigger(string tableName, SchemaDefinitionCommonClassType[] commonClassType,
            List<string> columns, string usedInTypeColumnName, SchemaDefinitionSecurityStructure securityStructure, string dbTriggerName)
        {
            // Builds the INSTEAD OF update trigger for a common-class table. The work is delegated
            // to CommonClassInsteadTriggerCommand, which receives the same transaction and
            // database name.
            var commonClassInsteadTriggerExecution = new CommonClassInsteadTriggerCommand(tableName, commonClassType, columns, usedInTypeColumnName, securityStructure, Transaction, _databaseName);
		    return commonClassInsteadTriggerExecution.CreateUpdate(dbTriggerName);
		}

        private void InitSqlCommand(DbCommand buildCommand)
        {
            buildCommand.Connection = Transaction.SqlConnection;
            buildCommand.Transaction = Transaction.SqlTransaction;
            buildCommand.CommandTimeout = Transaction.CommandTimeout;
        }

        /// <summary>
        /// Builds an INSTEAD OF DELETE trigger on a type table. The trigger refuses the delete
        /// while any listed common-class table still holds values for the deleted type. When no
        /// such values exist, it performs the delete itself.
        /// </summary>
        string ISchemaCreatorConnector.CreateTypeDeleteTrigger(string tableName, Guid typeSchemaId, string[] commonClasses,
            string classTableUsedInTypeColumnName, string classTableTypeIdColumnName, string dbTriggerName)
        {
            // Makes sure a new name is used rather than colliding with an existing trigger. The
            // name actually created is what the method returns.
            dbTriggerName = GetFreeTriggerName(dbTriggerName);

            var triggerCode = new StringBuilder();
            // The trigger returns at once when the firing statement touched no rows. SET NOCOUNT
            // ON suppresses row-count messages from the statements inside the trigger.
            triggerCode.AppendFormat(@"CREATE TRIGGER dbo.[{0}] on dbo.[{1}]
INSTEAD OF DELETE
AS
BEGIN

IF (@@ROWCOUNT = 0) RETURN

SET NOCOUNT ON

BEGIN
", dbTriggerName, tableName);
            // One guard block is emitted per common class. With an empty array, the trigger only
            // re-issues the delete.
            foreach (string commonClass in commonClasses)
            {
                // Each block joins the deleted rows to the class table through the used-in-type
                // column and compares the class table's type-id column to typeSchemaId. The triple
                // braces emit literal braces, so the Guid appears as '{guid}'. On a match, the
                // block raises a severity-16 error and returns before any row is deleted.
                triggerCode.AppendFormat(@"
	 IF(EXISTS(SELECT * FROM deleted d INNER JOIN dbo.[{1}] c ON d.ID=c.[{2}]
		 WHERE c.[{3}]='{{{4}}}'))
	 BEGIN
		  RAISERROR('Type {0} has referenced values in common class {1}! Cannot delete type.', 16,10)
		  RETURN
	 END
", tableName, commonClass, classTableUsedInTypeColumnName, classTableTypeIdColumnName, typeSchemaId);
            }
            // Because the trigger replaces the DELETE, the rows are removed only by this
            // statement, and only after every guard block has passed.
            triggerCode.AppendFormat(@"
END

DELETE FROM dbo.[{0}] WHERE ID IN (SELECT ID FROM deleted)

END
", tableName);

            // The whole trigger is created in one batch, because CREATE TRIGGER must be the only
            // statement in its batch.
            _command.ExecuteNonQuery(triggerCode.ToString());

            return dbTriggerName;
        }

	    /// <summary>
	    /// Creates the triggers that fill an auto-number column with prefix plus zero-padded
	    /// number. Without a sequence name, the number is read from a column of the type table, and
	    /// two triggers are created. With a sequence name, numbers are drawn from that sequence,
	    /// and one trigger is created on the class table. The ref parameters carry in the requested
	    /// trigger names and carry back the names actually used.
	    /// </summary>
	    void ISchemaCreatorConnector.CreateAutoNumberInsertTriggers(string baseTableName, string baseColumnName, string usedInTypeColumnName,
	        string typeTableName, string typeTableColumnName, string prefix, int digits,
	        string sequenceName, ref string dbTypeTableTriggerName, ref string dbClassTableTriggerName)
	    {
		    // Local copies hold the requested names. They are overwritten with free names, or
		    // null, and written back to the ref parameters at the end.
		    string typeTableTriggerName = dbTypeTableTriggerName;
		    string classTableTriggerName = dbClassTableTriggerName;

            // A null or empty sequence name selects the type-table counter mode. Any other value
            // selects the sequence mode.
            if (String.IsNullOrEmpty(sequenceName))
		    {
			    //Create types table insert trigger	
			    typeTableTriggerName = GetFreeTriggerName(typeTableTriggerName);
				
			    // This AFTER INSERT trigger on the type table numbers class rows whose
			    // used-in-type column points at the new type row and whose base column is still
			    // null. The padding works as follows: with digits 4, both zero strings are "0000",
			    // so the CASE tests value < 10000. A value of 42 becomes right(N'0000'+'42',4) =
			    // '0042'. A value of 12345 is used unpadded. Quotes in the prefix are doubled
			    // because the prefix sits inside an N'...' literal.
			    string typeTriggerCode = string.Format(@"CREATE TRIGGER dbo.[{0}] on dbo.[{1}]
   AFTER INSERT
AS 
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	SET NOCOUNT ON;

	UPDATE c
	SET [{2}] = N'{3}' +
 CASE WHEN i.[{4}] < 1{5} THEN (right(N'{6}'+CONVERT(nvarchar(40),i.[{7}] ,0),({8})))
ELSE CONVERT(nvarchar(40), i.[{9}] ,0) END
	FROM dbo.[{10}] c
	INNER JOIN inserted i ON i.ID = c.[{11}]
	WHERE c.[{12}] IS NULL

END
"
				, typeTableTriggerName, typeTableName, baseColumnName,
				prefix.Replace("'", "''"), typeTableColumnName, "0".PadLeft(digits, '0'), "0".PadLeft(digits, '0'),
				typeTableColumnName, digits, typeTableColumnName, baseTableName, usedInTypeColumnName, baseColumnName);
			    // The type-table trigger is created first, and then the class-table trigger is
			    // named and created. Each runs in its own batch.
			    _command.ExecuteNonQuery(typeTriggerCode);

			    //Create classes table insert/update trigger	
			    classTableTriggerName = GetFreeTriggerName(classTableTriggerName);
				
			    // This class-table trigger does nothing unless the used-in-type column was part of
			    // the statement, since UPDATE() is true for every column on INSERT. Its first
			    // UPDATE numbers updated rows whose used-in-type changed from null to non-null.
			    // Its second numbers newly inserted rows, which are the ones with no matching
			    // deleted row. Both updates take the number from the linked type row and only
			    // write rows whose base column is still null.
			    string classTriggerCode = string.Format(
	@"CREATE TRIGGER dbo.[{0}] on dbo.[{1}]
   AFTER INSERT, UPDATE
AS 
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	IF (@@ROWCOUNT = 0) RETURN
	SET NOCOUNT ON

	IF (NOT UPDATE([{2}])) RETURN

	UPDATE c
	SET [{3}] = N'{4}' +
 CASE WHEN t.[{5}] < 1{6} THEN (right(N'{7}'+CONVERT(nvarchar(40),t.[{8}] ,0),({9})))
ELSE CONVERT(nvarchar(40), t.[{10}] ,0) END
	FROM dbo.[{11}] c
	INNER JOIN inserted i ON i.ID=c.ID
	INNER JOIN deleted d ON i.ID=d.ID
	INNER JOIN [{12}] t on t.ID = i.[{13}]
	WHERE c.[{14}] IS NULL
	AND d.[{15}] IS NULL
	AND i.[{16}] IS NOT NULL

	UPDATE c
	SET [{17}] = N'{18}' +
 CASE WHEN t.[{19}] < 1{20} THEN (right(N'{21}'+CONVERT(nvarchar(40),t.[{22}] ,0),({23})))
ELSE CONVERT(nvarchar(40), t.[{24}] ,0) END
	FROM dbo.[{25}] c
	INNER JOIN inserted i ON i.ID=c.ID
	LEFT JOIN deleted d on i.id=d.ID
	INNER JOIN [{26}] t on t.ID = i.[{27}]
	WHERE c.[{28}] IS NULL
	AND d.ID IS NULL

END
"
				, classTableTriggerName, baseTableName, usedInTypeColumnName, baseColumnName,
				prefix.Replace("'", "''"), typeTableColumnName, "0".PadLeft(digits, '0'), "0".PadLeft(digits, '0'),
				typeTableColumnName, digits, typeTableColumnName, baseTableName,
				typeTableName, usedInTypeColumnName, baseColumnName,
				usedInTypeColumnName, usedInTypeColumnName, baseColumnName,
				prefix.Replace("'", "''"), typeTableColumnName, "0".PadLeft(digits, '0'), "0".PadLeft(digits, '0'),
				typeTableColumnName, digits, typeTableColumnName, baseTableName,
				typeTableName, usedInTypeColumnName, baseColumnName);
			    // The format arguments fill placeholders {0} to {28} in order, so the two UPDATE
			    // blocks each receive their own copy of the prefix, padding, digits and column
			    // names.
			    _command.ExecuteNonQuery(classTriggerCode);

		    }
		    else
		    {
			    // In sequence mode no type-table trigger exists, so null is passed back through
			    // dbTypeTableTriggerName.
			    typeTableTriggerName = null;
			    //Create classes table insert/update trigger	
			    classTableTriggerName = GetFreeTriggerName(classTableTriggerName);
				
			    // Sequence mode: each qualifying row draws NEXT VALUE FOR the sequence into a
			    // table variable. Inserted rows qualify, and so do updated rows whose used-in-type
			    // went from null to non-null. The final UPDATE then writes prefix plus padded
			    // number where the base column is null. For example, prefix "A", digits 3 and next
			    // value 7 give 'A007'.
			    string classTriggerCode = string.Format(
	@"CREATE TRIGGER dbo.[{0}] on dbo.[{1}]
   AFTER INSERT, UPDATE
AS 
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	IF (@@ROWCOUNT = 0) RETURN
	SET NOCOUNT ON

	IF (NOT UPDATE([{2}])) RETURN

	DECLARE @tmpNr table (nr bigint, id uniqueidentifier)

	INSERT INTO @tmpNr (nr,id)
	select next value for [{3}], i.ID 
	FROM [{4}] c
	INNER JOIN inserted i ON i.ID=c.ID
	LEFT JOIN deleted d on i.id=d.ID
	INNER JOIN [{5}] t on t.ID = i.[{6}]
	WHERE d.ID IS NULL

	INSERT INTO @tmpNr (nr,id)
	select next value for [{7}], i.ID 
	FROM [{8}] c
	INNER JOIN inserted i ON i.ID=c.ID
	INNER JOIN deleted d on i.id=d.ID
	INNER JOIN [{9}] t on t.ID = i.[{10}]
	WHERE d.[{11}] IS NULL
	AND i.[{12}] IS NOT NULL


	UPDATE c
	SET [{13}] = N'{14}' +
 CASE WHEN t.nr < 1{15} THEN (right(N'{16}'+CONVERT(nvarchar(40),t.nr ,0),({17})))
ELSE CONVERT(nvarchar(40), t.nr ,0) END
	FROM [{18}] c
	INNER JOIN @tmpNr t ON t.ID=c.ID
	WHERE c.[{19}] IS NULL
END
"
				, classTableTriggerName, baseTableName, usedInTypeColumnName, sequenceName,
				baseTableName, typeTableName, usedInTypeColumnName,
				sequenceName, baseTableName, typeTableName, usedInTypeColumnName,
				usedInTypeColumnName, usedInTypeColumnName, baseColumnName,
				prefix.Replace("'", "''"), "0".PadLeft(digits, '0'), "0".PadLeft(digits, '0'), digits,
				baseTableName, baseColumnName);
			    // The base table name is used unqualified inside the sequence-mode trigger, unlike
			    // the dbo-qualified names in the other mode.
			    _command.ExecuteNonQuery(classTriggerCode);
		    }
            // The names actually created are written back, so the caller can store them and drop
            // the triggers later.
            dbTypeTableTriggerName = typeTableTriggerName;
		    dbClassTableTriggerName = classTableTriggerName;
	    }

        /// <summary>
        /// Builds the INSTEAD OF insert trigger through the same helper as the update trigger and
        /// returns the trigger name it produced.
        /// </summary>
        string ISchemaCreatorConnector.CreateCommonClassInsertTrigger(string tableName, SchemaDefinitionCommonClassType[] commonClassType, List<string> columns,
            string usedInTypeColumnName, SchemaDefinitionSecurityStructure securityStructure, string dbTriggerName)
        {
            var commonClassInsteadTriggerExecution = new CommonClassInsteadTriggerCommand(tableName, commonClassType, columns,
                usedInTypeColumnName, securityStructure, Transaction, _databaseName);
            return commonClassInsteadTriggerExecution.CreateInsert(dbTriggerName);
        }

        /// <summary>
        /// Returns a trigger name that is not yet taken, by trying the base name and then the base
        /// name followed by 0, 1, 2 and so on. For example, if "TR_X" and "TR_X0" both exist, the
        /// result is "TR_X1". Each probe starts again from the base name, so suffixes never pile
        /// up.
        /// </summary>
        private string GetFreeTriggerName(string dbTriggerName)
        {
            // The base is limited to 125 characters before any suffix is appended.
            if (dbTriggerName.Length > 125)
                dbTriggerName = dbTriggerName.Substring(0, 125);

            var dbSuffix = 0;
            var myTriggerName = dbTriggerName;
            // Each iteration runs one DoesTriggerExist query, so the loop stops at the first free
            // name.
            while (DoesTriggerExist(myTriggerName))
            {
                myTriggerName = dbTriggerName;
                if (myTriggerName.Length > 125)
                    myTriggerName = myTriggerName.Substring(0, 125) + dbSuffix;
                else
                    myTriggerName += dbSuffix;

                dbSuffix++;
            }
            return myTriggerName;
        }

        /// <summary>
        /// Refreshes the security helper columns for every hierarchy dimension and list relation in
        /// the definition. For each item, the other-side trigger is rebuilt, the rows are touched
        /// so that update triggers recompute values, and for hierarchies the optimization triggers
        /// are then dropped again. Unlike InitializeSecurityPerformanceColumns, the touch is
        /// limited to rows of the dimension's schema type.
        /// </summary>
        void ISchemaCreatorSecurity.UpdateSecurityPerformanceColumns(SchemaDefinitionSecurityStructure viewDefinition)
        {
            // Each hierarchy goes through a fixed order: rebuild the trigger, touch the rows, then
            // run the drop script for the dimension class and for the hierarchy-path class.
            foreach (SchemaDefinitionSecurityStructure.HierarchieDefinition dimension in viewDefinition.Hierarchie)
            {
                UpdateSecurityTrigger(viewDefinition, dimension);
                UpdateSecurityPerformanceColumns(viewDefinition, dimension);
                // The "DropTriggerSecurityOptimization" resource is a format string that takes a
                // table name and a column name. The same script is filled here for the dimension
                // class and on the next call for the hierarchy-path class.
                _command.ExecuteNonQuery(
                    string.Format(
                        ScriptResources.ReadScriptResource("DropTriggerSecurityOptimization"),
                        dimension.DimensionClass, dimension.Column));
                _command.ExecuteNonQuery(string.Format(
                    ScriptResources.ReadScriptResource("DropTriggerSecurityOptimization"),
                    dimension.HierarchiePathClass, dimension.Column));
            }

            // List relations get the trigger rebuild and the row touch, but none of the extra drop
            // calls used for hierarchies.
            foreach (SchemaDefinitionSecurityStructure.ListRelationDefinition listRelation in viewDefinition.ListRelation)
            {
                UpdateSecurityTrigger(viewDefinition, listRelation);
                UpdateSecurityPerformanceColumns(viewDefinition,  listRelation);
            }
        }

        /// <summary>
        /// Does the same as UpdateSecurityPerformanceColumns, except that the touch covers every
        /// row of the common-class table and not just one schema type.
        /// </summary>
        void ISchemaCreatorSecurity.InitializeSecurityPerformanceColumns(SchemaDefinitionSecurityStructure viewDefinition)
        {
            foreach (SchemaDefinitionSecurityStructure.HierarchieDefinition dimension in viewDefinition.Hierarchie)
            {
                UpdateSecurityTrigger(viewDefinition, dimension);
                InitSecurityPerformanceColumns(viewDefinition, dimension);
                _command.ExecuteNonQuery(
                    string.Format(
                        ScriptResources.ReadScriptResource("DropTriggerSecurityOptimization"),
                        dimension.DimensionClass, dimension.Column));
                _command.ExecuteNonQuery(string.Format(
                    ScriptResources.ReadScriptResource("DropTriggerSecurityOptimization"),
                    dimension.HierarchiePathClass, dimension.Column));
            }

            foreach (SchemaDefinitionSecurityStructure.ListRelationDefinition listRelation in viewDefinition.ListRelation)
            {
                UpdateSecurityTrigger(viewDefinition, listRelation);
                InitSecurityPerformanceColumns(viewDefinition, listRelation);
            }
        }


        /// <summary>
        /// This self-assignment changes no value, but it fires the table's UPDATE triggers for the
        /// selected rows. The WHERE clause limits it to rows whose TypeID equals the dimension's
        /// schema type id.
        /// </summary>
        private void UpdateSecurityPerformanceColumns(SchemaDefinitionSecurityStructure viewDefinition,
            SchemaDefinitionSecurityStructure.DimensionDefinition dimension)
        {
            _command.ExecuteNonQuery(String.Format(@"update [{0}] set [{1}] = [{2}] WHERE TypeID='{3}'
", viewDefinition.CommonClassTableName, dimension.Column, dimension.Column, dimension.SchemaTypeId), null);
        }

        /// <summary>
        /// Touches every row of the common-class table, with no TypeID filter, so that the column's
        /// update triggers fire for all data.
        /// </summary>
        private void InitSecurityPerformanceColumns(SchemaDefinitionSecurityStructure viewDefinition,
            SchemaDefinitionSecurityStructure.DimensionDefinition dimension)
        {
            _command.ExecuteNonQuery(@"update [" + viewDefinition.CommonClassTableName + "] set [" + dimension.Column +
                      "] = [" + dimension.Column + @"]
");
        }

        /// <summary>
        /// Applies the drop script to the common-class table and to the other-side class. It then
        /// creates the other-side trigger from the
        /// "CreateTriggerSecurityOptimizationOtherSideClass" resource. The resource receives the
        /// class names, the column, the optimized column and both related-column names.
        /// </summary>
        private void UpdateSecurityTrigger(SchemaDefinitionSecurityStructure viewDefinition,
            SchemaDefinitionSecurityStructure.DimensionDefinition dimension)
        {
            _command.ExecuteNonQuery(
                string.Format(ScriptResources.ReadScriptResource("DropTriggerSecurityOptimization"),
                viewDefinition.CommonClassTableName, dimension.Column));
            _command.ExecuteNonQuery(
                string.Format(ScriptResources.ReadScriptResource("DropTriggerSecurityOptimization"),
                dimension.OtherSideClass, dimension.Column));
            // The create runs after both drops, so it is the last step for this dimension.
            _command.ExecuteNonQuery(
                string.Format(ScriptResources.ReadScriptResource("CreateTriggerSecurityOptimizationOtherSideClass"),
                dimension.OtherSideClass, dimension.Column, dimension.OptimizedColumn,
                viewDefinition.CommonClassTableName, dimension.CommonClassRelated, dimension.OtherSideRelated));
        }

        /// <summary>
        /// Rebuilds the whole set of security views, the cache table and the procedures in
        /// dependency order. The steps are: drop the old views, create the object-dimension views,
        /// the rule dimension view, the cache table and its key, the access and check views, the
        /// cache-refresh procedure, the count view and the per-operation security views. The
        /// builder finally creates the read views itself. Every archive-schema variant is created
        /// only when the definition has an archive schema.
        /// </summary>
        void ISchemaCreatorSecurity.CreateSecurityViews(SchemaDefinitionSecurityStructure viewDefinition)
        {
            var viewBuilder = new SqlSecurityStructuresBuilder(viewDefinition);

            // The drop script runs before any create, so the CREATE VIEW statements that follow do
            // not meet existing objects.
            _command.ExecuteNonQuery(ScriptResources.ReadScriptResource("DropViewSecurity"));
            _command.ExecuteNonQuery(viewBuilder.BuildObjectDimensionView("dbo"));
            // The archive copy of each view is created right after its dbo copy and only when
            // HasArchiveSchema is set. The same pattern repeats for the access views and the
            // security views below.
            if (viewDefinition.HasArchiveSchema)
            {
                _command.ExecuteNonQuery(viewBuilder.BuildObjectDimensionView("Archive"));
            }

            // BuildDataView
            _command.ExecuteNonQuery(viewBuilder.BuildDataRuleDimensionView());
            // The cache table is created before its primary-key script, which adds the key to that
            // table.
            _command.ExecuteNonQuery(viewBuilder.BuildUserRuleCacheTable());
            _command.ExecuteNonQuery(ScriptResources.ReadScriptResource("CreateUserRuleCacheTablePrimaryKeySecurity"));

            // The access views come after the rule dimension view and the cache table that the
            // builder emits before them.
            _command.ExecuteNonQuery(viewBuilder.BuildDataViewAccess("dbo"));
            if (viewDefinition.HasArchiveSchema)
            {
                _command.ExecuteNonQuery(viewBuilder.BuildDataViewAccess("Archive"));
            }
            _command.ExecuteNonQuery(viewBuilder.BuildDataViewCheckAccess());
            _command.ExecuteNonQuery(viewBuilder.BuildDataViewCheckReadAccess());
            _command.ExecuteNonQuery(viewBuilder.BuildDataViewCheckInsertAccess());
            
            // Create Cache Refresh Procedure
            _command.ExecuteNonQuery(ScriptResources.ReadScriptResource("Dropusp_PLSC_UserRuleCacheRefresh"));
            _command.ExecuteNonQuery(viewBuilder.BuildCacheRefreshProcedure());

            // Build DataReadViewDimension Count
            _command.ExecuteNonQuery(viewBuilder.BuildDataReadViewDimensionCount());

            // Create DataView Security
            _command.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataViewSecurityNoDimensionClass"), viewDefinition.CommonClassSchemaId));
            // One security view is created per operation and per schema. With an archive schema
            // that makes eight CREATE statements, otherwise four.
            foreach (string viewType in new[] { "Read", "Write", "Delete", "Insert" })
            {
                _command.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataViewSecurity"), viewType, "dbo"));
                if (viewDefinition.HasArchiveSchema)
                {
                    _command.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("CreateDataViewSecurity"), viewType, "Archive"));
                }
            }
            
            // The shared command is passed in, so the read views are created on the same
            // transaction as everything above.
            viewBuilder.SecurityReadViewCreate(_command);
        }

        /// <summary>
        /// Fills tree-path data for existing rows by calling the tree's single-insert procedure
        /// once for each base-table row that matches the used-in-type condition.
        /// </summary>
        void ISchemaCreatorConnector.InitializeTreeStructureData(DbTreeStructureData pathTreeStructureData)
        {
            // The expression builder translates the stored condition into SQL over the base table
            // under the alias "tcs". That alias matches the alias in the cursor query below.
            var rootExpression = new ExpressionStatementBuilder(pathTreeStructureData.BaseTableName, _databaseName, "dbo", "tcs", DbContext.NoAdd);
            var baseUsedInTypeCondition = rootExpression.BuildStatement(pathTreeStructureData.BaseUsedInTypeCondition);

            // A LOCAL STATIC cursor iterates over a snapshot of the matching rows, so rows that
            // the procedure inserts or changes do not alter the iteration. Each row's ID and
            // Expression-ObjectID are passed to the procedure named by DbSingleInsertName.
            _command.ExecuteNonQuery(string.Format(@"
		DECLARE IterateNewRecords CURSOR LOCAL STATIC  FOR
		SELECT [ID], [Expression-ObjectID] from dbo.{0} AS tcs WHERE {1}

		DECLARE @ID uniqueidentifier
		DECLARE @UsedInType uniqueidentifier

		OPEN IterateNewRecords 

		FETCH NEXT FROM IterateNewRecords
		INTO @ID, @UsedInType

		WHILE (@@FETCH_STATUS = 0) BEGIN
		   EXEC dbo.[{2}] @ID, @UsedInType

		   FETCH NEXT FROM IterateNewRecords
		   INTO @ID, @UsedInType
		END

		CLOSE IterateNewRecords
		DEALLOCATE IterateNewRecords
", pathTreeStructureData.BaseTableName, baseUsedInTypeCondition, pathTreeStructureData.DbSingleInsertName));
        }

        /// <summary>
        /// Delegates to TreeFillParentChildTable, which fills the parent-child table on the same
        /// transaction.
        /// </summary>
        void ISchemaCreatorConnector.InitializeParentChildTreeStructureData(DbTreeParentChildStructureData pathTreeStructureData)
        {
            var treeFillConnector = new TreeFillParentChildTable(Transaction, _databaseName, pathTreeStructureData);
            treeFillConnector.FillTable();
        }

        /// <summary>
        /// Delegates to TreePathCreator, which creates the path-tree procedures that
        /// InitializeTreeStructureData later calls by name.
        /// </summary>
        void ISchemaCreatorConnector.CreateTreeStructureProcedures(DbTreeStructureData pathTreeStructureData)
        {
            var pathCreator = new TreePathCreator(Transaction, _databaseName, pathTreeStructureData);
            pathCreator.Create();
        }

        /// <summary>
        /// Delegates to TreeParentChildCreator for the parent-child variant of the tree procedures.
        /// </summary>
        void ISchemaCreatorConnector.CreateTreeParentChildStructureProcedures(DbTreeParentChildStructureData parentChildStructureData)
        {
            var parentChildCreator = new TreeParentChildCreator(Transaction, _databaseName, parentChildStructureData);
            parentChildCreator.Create();
        }

        /// <summary>
        /// Runs a resource repair script over the tree's base table. The script receives translated
        /// SQL for the parent-id expression, both used-in-type conditions and any joins they need.
        /// </summary>
        void ISchemaCreatorConnector.RepairTreeStructure(DbTreeStructureData pathTreeStructureData)
        {
            var expression = new ExpressionStatementBuilder(pathTreeStructureData.BaseTableName, _databaseName, "dbo", "tcs", DbContext.NoAdd);
            var baseToParentBaseIdExpression = expression.BuildStatement(pathTreeStructureData.BaseToParentBaseIdExpression);
            var baseUsedInTypeCondition = expression.BuildStatement(pathTreeStructureData.BaseUsedInTypeCondition);
            var baseToParentBaseUsedInTypeCondition = expression.BuildStatement(pathTreeStructureData.BaseToParentBaseUsedInTypeCondition);
            // The join text is read only after all three statements have been built, so it
            // reflects the builder's state after each of them.
            var joinStatement = expression.JoinStringBuilder.ToString();

            // A non-empty RootObjectId selects the script variant that also takes the root and
            // lost-and-found ids. Otherwise the shorter variant without a root is used. Both
            // receive string.Empty as their first format argument.
            if (pathTreeStructureData.RootObjectId != Guid.Empty)
            {
                _command.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("StructureRepairWithRoot"), string.Empty,
                    pathTreeStructureData.BaseTableName, "tcs", pathTreeStructureData.ParentColumnName,
                    baseUsedInTypeCondition, baseToParentBaseUsedInTypeCondition,
                    baseToParentBaseIdExpression, joinStatement, pathTreeStructureData.RootObjectId,
                    pathTreeStructureData.RootAsParentId, pathTreeStructureData.LostAndFoundObjectId,
                    pathTreeStructureData.LostAndFoundAsParentId));
            }
            else
            {
                _command.ExecuteNonQuery(string.Format(ScriptResources.ReadScriptResource("StructureRepairWithoutRoot"), string.Empty,
                    pathTreeStructureData.BaseTableName, "tcs", pathTreeStructureData.ParentColumnName,
                    baseUsedInTypeCondition, baseToParentBaseUsedInTypeCondition,
                    baseToParentBaseIdExpression, joinStatement));
            }
        }

        /// <summary>
        /// Creates three history triggers from TriggerTextCreator, one per entry of ruleType. The
        /// dbTriggerName and ruleType arrays must therefore hold at least three entries. Each name
        /// is replaced in the array with the free name actually used.
        /// </summary>
        void ISchemaCreatorConnector.CreateHistoryTriggers(string className, string dbSchemaName, string tableName, List<string> columns, List<string> mandatoryColumns, List<string> updateCheckColumns, RuleType[] ruleType, string[] dbTriggerName)
        {
            var columnInformation = ((ISchemaCreatorConnector)this).GetTableInformation(dbSchemaName, className);

            var sqlStandardTriggerCreate = new TriggerTextCreator(className, dbSchemaName, tableName, columns, mandatoryColumns, updateCheckColumns, columnInformation);
            // Column information is read for className in dbSchemaName before the loop, and every
            // trigger body is built from it.
            for (int i = 0; i < 3; i++)
            {
                dbTriggerName[i] = GetFreeTriggerName(dbTriggerName[i]);
                _command.ExecuteNonQuery(sqlStandardTriggerCreate.HistoryTriggerCreateBody(dbTriggerName[i], ruleType[i]).ToString());
            }
        }

        #region Support for versioning
        /// <summary>
        /// Changes the precision and scale of an existing DECIMAL column and keeps its current
        /// nullability.
        /// </summary>
        void ISchemaCreatorConnector.ResizeDecimalColumn(string dbSchema, string tableName, string columnName, int newScale, int newPrecision)
        {
            // Precision must lie between 1 and 38. Scale must lie between 0 and the new precision,
            // so precision 4 with scale 5 throws ResizeColumnScaleWrongSize.
            if (newPrecision < 1 || newPrecision > 38)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnPrecisionWrongSize", columnName, tableName);
            }
            if (newScale < 0 || newScale > newPrecision)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnScaleWrongSize", columnName, tableName);
            }

            // Throws when the column does not exist. The returned DataType is the catalog name,
            // for example "decimal", which the case-insensitive prefix check below accepts.
            var columnInfo = GetDbDefinitionColumn(tableName, columnName, dbSchema);
            if (columnInfo == null)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnNotExists", columnName, tableName);
            }
            if (columnInfo.DataType.StartsWith("DECIMAL", StringComparison.OrdinalIgnoreCase) == false)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnDecimalWrongType", columnName, tableName);
            }
            // For example, precision 18 and scale 4 on a nullable column produce ALTER COLUMN [c]
            // DECIMAL(18,4) NULL. Repeating the current nullability prevents ALTER COLUMN from
            // changing it.
            var commandText = string.Format(@"ALTER TABLE [{0}].[{1}] ALTER COLUMN [{2}] DECIMAL({3},{4}){5}", dbSchema, tableName, columnName, newPrecision, newScale, (columnInfo.IsNullable == true ? " NULL" : " NOT NULL"));
            _command.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Resizes an nvarchar or varchar column to a length between 1 and 4000, keeping its type
        /// and nullability.
        /// </summary>
        void ISchemaCreatorConnector.ResizeNVarCharColumn(string dbSchema, string tableName, string columnName, int newSize)
        {
            if (newSize < 1 || newSize > 4000)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnWrongSize", columnName,
                    tableName);
            }

            var columnInfo = GetDbDefinitionColumn(tableName, columnName, dbSchema);
            if (columnInfo == null)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnNotExists", columnName,tableName);
            }
            // Compares the leading 8 or 7 characters case-insensitively, so only types beginning
            // with "nvarchar" or "varchar" pass. Nchar, text and other types throw
            // ResizeColumnWrongType.
            if (string.Compare(columnInfo.DataType, 0, "NVARCHAR", 0, 8, true) != 0 &&
                string.Compare(columnInfo.DataType, 0, "VARCHAR", 0, 7, true) != 0)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ResizeColumnWrongType", columnName, tableName);
            }

            // The type falls back to nvarchar and switches to varchar only when the column already
            // is varchar. For example, a varchar(100) column resized to 200 becomes varchar(200),
            // not nvarchar(200).
            var dataType = "nvarchar";
            if (string.Compare(columnInfo.DataType, 0, "VARCHAR", 0, 7, true) == 0)
            {
                dataType = "varchar";
            }

            var commandText = string.Format(@"ALTER TABLE [{0}].[{1}] ALTER COLUMN [{2}] {3}({4}){5}", dbSchema, tableName, columnName, dataType, newSize, (columnInfo.IsNullable == true ? " NULL" : " NOT NULL"));
            _command.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Converts a column to nvarchar(max) and keeps its current nullability. It throws when the
        /// column cannot be found.
        /// </summary>
        void ISchemaCreatorConnector.ChangeStringAttributeToTextInDb(string dbSchema, string tableName, string columnName)
        {
            DbDefinitionColumn columnInfo = GetDbDefinitionColumn(tableName, columnName, dbSchema);
            if (columnInfo == null)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "ChangeColumnToNVarcharMaxNotExists", columnName, tableName);
            }
            string isNullable = (columnInfo.IsNullable ? "NULL" : "NOT NULL");

            _command.ExecuteNonQuery("alter table [" + dbSchema + "].[" + tableName + "] alter column [" + columnName +
                                     "] [nvarchar] (max) " + isNullable + ";");
        }

        /// <summary>
        /// The sequence starts at seed, steps by 1 and has NO CACHE set. It is created in dbo,
        /// where DoesSequenceExist and DropSequence look for it by name.
        /// </summary>
        public void CreateSequence(long seed, string sequenceName)
        {
            _command.ExecuteNonQuery(String.Format(@"CREATE SEQUENCE [dbo].[{0}] 
 START WITH {1}
 INCREMENT BY 1
 NO CACHE 
", sequenceName, seed), null);
        }

        /// <summary>
        /// Renames a column with sp_rename after two checks. The old column must exist exactly
        /// once, and the new name must not already exist on the table. Each failure throws its own
        /// SQLConnectorException.
        /// </summary>
        void ISchemaCreatorConnector.RenameColumn(string dbSchema, string tableName, string oldColumnName, string newColumnName)
        {
            var schemaNameParam = _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema);
            var tableNameParam = _command.CreateParameter("@tableName", DbType.String, 255, tableName);
            var columnNameParam = _command.CreateParameter("@oldColumnName", DbType.String, 255, oldColumnName);
            var result = (int)_command.ExecuteScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = @schemaName and TABLE_NAME = @tableName AND COLUMN_NAME = @oldColumnName", new[] { schemaNameParam, tableNameParam, columnNameParam });
            if (result != 1)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "RenameColumnNotExists", oldColumnName,
                    tableName);
            }

            // Fresh parameter objects are built for the second query instead of reusing those of
            // the first.
            var schemaNameParam2 = _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema);
            var tableNameParam2 = _command.CreateParameter("@tableName", DbType.String, 255, tableName);
            var newColumnNameParam = _command.CreateParameter("@newColumnName", DbType.String, 255, newColumnName);
            result = (int)_command.ExecuteScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = @schemaName and TABLE_NAME = @tableName AND COLUMN_NAME = @newColumnName", new[] { schemaNameParam2, tableNameParam2, newColumnNameParam });
            if (result != 0)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "RenameColumnAlreadyExists", oldColumnName,
                    tableName, newColumnName);
            }

            // A ReturnValue parameter captures sp_rename's return code, which is 0 on success.
            var returnValueParam = _command.CreateParameter();
            returnValueParam.ParameterName = "@RetVal";
            returnValueParam.DbType = DbType.Int32;
            returnValueParam.Direction = ParameterDirection.ReturnValue;

            _command.ExecuteNonQueryStoreProcedure("sp_rename", new[]
            {
                _command.CreateParameter("@objname", DbType.String, 776, string.Format("[{0}].[{1}].[{2}]", dbSchema, tableName, oldColumnName)),
                _command.CreateParameter("@newname", DbType.String, 128, newColumnName),
                _command.CreateParameter("@objtype", DbType.String, 13, "COLUMN"),
                returnValueParam
            });
            // A non-zero return code becomes an exception that carries the code.
            if (Convert.ToInt32(returnValueParam.Value) != 0)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "RenameColumnSPRename", oldColumnName, tableName, returnValueParam.Value);
            }
        }

        void ISchemaCreatorConnector.RenameTable(string dbSchema, string oldTableName, string newTableName)
        {
            var schemaNameParam = _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema);
            var tableNameParam = _command.CreateParameter("@oldTableName", DbType.String, 255, oldTableName);
            var result =
                (int)
                    _command.ExecuteScalar(
                        "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA=@schemaName and TABLE_NAME=@oldTableName",
                        new[] { schemaNameParam, tableNameParam });
            if (result != 1)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "RenameTableNotExists", oldTableName);
            }

            var schemaNameParam2 = _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema);
            var newTableNameParam = _command.CreateParameter("@newTableName", DbType.String, 255, newTableName);
            result =
                (int)
                    _command.ExecuteScalar(
                        "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA=@schemaName and TABLE_NAME=@newTableName",
                        new[] { schemaNameParam2, newTableNameParam });
            if (result != 0)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "RenameTableAlreadExists",
                    oldTableName, newTableName);
            }

            var returnValueParam = _command.CreateParameter();
            returnValueParam.ParameterName = "@RetVal";
            returnValueParam.DbType = DbType.Int32;
            returnValueParam.Direction = ParameterDirection.ReturnValue;

            _command.ExecuteNonQueryStoreProcedure("sp_rename",
                new[]
                {
                    _command.CreateParameter("@objname", DbType.String, 776, string.Format("[{0}].[{1}]", dbSchema, oldTableName)),
                    _command.CreateParameter("@newname", DbType.String, 128, newTableName), returnValueParam
                });
            if (Convert.ToInt32(returnValueParam.Value) != 0)
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "RenameTableSPRename", oldTableName,
                    returnValueParam.Value);
        }

        /// <summary>
        /// Returns true when the given schema and table have at least one column with that name.
        /// </summary>
        bool ISchemaCreatorConnector.TableHasAttribute(string dbSchemaName, string tableName, string columnName)
        {
            var tableNameParam = _command.CreateParameter("@tableName", DbType.String, 255, tableName);
            var schemaParam = _command.CreateParameter("@schema", DbType.String, 255, dbSchemaName);
            var columnNameParam = _command.CreateParameter("@columnName", DbType.String, 255, columnName);
            var result =
                (int)
                    _command.ExecuteScalar(
                        @"SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName AND TABLE_SCHEMA=@schema AND COLUMN_NAME = @columnName",
                        new[] { tableNameParam, schemaParam, columnNameParam });
            return result != 0;
        }

        bool ISchemaCreatorConnector.TableExist(string dbSchema, string tableName)
        {
            var columnNameParam = _command.CreateParameter("@tableName", DbType.String, 255, tableName);
            var schemaParam = _command.CreateParameter("@schema", DbType.String, 255, dbSchema);
            var result =
                (int)
                    _command.ExecuteScalar(
                        "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA=@schema and TABLE_NAME=@tableName",
                        new[] { columnNameParam, schemaParam });
            // Requires exactly one matching row, whereas TableHasAttribute accepts any non-zero
            // count.
            return result == 1;
        }

        /// <summary>
        /// Reports whether a database exists. It first checks master.sys.databases. When that finds
        /// nothing, it tries to switch the attached connection to the database and returns true if
        /// the switch succeeds and false on any exception.
        /// </summary>
        bool ISchemaCreatorConnector.DataBaseExist(string databaseName)
        {
            // A separate command with no database name is used for the master query. The parameter
            // is still created on the shared command.
            var command  = new CommandFabric().GetCommand(Transaction, null);

            var dbNameParam = _command.CreateParameter("@databaseName", DbType.String, 255, databaseName);
            var result =
                (int)
                    command.ExecuteScalar(
                        "SELECT COUNT(*) FROM master.sys.databases WHERE name=@databaseName",
                        new[] { dbNameParam });
            if (result == 1)
            {
                return true;
            }

            // If ChangeDatabase succeeds, the attached connection stays switched to databaseName
            // for every statement that follows.
            try
            {
                Transaction.DbConnection.ChangeDatabase(databaseName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the columns of a table, or null when the table does not exist. Each entry
        /// carries name, type and lengths, and decimal columns also carry precision and scale.
        /// IsNullable is not read by this query.
        /// </summary>
        DbDefinitionColumn[] ISchemaCreatorConnector.GetTableInformation(string dbSchemaName, string dbTableName)
        {
            DbDefinitionColumn[] result = null;

            var tableNameParam = _command.CreateParameter("@name", DbType.String, 255, dbTableName);
            var schemaParam = _command.CreateParameter("@schema", DbType.String, 255, dbSchemaName);

            var count =
                (int)
                    _command.ExecuteScalar(
                        "select COUNT(*) from INFORMATION_SCHEMA.TABLES where table_name=@name AND TABLE_SCHEMA=@schema",
                        new[] { tableNameParam, schemaParam });
            // A null result means the table is missing. An existing table yields an array, one
            // entry per column.
            if (count == 0)
            {
                return null;
            }
            var attributeDefinitions = new List<DbDefinitionColumn>();
            // The reader gets a fresh pair of parameters, because the first pair was already used
            // for the count query.
            _command.ExecuteReader(@"SELECT col1.TABLE_NAME, col1.COLUMN_NAME, col1.DATA_TYPE, col1.CHARACTER_MAXIMUM_LENGTH,
col1.CHARACTER_OCTET_LENGTH, col1.NUMERIC_PRECISION, col1.NUMERIC_SCALE
FROM INFORMATION_SCHEMA.COLUMNS col1
WHERE col1.TABLE_NAME=@name AND TABLE_SCHEMA=@schema", reader =>
{
                                                             // A null CHARACTER_MAXIMUM_LENGTH or
                                                             // CHARACTER_OCTET_LENGTH, as for non-character
                                                             // types, becomes 0. MAX-sized types report -1 here.
                                                             var attributeDefinition =
                                                                 new DbDefinitionColumn
                                                                 {
                                                                     ColumnName = reader.GetString(1),
                                                                     DataType = reader.GetString(2),
                                                                     TypeLength = (!reader.IsDBNull(3)) ? (int)reader.GetValue(3) : 0,
                                                                     OctetLength = (!reader.IsDBNull(4)) ? (int)reader.GetValue(4) : 0,
                                                                 };
                                                             if (
                                                                 String.Compare(attributeDefinition.DataType, "decimal",
                                                                     StringComparison.OrdinalIgnoreCase) == 0)
                                                             {
                                                                 if (reader.IsDBNull(5))
                                                                 {
                                                                     attributeDefinition.Precision = 0;
                                                                 }
                                                                 else
                                                                 {
                                                                     // NUMERIC_PRECISION is a tinyint in
                                                                     // INFORMATION_SCHEMA, so GetByte is used.
                                                                     // NUMERIC_SCALE is an int and is cast directly.
                                                                     attributeDefinition.Precision = reader.GetByte(5);
                                                                 }

                                                                 attributeDefinition.Scale = (!reader.IsDBNull(6))? (int) reader[6] : 0;
                                                                
                                                             }
                                                                 

                                                             attributeDefinitions.Add(attributeDefinition);
                                                         },
                new[]
                {
                    _command.CreateParameter("@name", DbType.String, 255, dbTableName),
                    _command.CreateParameter("@schema", DbType.String, 255, dbSchemaName)
                });
            result = attributeDefinitions.ToArray();

            return result;
        }

        /// <summary>
        /// Creates a table from its definition and fills DbColumns with what each column became.
        /// The DbColumns list must already have one slot per defined column. It throws
        /// TableAlreadyExists when a user table of that name is already in the schema.
        /// </summary>
        void ISchemaCreatorConnector.CreateTable(DbDefinitionTable tableDefinition)
        {
            tableDefinition.DbTableName = tableDefinition.DefinedTableName;
            // The database name starts as the defined name, cut to 124 characters. The effective
            // name is written back into the definition for later use.
            if (tableDefinition.DbTableName.Length > 124)
            {
                tableDefinition.DbTableName = tableDefinition.DbTableName.Substring(0, 124);
            }
            // OBJECT_ID resolves the bracketed schema-qualified name. The OBJECTPROPERTY filter
            // counts only user tables, so a view with the same name does not block creation.
            var testNameParam = _command.CreateParameter("@name", DbType.String, 500, string.Format("[{0}].[{1}]", tableDefinition.DbSchema, tableDefinition.DbTableName));
            var result = (int)_command.ExecuteScalar("select COUNT(*) from dbo.sysobjects where id = OBJECT_ID(@name) and OBJECTPROPERTY(id, N'IsUserTable') = 1", new[] { testNameParam });
            if (result > 0)
            {
                throw new ConnectorException(typeof(SqlSchemaCreatorConnector), "TableAlreadyExists",
                    tableDefinition.DbTableName);
            }

            var builder = new StringBuilder();
            builder.AppendFormat(@"CREATE TABLE [{0}].[{1}]", tableDefinition.DbSchema, tableDefinition.DbTableName);
            // With no columns the statement stays as CREATE TABLE [schema].[name] without
            // parentheses. With two columns it becomes ( [A] … , [B] … ).
            if (tableDefinition.DefinedColumns.Count > 0)
            {
                builder.Append(@"(");
            }
            for (int cnt = 0; cnt < tableDefinition.DefinedColumns.Count; cnt++)
            {
                // SqlColumnAdd appends each column definition with isForNewTable set to true. A
                // comma is appended after every column except the last.
                tableDefinition.DbColumns[cnt] = SqlColumnAdd(builder, tableDefinition.DefinedColumns[cnt], true);

                if (cnt < tableDefinition.DefinedColumns.Count - 1) builder.Append(@",");

            }
            if (tableDefinition.DefinedColumns.Count > 0)
            {
                builder.Append(@")");
            }
            _command.ExecuteNonQuery(builder.ToString());
        }

        DbDefinitionColumn ISchemaCreatorConnector.ParseColumnInfoFromTable(string dbSchemaName, string tableName, string columName)
        {
            return GetDbDefinitionColumn(tableName, columName, dbSchemaName);
        }

        /// <summary>
        /// Returns one column's full definition, including nullability, or null when the table,
        /// column or schema does not match. ResizeDecimalColumn, ResizeNVarCharColumn,
        /// ChangeAllowNullForColumn and ChangeStringAttributeToTextInDb all use it.
        /// </summary>
        private DbDefinitionColumn GetDbDefinitionColumn(string tableName, string columName, string schema)
        {
            DbDefinitionColumn attributeDefinition = null;

            // TOP 1 together with the exact three-part filter means the callback runs at most
            // once. If no row comes back, attributeDefinition stays null.
            _command.ExecuteReader(@"SELECT TOP 1 COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH,
CHARACTER_OCTET_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE FROM
INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName AND COLUMN_NAME=@columnName AND TABLE_SCHEMA=@schema", 
reader =>
{
                                                                   attributeDefinition = new DbDefinitionColumn { ColumnName = reader.GetString(0), DataType = reader.GetString(1) };


                                                                   // CHARACTER_MAXIMUM_LENGTH is -1 for MAX types.
                                                                   // ChangeAllowNullForColumn relies on that value to
                                                                   // emit (MAX).
                                                                   if (reader.IsDBNull(2))
                                                                   {
                                                                       attributeDefinition.TypeLength = 0;
                                                                   }
                                                                   else
                                                                   {
                                                                       attributeDefinition.TypeLength = (int)reader.GetValue(2);
                                                                   }
                                                                   if (reader.IsDBNull(3))
                                                                   {
                                                                       attributeDefinition.OctetLength = 0;
                                                                   }
                                                                   else
                                                                   {
                                                                       attributeDefinition.OctetLength = (int)reader.GetValue(3);
                                                                   }
                                                                   if (String.Compare(attributeDefinition.DataType, "decimal", StringComparison.OrdinalIgnoreCase) == 0)
                                                                   {
                                                                       if (reader.IsDBNull(4))
                                                                       {
                                                                           attributeDefinition.Precision = 0;
                                                                       }
                                                                       else
                                                                       {
                                                                           // Precision is only read for decimal columns. The
                                                                           // value arrives as a byte because NUMERIC_PRECISION
                                                                           // is a tinyint.
                                                                           attributeDefinition.Precision = (byte)reader.GetValue(4);
                                                                       }
                                                                       if (reader.IsDBNull(5))
                                                                       {
                                                                           attributeDefinition.Scale = 0;
                                                                       }
                                                                       else
                                                                       {
                                                                           attributeDefinition.Scale = (int)reader.GetValue(5);
                                                                       }
                                                                   }

                                                                   // Only the exact text "NO" marks the column as NOT
                                                                   // NULL. Any other IS_NULLABLE value counts as
                                                                   // nullable.
                                                                   attributeDefinition.IsNullable = String.Compare(reader.GetString(6), "no", StringComparison.OrdinalIgnoreCase) != 0;
                                                               }, new[]
            {
                _command.CreateParameter("@tableName", DbType.String, 255, tableName),
                _command.CreateParameter("@columnName", DbType.String, 255, columName),
                _command.CreateParameter("@schema", DbType.String, 255, schema),

            });
            return attributeDefinition;
        }

        /// <summary>
        /// Switches a dbo column between NULL and NOT NULL by re-declaring its current type in
        /// ALTER COLUMN. It does nothing when the column already has the requested setting and
        /// throws when the column is missing.
        /// </summary>
        void ISchemaCreatorConnector.ChangeAllowNullForColumn(string tableName, string columnName, AttributeAllowNull newAllowNullValue)
        {
            var columnInfo = GetDbDefinitionColumn(tableName, columnName, "dbo");
            if (columnInfo == null)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "SetNullableColumnNotExists", columnName, tableName);
            }

            // When the column already matches the target, no ALTER runs.
            if ((columnInfo.IsNullable == true && newAllowNullValue == AttributeAllowNull.AllowNull) ||
                (columnInfo.IsNullable == false && newAllowNullValue == AttributeAllowNull.NotAllowNull))
            {
                return;
            }

            string command;
            string allAttributes = columnInfo.DataType.ToUpper();
            // DataType is uppercased only for the switch. The statement itself keeps the catalog
            // spelling.
            switch (allAttributes)
            {
                case "CHAR":
                case "NCHAR":
                case "BINARY":
                case "VARCHAR":
                    // A TypeLength of -1 marks a MAX type. For example, an nvarchar column with -1
                    // becomes "nvarchar(MAX)", while varchar with length 50 becomes "varchar(50)".
                    // Nchar and nvarchar report their length in characters, so it can be reused as
                    // given.
                    command = (columnInfo.TypeLength == -1) ? "ALTER TABLE [dbo].[" + tableName + "] ALTER COLUMN [" + columnName + "] " + columnInfo.DataType + "(MAX)" : string.Format(@"ALTER TABLE [dbo].[{0}] ALTER COLUMN [{1}] {2}({3})", tableName, columnName, columnInfo.DataType, columnInfo.TypeLength);
                    break;
                case "NVARCHAR":
                    command = (columnInfo.TypeLength == -1) ? "ALTER TABLE [dbo].[" + tableName + "] ALTER COLUMN [" + columnName + "] " + columnInfo.DataType + "(MAX)" : string.Format(@"ALTER TABLE [dbo].[{0}] ALTER COLUMN [{1}] {2}({3})", tableName, columnName, columnInfo.DataType, columnInfo.TypeLength);
                    break;
                case "VARBINARY":
                    command = (columnInfo.TypeLength == -1) ? "ALTER TABLE [dbo].[" + tableName + "] ALTER COLUMN [" + columnName + "] " + columnInfo.DataType + "(MAX)" : string.Format(@"ALTER TABLE [dbo].[{0}] ALTER COLUMN [{1}] {2}({3})", tableName, columnName, columnInfo.DataType, columnInfo.TypeLength);
                    break;
                // Decimal columns are re-declared with the precision and scale read from the
                // catalog, so making them nullable does not reset their size.
                case "DECIMAL":
                    command = string.Format(@"ALTER TABLE [dbo].[{0}] ALTER COLUMN [{1}] {2}({3}, {4})", tableName, columnName, columnInfo.DataType, columnInfo.Precision, columnInfo.Scale);
                    break;
                // Any other type is re-declared by name alone, for example int, uniqueidentifier
                // or datetime.
                default:
                    command = "ALTER TABLE [dbo].[" + tableName + "] ALTER COLUMN [" + columnName + "] " + columnInfo.DataType;
                    break;
            }

            if (newAllowNullValue == AttributeAllowNull.AllowNull)
            {
                command += @" NULL";
            }
            else
            {
                command += @" NOT NULL";
            }
            _command.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Replaces a column's default constraint. It first drops any existing default and then
        /// adds a new one built from the value and the attribute type. A null value, or Guid.Empty,
        /// leaves the column without a default.
        /// </summary>
        void ISchemaCreatorConnector.SetDefaultForColumn(string dbSchema, string tableName, string columnName, AttributeType attributeType, object defaultValue)
        {
            // Guid.Empty is treated as "no default", so it ends in the same early return as null.
            if (defaultValue is Guid)
            {
                Guid guidValue = (Guid)defaultValue;
                if (guidValue == Guid.Empty)
                {
                    defaultValue = null;
                }
            }

            var schemaParam = _command.CreateParameter("@SchemaName", DbType.String, 255, dbSchema);
            var tableNameParam = _command.CreateParameter("@TableName", DbType.String, 255, tableName);
            var columnNameParam = _command.CreateParameter("@ColumnName", DbType.String, 255, columnName);

            // Finds the name of the default constraint on this column in the given schema and user
            // table, through sys.columns.default_object_id. A column has at most one default, so
            // the single scalar is enough.
            object scalar = _command.ExecuteScalar(@"SELECT obc.name FROM sys.COLUMNS cl INNER JOIN Sys.Objects ob on cl.object_id = ob.object_id 
INNER JOIN SYS.Objects obc ON cl.default_object_id = obc.object_id
INNER JOIN sys.schemas s ON ob.schema_id=s.schema_id
WHERE ob.NAME=@TableName and ob.[Type] = 'U' and cl.name = @ColumnName and obc.[type] = 'D' AND s.name=@SchemaName", new[] { tableNameParam, columnNameParam, schemaParam });
            if (scalar != null)
            {
                var constraintName = scalar as string;
                if (!string.IsNullOrEmpty(constraintName))
                {
                    _command.ExecuteNonQuery("ALTER TABLE [" + dbSchema + "].[" + tableName + "] DROP CONSTRAINT [" + constraintName +
                                             "]");
                }
            }

            // Returning here after the drop turns a null default into removing the default.
            if (defaultValue == null)
                return;

            var alterCommand = new StringBuilder(@"ALTER TABLE ");
            alterCommand.AppendFormat(@"[{0}].[{1}] ADD ", dbSchema, tableName);
            // String types get a quoted literal with single quotes doubled, so O'Neil becomes
            // 'O''Neil'. A value that is not a string appends no DEFAULT clause.
            if (attributeType == AttributeType.StringType || attributeType == AttributeType.StringTypeShort || attributeType == AttributeType.TextType)
            {
                var stringVal = defaultValue as string;
                if (stringVal != null)
                {
                    alterCommand.AppendFormat(@" DEFAULT '{0}'", stringVal.Replace("'", "''"));
                }
            }
            else if (attributeType == AttributeType.GuidType)
            {
                alterCommand.AppendFormat(@" DEFAULT ('{0}')", defaultValue);
            }
            else if (attributeType == AttributeType.DateType)
            {
                // Dates are written as 'yyyyMMdd HH:mm:ss' with fixed-width fields, a form SQL
                // Server parses the same way under any language setting. Fractions of a second are
                // dropped.
                var dateVal = (DateTime)defaultValue;
                alterCommand.AppendFormat(@" DEFAULT ('{0:0000}{1:00}{2:00} {3:00}:{4:00}:{5:00}')", dateVal.Year, dateVal.Month, dateVal.Day, dateVal.Hour, dateVal.Minute, dateVal.Second);
            }
            else if (attributeType == AttributeType.FloatType && defaultValue is float)
            {
                // A new NumberFormatInfo formats with '.' as decimal separator regardless of the
                // thread culture, so 1.5f is always emitted as 1.5.
                alterCommand.AppendFormat(@" DEFAULT {0}", ((float)defaultValue).ToString(new System.Globalization.NumberFormatInfo()));
            }
            else if ((attributeType == AttributeType.DecimalType || attributeType == AttributeType.Currency) && defaultValue is decimal)
            {
                alterCommand.AppendFormat(@" DEFAULT {0}", ((decimal)defaultValue).ToString(new System.Globalization.NumberFormatInfo()));
            }
            else
            {
                // Any other type, or a float or decimal type whose value has a different CLR type,
                // falls back to the value's ToString inside parentheses.
                alterCommand.AppendFormat(@" DEFAULT ({0})", defaultValue);
            }
            alterCommand.AppendFormat(@" FOR [{0}]", columnName);
            _command.ExecuteNonQuery(alterCommand.ToString());
        }

        /// <summary>
        /// Adds a column to an existing table. The column is always added as nullable first and, if
        /// required, altered to NOT NULL afterwards. This lets existing rows receive the default
        /// before the constraint applies. It returns the column description produced by the last
        /// statement built.
        /// </summary>
        DbDefinitionColumn ISchemaCreatorConnector.AddColumnToTable(string dbSchemaName, string tableName, SchemaDefinitionColumn newAttributeDefinition)
        {
            DbDefinitionColumn dbColumn = null;
            // Guid.Empty is turned into "no default" on the caller's definition object itself, so
            // later code sees a null DefaultValue.
            if (newAttributeDefinition.DefaultValue is Guid)
            {
                Guid guidValue = (Guid)newAttributeDefinition.DefaultValue;
                if (guidValue == Guid.Empty)
                {
                    newAttributeDefinition.DefaultValue = null;
                }
            }

            // A NOT NULL column that has no expression, no default and no auto-increment has no
            // value for existing rows. The add is therefore refused only when the table already
            // contains data.
            if ((int)newAttributeDefinition.AttributeAllowNull == (int)AttributeAllowNull.NotAllowNull && newAttributeDefinition.ColumnExpression == null && newAttributeDefinition.DefaultValue == null && !newAttributeDefinition.AutoIncrement)
            {
                if (TableHasRows(dbSchemaName, tableName))
                {
                    throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "NullColumnWithoutDefault");
                }
            }

            // The requested nullability is saved before the definition is switched to AllowNull
            // for the first ADD.
            AttributeAllowNull storedAllowNull = newAttributeDefinition.AttributeAllowNull;
            if (!newAttributeDefinition.AutoIncrement)
            {
                // Auto-increment columns keep their requested setting, because an identity column
                // is added in one step.
                newAttributeDefinition.AttributeAllowNull = AttributeAllowNull.AllowNull;
            }

            StringBuilder alterCommand = new StringBuilder();
            // WITH NOCHECK ADD appends the column without validating existing constraints against
            // current rows. SqlColumnAdd runs with isForNewTable false, so a default gets WITH
            // VALUES and fills existing rows.
            alterCommand.AppendFormat("ALTER TABLE [{0}].[{1}] WITH NOCHECK ADD ", dbSchemaName, tableName);
            dbColumn = SqlColumnAdd(alterCommand, newAttributeDefinition, false);
            _command.ExecuteNonQuery(alterCommand.ToString());

            // The second step runs only for NOT NULL columns that are not computed, not timestamp
            // and not auto-increment. Those are the cases where the first ADD was forced to NULL.
            if ((int)storedAllowNull == (int)AttributeAllowNull.NotAllowNull && newAttributeDefinition.ColumnExpression == null &&
                ((int)newAttributeDefinition.AttributeTimeStamp != (int)AttributeTimeStamp.TimeStamp) &&
                !newAttributeDefinition.AutoIncrement)
            {
                alterCommand.Length = 0;

                alterCommand.AppendFormat("ALTER TABLE [{0}].[{1}] ALTER COLUMN ", dbSchemaName, tableName);

                // The column is re-declared through CreateColumnBaseStatement alone, so only the
                // type and NOT NULL are restated, without default or key clauses.
                dbColumn = CreateColumnBaseStatement(alterCommand, newAttributeDefinition);
                alterCommand.Append(@" NOT NULL");
                _command.ExecuteNonQuery(alterCommand.ToString());
            }

            return dbColumn;
        }

        void ISchemaCreatorConnector.DropIndex(string tableName, string indexName)
        {
            var indexNameParam = _command.CreateParameter("@indexName", DbType.String, 500, indexName);
            var indexTableParam = _command.CreateParameter("@tableName", DbType.String, 500, tableName);
            _command.ExecuteNonQuery(
                "IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(@tableName) AND name = @indexName)" +
                "DROP INDEX [" + tableName + "].[" + indexName + "]",new []{indexTableParam, indexNameParam});
        }

        /// <summary>
        /// Creates an index and returns its final name. The name is "IX_" plus the requested name,
        /// followed by a counter when that is taken. For example, if "IX_Orders" exists,
        /// "IX_Orders0" is tried next, then "IX_Orders1". The check runs against dbo.sysindexes for
        /// the whole database, not per table.
        /// </summary>
        string ISchemaCreatorConnector.AddIndexToTable(string dbSchemaName, string tableName, string[] keyColumnNames, string[] includeColumnNames, AttributeIndexType indexType, string indexName)
        {
            indexName = "IX_" + indexName;
            // Make unique index name, when there is already an index with the same name
            string testIndexName = indexName;
            bool stillValid = true;
            var indexCount = 0;
            // Each test is based on the original indexName, so suffixes never stack.
            while (stillValid)
            {
                int result = (int)_command.ExecuteScalar("SELECT count(*) FROM dbo.sysindexes WHERE name = @indexName", new[] { _command.CreateParameter("@indexName", DbType.String, 500, testIndexName) });
                if (result > 0)
                {
                    testIndexName = indexName + indexCount;
                    indexCount++;
                }
                else
                {
                    stillValid = false;
                    indexName = testIndexName;
                }
            }

            var indexCommand = new StringBuilder();
            indexCommand.Append(@"CREATE ");

            // Index adds nothing, which gives SQL Server's default nonclustered index. The unique
            // and clustered variants add their keywords. Any other enum value throws
            // IndexTypeWrong before any SQL runs.
            switch (indexType)
            {
                case AttributeIndexType.Index:
                    break;
                case AttributeIndexType.UniqueIndex:
                    indexCommand.Append(@"UNIQUE NONCLUSTERED ");
                    break;
                case AttributeIndexType.UniqueClustered:
                    indexCommand.Append(@"UNIQUE CLUSTERED ");
                    break;
                case AttributeIndexType.Clustered:
                    indexCommand.Append(@"CLUSTERED ");
                    break;
                default:
                    throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "IndexTypeWrong");
            }

            // The format arguments put the schema at {2} and the table at {1}. The key columns
            // follow as a bracketed, comma-separated list.
            indexCommand.AppendFormat(@" INDEX [{0}] ON [{2}].[{1}] (", indexName, tableName, dbSchemaName);
            bool isFirst = true;
            for (int keyColumnCount = 0; keyColumnCount < keyColumnNames.Length; keyColumnCount++)
            {
                string keyColumnName = keyColumnNames[keyColumnCount];
                if (isFirst == true)
                {
                    indexCommand.AppendFormat(@"[{0}]", keyColumnName);
                    isFirst = false;
                }
                else
                {
                    indexCommand.AppendFormat(@", [{0}]", keyColumnName);
                }
            }
            indexCommand.Append(@")");

            // An INCLUDE list is appended only when includeColumnNames is non-null and non-empty.
            if (includeColumnNames != null && includeColumnNames.Length > 0)
            {
                isFirst = true;
                indexCommand.Append(@" INCLUDE (");
                for (int includeColumnCount = 0; includeColumnCount < includeColumnNames.Length; includeColumnCount++)
                {
                    string includeColumnName = includeColumnNames[includeColumnCount];
                    if (isFirst == true)
                    {
                        indexCommand.AppendFormat(@"[{0}]", includeColumnName);
                        isFirst = false;
                    }
                    else
                    {
                        indexCommand.AppendFormat(@", [{0}]", includeColumnName);
                    }
                }
                indexCommand.Append(@")");
            }

            // The index is always placed on the PRIMARY filegroup.
            indexCommand.Append(@" ON [PRIMARY];");
            _command.ExecuteNonQuery(indexCommand.ToString());

            return indexName;
        }

        /// <summary>
        /// This Creates the relation in the database.
        /// </summary>
        /// <param name="tableNameLeft">The tablename on the left side.</param>
        /// <param name="columnNameLeft">The columnname on the left side.</param>
        /// <param name="tableNameRight">The tablename on the right side.</param>
        /// <param name="columnNameRight">The columnname on the right side.</param>
        /// <param name="relationCascade">How are updates/delete done in the database</param>
        /// <returns>Returns the name of the created relation.</returns>
        string ISchemaCreatorConnector.AddRelationToTable(string tableNameLeft, string columnNameLeft,
            string tableNameRight, string columnNameRight, RelationCascade relationCascade)
        {
            // Set name for relation, which can't be longer than 128 chars
            string relationName = "CO_" + tableNameLeft + columnNameLeft + "_" + tableNameRight + columnNameRight;
            if (relationName.Length > 120)
                relationName = relationName.Substring(0, 120);
            // Make unique relation name, when there is already a constraint with the same name
            string testRelationName = relationName;
            bool stillValid = true;
            var relationCount = 0;

            // Probes CONSTRAINT_TABLE_USAGE for the name. Suffixes 0, 1, 2 … are appended to the
            // truncated base until no constraint uses the name.
            while (stillValid)
            {
                var relationNameParam = _command.CreateParameter("@name", DbType.String, 255, testRelationName);
                var result =
                    (int)
                        _command.ExecuteScalar(
                            "SELECT COUNT(*) FROM INFORMATION_SCHEMA.CONSTRAINT_TABLE_USAGE WHERE CONSTRAINT_NAME=@name",
                            new[] { relationNameParam });
                if (result > 0)
                {
                    testRelationName = relationName + relationCount;
                    relationCount++;
                }
                else
                {
                    stillValid = false;
                    relationName = testRelationName;
                }
            }

            var command = new StringBuilder();
            // The foreign key is placed on the right-hand table and references the left-hand
            // table. For example, left Customer.ID and right Order.CustomerID give the constraint
            // CO_CustomerID_OrderCustomerID on Order(CustomerID) referencing Customer(ID).
            command.AppendFormat(
                @"ALTER TABLE [dbo].[{0}] ADD CONSTRAINT [{4}] FOREIGN KEY ([{1}]) REFERENCES [dbo].[{2}] ([{3}])",
                tableNameRight,
                columnNameRight, tableNameLeft, columnNameLeft, relationName);
            // Only the three cascade values add ON UPDATE or ON DELETE clauses. Any other value
            // leaves SQL Server's default NO ACTION behavior.
            switch (relationCascade)
            {
                case RelationCascade.DeleteCacade:
                    command.Append(@" ON DELETE CASCADE");
                    break;
                case RelationCascade.UpdateCascade:
                    command.Append(@" ON UPDATE CASCADE");
                    break;
                case RelationCascade.UpdateDeleteCascade:
                    command.Append(@" ON UPDATE CASCADE ON DELETE CASCADE");
                    break;
            }
            _command.ExecuteNonQuery(command.ToString());
            return relationName;
        }

        /// <summary>
        /// Drops a constraint by name after looking up the table that uses it. It returns quietly
        /// when no table uses a constraint with that name, and it always addresses the table in
        /// dbo.
        /// </summary>
        void ISchemaCreatorConnector.DropRelation(string relationName)
        {
            var relNameParam = _command.CreateParameter("@name", DbType.String, 500, relationName);

            var tableName =
                (string)
                    _command.ExecuteScalar(
                        "SELECT table_name FROM INFORMATION_SCHEMA.CONSTRAINT_TABLE_USAGE WHERE CONSTRAINT_NAME=@name",
                        new[] { relNameParam });
            if (tableName == null)
                return;

            _command.ExecuteNonQuery("ALTER TABLE [dbo].[" + tableName + "] DROP CONSTRAINT [" + relationName + "]");
        }

        /// <summary>
        /// Drops a column and the objects that depend on it. A missing column is a no-op. A column
        /// used by any constraint listed in CONSTRAINT_COLUMN_USAGE throws. Otherwise its
        /// nonclustered indexes and its default constraints are dropped before the column, since
        /// SQL Server refuses to drop a column while an index or default still references it.
        /// </summary>
        void ISchemaCreatorConnector.DropColumn(string dbSchema, string tableName, string columnName)
        {
            var tableNameParam = _command.CreateParameter("@tableName", DbType.String, 255, tableName);
            var columnNameParam = _command.CreateParameter("@columnName", DbType.String, 255, columnName);
            var schemaParam = _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema);
            var hasColumn =
                (int)
                    _command.ExecuteScalar(
                        @"SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName AND
TABLE_SCHEMA=@schemaName AND COLUMN_NAME = @columnName",
                        new[] { tableNameParam, columnNameParam, schemaParam });
            if (hasColumn == 0)
                return;
            // Refuse to drop a column that constraints still refer to
            var findAttConstraints =
                _command.ExecuteScalar(@"SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE WHERE COLUMN_NAME=@columnName
AND TABLE_NAME=@tableName AND TABLE_SCHEMA=@schemaName", new[]
                {
                    _command.CreateParameter("@tableName", DbType.String, 255, tableName),
                    _command.CreateParameter("@columnName", DbType.String, 255, columnName),
                    _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema)
                });
            // The exception carries the name of the constraint that the scalar query returned.
            if (findAttConstraints != null)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "DropColumnWithConstaint", columnName, tableName, (string)findAttConstraints);
            }

            // Drop indexes using this column
            DropIndexesOfColumn(dbSchema, tableName, columnName);

            // Default constraints are collected from sys.default_constraints through the column's
            // parent_column_id, because INFORMATION_SCHEMA does not list default constraints. All
            // names are read before any drop runs, so the reader is finished when the ALTER
            // statements execute.
            var constraintList = new System.Collections.ArrayList();
            _command.ExecuteReader(
                @"SELECT so.name FROM sys.objects so JOIN sys.default_constraints sc ON so.object_id = sc.object_id WHERE 
so.parent_object_id = object_id(@objectName) AND so.type = 'D' AND sc.parent_column_id = 
(SELECT column_id FROM sys.columns WHERE object_id = object_id(@objectName) AND name = @columnName)", reader => constraintList.Add((string)reader["name"]),
                new[]
                {
                    _command.CreateParameter("@objectName", DbType.String, 500, dbSchema + ".[" + tableName + "]"),
                    _command.CreateParameter("@columnName", DbType.String, 500, columnName)
                });

            foreach (string constraintName in constraintList)
            {
                _command.ExecuteNonQuery("ALTER TABLE [" + dbSchema + "].[" + tableName + "] DROP CONSTRAINT [" + constraintName + "]");
            }
            // The column is dropped last, after its indexes and defaults have been removed.
            _command.ExecuteNonQuery("ALTER TABLE [" + dbSchema + "].[" + tableName + "] DROP COLUMN [" + columnName + "]");
        }

        /// <summary>
        /// Drop the indexes of the column
        /// </summary>
        private void DropIndexesOfColumn(string dbSchema, string tableName, string columnName)
        {
            // Lists the nonclustered indexes (sys.indexes type 2) on the given user table whose
            // columns include columnName. The names are collected first and the indexes dropped
            // afterwards.
            var indexList = new System.Collections.ArrayList();
            _command.ExecuteReader(@"select sm.name as schemaName, so.name tableName, ind.name index_name, sc.name as index_columns
	from sys.objects so
	JOIN sys.schemas sm on so.schema_id = sm.schema_id
	join 
	sys.index_columns AS sic on sic.object_id=so.object_id
		JOIN sys.indexes as ind on sic.object_id=ind.object_id and ind.index_id=sic.index_id
		JOIN sys.columns AS sc
			ON sic.column_id = sc.column_id 
				AND sc.object_id = sic.object_id
				where
so.type='U' and ind.[type]=2 and sm.name=@schemaName
AND so.name=@tableName AND sc.name = @column_name
", indexReader =>
{
    string columnNames = (string)indexReader["index_columns"];
    string indexName = (string)indexReader["index_name"];

    // The WHERE clause already filters on the column name, so each row returned passes this
    // case-insensitive substring test.
    if (columnNames.IndexOf(columnName, StringComparison.OrdinalIgnoreCase) >= 0)
    {
        indexList.Add(indexName);
    }
},
                new[]
                {
                    _command.CreateParameter("@schemaName", DbType.String, 500, dbSchema),
                    _command.CreateParameter("@tableName", DbType.String, 500, tableName),
                    _command.CreateParameter("@column_name", DbType.String, 500, columnName)
                });

            foreach (string indexName in indexList)
            {
                // Uses the three-part DROP INDEX [schema].[table].[index] form.
                _command.ExecuteNonQuery("DROP INDEX [" + dbSchema + "].[" + tableName + "].[" + indexName + "]");
            }
        }

        /// <summary>
        /// Drops a table only when it exists and takes part in no foreign key. It throws if the
        /// table has its own foreign keys or if other tables reference it, and it is a no-op when
        /// the table is missing.
        /// </summary>
        void ISchemaCreatorConnector.DropTable(string dbSchema, string tableName)
        {
            var tableExists =
                (int)
                    _command.ExecuteScalar(
                        "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@tableName AND TABLE_SCHEMA=@schemaName",
                        new[]
                        {
                            _command.CreateParameter("@tableName", DbType.String, 255, tableName),
                            _command.CreateParameter("@schemaName", DbType.String, 255, dbSchema)
                        });
            if (tableExists == 0)
                return;

            // Check table for foreign key references (own references and references to other tables)

            var referencedTable =
                (int)
                    _command.ExecuteScalar("SELECT OBJECTPROPERTY(object_id(@objectName), 'TableHasForeignKey')",
                        new[] { _command.CreateParameter("@objectName", DbType.String, 500, "[" + dbSchema + "].[" + tableName + "]") });
            // The TableHasForeignKey property counts foreign keys defined on this table.
            if (referencedTable > 0)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "DropTableWithConstaint", tableName);
            }

            var tableReferenceName =
                (int)
                    _command.ExecuteScalar("SELECT OBJECTPROPERTY(object_id(@objectName), 'TableHasForeignRef')",
                        new[] { _command.CreateParameter("@objectName", DbType.String, 500, "[" + dbSchema + "].[" + tableName + "]") });
            // The TableHasForeignRef property counts foreign keys in other tables that point at
            // this one.
            if (tableReferenceName > 0)
            {
                throw new SQLConnectorException(typeof(SqlSchemaCreatorConnector), "DropTableForeignRefConstraint", tableName);
            }

            _command.ExecuteNonQuery("DROP TABLE [" + dbSchema + "].[" + tableName + "]");
        }

        #region [SQL/Schema Information handling]
        /// <summary>
        /// Add a column to a table
        /// </summary>
        /// <param name="builder">The Command to execute</param>
        /// <param name="attributeDefinition">The column information</param>
        /// <returns>The db attribute definition</returns>
        private DbDefinitionColumn SqlColumnAdd(StringBuilder builder, SchemaDefinitionColumn attributeDefinition, bool isForNewTable)
        {
            // Appends one column definition to the builder. It is used both inside CREATE TABLE
            // and after ALTER TABLE … ADD. It returns the type name and lengths that the column
            // was given.
            var dbColumn = new DbDefinitionColumn();
            // A column with an expression becomes a computed column. The expression visitor writes
            // its SQL straight into the same builder, and the returned description is marked with
            // the type name "Expression".
            if (attributeDefinition.ColumnExpression != null)
            {
                builder.AppendFormat(@" [{0}] AS ", attributeDefinition.ColumnName);
                var visitor = FabricBuilderSql.CreateForBaseExpression();
                visitor.ColumnSqlBuilder = builder;
                attributeDefinition.ColumnExpression.AcceptVisitor(visitor);
                dbColumn.ColumnName = attributeDefinition.ColumnName;
                dbColumn.DataType = @"Expression";
                dbColumn.TypeLength = 0;
            }
            else
            {
                dbColumn = CreateColumnBaseStatement(builder, attributeDefinition);

                // Timestamp columns are always declared NULL, even if NotAllowNull was requested.
                if (attributeDefinition.AttributeAllowNull == AttributeAllowNull.NotAllowNull
                    && attributeDefinition.AttributeTimeStamp != AttributeTimeStamp.TimeStamp)
                {
                    builder.Append(@" NOT NULL ");
                }
                else
                {
                    builder.Append(@" NULL ");
                }

                // Defaults are emitted only for non-primary-key columns. The value format depends
                // on the attribute type, as in SetDefaultForColumn, but here CurrencyCode also
                // gets a quoted string and date literals are not wrapped in parentheses.
                if (attributeDefinition.DefaultValue != null && attributeDefinition.AttributePrimaryKey != AttributePrimaryKey.PrimaryKey)
                {

                    if (attributeDefinition.AttributeType == AttributeType.StringType ||
                        attributeDefinition.AttributeType == AttributeType.StringTypeShort ||
                        attributeDefinition.AttributeType == AttributeType.CurrencyCode ||
                        attributeDefinition.AttributeType == AttributeType.TextType)
                    {
                        if (attributeDefinition.DefaultValue is string)
                        {
                            builder.AppendFormat(@" DEFAULT '{0}'", ((string)attributeDefinition.DefaultValue).Replace("'", "''"));
                        }
                    }
                    else if (attributeDefinition.AttributeType == AttributeType.GuidType)
                    {
                        builder.AppendFormat(@" DEFAULT ('{0}')", attributeDefinition.DefaultValue);
                    }
                    else if (attributeDefinition.AttributeType == AttributeType.DateType)
                    {
                        var dateVal = (DateTime)attributeDefinition.DefaultValue;
                        builder.AppendFormat(@" DEFAULT '{0:0000}{1:00}{2:00} {3:00}:{4:00}:{5:00}'", dateVal.Year, dateVal.Month, dateVal.Day, dateVal.Hour, dateVal.Minute, dateVal.Second);
                    }
                    else if (attributeDefinition.AttributeType == AttributeType.FloatType)
                    {
                        if (attributeDefinition.DefaultValue is float)
                        {
                            builder.AppendFormat(@" DEFAULT {0}", ((float)attributeDefinition.DefaultValue).ToString(new System.Globalization.NumberFormatInfo()));
                        }
                    }
                    else if (attributeDefinition.AttributeType == AttributeType.DecimalType || attributeDefinition.AttributeType == AttributeType.Currency)
                    {
                        if (attributeDefinition.DefaultValue is decimal)
                        {
                            builder.AppendFormat(@" DEFAULT {0}", ((decimal)attributeDefinition.DefaultValue).ToString(new System.Globalization.NumberFormatInfo()));
                        }
                    }
                    else
                    {

                        builder.AppendFormat(@" DEFAULT {0}", attributeDefinition.DefaultValue);
                    }

                    // When adding to an existing table, WITH VALUES makes SQL Server write the
                    // default into existing rows instead of leaving them null.
                    if (!isForNewTable)
                    {
                        builder.AppendFormat(@" WITH VALUES");
                    }
                }

                // Primary-key columns of all three kinds get a named PK constraint. All kinds
                // except PrimaryKeyNoDefault also get a generated key value.
                if (attributeDefinition.AttributePrimaryKey == AttributePrimaryKey.PrimaryKey
                    || attributeDefinition.AttributePrimaryKey == AttributePrimaryKey.PrimaryKeyNotClustered
                    || attributeDefinition.AttributePrimaryKey == AttributePrimaryKey.PrimaryKeyNoDefault)
                {
                    if (!(attributeDefinition.AttributePrimaryKey == AttributePrimaryKey.PrimaryKeyNoDefault))
                    {
                        if (attributeDefinition.AttributeType == AttributeType.GuidType)
                        {
                            // Guid keys default to NEWSEQUENTIALID(). ROWGUIDCOL is added only
                            // inside CREATE TABLE.
                            builder.Append(@" DEFAULT (NEWSEQUENTIALID()) ");

                            if (isForNewTable)
                                builder.Append(@" ROWGUIDCOL ");
                        }

                        // Int and long keys become IDENTITY(1,1).
                        if (attributeDefinition.AttributeType == AttributeType.IntType ||
                            attributeDefinition.AttributeType == AttributeType.LongType)
                        {
                            builder.Append(@" IDENTITY(1,1) ");
                        }
                    }

                    // The constraint name embeds a new sequential Guid, so repeated table
                    // creations never clash on PK names. Only PrimaryKey is clustered. The other
                    // two kinds are nonclustered.
                    if (attributeDefinition.AttributePrimaryKey == AttributePrimaryKey.PrimaryKey)
                        builder.AppendFormat(
                            @" CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ([{1}]) ON [PRIMARY] ",
                            SequentialGuid.NewSqlGuid(), attributeDefinition.ColumnName);
                    else
                        builder.AppendFormat(
                            @" CONSTRAINT [PK_{0}] PRIMARY KEY NONCLUSTERED ([{1}]) ON [PRIMARY] ",
                            SequentialGuid.NewSqlGuid(), attributeDefinition.ColumnName);
                }
                else if (attributeDefinition.AutoIncrement)
                {
                    // Non-key auto-increment columns must be int or long. A positive
                    // AutoIncrementSeed starts the identity there, for example IDENTITY(1000,1).
                    // Zero or a negative seed falls back to IDENTITY(1,1). Any other type throws
                    // IdentityColumnNoIntType.
                    if (attributeDefinition.AttributeType == AttributeType.IntType ||
                        attributeDefinition.AttributeType == AttributeType.LongType)
                    {
                        if (attributeDefinition.AutoIncrementSeed > 0)
                        {
                            builder.AppendFormat(@" IDENTITY({0},1) ", attributeDefinition.AutoIncrementSeed);
                        }
                        else
                        {
                            builder.Append(@" IDENTITY(1,1) ");
                        }
                    }
                    else
                    {
                        throw new SPSSchemaBuilderException(typeof(SqlSchemaCreatorConnector), "IdentityColumnNoIntType", attributeDefinition.ColumnName);
                    }
                }
            }
            return dbColumn;
        }

        /// <summary>
        /// This Method creates the basic statement for creating a column.
        /// </summary>
        /// <param name="builder">The StringBuilder which all the code is appended to.</param>
        /// <param name="attributeDefinition">The Attribute which is created.</param>
        private static DbDefinitionColumn CreateColumnBaseStatement(StringBuilder builder, SchemaDefinitionColumn attributeDefinition)
        {
            // Appends "[name] type" plus the size suffix the type needs, and returns a description
            // with the same type, length, precision and scale. AddColumnToTable also calls it
            // alone to re-declare a column for ALTER COLUMN.
            var dbColumn = new DbDefinitionColumn();

            // A timestamp flag overrides the attribute type, so the column is declared as
            // Timestamp with TypeLength 0.
            if (attributeDefinition.AttributeTimeStamp == AttributeTimeStamp.TimeStamp)
            {
                dbColumn.DataType = "Timestamp";
            }
            else
            {
                dbColumn.DataType = SqlConnectorCreator.GetSqlTypeForSPSType(attributeDefinition.AttributeType);
            }

            builder.AppendFormat(@" [{0}] {1}", attributeDefinition.ColumnName, dbColumn.DataType);

            dbColumn.ColumnName = attributeDefinition.ColumnName;
            // StringType and VarBinaryType use AttributeLength as the declared size and record
            // twice that as TypeLength. For example, a length of 50 emits (50) and stores 100.
            if (attributeDefinition.AttributeType == AttributeType.StringType ||
                attributeDefinition.AttributeType == AttributeType.VarBinaryType)
            {
                builder.AppendFormat(@"({0})", attributeDefinition.AttributeLength);
                dbColumn.TypeLength = attributeDefinition.AttributeLength * 2;
            }
            else if (attributeDefinition.AttributeType == AttributeType.StringTypeShort)
            {
                // StringTypeShort records the declared length unchanged.
                builder.AppendFormat(@"({0})", attributeDefinition.AttributeLength);
                dbColumn.TypeLength = attributeDefinition.AttributeLength;
            }
            else if (attributeDefinition.AttributeType == AttributeType.DecimalType)
            {
                builder.AppendFormat(@"({0}, {1})", attributeDefinition.Precision, attributeDefinition.Scale);
                dbColumn.Precision = attributeDefinition.Precision;
                dbColumn.Scale = attributeDefinition.Scale;
            }
            else if (attributeDefinition.AttributeType == AttributeType.Currency)
            {
                // Currency columns ignore the definition's precision and scale and always use the
                // SchemaManager currency constants.
                builder.AppendFormat(@"({0}, {1})", SchemaManager.CurrencyPrecision, SchemaManager.CurrencyScale);
                dbColumn.Precision = SchemaManager.CurrencyPrecision;
                dbColumn.Scale = SchemaManager.CurrencyScale;
            }
            else if (attributeDefinition.AttributeType == AttributeType.CurrencyCode)
            {
                // Currency codes are always declared with size 3 and recorded with a TypeLength of
                // 6. Every other type records a TypeLength of 0.
                builder.Append(@"(3)");
                dbColumn.TypeLength = 6;

            }
            else
            {
                dbColumn.TypeLength = 0;
            }
            return dbColumn;
        }
        #endregion
        #endregion
        #endregion
    }
}
