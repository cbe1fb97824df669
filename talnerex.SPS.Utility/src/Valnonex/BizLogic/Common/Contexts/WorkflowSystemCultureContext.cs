using System;
using System.Globalization;
using System.Threading;

namespace Valnonex.BizLogic.Common.Contexts
{
  /// <summary>
  /// Runs the code inside a using block under the culture of the workflow system (the invariant
  /// culture), so workflow arguments are built and converted the same way whatever the caller's
  /// culture is. Dispose puts the thread's previous culture back.
  /// </summary>
  public sealed class WorkflowSystemCultureContext : IDisposable
  {
    private readonly CultureInfo _previousCulture;
    private bool _disposed;

    public WorkflowSystemCultureContext()
    {
      this._previousCulture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    }

    public void Dispose()
    {
      if (this._disposed)
        return;
      this._disposed = true;
      Thread.CurrentThread.CurrentCulture = this._previousCulture;
    }
  }
}
