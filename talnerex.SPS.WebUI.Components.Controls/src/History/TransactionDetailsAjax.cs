/*
 * Builds the HTML of the transaction details grid on the server, both for the empty placeholder
 * that TransactionDetails shows and for the RenderTransaction Ajax call. RenderTransaction parses
 * the two ids and fetches the History worker. It then asks the worker for the objects the
 * transaction affected, renders each object's logs as table rows with RenderLogs, and wraps them
 * with RenderTransactionGrid. Each failure is written to the trace before being thrown to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Ajax;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;
using talnerex.SPS.Engines.Workers.History.Report;
using talnerex.SPS.History.Consolidator;


namespace talnerex.SPS.WebUI.Components.Controls.History
{
    public class TransactionDetailsAjax
    {
        #region helpers

        /// <summary>
        /// Renders html for set of logs.
        /// </summary>
        private static string RenderLogs(Log[] logs)
        {
            // Each log becomes one four-column row: attribute, old value, a narrow middle column
            // and new value.
            StringBuilder sb = new StringBuilder();
            // Rows alternate starting without the even class: the first row is plain, the second
            // gets TransactionDetailsRowEven, the third is plain again.
            bool even = false;

            foreach (Log log in logs)
            {
                // The reader attribute for the log's attribute id feeds display-value formatting;
                // the display name falls back to a localized unknown-attribute text in
                // parentheses.
                SPSReaderAttribute reader = SPSDataEngineSchemaReader.GetReaderAttribute(log.AttributeID);

                string attribname = HistoryHelper.GetAttributeDisplayName(log.AttributeID,
                    "(" + GetHistoryPageString("DetailsGrid.UnknownAttribute") + ")");

                sb.Append("<tr class='TransactionDetailsRow" + (even ? " TransactionDetailsRowEven" : string.Empty) + "'>");
                even = !even;

                if (log is ScalarLog)
                {
                    // standard log can be rendered easily

                    ScalarLog scalarlog = (ScalarLog)log;

                    string oldval, newval;
                    HistoryHelper.GetDisplayValue(scalarlog, reader, out oldval, out newval);
                    // Values are HTML-encoded before going into both the cell text and the title
                    // tooltip.
                    oldval = HtmlEncoder.HtmlEncode(oldval);
                    newval = HtmlEncoder.HtmlEncode(newval);

                    sb.AppendFormat(
                    "<td class='TransactionDetailsCell igGridCell' title='{0}'>{0}</td>" +
                    "<td class='TransactionDetailsCell igGridCell' title='{1}'>{1}</td>" +
                    "<td class='TransactionDetailsCell igGridCell'>&nbsp;</td>" +
                    "<td class='TransactionDetailsCell igGridCell' title='{2}'>{2}</td>",
                    attribname, oldval, newval);
                }
                else if (log is RelationLog)
                {
                    // relation log is more complicated

                    RelationLog relationlog = (RelationLog)log;

                    string removedval, addedval;
                    HistoryHelper.GetDisplayValue(relationlog, reader, GetHistoryPageString("DetailsGrid.Deleted"),
                        out removedval, out addedval);
                    removedval = HtmlEncoder.HtmlEncode(removedval);
                    addedval = HtmlEncoder.HtmlEncode(addedval);

                    string relationimg = null;

                    // Insert and Delete get their own link icons; any other change type gets the
                    // plain link icon.
                    switch (((RelationLog)log).RelationChangeType)
                    {
                        case RelationChangeType.Insert:
                            relationimg = "<img src='/SPS/Images/Icons/16x16/link_add.png'>";
                            break;
                        case RelationChangeType.Delete:
                            relationimg = "<img src='/SPS/Images/Icons/16x16/link_delete.png'>";
                            break;
                        default:
                            relationimg = "<img src='/SPS/Images/Icons/16x16/link.png'>";
                            break;
                    }

                    // Argument {3} is the icon, placed in the narrow third column between the
                    // removed and added values.
                    sb.AppendFormat(
                        "<td class='TransactionDetailsCell igGridCell'><b>{0}</b></td>" +
                        "<td class='TransactionDetailsCell igGridCell'>{1}</td>" +
                        "<td class='TransactionDetailsCell igGridCell'>{3}</td>" +
                        "<td class='TransactionDetailsCell igGridCell'>{2}</td>",
                        attribname, removedval, addedval, relationimg);
                }
                else
                {
                    // Logs of any other type show the attribute name and a localized notice
                    // spanning the three value columns.
                    sb.AppendFormat(
                        "<td>{0}</td><td align=\"left\" width=\"100%\" colspan=\"3\">" +
                        GetHistoryPageString("DetailsGrid.UnknownChangeLog") + "</td>",
                        attribname);
                }

                sb.Append("</tr>");
            }

            // An empty array still yields one row with a no-changes message, so every affected
            // object shows at least one row.
            if (logs.Length == 0)
                sb.Append("<tr><td colspan=\"4\">" +
                GetHistoryPageString("DetailsGrid.NoAttributeChangesLogged") + "</td></tr>");

            return sb.ToString();
        }

        #endregion

        #region Ajax Methods

        /// <summary>
        /// Wraps prepared row markup in the grid frame. A header row whose new-value heading spans
        /// the icon and new-value columns comes first. A scrolling div then holds an inner table
        /// with the same column widths (160, 150, 30, rest), so the rows line up under the
        /// headings.
        /// </summary>
        public static string RenderTransactionGrid(string rows)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(
                "<table CellPadding='0' CellSpacing='0' width='100%' height='100%' class='TransactionDetailsGrid CommonBorder'>");

            sb.Append(
                "<colgroup><col width='160px'/><col width='150px'/><col width='30px'/><col width='100%'/></colgroup>");

            sb.Append(
                "<tr class='TransactionDetailsHeaderRow'><th class='TransactionDetailsHeaderCell headerStyle'>&nbsp;" +
                GetHistoryPageString("DetailsGrid.Columns.Attribute") +
                "</th><th class='TransactionDetailsHeaderCell headerStyle'>" +
                GetHistoryPageString("DetailsGrid.Columns.OldValue") +
                "</th><th class='TransactionDetailsHeaderCell " +
                "TransactionDetailsHeaderCellNoRightBorder headerStyle' colspan='2'>" +
                GetHistoryPageString("DetailsGrid.Columns.NewValue") + "</th></tr>");

            sb.Append(
                "<tr style='vertical-align:top'>" +
                "<td colspan='4' width='100%' height='100%'>" +
                "<div class='TransactionDetailsGridInnerContainer'>" +
                "<table class='TransactionDetailsGridInner' CellPadding='0' CellSpacing='0'>" +
                "<colgroup><col width='160px'/><col width='150px'><col width='30px'><col width='100%'></colgroup>");
            // The rows are passed as a format argument, not as the format string, so braces in
            // them are not parsed; they must already be complete tr elements.
            sb.AppendFormat("{0}", rows); // Rows
            sb.Append("</table></div></td></tr>");

            sb.Append("</table>");
            return sb.ToString();
        }


        /// <summary>
        /// Callable from the client through the proxy that TransactionDetails registers; returns
        /// the full grid HTML in GridContent.
        /// </summary>
        [AjaxMethod]
        public static AjaxDetailsGridProperties RenderTransaction(string transactionIDStr, string objectIDStr)
        {
            AjaxDetailsGridProperties p = new AjaxDetailsGridProperties();

            Guid transactionID = Guid.Empty, objectID = Guid.Empty;
            StringBuilder sb = new StringBuilder();

            // Convert the ID to string
            try
            {
                // The Guid constructor throws on null or malformed input; either case is traced
                // and rethrown as ArgumentException, with the original as the inner exception.
                transactionID = new Guid(transactionIDStr);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ArgumentException("Cannot convert ID of transaction to GUID.", "transactionIDString", ex);
            }

            try
            {
                objectID = new Guid(objectIDStr);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ArgumentException("Cannot convert ID of object to GUID.", "transactionIDString", ex);
            }

            // Call the Engine to get logs
            IHistory historyEngine = null;

            try
            {
                // A failure to obtain the worker surfaces as a generic service-unavailable
                // exception.
                historyEngine = (IHistory)EngineProxy.GetWorker(typeof(IHistory));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new Exception("The history service is unavailable.", ex);
            }

            try
            {
                // Perform query
                int affected = 0;
                // Affected objects are rendered in the order returned, each with its own logs;
                // when there are no objects the grid has no data rows.
                AffectedObject[] objects = historyEngine.QueryTransactionAffectedObjects(transactionID, objectID, 1, out affected);

                foreach (AffectedObject affectedObject in objects)
                {
                    sb.Append(RenderLogs(historyEngine.QueryTransactionLogs(affectedObject.ID)));
                }

                p.GridContent = RenderTransactionGrid(sb.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // The bare throw keeps the original stack trace after tracing.
                throw;
            }

            return p;
        }

        /// <summary>
        /// Looks up a string by id in the History namespace resources of the executing assembly,
        /// the same lookup TransactionDetails uses.
        /// </summary>
        private static string GetHistoryPageString(string id)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            return GRM.GetString(asm, "talnerex.SPS.WebUI.Components.Controls.History", id);
        }

        #endregion
    }
}
