/*
 * Runs an advanced ticket search through the stored procedure usp_TicketSearchExecute and returns
 * the matching rows with the elapsed time. Execute checks the criteria and builds a command-setup
 * delegate, which ExecuteQuery hands to DirectDbCommand.ExecuteReader. AddCommonParameters maps
 * each criterion to a parameter, using DBNull or leaving the parameter out when a criterion is not
 * set. GetSecurityCondition supplies a SQL WHERE fragment as one of those parameters. ExecuteQuery
 * reads all rows inside an SPSTransactionScope, then fills in the state and reason display texts
 * before completing the scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using Valnonex.BizLogic.Common.PickupHelper;
using Valnonex.Common.Html;
using Valnonex.DataLayer.Common;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;

namespace talnerex.ServiceManager.BizLogic.Services
{
    public class TicketSearchService
    {
        /// <summary>
        /// Throws ArgumentNullException for null criteria and ArgumentException when IsValid is
        /// false, so no query runs for unusable input; otherwise returns a new resultset filled by
        /// ExecuteQuery.
        /// </summary>
        public TicketSearchResultset Execute(TicketSearchAdvanced advancedCriteria)
        {
            if (advancedCriteria == null)
            {
                throw new ArgumentNullException("advancedCriteria");
            }

            if (!advancedCriteria.IsValid)
            {
                throw new ArgumentException("The advanced search criterias are not valid for initiating a search.", "advancedCriteria");
            }

            // Environment.TickCount is an int of milliseconds that wraps around; because C#
            // subtraction is unchecked by default, end minus start still gives the right duration
            // across a wrap.
            int tickStart = Environment.TickCount;
            var resultset = new TicketSearchResultset();

            // The lambda only configures the command; it is passed on to
            // DirectDbCommand.ExecuteReader inside ExecuteQuery's transaction scope.
            ExecuteQuery(
                 resultset, 
                 cmd =>
                 {
                     cmd.CommandType = CommandType.StoredProcedure;
                     cmd.CommandText = "usp_TicketSearchExecute";
                     cmd.AddParameter("@FulltextTerm", advancedCriteria.FulltextTerm.ToValueOrDBNull());
                     // The locale passed to the procedure comes from the current thread's culture,
                     // reduced by DataHelper.GetBaseLocaleId.
                     cmd.AddParameter("@LCID", DataHelper.GetBaseLocaleId(Thread.CurrentThread.CurrentCulture));

                     // get currentuser
                     cmd.AddParameter("@CurrentUserID", SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);

                     // A MaxItemsCount of zero or less leaves @MaxItemsCount off the command
                     // entirely rather than sending the value.
                     if (advancedCriteria.MaxItemsCount > 0)
                     {
                         cmd.AddParameter("@MaxItemsCount", advancedCriteria.MaxItemsCount);
                     }

                     AddCommonParameters(advancedCriteria, cmd);
                 }
             );

            resultset.Duration = Environment.TickCount - tickStart;

            LogHelper.WriteLog(string.Format("Ticket search executed in {0}ms.", resultset.Duration), LogType.DEBUG);

            return resultset;
        }

        /// <summary>
        /// Adds the filter parameters. Text criteria go through ToValueOrDBNull, numeric and Guid
        /// sentinels become DBNull, booleans are sent as 1 or 0, and several optional filters are
        /// added only when present.
        /// </summary>
        private static void AddCommonParameters(TicketSearchAdvanced advancedCriteria, DbCommand cmd)
        {
            cmd.AddParameter("@TicketID", advancedCriteria.TicketID.ToValueOrDBNull(true));
            cmd.AddParameter("@Subject", advancedCriteria.Subject.ToValueOrDBNull(true));
            cmd.AddParameter("@Category", advancedCriteria.Category.ToValueOrDBNull(true));
            cmd.AddParameter("@TypeID", advancedCriteria.TypeId);

            // TypesId and States are sent only when they contain non-whitespace text; a null,
            // empty or blank value leaves the parameter out.
            if (!string.IsNullOrWhiteSpace(advancedCriteria.TypesId))
            {
                cmd.AddParameter("@TypesID", advancedCriteria.TypesId);
            }

            if (!String.IsNullOrWhiteSpace(advancedCriteria.States))
            {
                cmd.AddParameter("@States", advancedCriteria.States);
            }

            // -1 means no filter here. For example, State -1 is sent as DBNull and State 2 is sent
            // as 2; the same applies to StateReason.
            cmd.AddParameter("@State", advancedCriteria.State == -1 ? DBNull.Value : (object)advancedCriteria.State);
            cmd.AddParameter("@StateReason", advancedCriteria.StateReason == -1 ? DBNull.Value : (object)advancedCriteria.StateReason);

            // Any Operator value not defined in the enum, such as an out-of-range integer cast,
            // falls back to AND. The operator's name is sent as a string, not its numeric value.
            TicketSearchAdvanced.LogicalOperator @operator = Enum.IsDefined(typeof(TicketSearchAdvanced.LogicalOperator), advancedCriteria.Operator) ? advancedCriteria.Operator : TicketSearchAdvanced.LogicalOperator.AND;
            cmd.AddParameter("@Operator", @operator.ToString());

            // Guid.Empty means no service or asset filter and is sent as DBNull.
            cmd.AddParameter("@Service", advancedCriteria.Service != Guid.Empty ? (object)advancedCriteria.Service : DBNull.Value);
            cmd.AddParameter("@Asset", advancedCriteria.Asset != Guid.Empty ? (object)advancedCriteria.Asset : DBNull.Value);
            cmd.AddParameter("@ConsiderArchived", advancedCriteria.ConsiderArchivedData ? 1 : 0);

            cmd.AddParameter("@SecurityCondition", GetSecurityCondition(advancedCriteria));

            cmd.AddParameter("@Initiator", (advancedCriteria.Initiator).ToValueOrDBNull(true));
            cmd.AddParameter("@Recipient", (advancedCriteria.Recipient).ToValueOrDBNull(true));
            cmd.AddParameter("@RecipientRole", (advancedCriteria.RecipientRole).ToValueOrDBNull(true));
            cmd.AddParameter("@Attachment", (advancedCriteria.Attachment).ToValueOrDBNull(true));
            cmd.AddParameter("@OnlyRelatedToCurrentUser", advancedCriteria.OnlyRelatedToCurrentUser ? 1 : 0);

            // Workspace is nullable; when it has no value, @Workspace is left off instead of being
            // sent as null.
            if (advancedCriteria.Workspace.HasValue)
            {
                cmd.AddParameter("@Workspace", advancedCriteria.Workspace);
            }
        }

        private static string GetSecurityCondition(TicketSearchAdvanced advancedCriteria)
        {
            var currentPrincipal = Thread.CurrentPrincipal as SpsPrincipal;
            // If the thread principal is not an SpsPrincipal, or its own identity ID is empty, the
            // interactive principal's ID is tried. If both are empty, the overload without a user
            // ID is used.
            var currentUserId = currentPrincipal?.Identity.UserFragmentID ?? Guid.Empty;
            if (currentUserId == Guid.Empty)
            {
                currentUserId = currentPrincipal?.InteractivePrincipal?.Identity.UserFragmentID ?? Guid.Empty;
            }

            // A set TypeId limits the permission check to that one type; otherwise an empty array
            // is passed.
            var idsOfRelevantTypes = advancedCriteria.TypeId != Guid.Empty ? new Guid[] { advancedCriteria.TypeId } : new Guid[] { };
            var conditions = new List<string>();

            // The fragment is built against the table alias "a", the same alias used by the Queue
            // condition added below.
            var securityCondition = currentUserId != Guid.Empty
                ? PermissionInfo.GetSecurityWhereCondition("SPSActivityClassBase", idsOfRelevantTypes, "a", currentUserId)
                : PermissionInfo.GetSecurityWhereCondition("SPSActivityClassBase", idsOfRelevantTypes, "a");
            if (!string.IsNullOrWhiteSpace(securityCondition))
            {
                conditions.Add(securityCondition);
            }

            // SkipWithProfile adds a filter that keeps only activities whose Queue is NULL.
            if (advancedCriteria.SkipWithProfile)
            {
                conditions.Add("[a].Queue IS NULL");
            }

            // Parts are joined with AND, so a permission fragment X plus the queue filter gives "X
            // AND [a].Queue IS NULL". With no parts, the result is "(1=1)", so the parameter is
            // never empty.
            var advancedSecurityCondition = String.Join(" AND ", conditions);
            return !string.IsNullOrEmpty(advancedSecurityCondition) ? advancedSecurityCondition : "(1=1)";
        }

        /// <summary>
        /// Executes the configured command and fills resultset.Rows in reader order. The reader is
        /// disposed before the display-text pass runs, and the transaction is completed only after
        /// both steps finish.
        /// </summary>
        private static void ExecuteQuery(TicketSearchResultset resultset, Action<DbCommand> cmd)
        {
            using (var transactionScope = new SPSTransactionScope())
            {
                using (var dataReader = DirectDbCommand.ExecuteReader(cmd))
                {
                    // Column ordinals are looked up once before the loop. GetOrdinal throws if the
                    // procedure's result lacks any of these columns, so renaming a result column
                    // breaks the search.
                    int idFieldIndex = dataReader.GetOrdinal("ID");
                    int typeIdFieldIndex = dataReader.GetOrdinal("TypeID");
                    int ticketNumberFieldIndex = dataReader.GetOrdinal("TicketNumber");
                    int subjectFieldIndex = dataReader.GetOrdinal("Subject");
                    int createdDateFieldIndex = dataReader.GetOrdinal("CreatedDate");
                    int openedByFieldIndex = dataReader.GetOrdinal("OpenedByDisplayString");
                    int descriptionFieldIndex = dataReader.GetOrdinal("Description");
                    int solutionFieldIndex = dataReader.GetOrdinal("Solution");
                    int stateFieldIndex = dataReader.GetOrdinal("State");
                    int stateColorFieldIndex = dataReader.GetOrdinal("StateColor");
                    int reasonFieldIndex = dataReader.GetOrdinal("Reason");
                    int archivedFieldIndex = dataReader.GetOrdinal("Archived");
                    int categoryFieldIndex = dataReader.GetOrdinal("Category");
                    int responsibleFieldIndex = dataReader.GetOrdinal("Responsible");
                    int responsibleRoleFieldIndex = dataReader.GetOrdinal("ResponsibleRole");

                    while (dataReader.Read())
                    {
                        // Description and Solution are converted from HTML to plain text, with
                        // NULL giving an empty string. A NULL CreatedDate becomes
                        // DateTime.MinValue, State and Reason default to 0, and Archived is true
                        // only when the column holds 1.
                        var item = new TicketSearchResultRow()
                        {
                            ID = dataReader.GetGuid(idFieldIndex),
                            TypeID = dataReader.GetGuid(typeIdFieldIndex),
                            TicketId = dataReader.ReaderToString(ticketNumberFieldIndex),
                            Subject = dataReader.ReaderToString(subjectFieldIndex),
                            Description = dataReader.IsDBNull(descriptionFieldIndex) ? string.Empty : HtmlConverter.ConvertHtmlToPlainText(dataReader.GetString(descriptionFieldIndex)),
                            Solution = dataReader.IsDBNull(solutionFieldIndex) ? string.Empty : HtmlConverter.ConvertHtmlToPlainText(dataReader.GetString(solutionFieldIndex)),
                            OpenedOn = !dataReader.IsDBNull(createdDateFieldIndex) ? dataReader.GetDateTime(createdDateFieldIndex) : DateTime.MinValue,
                            OpenedBy = dataReader.ReaderToString(openedByFieldIndex),
                            State = dataReader.ReaderToInt(stateFieldIndex, 0),
                            StateColor = dataReader.ReaderToString(stateColorFieldIndex),
                            Reason = dataReader.ReaderToInt(reasonFieldIndex, 0),
                            Archived = dataReader.ReaderToInt(archivedFieldIndex, 0) == 1,
                            Category = dataReader.ReaderToString(categoryFieldIndex),
                            Responsible = dataReader.ReaderToString(responsibleFieldIndex),
                            ResponsibleRole = dataReader.ReaderToString(responsibleRoleFieldIndex)
                        };

                        resultset.Rows.Add(item);
                    }
                }

                // get the display string for the state and reason
                foreach (TicketSearchResultRow row in resultset.Rows)
                {
                    // Display texts are looked up per row after the reader is disposed, one call
                    // for the state and one for the reason of each row.
                    row.StateDisplayString = PickupHelper.ObjectStateToDisplayString(row.State);
                    row.ReasonDisplayString = ReasonToDisplayString(row.Reason);
                }

                // Complete is reached only if reading and the display-text lookups all succeed; an
                // exception skips it, and the scope is disposed without completing.
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Turns a reason number into its display text from the SPSCommonPickupObjectStateReason
        /// pickup list.
        /// </summary>
        private static string ReasonToDisplayString(int reason)
        {
            return PickupHelper.ToDisplayString("SPSCommonPickupObjectStateReason", reason);
        }
    }
}
