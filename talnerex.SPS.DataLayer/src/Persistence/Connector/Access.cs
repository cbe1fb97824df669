/*
 * Deny is -1 and Grant is 1, so default(Access) is NotSet.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    public enum Access
    {
        Deny = -1,
        Grant = 1,
        NotSet = 0
    }
}
