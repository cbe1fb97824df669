using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using NLog;
using NLog.LayoutRenderers;

namespace Valnonex.Common
{
    /// <summary>
    /// Process path layout renderer.
    /// </summary>
    public sealed class ProcessPathLayoutRenderer : LayoutRenderer
    {
        private readonly Lazy<string> _processPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessPathLayoutRenderer"/> class.
        /// </summary>
        public ProcessPathLayoutRenderer()
        {
            // Resolved once per renderer on first render. This is the folder of the process
            // executable; with no main module nothing is appended.
            _processPath = new Lazy<string>(() =>
                Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName));
        }

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(_processPath.Value);
        }
    }
}
