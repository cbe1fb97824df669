/*
 * Runs DataCommandCollection batches: Update applies one, and PreCheck and PostCheck take the same
 * collection type.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal interface IUpdateConnector : IConnectorBase
  {
    void Update(DataCommandCollection deleteInstructions);
    void PreCheck(DataCommandCollection instructions);
    void PostCheck(DataCommandCollection instructions);
  }
}
