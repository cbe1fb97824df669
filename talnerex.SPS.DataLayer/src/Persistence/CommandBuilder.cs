/*
 * Caches connector creators per schema connector name for one unit of work and keeps every cached
 * creator bound to this builder's SPSTransaction. GetConnector resolves a creator through the
 * cache, fills the cache from the SchemaDataConnector on a miss, and then asks the creator for a
 * typed connector. AttachTransaction and MergeConnectorCreators both rebind creators to the
 * builder's transaction, so connectors handed out later run in it. Dispose disposes every creator
 * in the table.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Persistence
{
    internal class CommandBuilder : IDisposable
    {
        #region fields

        private bool _isDisposed = false;
        /// <summary>
        /// Keyed by SchemaDataConnector.Name. Every creator in it has already had AttachTransaction
        /// called with the current transaction.
        /// </summary>
        protected Dictionary<string, IConnectorCreator> _connectorTable;
        protected SchemaManager _schemaManager;
        protected SPSTransaction _spsTransaction;

        #endregion

        #region lifetime

        public CommandBuilder(SchemaManager schemaManager, SPSTransaction spsTransaction)
        {
            _connectorTable = new Dictionary<string, IConnectorCreator>();
            _schemaManager = schemaManager;
            _spsTransaction = spsTransaction;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Adopts creators from another builder only for names this builder lacks; names already
        /// present keep their own creator. An adopted creator is rebound to this builder's
        /// transaction first, and the same instance then sits in both tables.
        /// </summary>
        public void MergeConnectorCreators(CommandBuilder fromBuilder)
        {
            foreach (string key in fromBuilder._connectorTable.Keys)
                if (!_connectorTable.ContainsKey(key))
                {
                    fromBuilder._connectorTable[key].AttachTransaction(_spsTransaction);
                    _connectorTable.Add(key, fromBuilder._connectorTable[key]);
                }
        }

        #endregion

        #region connector methods

        internal T GetConnector<T>(SchemaDataConnector dataConnector, ConnectorType connectorType) where T:IConnector
        {
            IConnectorCreator creator = GetConnectorCreator(dataConnector);
            return creator.GetConnector<T>(connectorType); 
        }

        private IConnectorCreator GetConnectorCreator(string connectorName)
        {
            IConnectorCreator connectorCreator = null;
            if (_connectorTable.ContainsKey(connectorName))
                connectorCreator = _connectorTable[connectorName];

            return connectorCreator;
        }

        /// <summary>
        /// Looks in the cache first. On a miss the schema connector supplies a creator, which is
        /// bound to the transaction before it is cached, so later lookups of the same name return
        /// that instance. A null creator raises CommandBuilderException with the resource key
        /// ConnectorNotFound.
        /// </summary>
        private IConnectorCreator GetConnectorCreator(SchemaDataConnector dataConnector)
        {
            IConnectorCreator connectorCreator = GetConnectorCreator(dataConnector.Name);

            if (connectorCreator == null)
            {
                connectorCreator = dataConnector.GetConnectorCreator();
                    
                if (connectorCreator != null)
                {
                    connectorCreator.AttachTransaction(_spsTransaction);
                    _connectorTable.Add(dataConnector.Name, connectorCreator);
                }
                else
                {
                    throw new CommandBuilderException(typeof (CommandBuilder), "ConnectorNotFound");
                }
            }

            return connectorCreator;
        }

        #endregion

        #region transaction

        /// <summary>
        /// Rebinds the cached creators first and then stores the transaction, so creators added
        /// later by GetConnectorCreator or MergeConnectorCreators pick it up too. Returns true in
        /// every case.
        /// </summary>
        public bool AttachTransaction(SPSTransaction spsTransaction)
        {
            foreach (IConnectorCreator connector in _connectorTable.Values)
                connector.AttachTransaction(spsTransaction);

            _spsTransaction = spsTransaction;

            return true;
        }

        public SPSTransaction SPSTransaction
        {
            get { return _spsTransaction; }
        }

        #endregion

        #region IDisposable Member

        public virtual void Dispose()
        {
            // The flag makes repeated calls do nothing, so each builder disposes its creators
            // once.
            if (!_isDisposed)
            {
                _isDisposed = true;

                foreach (IConnectorCreator connector in _connectorTable.Values)
                    connector.Dispose();

                _schemaManager = null;
            }
        }

        #endregion
    }
}
