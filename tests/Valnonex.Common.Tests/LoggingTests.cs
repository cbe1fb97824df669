/*
 * Checks that LogFactory loggers write through NLog. A memory target collects rendered events only
 * for loggers in this test namespace, so a logger named Other must leave no line. Also renders the
 * two custom layout renderers.
 */
using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogFactoryLogsAtEachLevelThroughNLog()
        {
            var target = new MemoryTarget { Layout = "${level}|${logger}|${message}|${exception}" };
            var config = new LoggingConfiguration();
            // The rule matches logger names in this namespace; the parameterless GetLog is
            // expected to be named after the calling class.
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, target, "Valnonex.Common.Tests.*");
            LogManager.Configuration = config;

            ILog log = LogFactory.GetLog();
            Assert.True(log.IsTraceEnabled);
            log.Trace("t {0}", 1);
            log.Warning("w", new InvalidOperationException("boom"));
            LogFactory.GetLog("Other").Error("not routed");

            // Warning maps to NLog's Warn level with the exception's message in the last field,
            // and Trace formats its arguments into the message.
            Assert.Equal(new[] { "Trace|Valnonex.Common.Tests.LoggingTests|t 1|", "Warn|Valnonex.Common.Tests.LoggingTests|w|boom" }, target.Logs.ToArray());
        }

        [Fact]
        public void LayoutRenderersWriteDomainAndProcessFolder()
        {
            var e = LogEventInfo.CreateNullEvent();
            Assert.Equal(AppDomain.CurrentDomain.Id.ToString(), new AppDomainIdLayoutRenderer().Render(e));
            // Only non-emptiness is checked because the process folder differs from machine to
            // machine.
            Assert.False(string.IsNullOrEmpty(new ProcessPathLayoutRenderer().Render(e)));
        }
    }
}
