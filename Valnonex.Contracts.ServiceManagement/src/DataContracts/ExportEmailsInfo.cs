/*
 * OutputFolder is init-only, so it can be set only during object initialization.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public class ExportEmailsInfo
  {
    public string OutputFolder { get; init; }
  }
}
