/*
 * Holds a single Enabled switch, which is false unless set.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class EQMInfo
  {
    public bool Enabled { get; set; }
  }
}
