/*
 * Runs one schema change inside a serializable transaction scope, using the engine's installation
 * command timeout for both the scope and the current transaction. Execute first stores the scope's
 * current transaction in _transaction, then reads the subclass's GetSchemaBuilderSchemaClass
 * property to create the builder, so that property can rely on _transaction being set. Under the
 * schema writer lock it calls InternalExecute, saves the builder's changes and stamps the
 * manager's InternalVersion with the local time. A DBConcurrencyException is rethrown as an engine
 * concurrency exception, and the scope is completed only when nothing threw.
 */
using System.Data;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    internal abstract class BaseCommand
    {
        protected SchemaManager _manager;
        protected SchemaBuilder _schemaBuilder;
        protected SchemaBuilderSchemaClass _schemaBuilderSchemaClass;
        /// <summary>
        /// Assigned only inside Execute, before the builder is created, so it is the scope's
        /// transaction whenever InternalExecute or GetSchemaBuilderSchemaClass runs.
        /// </summary>
        protected SPSTransaction _transaction;

        public BaseCommand(SchemaManager manager, SchemaBuilder schemaBuilder)
        {
            _manager = manager;
            _schemaBuilder = schemaBuilder;
        }

        protected abstract SchemaBuilderSchemaClass GetSchemaBuilderSchemaClass { get; }

        public void Execute()
        {
            var spsTransactionOptions = new SPSTransactionOptions(SPSDataEngine.Instance().InstallationCommandTimeOut, IsolationLevel.Serializable);

            using (var transactionScope = new SPSTransactionScope(SPSTransactionScopeOption.Required, spsTransactionOptions))
            {
                // Get current transaction from SPSTransactionScope
                // Set command timeout based on connection options
                _transaction = SPSTransaction.Current;
                _transaction.CommandTimeout = SPSDataEngine.Instance().InstallationCommandTimeOut;

                // The property getter runs here, after _transaction is set, so each Execute call
                // creates a new builder bound to this transaction. The builder is disposed after
                // the lock is released and before the scope is completed.
                using (_schemaBuilderSchemaClass = GetSchemaBuilderSchemaClass)
                {
                    using (new SchemaWriterLock(SPSDataEngine.Instance().SchemaLock))
                    {
                        try
                        {
                            InternalExecute();

                            // Always save, clear superfluous log for single objects will be written otherwise
                            _schemaBuilderSchemaClass.SaveChanges(true);

                            // The version is stamped only after SaveChanges returns, so a failed
                            // save leaves InternalVersion unchanged.
                            _manager.InternalVersion = System.DateTime.Now;
                        }
                        catch (System.Data.DBConcurrencyException e)
                        {
                            throw new SPSDataEngineConcurrencyException(typeof(BaseCommand), e, "ObjectUpdatedByOtherProcess");
                        }
                    }
                }
                // Not reached if InternalExecute, SaveChanges or the lock throws, so the scope is
                // disposed without being completed.
                transactionScope.Complete();
            }
        }

        protected abstract void InternalExecute();
    }
}
