using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Engines
{
  /// <summary>
  /// Sets up what the business layer needs in an engine host process before the first worker
  /// runs: the data engine on the configured database and the event service.
  /// </summary>
  public static class BusinessInitializer
  {
    private static readonly object _sync = new object();
    private static bool _initialized;

    /// <summary>
    /// Initializes once per process; the data engine is left alone when another component already
    /// set it up. A failure leaves the framework uninitialized, so the next call tries again.
    /// </summary>
    public static void IniServiceFramework()
    {
      lock (BusinessInitializer._sync)
      {
        if (BusinessInitializer._initialized)
          return;
        if (!SPSDataEngine.Instance().IsInitialized)
          SPSDataEngine.Instance().Initialize(Provider.Settings["talnerex.SPS.DataLayer-databaseConnectString"], "SQLServer");
        EventService.Instance.Initialize();
        BusinessInitializer._initialized = true;
      }
    }
  }
}
