/*
 * The kinds of connector requested through IConnectorCreator.GetConnector<T>.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    public enum ConnectorType
    {
        SchemaCreator,
        SchemaSecurity,
        QuerySecurity,
        Select,
        Update,
        UpdateQuery,
        StaticQuery
    }
}
