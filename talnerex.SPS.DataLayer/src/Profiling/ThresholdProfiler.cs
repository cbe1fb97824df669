/*
 * Formats and writes a message to the DataLayerThresholdProfiler log at Info level, for an
 * operation whose duration Profiler has already found above ThresholdProfiling.ThresholdTicks.
 * Each message starts with a DataLayer Threshold exceeded header. Then come the duration and user
 * from Profiler.AddGeneralInfo, then the operation's details, then the stack trace. The two
 * request methods build their text by hand, and the command methods go through the shared Log
 * helper.
 */
using System.Linq;
using System.Text;
using Valnonex.Common;

namespace talnerex.SPS.DataLayer.Profiling
{
    internal class ThresholdProfiler
    {
        private static readonly ILog thresholdLog = LogFactory.GetLog("DataLayerThresholdProfiler");

        internal static void LogBaseRequest(FragmentRequestBase fragmentRequestBase, long duration, string stack)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("DataLayer Threshold exceeded:\r\n  FragmentRequestBase ");
            Profiler.AddGeneralInfo(duration, builder);
            Profiler.AddFragmentRequestTrace(fragmentRequestBase, builder);
            Profiler.AddStack(stack, builder);
            thresholdLog.Info(builder.ToString());
        }

        internal static void LogListRequest(FragmentRequestList fragmentRequestList, long duration, string stack)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("DataLayer Threshold exceeded:\r\n  FragmentRequestList ");
            Profiler.AddGeneralInfo(duration, builder);
            // A list gets one trace block per request it contains, and all blocks share the list's
            // single duration and stack.
            foreach (FragmentRequestBase request in fragmentRequestList)
                Profiler.AddFragmentRequestTrace(request, builder);
            Profiler.AddStack(stack, builder);
            thresholdLog.Info(builder.ToString());
        }

        /// <summary>
        /// Reached from Profiler.LogDeleteQueryCommandEnd once the duration is known.
        /// </summary>
        internal static void LogDeleteQueryCommandStart(string className, string where, long duration, string stack)
        {
            Log("delete query command", duration, stack, "   classname: {0}\r\n   where: {1}", className, where);
        }

        internal static void LogUpdateQueryCommandEnd(string targetClassName, string sourceColumnsString, string targetAttributesString, string sourceWhereString, long duration, string stack)
        {
            // The placeholders follow the argument order, so the where clause prints second even
            // though it is the last string parameter.
            Log("update query command", duration, stack, "   class: {0},\r\n   where: {1},\r\n   target attributes: {2}\r\n   source columns: {3}", targetClassName, sourceWhereString, targetAttributesString, sourceColumnsString);
        }

        internal static void LogInsertQueryCommandEnd(string targetClassName, string sourceAliasString, string targetAttributesString, string sourceColumnsString, string sourceWhereString, long duration, string stack)
        {
            // The source alias is printed under the label source class.
            Log("insert query command", duration, stack, "   class: {0},\r\n   target attributes: {1}\r\n   source class: {2}\r\n   source columns: {3}\r\n   where: {4}", targetClassName, targetAttributesString, sourceAliasString, sourceColumnsString, sourceWhereString);
        }

        internal static void LogDirectDbCommandEnd(string commandSqlText, long duration, string stack)
        {
            Log("directDb command", duration, stack, "   sql: {0}", commandSqlText);
        }

        internal static void LogScalarQueryCommandEnd(string sourceClassName, string sourceColumnString, string whereString, long duration, string stack)
        {
            Log("scalar query command", duration, stack, "   source class: {0}\r\n   source columns: {1}\r\n   where: {2}", sourceClassName, sourceColumnString, whereString);
        }

        /// <summary>
        /// Each fact fills the placeholder with the same index in factsFormat, so there must be a
        /// fact for every placeholder; otherwise AppendFormat throws a FormatException and nothing
        /// is logged.
        /// </summary>
        private static void Log(string header, long duration, string stack, string factsFormat, params string[] facts)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("DataLayer Threshold exceeded:\r\n  {0} ", header);
            Profiler.AddGeneralInfo(duration, builder);
            builder.AppendFormat(factsFormat, facts);
            Profiler.AddStack(stack, builder);
            thresholdLog.Info(builder.ToString());
        }
    }
}
