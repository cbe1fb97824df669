/*
 * Collects insert, update and delete commands for changed DataTables and runs them through one
 * update connector. Commands are kept in three DataCommandCollections indexed by InstructionType,
 * and each collection is split into levels by table depth. AddTableInstructions and AddMasterTable
 * choose the commands and security checks for a table. Update then runs PreCheck over all three
 * sets, then Update, then PostCheck, each pass in the order insert, update, delete. The connector
 * is taken from the first table added and reused for later tables. Delete bypasses the stored sets
 * and uses its own connector.
 */
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Persistence
{
    internal class UpdateCommandBuilder : CommandBuilder
    {
        #region consts/fields

        private enum InstructionType
        {
            Insert,
            Update,
            Delete
        }

        /// <summary>
        /// Indexed by the int value of InstructionType: 0 insert, 1 update, 2 delete.
        /// </summary>
        private readonly DataCommandCollection[] _instructions = new DataCommandCollection[3];
        private readonly int[] _instructionSequence = { (int) InstructionType.Insert, (int) InstructionType.Update, (int) InstructionType.Delete };

        private IUpdateConnector _connector;
        /// <summary>
        /// Update does nothing while this is false; only AddTableInstructions and UpdateUnsecure
        /// set it.
        /// </summary>
        private bool _hasChanges;

        #endregion


        #region constructors

        public UpdateCommandBuilder(SchemaManager manager, SPSTransaction spsTransaction)
            : base(manager, spsTransaction)
        {
            _hasChanges = false;
            foreach (var i in _instructionSequence)
            {
                _instructions[i] = new DataCommandCollection();
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// If security is not initialized, every pre/post and attribute check is dropped and the
        /// check expression is discarded before anything is queued.
        /// </summary>
        internal void AddTableInstructions(DataTable table, DataCommand.AttributeSecurity attributeSecurity, Guid typId,
            DataCommand.PrePostSecurity security = DataCommand.PrePostSecurity.NoCheck, BaseExpression securityCheckExpression = null)
        {
            if (!_schemaManager.IsSecurityInitialized)
            {
                security = DataCommand.PrePostSecurity.NoCheck;
                attributeSecurity = DataCommand.AttributeSecurity.NoCheck;
                securityCheckExpression = null;
            }

            var lClass = DataItemPropertyHelper.GetTableClass(table, _schemaManager);
            // Rejects the whole table with an SPSSecurityException when its class does not allow
            // custom changes, before any command is queued.
            if (!SchemaHelper.CustomChangeAllowed(lClass))
            {
                throw new SPSSecurityException(typeof(UpdateCommandBuilder), "SecurityClass", new object[] { lClass.Name });
            }

            // Each Select filters rows by DataViewRowState, so one table can go into several sets,
            // for example an insert and a delete command when it holds both added and deleted
            // rows.
            var hasInserts = table.Select(null, null, DataViewRowState.Added).Length != 0;
            var hasDeletes = table.Select(null, null, DataViewRowState.Deleted).Length != 0;
            var hasUpdates = table.Select(null, null, DataViewRowState.ModifiedCurrent).Length != 0;

            if (hasInserts)
            {
                AddTableToInstructionSet(table, InstructionType.Insert, typId, security, attributeSecurity, securityCheckExpression);
                _hasChanges = true;
            }

            if (hasDeletes)
            {
                AddTableToInstructionSet(table, InstructionType.Delete, typId, security, attributeSecurity, securityCheckExpression);
                _hasChanges = true;
            }

            // With CheckPreWrite the table is also queued for update even when no row is modified.
            // _hasChanges is then left as it was, so such a table alone does not make Update run.
            if (hasUpdates || security == DataCommand.PrePostSecurity.CheckPreWrite)
            {
                AddTableToInstructionSet(table, InstructionType.Update, typId, security, attributeSecurity, securityCheckExpression);
                _hasChanges |= hasUpdates;
            }
        }

        /// <summary>
        /// Runs the given delete commands immediately through a connector for the base class's
        /// storage, independent of the queued sets and of _hasChanges.
        /// </summary>
        internal void Delete(DataCommandCollection deleteInstructions, ObjectClass baseClass)
        {
            var connector = GetConnector<IUpdateConnector>(baseClass.FirstTable.StoredIn, ConnectorType.Update);
            connector.PreCheck(deleteInstructions);
            connector.Update(deleteInstructions);
            connector.PostCheck(deleteInstructions);
        }

        /// <summary>
        /// Empties all queued sets first. Each table is then queued as insert, update and delete
        /// without checks, whatever its row states are, and Update runs unconditionally.
        /// </summary>
        internal void UpdateUnsecure(DataTableCollection tables)
        {
            foreach (var instructionContainer in _instructions)
            {
                instructionContainer.Clear();
            }

            foreach (DataTable dataTable in tables)
            {
                AddTableToInstructionSet(dataTable);
            }
            _hasChanges = true;
            Update();
        }

        internal void Update()
        {
            if (_hasChanges)
            {
                // Reverses the level order of the delete set so the deepest level runs first, and
                // restores it afterwards so later level indexing still matches table depth.
                _instructions[(int) InstructionType.Delete].Reverse();
                // All PreChecks finish before any Update and all Updates before any PostCheck, so
                // a failing check stops the run before later passes start.
                foreach (var i in _instructionSequence)
                {
                    _connector.PreCheck(_instructions[i]);
                }

                foreach (var i in _instructionSequence)
                {
                    _connector.Update(_instructions[i]);
                }

                foreach (var i in _instructionSequence)
                {
                    _connector.PostCheck(_instructions[i]);
                }
                _instructions[(int) InstructionType.Delete].Reverse();
            }
        }

        /// <summary>
        /// Enum.GetValues yields the declared order insert, update, delete; no type id (Guid.Empty)
        /// and no security are passed.
        /// </summary>
        private void AddTableToInstructionSet(DataTable table)
        {
            foreach (InstructionType instructionType in Enum.GetValues(typeof (InstructionType)))
            {
                AddTableToInstructionSet(table,
                instructionType,
                Guid.Empty,
                DataCommand.PrePostSecurity.NoCheck,
                DataCommand.AttributeSecurity.NoCheck,
                null);
            }
        }

        private void AddTableToInstructionSet(DataTable table, InstructionType instructionType, Guid typeId,
            DataCommand.PrePostSecurity security = DataCommand.PrePostSecurity.NoCheck,
            DataCommand.AttributeSecurity attributeSecurity = DataCommand.AttributeSecurity.NoCheck,
            BaseExpression securityCheckExpression = null)
        {
            var schemaClass = DataItemPropertyHelper.GetTableClass(table, _schemaManager);
            // A check is requested only for securable classes; for any other class it is
            // downgraded to NoCheck.
            if (security != DataCommand.PrePostSecurity.NoCheck && !SecurityHelper.IsSecurable(schemaClass))
            {
                security = DataCommand.PrePostSecurity.NoCheck;
            }

            // Only the first call fetches a connector; later tables reuse it even when their class
            // is stored elsewhere.
            _connector = _connector ?? GetConnector<IUpdateConnector>(schemaClass.FirstTable.StoredIn, ConnectorType.Update);

            DataCommandDataTable dct;
            switch (instructionType)
            {
                case InstructionType.Insert:
                    dct = new DataCommandDataTableInsert(table, security, attributeSecurity, schemaClass, typeId, securityCheckExpression);
                    break;
                case InstructionType.Delete:
                    dct = new DataCommandDataTableDelete(table, security, attributeSecurity, schemaClass, typeId, securityCheckExpression);
                    break;
                case InstructionType.Update:
                    dct = new DataCommandDataTableUpdate(table, security, attributeSecurity, schemaClass, typeId, securityCheckExpression);
                    break;
                default:
                    throw new CommandBuilderException(typeof(UpdateCommandBuilder), "WrongInstruction");
            }

            var level = DataItemPropertyHelper.GetTableDepthForDataTable(table);
            // For unit-of-work activity class tables, the insert command built above is filed in
            // the update set, so it runs in the update pass.
            if (instructionType == InstructionType.Insert && DataItemPropertyHelper.IsSPSActivityClassUnitOfWork(table))
            {
                instructionType = InstructionType.Update;
            }

            // Pads the set with empty lists up to the table's depth. For example, with Count 1 and
            // level 3, lists are added at indexes 1, 2 and 3, and the command goes into index 3.
            for (var i = _instructions[(int) instructionType].Count; i < level + 1; i++)
            {
                _instructions[(int) instructionType].Add(new List<DataCommand>());
            }
            _instructions[(int) instructionType][level].Add(dct);
        }

        /// <summary>
        /// Chooses the checks by class type. Type classes skip attribute checks and use
        /// CheckPreInsert when added rows exist, otherwise CheckPreWrite. Custom classes check
        /// attributes and use CheckPreWrite. Both apply only when secured. The default case checks
        /// attributes only, and instanceWhere is not called.
        /// </summary>
        internal void AddMasterTable(DataTable masterTable, ObjectClass baseClass, Guid typeID,
                                     IsSecured isSecured, Func<ObjectClass, BaseExpression> instanceWhere)
        {
            switch (baseClass.ClassType)
            {
                case ObjectClassType.CustomTypeClass:
                case ObjectClassType.BasicSchemaTypeClass:
                case ObjectClassType.SimpleCustomTypeClass:
                {
                    // When added and deleted rows coexist, this branch wins, so the deletes are
                    // also queued with CheckPreInsert.
                    if (masterTable.Select(null, null, DataViewRowState.Added).GetLength(0) > 0)
                    {
                        AddTableInstructions(masterTable, DataCommand.AttributeSecurity.NoCheck, typeID,
                                             isSecured == IsSecured.Secured
                                                 ? DataCommand.PrePostSecurity.CheckPreInsert
                                                 : DataCommand.PrePostSecurity.NoCheck,
                                             instanceWhere(baseClass));
                    }
                    else if (masterTable.Select(null, null, DataViewRowState.Deleted).GetLength(0) > 0)
                    {
                        // This branch and the final else pass identical arguments; the deleted-row
                        // test does not change the outcome.
                        AddTableInstructions(masterTable,  DataCommand.AttributeSecurity.NoCheck, typeID, 
                                             isSecured == IsSecured.Secured
                                                 ? DataCommand.PrePostSecurity.CheckPreWrite
                                                 : DataCommand.PrePostSecurity.NoCheck, instanceWhere(baseClass));
                    }
                    else
                    {
                        AddTableInstructions(masterTable, DataCommand.AttributeSecurity.NoCheck, typeID,
                                             isSecured == IsSecured.Secured
                                                 ? DataCommand.PrePostSecurity.CheckPreWrite
                                                 : DataCommand.PrePostSecurity.NoCheck, instanceWhere(baseClass));
                    }
                    break;
                }

                case ObjectClassType.CustomClass:
                case ObjectClassType.CustomCommonClass:
                case ObjectClassType.SimpleCustomCommonClass:
                {
                    AddTableInstructions(masterTable, DataCommand.AttributeSecurity.Check, typeID,
                                         isSecured == IsSecured.Secured
                                             ? DataCommand.PrePostSecurity.CheckPreWrite
                                             : DataCommand.PrePostSecurity.NoCheck,
                                         instanceWhere(baseClass));
                    
                    break;
                }

                default:
                {
                    // Without a pre/post check or an expression, AddTableInstructions queues an
                    // update command only when rows are modified.
                    AddTableInstructions(masterTable, DataCommand.AttributeSecurity.Check, typeID);
                    break;
                }
            }
        }

        #endregion
    }
}
