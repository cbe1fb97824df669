/*
 * NLog layout renderer that appends the numeric ID of the current application domain to each
 * rendered log line.
 */
using System;
using System.Text;

using NLog;
using NLog.LayoutRenderers;

namespace Valnonex.Common
{
    public sealed class AppDomainIdLayoutRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(AppDomain.CurrentDomain.Id);
        }
    }
}
