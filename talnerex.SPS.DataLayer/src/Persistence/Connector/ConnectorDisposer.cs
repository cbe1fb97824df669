/*
 * Holds one prototype connector creator per connector type and returns clones of it, so each
 * caller gets its own instance.
 */
using System.Collections.Concurrent;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class ConnectorDisposer
    {
        private readonly ConcurrentDictionary<string, IConnectorCreator> _connectorCreator;

        public ConnectorDisposer()
        {
            _connectorCreator = new ConcurrentDictionary<string, IConnectorCreator>();
        }

        public void Clear()
        {
            _connectorCreator.Clear();
        }

        public void AddConnectorCreator(IConnectorCreator connector)
        {
            // TryAdd keeps the first creator registered for a type; a later one with the same
            // ConnectorType is ignored.
            _connectorCreator.TryAdd(connector.ConnectorType, connector);
        }

        public IConnectorCreator GetConnectorCreator(string connectorType)
        {
            // Unknown types give null.
            return _connectorCreator.TryGetValue(connectorType, out IConnectorCreator creator) ? creator.Clone() : null;
        }
    }
}
