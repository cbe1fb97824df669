/*
 * Generates SQL Server trigger text that copies changed rows into the history table
 * [_dbSchemaName].[_className]. The constructor takes the tracked columns, the mandatory columns
 * written on every history row, the columns whose UPDATE() gates the update trigger, and the
 * column definitions. Each public call starts a fresh StringBuilder. It then writes a shared
 * header that resolves a transaction id, and appends the insert, update or delete body that
 * RuleType selects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.History
{

    class TriggerTextCreator
    {

        private string _className;
        private string _dbSchemaName;
        /// <summary>
        /// The source table the trigger is created on (under dbo), and the table named in
        /// missing-column errors.
        /// </summary>
        private string _tableName;
        private List<string> _columns;
        /// <summary>
        /// Written to every update history row without a change test; a change in one still
        /// satisfies the WHERE clause.
        /// </summary>
        private List<string> _mandatoryColumns;
        /// <summary>
        /// Read only by the update header; when this list is empty, no UPDATE() gate is emitted.
        /// </summary>
        private List<string> _updateCheckColumns;
        private System.Text.StringBuilder _stringBuilder;
        private Dictionary<string, DbDefinitionColumn> _attributeDictionary;
        private string _triggerName;

        #region Public Methods
        public TriggerTextCreator(string className, string dbSchemaName, string tableName, List<string> columns, List<string> mandatoryColumns, List<string> updateCheckColumns,
                                    IEnumerable<DbDefinitionColumn> attributeDefinitions)
        {
            this._className = className;
            this._dbSchemaName = dbSchemaName;
            this._tableName = tableName;
            this._columns = columns;
            this._mandatoryColumns = mandatoryColumns;
            this._updateCheckColumns = updateCheckColumns;

            // Lookups ignore case, so 'name' finds the definition for 'Name'. Add throws on two
            // definitions whose names differ only by case.
            _attributeDictionary = new Dictionary<string, DbDefinitionColumn>(StringComparer.InvariantCultureIgnoreCase);
            foreach (DbDefinitionColumn attributeDefinition in attributeDefinitions) _attributeDictionary.Add(attributeDefinition.ColumnName, attributeDefinition);
        }

        /// <summary>
        /// Created lazily. The header methods null the field, so each trigger starts on a new
        /// builder and a builder already returned to a caller is left untouched.
        /// </summary>
        private System.Text.StringBuilder StringBuilder
        {
            get
            {
                if (_stringBuilder == null) _stringBuilder = new System.Text.StringBuilder();
                return _stringBuilder;
            }
        }

        public System.Text.StringBuilder HistoryTriggerAlterBody(string triggerName, RuleType ruleType)
        {
            _triggerName = triggerName;
            this.HistoryTriggerAlterHeader(ruleType);
            this.CreateHistoryTriggerBody(ruleType);
            return this.StringBuilder;
        }

        public System.Text.StringBuilder HistoryTriggerCreateBody(string triggerName, RuleType ruleType)
        {
            _triggerName = triggerName;
            this.HistoryTriggerCreateHeader(ruleType);
            this.CreateHistoryTriggerBody(ruleType);
            return this.StringBuilder;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Each pattern fills the mirror flags in the order its body lists them. Insert '1, 0, 0'
        /// gives Created=1, Deleted=0, Updated=0, and delete gives Deleted=1. The update body
        /// writes new values with '0, 1, 0, 0' and old values with '0, 1, 0, 1' (OldRelations=1),
        /// then closes the header's BEGIN.
        /// </summary>
        private void CreateHistoryTriggerBody(RuleType ruleType)
        {
            switch (ruleType)
            {
                case RuleType.InsertTrigger:
                    this.CreateHistoryTriggerBody("1, 0, 0", "inserted");
                    break;
                case RuleType.UpdateTrigger:
                    this.CreateHistoryUpdateTriggerBody(_columns, "inserted", "0, 1, 0, 0");
                    this.CreateHistoryUpdateTriggerBody(_columns, "deleted", "0, 1, 0, 1");
                    StringBuilder.Append("\r\nEND");
                    break;
                case RuleType.DeleteTrigger:
                    this.CreateHistoryTriggerBody("0, 1, 0", "deleted");
                    break;
                default:
                    throw new SQLConnectorException(typeof(TriggerTextCreator), "IllegalRuleType");
            }
        }

        private void CreateHistoryUpdateTriggerBody(List<string> columns, string source, string mirrorColumnsPattern)
        {
            // With no tracked and no mandatory columns, no INSERT is written at all, which also
            // keeps the WHERE clause from being empty.
            if (columns.Count == 0 && _mandatoryColumns.Count == 0) return;

            StringBuilder.AppendFormat("\r\nINSERT INTO [{0}].[{1}] (", _dbSchemaName, _className);

            // Each column is paired with a [Mirror-SetNull<name>] column. The SELECT below must
            // emit its values in this same order.
            foreach (string columnName in columns)
            {
                StringBuilder.AppendFormat("[{0}], ", columnName);
                StringBuilder.AppendFormat("[Mirror-SetNull{0}], ", columnName);
            }

            foreach (string mandatoryColumn in _mandatoryColumns)
            {
                StringBuilder.AppendFormat("[{0}], ", mandatoryColumn);
                StringBuilder.AppendFormat("[Mirror-SetNull{0}], ", mandatoryColumn);
            }

            StringBuilder.Append("\r\n[Mirror-Created], [Mirror-Updated], [Mirror-Deleted], [Mirror-OldRelations],\r\n[Mirror-TransactionID])\r\nSELECT ");
            foreach (string columnName in columns)
            {
                DbDefinitionColumn curColumn = _attributeDictionary[columnName];
                if (curColumn == null)
                {
                    throw new SQLConnectorException(typeof(TriggerTextCreator), "TableNotContainsColumn", this._tableName, columnName);
                }
                string collate = "";
                // Text columns compare under binary collation, so a case-only change such as 'abc'
                // to 'ABC' counts as a change.
                if (String.Compare(curColumn.DataType, "nvarchar", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(curColumn.DataType, "varchar", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    collate = "COLLATE Latin1_general_bin";
                }
                // A changed value is taken from source: new values in the inserted pass, old
                // values in the deleted pass. Unchanged columns get null. Null transitions are
                // tested separately because <> is not true when either side is null.
                StringBuilder.AppendFormat("\r\ncase when inserted.[{0}] <> deleted.[{0}] {1} or (inserted.[{0}] is not null and deleted.[{0}] is null) or (inserted.[{0}] is null and deleted.[{0}] is not null)  then {2}.[{0}] else null end as [{0}],", columnName, collate, source);
                // The flag is 1 only when the new value is null and the old one was not, so a
                // cleared value can be told apart from an unchanged null.
                StringBuilder.AppendFormat("\r\ncase when inserted.[{0}] is null and deleted.[{0}] is not null  then 1 else 0 end,", columnName);
            }

            foreach (string mandatoryColumn in _mandatoryColumns)
            {
                DbDefinitionColumn curColumn = _attributeDictionary[mandatoryColumn];
                if (curColumn == null)
                {
                    throw new SQLConnectorException(typeof(TriggerTextCreator), "TableNotContainsColumn", this._tableName, mandatoryColumn);
                }
                StringBuilder.AppendFormat("\r\n\t\t\t\t\t{1}.[{0}] as [{0}],", mandatoryColumn, source);
                StringBuilder.AppendFormat("\r\ncase when inserted.[{0}] is null and deleted.[{0}] is not null  then 1 else 0 end,", mandatoryColumn);
            }

            // Before and after images are paired on the id column, so the table needs an id that
            // the update leaves unchanged.
            StringBuilder.AppendFormat("\r\n{0}, @TransactionID\r\nFROM inserted INNER JOIN deleted ON inserted.id=deleted.id", mirrorColumnsPattern);

            StringBuilder.Append("\r\nWHERE ");
            bool first = this.HistoryUpdateTriggerWhere(columns, true);
            this.HistoryUpdateTriggerWhere(_mandatoryColumns, first);
        }

        /// <summary>
        /// Returns whether nothing has been written yet, so the second call continues the OR chain.
        /// For columns [A] and mandatory [M], A is written and false is returned, so M gets a
        /// leading ' OR '.
        /// </summary>
        private bool HistoryUpdateTriggerWhere(IEnumerable<string> columns, bool isFirst)
        {
            foreach (string columnName in columns)
            {
                var curColumn = _attributeDictionary[columnName];
                if (curColumn == null)
                {
                    throw new SQLConnectorException(typeof(TriggerTextCreator), "TableNotContainsColumn", this._tableName, columnName);
                }
                if (!isFirst)
                {
                    StringBuilder.Append(" OR ");
                }
                isFirst = false;

                String collate = "";
                if (String.Compare(curColumn.DataType, "nvarchar", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(curColumn.DataType, "varchar", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    collate = "COLLATE Latin1_general_bin";
                }
                StringBuilder.AppendFormat(@"
inserted.[{0}] <> deleted.[{0}] {1} or (inserted.[{0}] is not null and deleted.[{0}] is null) or (inserted.[{0}] is null and deleted.[{0}] is not null)", columnName, collate);
            }

            return isFirst;
        }

        /// <summary>
        /// Copies every column from the pseudo-table as it is, tracked columns then mandatory ones,
        /// with no SetNull columns and no change test. The pattern plus ', 0' fills Created,
        /// Deleted, Updated and OldRelations.
        /// </summary>
        private void CreateHistoryTriggerBody(string mirrorPattern, string sourceTableName)
        {
            StringBuilder.AppendFormat("\r\nINSERT INTO [{0}].[{1}] (", _dbSchemaName, _className);

            ArrayList allColumns = new ArrayList();
            allColumns.AddRange(_columns);
            allColumns.AddRange(_mandatoryColumns);

            foreach (string curColumn in allColumns)
            {
                StringBuilder.AppendFormat("[{0}], ", curColumn);
            }

            StringBuilder.Append("\r\n[Mirror-Created], [Mirror-Deleted], [Mirror-Updated], [Mirror-OldRelations],\r\n[Mirror-TransactionID])");
            StringBuilder.Append("\r\nSELECT ");

            foreach (string curColumn in allColumns)
            {
                StringBuilder.AppendFormat("[{0}], ", curColumn);
            }
            StringBuilder.AppendFormat("{0}, 0, @TransactionID FROM {1}", mirrorPattern, sourceTableName);
            StringBuilder.Append("\r\n\r\nSET NOCOUNT OFF\r\n\r\nEND");
        }

        private void HistoryTriggerAlterHeader(RuleType ruleType)
        {
            _stringBuilder = null;
            this.StringBuilder.Append("ALTER TRIGGER ");
            this.HistoryTriggerHeader(ruleType);
        }

        private void HistoryTriggerCreateHeader(RuleType ruleType)
        {
            _stringBuilder = null;
            this.StringBuilder.Append("CREATE TRIGGER ");
            this.HistoryTriggerHeader(ruleType);
        }

        private void HistoryTriggerHeader(RuleType ruleType)
        {
            string onEvent;
            // Stays null for insert and delete; a null format argument is written as empty text.
            string onUpdateCheck = null;
            switch (ruleType)
            {
                case RuleType.InsertTrigger:
                    onEvent = "INSERT";
                    break;
                case RuleType.UpdateTrigger:
                    onEvent = "UPDATE";
                    if (_updateCheckColumns.Count > 0)
                    {
                        // For columns [A, B] this yields IF NOT (UPDATE([A]) OR UPDATE([B]))
                        // RETURN, so the trigger exits when neither column is assigned by the
                        // UPDATE.
                        onUpdateCheck = "IF NOT (UPDATE([" + String.Join("]) OR UPDATE([", _updateCheckColumns) + "])) RETURN";
                    }
                    break;
                case RuleType.DeleteTrigger:
                    onEvent = "DELETE";
                    break;
                default:
                    throw new ConnectorException(typeof(TriggerTextCreator), "IllegalRuleType");
            }

            // @@ROWCOUNT is tested before any statement resets it. When CONTEXT_INFO is nonzero,
            // its first 36 characters are read as the transaction id. The trigger returns if that
            // id equals the disabled type id, and adds a TransactionCurrent row with a new id when
            // none exists. The trigger and table use dbo; the history tables use _dbSchemaName.
            StringBuilder.AppendFormat(@"dbo.[{1}] on dbo.[{2}]
FOR {4}
AS
BEGIN
IF (@@ROWCOUNT = 0) RETURN

{6}

SET NOCOUNT ON

DECLARE @context_bin VARBINARY(128)

DECLARE @TransactionID uniqueidentifier

SELECT @context_bin=context_info()

IF (@context_bin <> 0x0)
BEGIN
	SET @TransactionID = CONVERT(UNIQUEIDENTIFIER,SUBSTRING(CAST(@context_bin AS VARCHAR(127)), 1, 36))
END
ELSE
BEGIN
	SET @TransactionID=CONVERT(UNIQUEIDENTIFIER,@context_bin)
END

IF (@TransactionID = '{5}') RETURN

IF (NOT EXISTS(SELECT * FROM [{0}].[TransactionCurrent] WHERE id=@TransactionID))
BEGIN
	SET @TransactionID = NEWID()
	INSERT INTO [{0}].[TransactionCurrent] (ID, UserName, ApplicationName, LogDate, ConsolidationState, TransactionTypeID)
	VALUES (@TransactionID, SUSER_SNAME(), APP_NAME(), GETUTCDATE(), 1, '{3}')
END
", _dbSchemaName,
                _triggerName,
                _tableName,
                SchemaBuilderHistory.UnknownTransactionID,
                onEvent,
                SchemaBuilderHistory.DisabledTransactionTypeID,
                onUpdateCheck);
        }

        #endregion
    }
}
