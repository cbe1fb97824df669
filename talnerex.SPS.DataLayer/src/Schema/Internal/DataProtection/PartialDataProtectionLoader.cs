/*
 * Reads the SchemaDataProtection table into the schema manager's ProtectedDataItems store in two
 * stages. LoadClasses runs one batch of three queries. It registers every class id and type id
 * that has rows, with the unique flag for types, and switches the store to minimal loading. Once
 * the reader is done, it registers the relation-based dependent classes. LoadClassItems and
 * LoadTypeItems later fetch the per-record states for one class or type on demand, each inside its
 * own SPSTransactionScope and a command from CreateCommand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.DataLayer.Common;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Schema.Internal.DataProtection
{
    internal class PartialDataProtectionLoader
    {
        private IM42ConnectionFabric _connectionFabric;

        public PartialDataProtectionLoader(IM42ConnectionFabric connectionFabric)
        {
            _connectionFabric = connectionFabric;
        }

        public void LoadClasses(SchemaManager schemaManager)
        {
            // Each tuple holds DdId, ClassId, state and RelationAttribute, in that order;
            // RelationAttribute is the third column but is stored last.
            List<(Guid, Guid, DataProtectionState, string)> dependantClasses = new List<(Guid, Guid, DataProtectionState, string)>();
            ProtectedDataItems protectedItems = schemaManager.ProtectedDataItems;

            using (var command = CreateCommand())
            {
                // here we are making some structural assumptions we get a tabular result with the following columns
                command.CommandText = @"
select distinct classid from SchemaDataProtection where classid is not null
select distinct TypeId, [Unique] from SchemaDataProtection where TypeId is not null
select DdId, ClassId, RelationAttribute, ProtectionState from SchemaDataProtection where RelationAttribute is not null";
                using (var transactionScope = new SPSTransactionScope())
                {
                    using (var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default, schemaManager))
                    {
                        {
                            // we first collect all identifiable classes.
                            protectedItems.MinimalLoad = true;
                            // First result set: distinct class ids. They are registered with an
                            // empty record id and NotSet, so the class is marked as protected by
                            // its "ID" attribute but no record state is stored.
                            while (reader.Read())
                            {
                                protectedItems.AddProtectedItem(Guid.Empty, null, reader.GetGuid(0), DataProtectionState.NotSet, false, null, schemaManager);
                            }

                            // typeIds : throws everything in at once since there is only the typeId and we are not really interested in the state
                            reader.NextResult();
                            while (reader.Read())
                            {
                                // Column 1 is read as a byte, and any non-zero value marks the
                                // type as unique.
                                protectedItems.AddProtectedItem(Guid.Empty, reader.GetGuid(0), null, DataProtectionState.NotSet, reader.GetByte(1)!=0, null, schemaManager);
                            }

                            // last we collect all dependant classes with their data protection state but we collect them temporarily because we need to have processed all identifiable classes first.
                            reader.NextResult();
                            while (reader.Read())
                            {
                                // ProtectionState is read as an Int32 and cast to the enum; the
                                // tuple fields line up with the argument order used when the
                                // entries are added below.
                                dependantClasses.Add((reader.GetGuid(0), reader.GetGuid(1), (DataProtectionState)reader.GetInt32(3), reader.GetString(2)));
                            }

                            transactionScope.Complete();
                        }
                    }
                }
            }

            // Runs after the reader and transaction scope are disposed. Each entry stores its DdId
            // state and, through the relation attribute, registers the class on the other side of
            // that relation.
            dependantClasses.ForEach(d => protectedItems.AddProtectedItem(d.Item1, null, d.Item2, d.Item3, false, d.Item4, schemaManager));
        }

        /// <summary>
        /// Loads the state of every record of one class, keyed by DdId.
        /// ProtectedDataItems.GetProtectionState calls it the first time it is asked about a
        /// registered class in minimal-loading mode.
        /// </summary>
        internal void LoadClassItems(Guid classId, SchemaManager schemaManager)
        {
            ProtectedDataItems protectedItems = schemaManager.ProtectedDataItems;
            using (var command = CreateCommand())
            {
                // here we are making some structural assumptions we get a tabular result with the following columns
                command.CommandText = @"
select DdId, ProtectionState from SchemaDataProtection where classid = @classId";

                // The class id travels as a Guid parameter rather than being placed in the SQL
                // text.
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@classId";
                parameter.DbType = DbType.Guid;
                parameter.Value = classId;
                command.Parameters.Add(parameter);

                using var transactionScope = new SPSTransactionScope();
                using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default, schemaManager);
                while (reader.Read())
                {
                    protectedItems.AddProtectedItem(reader.GetGuid(0), null, null, (DataProtectionState)reader.GetInt32(1), false, null, schemaManager);
                }
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Works like LoadClassItems but for a type, and keys the states by the CiId column.
        /// </summary>
        internal void LoadTypeItems(Guid typeId, SchemaManager schemaManager)
        {
            ProtectedDataItems protectedItems = schemaManager.ProtectedDataItems;
            using (var command = CreateCommand())
            {
                // here we are making some structural assumptions we get a tabular result with the following columns
                command.CommandText = @"
select CiId, ProtectionState from SchemaDataProtection where typeid = @typeId";

                var parameter = command.CreateParameter();
                parameter.ParameterName = "@typeId";
                parameter.DbType = DbType.Guid;
                parameter.Value = typeId;
                command.Parameters.Add(parameter);

                using var transactionScope = new SPSTransactionScope();
                using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default, schemaManager);
                while (reader.Read())
                {
                    protectedItems.AddProtectedItem(reader.GetGuid(0), null, null, (DataProtectionState)reader.GetInt32(1), false, null, schemaManager);
                }
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Gets a command from a connection made by DirectDbCommand.ConnectionCreator. The using
        /// block disposes that connection when the method returns. If a failure occurs, any command
        /// already created is disposed before the exception is rethrown.
        /// </summary>
        private static DbCommand CreateCommand()
        {
            DbCommand command = null;
            try
            {
                using (var connection = DirectDbCommand.ConnectionCreator())
                {
                    command = connection.CreateCommand();
                    return command;
                }
            }
            catch
            {
                command?.Dispose();
                throw;
            }
        }
    }
}
