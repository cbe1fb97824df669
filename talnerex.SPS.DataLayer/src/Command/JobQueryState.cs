/*
 * The three states a job query can be in: current, removed or inserted.
 */
namespace talnerex.SPS.DataLayer.Command
{
    public enum JobQueryState
    {
        Current,
        Removed,
        Inserted
    }
}
