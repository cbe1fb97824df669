/*
 * Writes data-layer profiling messages at Info level to one log named DataLayerGeneralProfiler,
 * which is created on first use. Most methods come in start/end pairs by name: start methods
 * record what is about to run, and end methods record the elapsed duration converted to
 * milliseconds. The request methods build several lines with the Profiler helpers and write them
 * as one message. The class keeps no state besides the shared log, so its methods have no required
 * call order.
 */
using System.Text;
using Valnonex.Common;

namespace talnerex.SPS.DataLayer.Profiling
{
    internal class GeneralProfiler
    {
        /// <summary>
        /// Shared by every caller so that only one thread at a time can run the creation of _log.
        /// </summary>
        private static readonly object LockObj = new object();
        private static ILog _log;

        /// <summary>
        /// Double-checked lazy creation, so the log is fetched from LogFactory once and then reused
        /// by every method.
        /// </summary>
        private static ILog Log
        {
            get
            {
                // The unlocked check skips the lock once the log exists. The second check inside
                // the lock stops a thread that waited on the lock from replacing a log that
                // another thread has just created.
                if (_log == null)
                {
                    lock (LockObj)
                    {
                        if (_log == null)
                        {
                            _log = LogFactory.GetLog("DataLayerGeneralProfiler");
                        }
                    }
                }

                return _log;
            }
        }

        internal static void LogEnterScope()
        {
            Log.Info("Entering transaction scope");
        }

        internal static void LogLeaveScope()
        {
            Log.Info("Leaving transaction scope");
        }

        /// <summary>
        /// Builds the whole entry in one StringBuilder so the header, timing and trace go out in a
        /// single Info call. The parts are written in this order: header, general info from
        /// duration, then the request trace.
        /// </summary>
        internal static void LogBaseRequest(FragmentRequestBase fragmentRequestBase, long duration)
        {
            var sb = new StringBuilder();
            sb.Append("FragmentRequestBase:\r\n");
            Profiler.AddGeneralInfo(duration, sb);
            Profiler.AddFragmentRequestTrace(fragmentRequestBase, sb);
            Log.Info(sb.ToString());
        }
        
        /// <summary>
        /// Writes the same entry as the two-argument overload, with the caller's stack text added
        /// after the trace.
        /// </summary>
        internal static void LogBaseRequest(FragmentRequestBase fragmentRequestBase, long duration, string stack)
        {
            var sb = new StringBuilder();
            sb.Append("FragmentRequestBase:\r\n");
            Profiler.AddGeneralInfo(duration, sb);
            Profiler.AddFragmentRequestTrace(fragmentRequestBase, sb);
            Profiler.AddStack(stack, sb);
            Log.Info(sb.ToString());
        }
       

        /// <summary>
        /// Writes one shared timing block, then one trace per request in enumeration order. An
        /// empty list logs only the header and the timing.
        /// </summary>
        internal static void LogListRequest(FragmentRequestList fragmentRequestList, long duration)
        {
            var sb = new StringBuilder();
            sb.Append("FragmentRequestList:\r\n");
            Profiler.AddGeneralInfo(duration, sb);
            foreach (FragmentRequestBase fragmentRequest in fragmentRequestList)
            {
                Profiler.AddFragmentRequestTrace(fragmentRequest, sb);
            }
            Log.Info(sb.ToString());
        }
        
        /// <summary>
        /// The stack is added once, after all the request traces, not after each one.
        /// </summary>
        internal static void LogListRequest(FragmentRequestList fragmentRequestList, long duration, string stack)
        {
            var sb = new StringBuilder();
            sb.Append("FragmentRequestList:\r\n");
            Profiler.AddGeneralInfo(duration, sb);
            foreach (FragmentRequestBase fragmentRequest in fragmentRequestList)
            {
                Profiler.AddFragmentRequestTrace(fragmentRequest, sb);
            }
            Profiler.AddStack(stack, sb);
            Log.Info(sb.ToString());
        }

        internal static void LogSelectSql(string sqlText)
        {
            Log.Info("Executing sql select statement:\r\n{0}", sqlText);
        }

        internal static void LogRequestStart(FragmentRequestBase fragmentRequestBase)
        {
            Log.Info("Starting FragmentRequestBase. Datadefinition: {0}", fragmentRequestBase.ClassName);
        }

        internal static void LogListRequestStart(FragmentRequestList fragmentRequestList)
        {
            Log.Info("Starting FragmentRequestList");
        }

        internal static void LogSPSObjectUpdateEnd(SPSObject spsObject, long duration)
        {
            // duration is divided by 10000, so it is treated as 100-nanosecond ticks. Integer
            // division truncates: 25,000 ticks logs as 2, and anything below 10,000 logs as 0.
            Log.Info("End SPSObject Update for ObjectType: {0}, ObjectId : {1}, duration ({2} milli sec).", spsObject.ObjectType.Name, spsObject.ObjectID, duration / 10000L);
        }

        internal static void LogSPSFragmentUpdateEnd(SPSFragment spsFragment, long duration)
        {
            // Uses the same tick-to-millisecond truncation as the object update message.
            Log.Info("End SPSFragment Update for ObjectClass: {0}, fragment ID: {1}, duration ({2} milli sec).", spsFragment.ClassName, spsFragment.ID, duration / 10000L);
        }

        internal static void LogSPSObjectUpdateStart(SPSObject spsObject)
        {
            Log.Info("Starting SPSObjectUpdate");
        }
        
        internal static void LogSPSFragmentUpdateStart(SPSFragment spsFragment)
        {
            Log.Info("Starting SPSFragmentUpdate");
        }

        internal static void LogObjectRequestStart(ObjectRequest objectRequest)
        {
            Log.Info("Start ObjectRequest for ObjectType: {0}, ObjectId: {1}, FragmentSelectOption: {2}.", objectRequest.TypeName, objectRequest.ObjectID, objectRequest.FragmentSelectOption);

        }

        internal static void LogObjectRequestEnd(ObjectRequest objectRequest)
        {
            Log.Info("End ObjectRequest");
        }

        internal static void LogSPSObjectDeleteEnd(SPSObject spsObject, long duration)
        {
            // The delete end messages carry only the duration; the type and id appear only in the
            // matching start messages.
            Log.Info("End SPSObject Delete, duration ({0} milli sec).", duration / 10000L);
        }

        internal static void LogSPSFragmentDeleteEnd(SPSFragment spsFragment, long duration)
        {
            Log.Info("End SPSFragment Delete, duration ({0} milli sec).", duration / 10000L);
        }

        internal static void LogSPSObjectDeleteStart(SPSObject spsObject)
        {
            Log.Info("Start SPSObject Delete for ObjectType: {0}, ObjectId : {1}.", spsObject.ObjectType.Name, spsObject.ObjectID);
        }

        internal static void LogSPSFragmentDeleteStart(SPSFragment spsFragment)
        {
            Log.Info("Start SPSFragment Delete for ObjectClass: {0}, FragmentId : {1}.", spsFragment.ClassName, spsFragment.ID);
        }

        internal static void LogBatchExecutionEnd()
        {
            Log.Info("End Batch execution");
        }

        internal static void LogBatchExecutionStart()
        {
            Log.Info("Starting Batch execution");
        }

        internal static void LogBatchExecutionStart(string stack)
        {
            // Puts the stack on its own lines under an indented label, as the multi-line command
            // messages also do.
            Log.Info("Starting Batch execution\r\n   Stack:\r\n{0}", stack);
        }

        internal static void LogDeleteQueryCommandStart(string className, string where)
        {
            Log.Info("Starting delete command for class: {0},\r\n   where: {1}.", className, where);
        }

        internal static void LogDeleteQueryCommandEnd(long duration)
        {
            // Each command end message converts ticks to whole milliseconds in the same way.
            Log.Info("End delete command, duration: ({0} milli sec)", duration / 10000L);
        }

        internal static void LogUpdateQueryCommandStart(string targetClassName, string sourceColumnsString, string targetAttributesString, string sourceWhereString)
        {
            // The format order differs from the parameter order: the where text is printed second
            // and the source columns last.
            Log.Info("Starting update command for class: {0},\r\n   where: {1},\r\n   target attributes: {2}\r\n   source columns: {3}", targetClassName, sourceWhereString, targetAttributesString, sourceColumnsString);
        }

        internal static void LogUpdateQueryCommandEnd(long duration)
        {
            Log.Info("End update command, duration: ({0} milli sec)", duration / 10000L);
        }

        internal static void LogInsertQueryCommandStart(string targetClassName,string sourceAliasString, string targetAttributesString, string sourceColumnsString, string sourceWhereString)
        {
            // Here too the format order differs from the parameter order: sourceAliasString is
            // printed third, labelled as the source class, and the where text is printed last.
            Log.Info("Starting insert command for class: {0},\r\n   target attributes: {1}\r\n   source class: {2}\r\n   source columns: {3}\r\n   where: {4}", targetClassName, targetAttributesString, sourceAliasString, sourceColumnsString, sourceWhereString);
        }

        internal static void LogInsertQueryCommandEnd(long duration)
        {
            Log.Info("End insert command, duration: ({0} milli sec)", duration / 10000L);
        }

        internal static void LogUpdateConnectorExecuteNonQuery(object sqlText)
        {
            // sqlText is typed object, so a caller can pass a command text value without
            // converting it to a string first.
            Log.Info("NonQuery sql: {0}", sqlText);
        }

        internal static void LogScalarQueryCommandEnd(long duration)
        {
            Log.Info("End scalar command, duration: ({0} milli sec)", duration / 10000L);
        }

        internal static void LogScalarQueryCommandStart(string sourceClassName, string sourceColumnString, string whereString)
        {
            Log.Info("Starting scalar command for class: {0},\r\n   source columns: {1}\r\n   where: {2}", sourceClassName, sourceColumnString, whereString);
        }

        internal static void LogDirectDbCommandStart(string commandSqlText)
        {
            Log.Info("Starting direct db command, sql: {0}", commandSqlText);
        }

        internal static void LogDirectDbCommandEnd(long duration)
        {
            Log.Info("End direct db command, duration: ({0} milli sec)", duration / 10000L);
        }
    }
}
