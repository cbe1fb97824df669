/*
 * Thread-safe registry of connector creators keyed by ConnectorType, used as a set of prototypes:
 * GetConnector never returns the registered instance, only a Clone of it. A ReaderWriterLock lets
 * lookups run concurrently, while Clear and AddConnector take exclusive access.
 */
using System.Collections.Generic;
using System.Threading;
using talnerex.SPS.DataLayer.Persistence.Connector;

namespace talnerex.SPS.DataLayer.Persistence
{
    internal class ConnectorDisposer
    {
        #region fields

        private readonly Dictionary<string, IConnectorCreator> _connectorCreator;
        private readonly ReaderWriterLock _rwLock;

        #endregion

        #region lifetime

        public ConnectorDisposer()
        {
            _connectorCreator = new Dictionary<string, IConnectorCreator>();
            _rwLock = new ReaderWriterLock();
        }

        #endregion

        #region methods

        public void Clear()
        {
            try
            {
                // A timeout of -1 waits without limit for the lock.
                _rwLock.AcquireWriterLock(-1);
                _connectorCreator.Clear();
            }
            finally
            {
                _rwLock.ReleaseWriterLock();
            }
        }

        public void AddConnector(IConnectorCreator connector)
        {
            try
            {
                _rwLock.AcquireWriterLock(-1);

                // The first creator registered for a type wins, and later ones for the same type
                // are ignored.
                if (!_connectorCreator.ContainsKey(connector.ConnectorType))
                    _connectorCreator.Add(connector.ConnectorType, connector);
            }
            finally
            {
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns null for an unregistered type; otherwise it returns a new clone on each call
        /// while holding only the reader lock.
        /// </summary>
        public IConnectorCreator GetConnector(string connectorType)
        {
            IConnectorCreator creator = null;

            try
            {
                _rwLock.AcquireReaderLock(-1);

                if (_connectorCreator.ContainsKey(connectorType))
                    creator = _connectorCreator[connectorType].Clone();
            }
            finally
            {
                if (_rwLock.IsWriterLockHeld)
                    _rwLock.ReleaseWriterLock();
                else
                    _rwLock.ReleaseReaderLock();
            }

            return creator;
        }

        #endregion
    }
}
