/*
 * Writes a new data protection state into the data protection class's table. Each public setter
 * picks which id column to match (the class-id column or the DdId column) and a target state. It
 * then hands them to one shared routine that builds and runs a single update inside its own
 * transaction scope. The schema manager is fetched once, at construction, from the engine's
 * current context.
 */
using System;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.DataLayer.Persistence;
using Valnonex.DataLayer.Common;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;
using System.Collections.Concurrent;

namespace talnerex.SPS.DataLayer.Schema.Internal.DataProtection
{
    /// <summary>
    /// Allows to update the data protection state of classes or typeitems.
    /// </summary>
    public class DataProtectionUpdater
    {
        private readonly SchemaManager _schemaManager;

        public DataProtectionUpdater()
        {
            // An updater keeps using the schema manager of the context that was active when it was
            // created, even if the context changes later.
            _schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        }

        /// <summary>
        /// Set the data protection state to customizable for a given class
        /// </summary>
        public void SetCustomizableState(Guid ciId)
        {
            ExecuteCommand(DataProtectionLoader.CiIdColumnName, ciId, DataProtectionState.Customizable);
        }

        /// <summary>
        /// Set the data protection state to customized for a given class
        /// </summary>
        public void SetCustomizedState(Guid ciId)
        {
            ExecuteCommand(DataProtectionLoader.CiIdColumnName, ciId, DataProtectionState.Customized);
        }

        /// <summary>
        /// Same as SetCustomizableState, but it matches rows by the DdId column instead of the
        /// class-id column.
        /// </summary>
        public void SetCustomizableStatePickup(Guid id)
        {
            ExecuteCommand(DataProtectionLoader.DdIdColumnName, id, DataProtectionState.Customizable);
        }

        public void SetCustomizedStatePickup(Guid id)
        {
            ExecuteCommand(DataProtectionLoader.DdIdColumnName, id, DataProtectionState.Customized);
        }

        /// <summary>
        /// Sets ProtectionState to the state's integer value on the rows of the data protection
        /// class whose chosen id column equals id.
        /// </summary>
        private void ExecuteCommand(string idColumnName, Guid id, DataProtectionState state)
        {
            using (var transactionScope = new SPSTransactionScope())
            {
                using (var commandBuilder = new QueryCommandBuilder(_schemaManager, SPSTransaction.Current))
                {
                    var dataProtectionClass = _schemaManager.GetClass(DataProtectionLoader.ClassId);
                    var dataProtectionState = dataProtectionClass.AttributeTable[DataProtectionLoader.ProtectionStateColumnName];
                    var dataProtectionId = dataProtectionClass.AttributeTable[idColumnName];

                    // Holds the new value for the single attribute given as the update target
                    // below; its position must match that attribute's position in the array.
                    var expressions = new List<BaseExpression> { new LiteralExpression((int)state, Query.AttributeType.IntType) };

                    var whereExpression = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal);
                    whereExpression.LeftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(dataProtectionId);
                    whereExpression.RightExpression = new LiteralExpression(id, Query.AttributeType.GuidType);

                    commandBuilder.ExecuteUpdateWithQuery(
                        dataProtectionClass, new[] { dataProtectionState },
                        expressions, whereExpression
                    );
                }
                // Completing only after the update returns means an exception thrown by the
                // builder leaves the scope uncompleted.
                transactionScope.Complete();
            }
        }
    }
}
