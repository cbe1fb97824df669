/*
 * Byte-backed outcome of handling an email; None is 0, the default.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public enum EmailProcessingResult : byte
  {
    None,
    Processed,
    Ignored
  }
}
