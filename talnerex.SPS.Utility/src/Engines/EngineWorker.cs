namespace talnerex.SPS.Engines
{
    /// <summary>
    /// A job run by the engine host; the host calls <see cref="Activate"/> once per scheduled run.
    /// Workers also serve the service interfaces they implement (see <see cref="EngineProxy"/>).
    /// </summary>
    public abstract class EngineWorker
    {
        public virtual void Activate(DTO activationParms)
        {
        }
    }
}
