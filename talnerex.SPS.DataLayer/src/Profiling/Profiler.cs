/*
 * Central switch for data layer profiling: each static method reads DataLayerConfigurationManager
 * flags and forwards to GeneralProfiler for per-operation logging, or to ThresholdProfiler for
 * operations that ran longer than a configured tick threshold. General logging needs
 * GeneralProfiling.Enabled plus a per-category flag (Update, Delete, ASQLQuery, TransactionScope,
 * SQLQuery or LogCommandOperations), and the Stack flag adds the current stack trace where it is
 * offered. Callers pair a Start call before an operation with an End call after it that carries
 * the elapsed duration. The StringBuilder helpers shape the text that ThresholdProfiler writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Persistence.Connector;

namespace talnerex.SPS.DataLayer.Profiling
{
    internal class Profiler
    {
        #region Update

        /// <summary>
        /// Both the Enabled and Update flags must be set. Anything that is not an SPSObject goes
        /// down the fragment path through an as cast.
        /// </summary>
        internal static void LogUpdateEnd(SPSDataRelationBase spsDataRelationBase, long duration)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.Update)
                {
                    if (spsDataRelationBase is SPSObject)
                        GeneralProfiler.LogSPSObjectUpdateEnd(spsDataRelationBase as SPSObject, duration);
                    else
                        GeneralProfiler.LogSPSFragmentUpdateEnd(spsDataRelationBase as SPSFragment, duration);
                }
        }

        /// <summary>
        /// Start counterpart of LogUpdateEnd, with the same flag checks and the same split between
        /// SPSObject and SPSFragment, and no duration.
        /// </summary>
        internal static void LogUpdateStart(SPSDataRelationBase spsDataRelationBase)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.Update)
                {
                    if (spsDataRelationBase is SPSObject)
                        GeneralProfiler.LogSPSObjectUpdateStart(spsDataRelationBase as SPSObject);
                    else
                        GeneralProfiler.LogSPSFragmentUpdateStart(spsDataRelationBase as SPSFragment);
                }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Same shape as LogUpdateEnd, but the Delete flag gates it instead of Update.
        /// </summary>
        internal static void LogDeleteEnd(SPSDataRelationBase spsDataRelationBase, long duration)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.Delete)
                {
                    if (spsDataRelationBase is SPSObject)
                        GeneralProfiler.LogSPSObjectDeleteEnd(spsDataRelationBase as SPSObject, duration);
                    else
                        GeneralProfiler.LogSPSFragmentDeleteEnd(spsDataRelationBase as SPSFragment, duration);
                }
        }

        /// <summary>
        /// Start counterpart of LogDeleteEnd, gated by the Enabled and Delete flags.
        /// </summary>
        internal static void LogDeleteStart(SPSDataRelationBase spsDataRelationBase)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.Delete)
                {
                    if (spsDataRelationBase is SPSObject)
                        GeneralProfiler.LogSPSObjectDeleteStart(spsDataRelationBase as SPSObject);
                    else
                        GeneralProfiler.LogSPSFragmentDeleteStart(spsDataRelationBase as SPSFragment);
                }
        }

        #endregion

        #region Request

        /// <summary>
        /// The threshold check runs before the request-type filter, so a slow request reaches the
        /// threshold log even when IsLoggingEnabled drops it from general logging. The comparison
        /// is strictly greater: with ThresholdTicks at 5,000,000, a duration of 6,000,000 is logged
        /// as slow but exactly 5,000,000 is not. This method passes the stack trace to the
        /// threshold log in every case, and to the general log only when Stack is set.
        /// </summary>
        internal static void LogRequest(FragmentRequestBase fragmentRequestBase, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogBaseRequest(fragmentRequestBase, duration, Environment.StackTrace);
            if (!IsLoggingEnabled(fragmentRequestBase.RequestType))
                return;
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.ASQLQuery)
                    if (DataLayerConfigurationManager.GeneralProfiling.Stack)
                        GeneralProfiler.LogBaseRequest(fragmentRequestBase, duration, Environment.StackTrace);
                    else
                        GeneralProfiler.LogBaseRequest(fragmentRequestBase, duration);
        }

        /// <summary>
        /// Same order as LogRequest for a whole list: the threshold check against the list's
        /// duration first, then the list's RequestType filter, then general logging with or without
        /// the stack.
        /// </summary>
        internal static void LogListRequest(FragmentRequestList fragmentRequestList, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogListRequest(fragmentRequestList, duration, Environment.StackTrace);
            if (!IsLoggingEnabled(fragmentRequestList.RequestType))
                return;
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.ASQLQuery)
                    if (DataLayerConfigurationManager.GeneralProfiling.Stack)
                        GeneralProfiler.LogListRequest(fragmentRequestList, duration, Environment.StackTrace);
                    else
                        GeneralProfiler.LogListRequest(fragmentRequestList, duration);
        }

        /// <summary>
        /// No threshold check happens at start because no duration exists yet; only the
        /// request-type filter and the ASQLQuery flag apply.
        /// </summary>
        internal static void LogRequestStart(FragmentRequestBase fragmentRequestBase)
        {
            if (!IsLoggingEnabled(fragmentRequestBase.RequestType))
                return;
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.ASQLQuery)
                    GeneralProfiler.LogRequestStart(fragmentRequestBase);
        }

        /// <summary>
        /// List counterpart of LogRequestStart, with the same filter and flags.
        /// </summary>
        internal static void LogListRequestStart(FragmentRequestList fragmentRequestList)
        {
            if (!IsLoggingEnabled(fragmentRequestList.RequestType))
                return;
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.ASQLQuery)
                    GeneralProfiler.LogListRequestStart(fragmentRequestList);
        }

        #endregion

        #region Object

        /// <summary>
        /// Object requests bypass IsLoggingEnabled and have no threshold check; only the Enabled
        /// and ASQLQuery flags decide.
        /// </summary>
        internal static void LogObjectRequestStart(ObjectRequest objectRequest)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.ASQLQuery)
                    GeneralProfiler.LogObjectRequestStart(objectRequest);
        }

        /// <summary>
        /// No duration is passed for object requests, so they never reach the threshold log.
        /// </summary>
        internal static void LogObjectRequestEnd(ObjectRequest objectRequest)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.ASQLQuery)
                    GeneralProfiler.LogObjectRequestEnd(objectRequest);
        }        
        #endregion

        #region Transaction

        /// <summary>
        /// Entering and leaving a scope are logged only under the TransactionScope flag and carry
        /// no data.
        /// </summary>
        internal static void LogEnterScope()
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.TransactionScope)
                    GeneralProfiler.LogEnterScope();
        }

        internal static void LogLeaveScope()
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.TransactionScope)
                    GeneralProfiler.LogLeaveScope();
        }

        #endregion

        #region Connector

        /// <summary>
        /// Gated by both the request-type filter and the SQLQuery flag, so generated select SQL for
        /// internal or simple reads can be suppressed apart from other SQL.
        /// </summary>
        internal static void LogSelectSql(string sqlText, RequestType requestType)
        {
            if (!IsLoggingEnabled(requestType))
                return;
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.SQLQuery)
                    GeneralProfiler.LogSelectSql(sqlText);
        }

        /// <summary>
        /// Non-query SQL from the update connector has no request type, so it skips
        /// IsLoggingEnabled and depends only on SQLQuery.
        /// </summary>
        internal static void LogUpdateConnectorExecuteNonQuery(string sqlCommandText)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.SQLQuery)
                    GeneralProfiler.LogUpdateConnectorExecuteNonQuery(sqlCommandText);
        }

        #endregion

        #region CommandBase

        /// <summary>
        /// Batch end is logged under LogCommandOperations with no duration and no threshold check.
        /// </summary>
        internal static void LogBatchExecutionEnd(CommandBase commandBase)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogBatchExecutionEnd();
        }

        /// <summary>
        /// With Stack set, the batch start carries the current stack trace, so the code that issued
        /// the batch can be identified in the log.
        /// </summary>
        internal static void LogBatchExecutionStart(CommandBase commandBase)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                {
                    if (DataLayerConfigurationManager.GeneralProfiling.Stack)
                        GeneralProfiler.LogBatchExecutionStart(Environment.StackTrace);
                    else
                        GeneralProfiler.LogBatchExecutionStart();
                }
        }

        #endregion

        #region CommandQueryDelete

        /// <summary>
        /// The Start methods of query commands only reach GeneralProfiler; threshold logging needs
        /// the duration that the matching End call supplies.
        /// </summary>
        internal static void LogDeleteQueryCommandStart(string className, string where)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogDeleteQueryCommandStart(className, where);
        }

        /// <summary>
        /// The threshold log gets the class name, the where clause and the stack, while the general
        /// log receives only the duration, so in the general log the command's details come from
        /// the Start call.
        /// </summary>
        internal static void LogDeleteQueryCommandEnd(string className, string where, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogDeleteQueryCommandStart(className, where, duration, Environment.StackTrace);
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogDeleteQueryCommandEnd(duration);
        }

        #endregion

        #region CommandQueryUpdate
        
        /// <summary>
        /// Logs the target class, source columns, target attributes and source where clause of an
        /// update query before it runs.
        /// </summary>
        internal static void LogUpdateQueryCommandStart(string targetClassName, string sourceColumnsString, string targetAttributesString, string sourceWhereString)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogUpdateQueryCommandStart(targetClassName, sourceColumnsString, targetAttributesString, sourceWhereString);
        }

        /// <summary>
        /// Same split as LogDeleteQueryCommandEnd: when the duration exceeds ThresholdTicks the
        /// full details and the stack go to the threshold log, and the general log gets the
        /// duration alone.
        /// </summary>
        internal static void LogUpdateQueryCommandEnd(string targetClassName, string sourceColumnsString, string targetAttributesString, string sourceWhereString, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogUpdateQueryCommandEnd(targetClassName, sourceColumnsString, targetAttributesString, sourceWhereString, duration, Environment.StackTrace);
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogUpdateQueryCommandEnd(duration);
        }

        #endregion

        #region CommandQueryScalar

        /// <summary>
        /// Logs the source class, columns and where clause of a scalar query before it runs.
        /// </summary>
        internal static void LogScalarQueryCommandStart(string sourceClassName, string sourceColumnString, string whereString)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogScalarQueryCommandStart(sourceClassName, sourceColumnString, whereString);
        }

        /// <summary>
        /// The threshold log repeats the query's details with the stack, and the general log
        /// records only the duration.
        /// </summary>
        internal static void LogScalarQueryCommandEnd(string sourceClassName, string sourceColumnString, string whereString, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogScalarQueryCommandEnd(sourceClassName, sourceColumnString, whereString, duration, Environment.StackTrace);
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogScalarQueryCommandEnd(duration);
        }

        #endregion

        #region CommandQueryInsert

        /// <summary>
        /// Logs all five descriptive strings of an insert query before it runs, under
        /// LogCommandOperations.
        /// </summary>
        internal static void LogInsertQueryCommandStart(string targetClassName, string sourceAliasString, string targetAttributesString, string sourceColumnsString, string sourceWhereString)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogInsertQueryCommandStart(targetClassName, sourceAliasString, targetAttributesString, sourceColumnsString, sourceWhereString);
        }

        /// <summary>
        /// Same split between threshold and general logging as the other command End methods, here
        /// carrying all five insert strings.
        /// </summary>
        internal static void LogInsertQueryCommandEnd(string targetClassName, string sourceAliasString, string targetAttributesString, string sourceColumnsString, string sourceWhereString, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogInsertQueryCommandEnd(targetClassName, sourceAliasString, targetAttributesString, sourceColumnsString, sourceWhereString, duration, Environment.StackTrace);
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogInsertQueryCommandEnd(duration);
        }

        #endregion

        #region CommandDirectDb :-(

        /// <summary>
        /// The raw SQL text reaches only the threshold log at end, and the general log gets only
        /// the duration.
        /// </summary>
        internal static void LogDirectDbCommandEnd(string commandSqlText, long duration)
        {
            if (DataLayerConfigurationManager.ThresholdProfiling.Enabled && duration > DataLayerConfigurationManager.ThresholdProfiling.ThresholdTicks)
                ThresholdProfiler.LogDirectDbCommandEnd(commandSqlText, duration, Environment.StackTrace);
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogDirectDbCommandEnd(duration);
        }

        /// <summary>
        /// The general log sees the SQL text here, at start.
        /// </summary>
        internal static void LogDirectDbCommandStart(string commandSqlText)
        {
            if (DataLayerConfigurationManager.GeneralProfiling.Enabled)
                if (DataLayerConfigurationManager.GeneralProfiling.LogCommandOperations)
                    GeneralProfiler.LogDirectDbCommandStart(commandSqlText);
        }

        #endregion

        #region StringBuilder

        /// <summary>
        /// Puts the stack text on its own lines after a Stack header, using CR LF line breaks like
        /// the other helpers.
        /// </summary>
        internal static void AddStack(string stack, StringBuilder builder)
        {
            builder.AppendFormat("\r\nStack:\r\n{0}", stack);
        }

        /// <summary>
        /// Dividing the tick duration by 10000 turns 100-nanosecond ticks into whole milliseconds,
        /// dropping the fraction: 25,004,999 ticks prints 2500. Without a valid identity it writes
        /// User: unknown. Otherwise it writes the user's fragment id and name, and BizLayerContext
        /// prints the negation of IsSecuredUser, so it reads True for a user that is not secured.
        /// </summary>
        internal static void AddGeneralInfo(long duration, StringBuilder builder)
        {
            if (!SecurityHelper.HasValidIdentity)
                builder.AppendFormat(" duration: ({0} milli seconds), User: unknown", duration / 10000);
            else
                builder.AppendFormat(" duration: ({0} milli seconds), User: {1}/{2}, BizLayerContext: {3}", duration / 10000, SecurityHelper.GetCurrentUserFragmentId, SecurityHelper.GetCurrentUserName, !SecurityHelper.IsSecuredUser);
        }

        /// <summary>
        /// Writes the request's class name, where clause, column select option and additional
        /// columns, each on its own indented line. ThresholdProfiler.LogListRequest calls it once
        /// per request in a list.
        /// </summary>
        internal static void AddFragmentRequestTrace(FragmentRequestBase request, StringBuilder builder)
        {
            builder.AppendFormat("\r\n     Datadefinition: {0}\r\n      Where: {1}\r\n      ColumnSelectOption: {2}\r\n      Columns: {3}", request.ClassName, request.Where, request.ColumnSelectOption, request.AdditionalColumns);
        }

        /// <summary>
        /// Request types other than Internal and ExternalSimple always pass. For example, an
        /// Internal request with LogInternalQueries off returns false, and an ExternalSimple
        /// request with FullLogStandardOperations on returns true.
        /// </summary>
        private static bool IsLoggingEnabled(RequestType requestType)
        {
            // interne Summaryabfragen filtern
            if (requestType == RequestType.Internal)
            {
                if (!DataLayerConfigurationManager.GeneralProfiling.LogInternalQueries)
                    return false;
            }
            // simple read commands are only logged with full logging of standard operations
            if (requestType == RequestType.ExternalSimple)
            {
                if (!DataLayerConfigurationManager.GeneralProfiling.FullLogStandardOperations)
                    return false;
            }
            
            return true;
        }

        #endregion
    }
}
