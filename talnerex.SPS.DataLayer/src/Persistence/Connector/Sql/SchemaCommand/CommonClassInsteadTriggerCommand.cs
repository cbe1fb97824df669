/*
 * Generates the T-SQL body of a trigger on a common-class table. The trigger checks that each
 * inserted row's referenced id exists in the class table chosen by its TypeId. When security
 * dimensions are configured, it also fills each dimension's optimized column from a joined lookup
 * or a default id. The constructor gives every common class type a bit in one of several bigint
 * flag variables. CreateInsert or CreateUpdate records the trigger kind and calls CreateTrigger,
 * and PrepareExecute reads that choice to build an INSTEAD OF INSERT or a FOR UPDATE body,
 * querying default ids from the database while doing so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand
{
    internal class CommonClassInsteadTriggerCommand : CreateTriggerCommand
    {
        private readonly string _tableName;
        private readonly SchemaDefinitionCommonClassType[] _commonClassType;
        private readonly List<string> _columns;
        private readonly String _usedInTypeColumnName;
        /// <summary>
        /// Maps each common class type id to a pair: the index of its flag variable and its single
        /// bit value. It is filled once by PrepareFlagStructure and read by every generated flag
        /// test.
        /// </summary>
        private Dictionary<Guid, Tuple<Int32, Int64>> _insertTriggerFlagStructure;
        /// <summary>
        /// Holds hierarchy dimensions followed by list-relation dimensions; GetDefaultIds
        /// overwrites their DefaultId values.
        /// </summary>
        private readonly  List<SchemaDefinitionSecurityStructure.DimensionDefinition> _securityDimension;
        /// <summary>
        /// Selects the insert or the update body; CreateInsert and CreateUpdate set it, so it
        /// always reflects the most recent of those calls.
        /// </summary>
        private Boolean _isForInsert;

        internal CommonClassInsteadTriggerCommand(String tableName, SchemaDefinitionCommonClassType[] commonClassType, List<String> columns, String usedInTypeColumnName, SchemaDefinitionSecurityStructure securityStructure, SPSTransactionSql transaction, String databaseName)
         : base(transaction, databaseName)
        {
            _tableName = tableName;
            _commonClassType = commonClassType;
            _columns = columns;
            _usedInTypeColumnName = usedInTypeColumnName;
            // A null security structure leaves this list empty, so the insert trigger becomes a
            // plain column copy and the update trigger only validates.
            _securityDimension = new List<SchemaDefinitionSecurityStructure.DimensionDefinition>();
            if (securityStructure != null)
            {
              _securityDimension.AddRange(securityStructure.Hierarchie);
              _securityDimension.AddRange(securityStructure.ListRelation);
            }

            // Needs _commonClassType already assigned; duplicate type IDs make Dictionary.Add
            // throw here.
            PrepareFlagStructure();
        }

        internal String CreateInsert(String triggerName)
        {
            _isForInsert = true;
            return CreateTrigger(triggerName, null, _tableName);
        }

        internal String CreateUpdate(String triggerName)
        {
            _isForInsert = false;
            return CreateTrigger(triggerName, null, _tableName);
        }


        protected override void PrepareExecute(IQueryCommand command)
        {
            _triggerBody = _isForInsert ? GetInsertBody(command) : GetUpdateBody(command);
            base.PrepareExecute(command);
        }

        protected override void PostExecute(IQueryCommand command)
        {
            if (!_isForInsert)
            {
                // Only the FOR UPDATE trigger gets an explicit order, placing it first among the
                // table's UPDATE triggers.
                command.ExecuteNonQuery(String.Format("sp_settriggerorder @triggername = '[dbo].[{0}]', @order = 'first', @stmttype = 'UPDATE'", _triggerName), null);
            }
        }

        private String GetInsertBody(IQueryCommand command)
        {
            // The @@ROWCOUNT test is the first statement, so it still reflects the triggering
            // statement; with zero rows the trigger does nothing.
            var stringBuilder = new StringBuilder("INSTEAD OF INSERT\r\nAS\r\nBEGIN\r\n\r\nIF (@@ROWCOUNT = 0) RETURN\r\n\r\nSET NOCOUNT ON\r\n\r\n\r\n");
            TriggerCheckBody(stringBuilder);
            InsteadInsertStatement(command, stringBuilder);

            stringBuilder.Append("\r\nEND");
            return stringBuilder.ToString();
        }

        private string GetUpdateBody(IQueryCommand command)
        {
            // This is an after trigger: the rows are already written, so failed checks roll back,
            // and the later UPDATE rewrites optimized columns in place.
            var stringBuilder = new StringBuilder("FOR UPDATE\r\nAS\r\nBEGIN\r\n\r\nIF (@@ROWCOUNT = 0) RETURN\r\n\r\nSET NOCOUNT ON\r\n\r\n");
            TriggerCheckBody(stringBuilder);
            InsteadUpdateStatement(command, stringBuilder);

            stringBuilder.Append("\r\nEND");
            return stringBuilder.ToString();
        }

        private void InsteadInsertStatement(IQueryCommand command, StringBuilder builder)
        {
            if (_securityDimension.Count > 0)
            {
               GetDefaultIds(command);
                // Rows are resolved through joins only when some security column was set and an
                // inserted row's type is also some dimension's SchemaTypeId. Every dimension's
                // SchemaTypeId must be a key of the flag structure, or the indexer throws
                // KeyNotFoundException.
                builder.AppendFormat("\r\n\r\nIF (({0}) AND \r\n({1}))",
                    string.Join(" OR ", _securityDimension.Select(d => "UPDATE([" + d.Column + "])").ToArray()),
                    string.Join(" OR ", _securityDimension.Select(d => String.Format("@Flag{0} & CAST({1} AS bigint) <> 0", _insertTriggerFlagStructure[d.SchemaTypeId].Item1,
                                                                                                       _insertTriggerFlagStructure[d.SchemaTypeId].Item2)).ToArray()));
                // Each optimized column takes the first non-null of three values: the joined
                // other-side ID, the raw column value, or the default id. Each join is aliased by
                // the column name and matches only rows whose TypeId equals that dimension's
                // SchemaTypeId, so rows of other types fall back to the raw value.
                builder.AppendFormat("\r\nBEGIN" +
                                     "\r\nINSERT INTO dbo.[{0}] ({1}, {2})\r\nSELECT {3}, {4} FROM inserted i {5}" +
                                     "\r\nEND" +
                                     "\r\nELSE" +
                                     "\r\nBEGIN" +
                                     "\r\nINSERT INTO dbo.[{0}] ({1}, {2})\r\nSELECT {3}, {6} FROM inserted i" +
                                     "\r\nEND\r\n", 
                    _tableName,
                    string.Join(",", _columns.Select(c => "[" + c + "]").ToArray()),
                    string.Join(",", _securityDimension.Select(c => "[" + c.OptimizedColumn + "]").ToArray()),
                    string.Join(",", _columns.Select(c => "i.[" + c + "]").ToArray()),
                    string.Join(",", _securityDimension.Select(c => "COALESCE([" + c.Column + "].ID, i.[" + c.Column + "],'" + c.DefaultId + "')").ToArray()),
                    string.Join("", _securityDimension.Select(c => String.Format("\r\nLEFT JOIN [{0}] [{1}] ON [{1}].[{2}] = i.[{3}] AND " + 
                                                                                "\r\n\ti.[TypeId] = '{4}'", c.OtherSideClass, c.Column, c.OtherSideRelated, c.CommonClassRelated, c.SchemaTypeId)).ToArray()),
                    string.Join(",", _securityDimension.Select(c => "COALESCE(i.[" + c.Column + "],'" + c.DefaultId + "')").ToArray()));
            }
            else
            {
                // Without security dimensions, the listed columns are copied unchanged once the
                // checks have passed.
                builder.AppendFormat("\r\n\r\nINSERT INTO dbo.[{0}] ({1})\r\nSELECT {1} FROM inserted",
                             _tableName, string.Join(",", _columns.Select(c => "[" + c + "]").ToArray()));
            }
        }


        private void InsteadUpdateStatement(IQueryCommand command, StringBuilder builder)
        {
            // With no dimensions nothing is appended here, so the update trigger only runs the
            // validity checks.
            if (_securityDimension.Count > 0)
            {
                GetDefaultIds(command);
                // Uses the same resolution as the insert path, but matches table rows by id
                // through both deleted and inserted and updates them in place.
                builder.AppendFormat("\r\n\r\nIF ({0}) \r\nBEGIN\r\n" +
                                     "IF ({1})" +
                                     "\r\nUPDATE c SET {2}\r\nFROM  dbo.[{3}] c INNER JOIN deleted d on d.id = c.id INNER JOIN inserted i on i.id=c.id {4}" +
                                     "\r\nELSE" +
                                     "\r\nUPDATE c SET {5}\r\nFROM  dbo.[{3}] c INNER JOIN deleted d on d.id = c.id INNER JOIN inserted i on i.id=c.id" +
                                     "\r\nEND\r\n"
                    ,
                    string.Join(" OR ", _securityDimension.Select(d => "UPDATE([" + d.Column + "])").ToArray()),
                    string.Join(" OR ", _securityDimension.Select(d => String.Format("@Flag{0} & CAST({1} AS bigint) <> 0", _insertTriggerFlagStructure[d.SchemaTypeId].Item1,
                                                                                                       _insertTriggerFlagStructure[d.SchemaTypeId].Item2)).ToArray()),
                    string.Join(",", _securityDimension.Select(c => "[" + c.OptimizedColumn + "] = COALESCE([" + c.Column + "].ID, i.[" + c.Column + "],'" + c.DefaultId + "')").ToArray()),
                    _tableName,
                    string.Join("", _securityDimension.Select(c =>
                        String.Format("\r\nLEFT JOIN [{0}] [{1}] ON [{1}].[{2}] = i.[{3}] AND " +
                                      "\r\n\ti.[TypeId] = '{4}'\r\n", c.OtherSideClass, c.Column, c.OtherSideRelated, c.CommonClassRelated, c.SchemaTypeId)).ToArray()),
                    string.Join(",", _securityDimension.Select(c => "[" + c.OptimizedColumn + "] = COALESCE(i.[" + c.Column + "],'" + c.DefaultId + "')").ToArray())
                    );
            }
        }
        /// <summary>
        /// Types 1 to 63 land in flag 0 with bits 1, 2, 4 … 2^62, and the 64th type restarts at
        /// flag 1 with bit 1. Because countduo resets at 64, the sign bit is never used, so every
        /// bit value stays positive as a bigint.
        /// </summary>
        private void PrepareFlagStructure()
        {
            _insertTriggerFlagStructure = new Dictionary<Guid, Tuple<Int32, Int64>>();
            var countduo = 1;
            var countOfDuo = 0;
            var flagValue = 1L;
            foreach (var ccType in _commonClassType)
            {
                if (countduo == 64)
                {
                    countduo = 1;
                    flagValue = 1;
                    countOfDuo += 1;
                }
                _insertTriggerFlagStructure.Add(ccType.ID, new Tuple<Int32, Int64>(countOfDuo, flagValue));
                flagValue <<= 1;
                countduo++;
            }
        }

        private void TriggerCheckBody(StringBuilder builder)
        {
            var stringBuilderFlagDeclaration = new StringBuilder();
            var stringBuilderFlagCalc = new StringBuilder();
            var stringBuilderFlagRestrictionCalc = new StringBuilder();
            var startItem = 0;
            stringBuilderFlagDeclaration.Append("DECLARE @Flag0 bigint\r\n");
            stringBuilderFlagCalc.Append("\r\nSELECT\r\n@Flag0 = SUM(DISTINCT CASE [TypeId]");
            foreach (var ccType in _commonClassType)
            {
                var flag = _insertTriggerFlagStructure[ccType.ID];
                var flagItem = flag.Item1;
                var flagValue = flag.Item2;
                // If an inserted row of a present type has no matching ID in that type's class
                // table, the trigger raises a severity-16 error and returns. The update body also
                // rolls back, because its rows are already written, while the insert body just
                // skips its INSERT.
                stringBuilderFlagRestrictionCalc.AppendFormat("\r\nIF (@Flag{0} & CAST({1} AS bigint) <> 0)\r\n" +
                                             "\tBEGIN\r\n" +
                                             "\tIF(EXISTS(SELECT * FROM dbo.[{2}] a right JOIN Inserted i ON i.{4} = a.ID\r\n" +
                                             "\twhere i.TypeID = '{3}' and a.id is null))\r\n" +
                                             "\tBEGIN\r\n" +
                                             "\tRAISERROR(' {4} column has no corresponding id value in the {2} table', 16,10)\r\n" +
                                             "{5}\tRETURN\r\n" +
                                             "\tEND\r\nEND\r\n",
                                              
                                              flagItem, flagValue, ccType.ClassTable, ccType.ID, _usedInTypeColumnName,
                                              _isForInsert ? "" : "\tROLLBACK TRANSACTION\r\n");
                // Types come in the same order PrepareFlagStructure used, so group indexes only
                // increase. A change closes the previous CASE and starts the next variable in the
                // same SELECT.
                if (startItem != flagItem)
                {
                    startItem = flagItem;
                    stringBuilderFlagDeclaration.AppendFormat("DECLARE @Flag{0} bigint\r\n", flagItem);
                    stringBuilderFlagCalc.AppendFormat("\r\nELSE 0 END),\r\n" +
                                                       "@Flag{0} = SUM(DISTINCT CASE [TypeId]\r\n",
                        flagItem);
                }
                stringBuilderFlagCalc.AppendFormat("\r\n WHEN '{0}' THEN {1}",
                         ccType.ID, flagValue);
            }
            stringBuilderFlagCalc.Append("\r\nELSE 0 END) FROM [inserted]\r\n");

            builder.AppendLine();
            builder.Append(stringBuilderFlagDeclaration);
            // All checks run only when the referencing column, TypeID or a security column is
            // among the updated columns.
            builder.AppendFormat("\r\nIF (UPDATE({0}) OR UPDATE(TypeID)", _usedInTypeColumnName);
            foreach (var d in _securityDimension)
            {
                builder.AppendFormat(" OR UPDATE([{0}])", 
                   d.Column);
            }
            builder.Append(")\r\nBEGIN\r\n");
            builder.Append(stringBuilderFlagCalc);
            builder.Append(stringBuilderFlagRestrictionCalc);
            builder.Append("\r\nEND");
        }

        /// <summary>
        /// Writes DefaultId onto the dimension objects taken from the security structure, so the
        /// values are shared with that structure; it reruns every time a body is built.
        /// </summary>
        private void GetDefaultIds(IQueryCommand command)
        {
            foreach (var  d in _securityDimension)
            {
                // The hierarchy default is the IDBase of the depth-1 row of the hierarchy path
                // table; with no row, HierarchieNoBaseObject is thrown.
                if (d is SchemaDefinitionSecurityStructure.HierarchieDefinition)
                {
                    var hd = d as SchemaDefinitionSecurityStructure.HierarchieDefinition;
                    var value = command.ExecuteScalar("Select IDBase from dbo.[" + EscapeIdentifier(hd.HierarchiePathClass) + "] WHERE Depth = 1", null);
                    if (value == null)
                    {
                        throw new SPSSchemaBuilderException(typeof(SqlSchemaCreatorConnector), "HierarchieNoBaseObject", 
                            new object[]{hd.HierarchiePathClass});
                    }
                    d.DefaultId = value.ToString();
                }
                if (d is SchemaDefinitionSecurityStructure.ListRelationDefinition)
                {
                    // The column's default definition text must be exactly 40 characters long. The
                    // 36 characters from index 2 are wrapped in braces, so a GUID enclosed by two
                    // characters on each side becomes {GUID}. Any other text throws
                    // ListValueNoDefaultValue.
                    var value = command.ExecuteScalar("select COLUMN_DEFAULT from INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + EscapeLiteral(_tableName) + "' and COLUMN_NAME = '" + EscapeLiteral(d.Column) + "'", null);
                    if (value == null || value.ToString().Length != 40)
                    {
                        throw new SPSSchemaBuilderException(typeof(SqlSchemaCreatorConnector), "ListValueNoDefaultValue",
                            new object[] { d.Column });
                    }
                    d.DefaultId = "{" + value.ToString().Substring(2, 36) + "}";
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted T-SQL literal; null passes
        /// through unchanged.
        /// </summary>
        private static String EscapeLiteral(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets so the value can sit inside a bracket-delimited identifier;
        /// null passes through unchanged.
        /// </summary>
        private static String EscapeIdentifier(String value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
    }
}
