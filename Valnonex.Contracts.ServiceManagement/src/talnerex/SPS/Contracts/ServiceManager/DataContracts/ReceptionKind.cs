/*
 * Address line of a mail recipient: To, Cc or Bcc.
 */
namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    public enum ReceptionKind
    {
        To = 0,
        Cc = 1,
        Bcc = 2
    }
}
