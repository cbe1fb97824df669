using System;
using System.Globalization;
using System.Threading;

namespace Valnonex.Engines
{
    /// <summary>
    /// Runs the code inside it in the engine culture: the culture every thread of the host starts
    /// with (CultureInfo.DefaultThreadCurrentCulture/UICulture, set from the configuration), even if
    /// the current thread has another one. Dispose puts back the thread's own culture.
    /// </summary>
    public sealed class ImpersonateEngineCulture : IDisposable
    {
        private readonly CultureInfo _culture;
        private readonly CultureInfo _uiCulture;

        public ImpersonateEngineCulture()
        {
            _culture = Thread.CurrentThread.CurrentCulture;
            _uiCulture = Thread.CurrentThread.CurrentUICulture;
            if (CultureInfo.DefaultThreadCurrentCulture != null)
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
            if (CultureInfo.DefaultThreadCurrentUICulture != null)
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }
}
