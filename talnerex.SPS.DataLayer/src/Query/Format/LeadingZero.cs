/*
 * Whether date parts get a leading zero, set through UseLeadingZero.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public enum LeadingZero
  {
    Create,
    DontCreate
  }
}
