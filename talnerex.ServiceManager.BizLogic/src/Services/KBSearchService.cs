/*
 * Runs knowledge base searches through two stored procedures and returns either bare article IDs
 * or populated result rows. ExecuteSearchForPortalUser rewrites the keyword into a full-text
 * search string and collects the IDs returned by usp_KBSearchExecuteInPortal for one user. Execute
 * validates an advanced criteria object and runs usp_KBSearchExecute inside a transaction scope.
 * For that call, AddCommonParameters fills the shared parameters and ExecuteQuery maps each reader
 * row to a KBSearchResultRow. Both paths send the locale of the current thread's culture and log
 * the elapsed time at debug level.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using Valnonex.BizLogic.Common.PickupHelper;
using Valnonex.DataLayer.Common;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;

namespace talnerex.ServiceManager.BizLogic.Services {
    public class KBSearchService {

        private const int MaxSolutionExcerptLength = 1000;

        /// <summary>
        /// Executes keyword search in KBs for portal users with respect of their permissions
        /// </summary>
        /// <param name="userId">User ID</param>
        /// <param name="keyword">Keyword</param>
        /// <param name="condition">Search condition (all/any words)</param>
        /// <param name="articleType">Artcile type ID</param>
        /// <returns>Array of matching artciles' IDs</returns>
        public Guid[] ExecuteSearchForPortalUser(Guid userId, string keyword, SearchCriteriaCondition condition, int articleType, bool excludeOldVersions) {
            // An empty string is rejected here as well, with ArgumentNullException, before any
            // database work starts.
            if (String.IsNullOrEmpty(keyword)) {
                throw new ArgumentNullException("keyword", "A non-empty keyword to search for must be specified.");
            }
            // Portal search always needs a concrete user, so the empty id is refused rather than
            // treated as anonymous.
            if (userId == Guid.Empty) {
                throw new ArgumentNullException("userId");
            }

            // Wall-clock start used only for the debug timing message at the end.
            DateTime start = DateTime.UtcNow;
            // DataHelper reduces the current thread culture to its base locale id, which is passed
            // as @LCID.
            int lcid = DataHelper.GetBaseLocaleId(Thread.CurrentThread.CurrentCulture);

            List<Guid> result = new List<Guid>();
            // The condition (all words or any words) shapes the full-text string; if the rewrite
            // yields nothing, no query runs and an empty array is returned, but the timing is
            // still logged.
            keyword = SearchHelper.GenerateFulltextContainsSearchCommandString(keyword, condition);
            if (!string.IsNullOrEmpty(keyword)) {
                DirectDbCommand.ExecuteReader(
                    c => {
                        c.CommandText = "usp_KBSearchExecuteInPortal";
                        c.CommandType = CommandType.StoredProcedure;

                        c.AddParameter("@UserID", userId);
                        c.AddParameter("@Keyword", keyword);
                        c.AddParameter("@ExcludeOldVersions", excludeOldVersions);

                        // A negative article type means no type filter, and @Type is then left out
                        // of the call entirely rather than sent as null.
                        if (articleType > -1) {
                            c.AddParameter("@Type", articleType);
                        }

                        c.AddParameter("@LCID", lcid);
                    },
                    reader => {
                        // Each call of this callback reads the ID of the current row; the ordinal
                        // is looked up again on every call.
                        var ID = reader.GetOrdinal("ID");
                        result.Add(reader.GetGuid(ID));
                    });
            }

            LogHelper.WriteLog(String.Format("KB search in Portal executed in {0}ms.", (DateTime.UtcNow - start).TotalMilliseconds), LogType.DEBUG);
            // IDs come back in reader order, with no sorting or removal of duplicates.
            return result.ToArray();
        }

        public KBSearchResultset Execute(KBSearchAdvanced advancedCriteria) {
            if (advancedCriteria == null) {
                throw new ArgumentNullException("advancedCriteria");
            }
            // The criteria object decides its own validity; an invalid one fails before a
            // transaction is opened.
            if (!advancedCriteria.IsValid) {
                throw new ArgumentException("The advanced search criterias are not valid for initiating a search.", "advancedCriteria");
            }

            // Elapsed milliseconds are measured with Environment.TickCount and stored in the
            // result's Duration.
            int start = Environment.TickCount;
            var result = new KBSearchResultset();
            // Complete is reached only when ExecuteQuery, including its display-string lookups,
            // returns without throwing.
            using (var scope = new SPSTransactionScope()) {
                // The lambda prepares the command that DirectDbCommand runs. Common parameters go
                // first, then the procedure name and the full-text term, which is passed untrimmed
                // or as DBNull.
                ExecuteQuery(result, (DbCommand cmd) => {
                    AddCommonParameters(advancedCriteria, cmd);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_KBSearchExecute";

                    cmd.AddParameter("@FulltextTerm", SearchHelper.ToValueOrDBNull(advancedCriteria.FulltextTerm));
                });

                scope.Complete();
            }

            result.Duration = Environment.TickCount - start;
            LogHelper.WriteLog(String.Format("KB search executed in {0}ms.", result.Duration), LogType.DEBUG);
            return result;
        }

        /// <summary>
        /// Maps the criteria onto procedure parameters, using DBNull or an omitted parameter for
        /// "not set". For example, State -1 sends DBNull, while any other value, even -2, is sent
        /// as given.
        /// </summary>
        void AddCommonParameters(KBSearchAdvanced advancedCriteria, DbCommand cmd) {
            cmd.AddParameter("@MaxSolutionExcerptLength", MaxSolutionExcerptLength);
            cmd.AddParameter("@Keywords", SearchHelper.ToValueOrDBNull(advancedCriteria.Keywords, trimValue: true));
            cmd.AddParameter("@ArticleID", SearchHelper.ToValueOrDBNull(advancedCriteria.ArticleID));
            cmd.AddParameter("@Subject", SearchHelper.ToValueOrDBNull(advancedCriteria.Subject, trimValue: true));
            cmd.AddParameter("@Category", SearchHelper.ToValueOrDBNull(advancedCriteria.Category, trimValue: true));
            cmd.AddParameter("@State", advancedCriteria.State == -1 ? DBNull.Value : (object)advancedCriteria.State);
            cmd.AddParameter("@Type", advancedCriteria.Type == -1 ? DBNull.Value : (object)advancedCriteria.Type);
            // Undefined operator values fall back to And, so an operator of 99 sends the string
            // "And"; defined values are sent by enum name, not number.
            var oper = Enum.IsDefined(typeof(KBSearchAdvanced.LogicalOperator), advancedCriteria.Operator)
                                    ? advancedCriteria.Operator
                                    : (int)KBSearchAdvanced.LogicalOperator.And;

            cmd.AddParameter("@Operator", ((KBSearchAdvanced.LogicalOperator)oper).ToString());
            cmd.AddParameter("@OnlyPublishedToSSP", advancedCriteria.OnlyPublishedToSSP);
            var lcid = DataHelper.GetBaseLocaleId(Thread.CurrentThread.CurrentCulture);
            cmd.AddParameter("@LCID", lcid);
            // Without a current principal the anonymous role (0) is sent as the empty id in place of a user id.
            cmd.AddParameter("@UserID",
                SpsPrincipal.Current == null
                    ? Guid.Empty
                    : SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);

            cmd.AddParameter("@ExcludeOldVersions", advancedCriteria.ExcludeOldVersions);
            // Zero or a negative count omits @MaxItemsCount; Workspace is likewise sent only when
            // it has a value.
            if (advancedCriteria.MaxItemsCount > 0) {
                cmd.AddParameter("@MaxItemsCount", advancedCriteria.MaxItemsCount);
            }
            if (advancedCriteria.Workspace.HasValue) {
                cmd.AddParameter("@Workspace", advancedCriteria.Workspace);
            }
        }

        /// <summary>
        /// Fills the result set from the reader, then sets display strings for each row; cmdPrepare
        /// must leave the command ready to execute.
        /// </summary>
        private static void ExecuteQuery(KBSearchResultset resultset, Action<DbCommand> cmdPrepare) {
            using (var reader = DirectDbCommand.ExecuteReader(cmdPrepare, null, CommandBehavior.Default)) {
                // Every expected column is resolved once before the loop, so a missing column
                // throws before any row is read.
                var idOrdinal = reader.GetOrdinal("ID");
                var articleIdOrdinal = reader.GetOrdinal("ArticleID");
                var subjectOrdinal = reader.GetOrdinal("Subject");
                var solutionExcerptOrdinal = reader.GetOrdinal("SolutionExcerpt");
                var lastRevisedOnOrdinal = reader.GetOrdinal("LastRevisedOn");
                var lastRevisedByOrdinal = reader.GetOrdinal("LastRevisedByDisplayString");
                var ratingAverageOrdinal = reader.GetOrdinal("RatingAverage");
                var ratingCountOrdinal = reader.GetOrdinal("RatingCount");
                var stateOrdinal = reader.GetOrdinal("State");
                var typeOrdinal = reader.GetOrdinal("Type");

                // Null columns fall back to defaults: empty excerpt, DateTime.MinValue, 0 for
                // ratings, and 0 for state and type. ID is read without a null check, and the
                // rating average is read as double and narrowed to float.
                while (reader.Read()) {
                    var row = new KBSearchResultRow {
                        ID = reader.GetGuid(idOrdinal),
                        ArticleID = SearchHelper.ReaderToString(reader, articleIdOrdinal),
                        Subject = SearchHelper.ReaderToString(reader, subjectOrdinal),
                        SolutionExcerpt = !reader.IsDBNull(solutionExcerptOrdinal) ? reader.GetString(solutionExcerptOrdinal) : String.Empty,
                        LastRevisedOn = !reader.IsDBNull(lastRevisedOnOrdinal) ? reader.GetDateTime(lastRevisedOnOrdinal) : DateTime.MinValue,
                        LastRevisedBy = SearchHelper.ReaderToString(reader, lastRevisedByOrdinal),
                        RatingAverage = !reader.IsDBNull(ratingAverageOrdinal) ? (float)reader.GetDouble(ratingAverageOrdinal) : 0,
                        RatingCount = !reader.IsDBNull(ratingCountOrdinal) ? reader.GetInt32(ratingCountOrdinal) : 0,
                        ArticleState = SearchHelper.ReaderToInt(reader, stateOrdinal, 0),
                        ArticleType = SearchHelper.ReaderToInt(reader, typeOrdinal, 0)
                    };

                    resultset.Rows.Add(row);
                }
            }

            // Display strings are looked up after the reader has been disposed, so these lookups
            // never run while it is still open.
            foreach (KBSearchResultRow row in resultset.Rows) {
                row.ArticleStateDisplayString = PickupHelper.ObjectStateToDisplayString(row.ArticleState);
                row.ArticleTypeDisplayString = PickupHelper.ToDisplayString("SVMKBArticlePickupType", row.ArticleType);
            }
        }

    }
}
