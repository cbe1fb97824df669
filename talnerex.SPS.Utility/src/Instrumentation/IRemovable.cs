namespace talnerex.SPS.Instrumentation
{
    /// <summary>
    /// Marks a session item that the session manager may remove from its collection.
    /// </summary>
    public interface IRemovable
    {
    }
}
