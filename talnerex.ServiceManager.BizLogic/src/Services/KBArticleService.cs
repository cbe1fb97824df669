using System;
using System.Collections.Generic;
using System.Linq;

using talnerex.ServiceManager.Common.Config;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.ServiceManager.Common;
using Valnonex.Common;
using AttachmentInfo = Valnonex.Contracts.Platform.AttachmentInfo;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.ServiceManager.BizLogic.Components.Notifications;
using talnerex.ServiceManager.BizLogic.Utility;

namespace talnerex.ServiceManager.BizLogic.Services {
    /// <summary>
    /// Service facade for knowledge-base articles: attachments, new-article requests, rating,
    /// search, creation and e-mailing.
    /// </summary>
    public class KBArticleService : IKBArticleService {
        /// <summary>
        /// List all attachments of the KB Article
        /// </summary>
        public AttachmentInfo[] GetKBArticleAttachments(Guid articleId) {
            StorageService service = new StorageService();
            // Files are looked up by owner object and type, so only attachments stored against
            // this article with the KB article type id are listed.
            String where = String.Format("OBJ:{0},{1}", articleId, SVMConst.KBArticleTypeId);
            List<DatabaseFile> fileInfos = service.ListFiles(where, null);
            // The array is sized from the list count and filled in order; an article with no files
            // yields an empty array, not null.
            AttachmentInfo[] result = new AttachmentInfo[fileInfos.Count];
            Int32 i = 0;
            foreach (DatabaseFile file in fileInfos) {
                AttachmentInfo attachment = new AttachmentInfo {
                    Size = file.ActualSize,
                    Url = String.Format("/SPS/Forms/AttachmentDownload.aspx?FileID={0}&FileName={1}&Action=Modify", file.FileGuid, file.Name),
                    FileName = file.Name
                };
                result[i] = attachment;
                i++;
            }
            return result;
        }
        /// <summary>
        /// Register the request for a new KB Article
        /// </summary>
        /// <param name="description">The description context for the new article</param>
        public void RequestNewKBArticle(string description) {
            // Null and empty are rejected alike, so a task is never filed without a description.
            if (String.IsNullOrEmpty(description)) {
                throw new ArgumentException("description");
            }
            ActivityTask task = new ActivityTask(Guid.NewGuid());

            // The new task is only persisted by Update below; the fields must be set on its
            // activity row before that call.
            SPSObject taskObject = task.CreateNew();

            var activityRow = taskObject["SPSActivityClassBase"];
            activityRow["Description"] = description;
            // Category and responsible role come from configuration, so the request lands in the
            // default task queue for that role.
            activityRow["Category"] = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultCategoryTasks;
            activityRow["RecipientRole"] = GeneralSettings.DefaultTaskResponsibleRole;
            activityRow["Subject"] = "Request new KB article";

            taskObject.Update();
        }
        /// <summary>
        /// Rate the KB Article
        /// </summary>
        /// <param name="info"></param>
        public void Rate(RatingInfo info) {
            Rate(info.Id, (Int32)info.Rate, info.Comments);
        }

        /// <summary>
        /// Rate the KB Article
        /// </summary>
        /// <param name="kbArticleID">The ID of the KB Article</param>
        /// <param name="rate">The given rate value</param>
        public void Rate(Guid kbArticleID, int rate, string comments) {
            // When rating is disabled in configuration the call returns silently, before any
            // argument check, so invalid input is not reported then.
            if (GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableKBArticleRating) {
                return;
            }
            if (kbArticleID == Guid.Empty) {
                throw new ArgumentException("KB Article Id is not defined");
            }
            // Accepted values are 0 to 5 inclusive, so 0 passes although the message names 1 to 5.
            if (rate < 0 || rate > 5) {
                throw new ArgumentOutOfRangeException("rate", "Rate is out of allowed range [1..5]");
            }

            RatingService service = new RatingService();
            service.Rate(
                "SVMKBArticleType",
                kbArticleID,
                rate,
                comments);
        }
        /// <summary>
        /// Run the Search query in KB
        /// </summary>
        /// <param name="userId">The ID of the user to perform the search with respect of his/her security settings and permissions</param>
        /// <param name="keyword">The keyword to search</param>
        /// <param name="condition">The search contidion for keyword</param>
        /// <param name="articleType">The type of the KB Article</param>
        /// <param name="excludeOldVersions">If true the search will be accurate to the latest version of the KB Article</param>
        /// <returns>The IDs of the KB Articles found for the specific criteria</returns>
        public Guid[] ExecuteSearchInPortal(Guid userId, string keyword, SearchCriteriaCondition condition, int articleType, bool excludeOldVersions) {
            KBSearchService service = new KBSearchService();
            return service.ExecuteSearchForPortalUser(userId, keyword, condition, articleType, excludeOldVersions);
        }
        /// <summary>
        /// Run the Search query in KB
        /// </summary>
        /// <param name="filters">The filters for the search</param>
        /// <returns>The KB Articles found for the specific criteria</returns>
        public KBSearchResultset ExecuteSearch(KBSearchAdvanced filters) {
            KBSearchService service = new KBSearchService();
            return service.Execute(filters);
        }

        public void ExpireArticle(Guid articleId) {
        }

        /// <summary>
        /// Creates a KB Articles
        /// </summary>
        /// <param name="info">The info about the KB Article to be created</param>
        /// <returns>The ID of the created KB Article</returns>
        public Guid CreateKBArticle(KBArticleInfo info) {
            KBArticle kba = new KBArticle();
            return kba.Create(info);
        }
        /// <summary>
        /// Gets the subset of the KBArticles modified from the search criteria
        /// </summary>
        /// <param name="request">The search request; its order definition must be in the form 'property, ASC' or 'property, DESC', its page index is zero-based</param>
        /// <returns>An array of KB Articles</returns>
        public KBArticlesSerachResponse GetKBArticlesAdvanced(KBArticlesSerachRequest request) {
            // Rating flag is read once so the select list and the row mapping agree on whether the
            // rating columns exist.
            bool isRatingEnabled = false == GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableKBArticleRating;
            if (request.UserId == Guid.Empty) {
                // With no user given, the current interactive user is used; this writes back into
                // the caller's request object.
                request.UserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }
            // The base expression applies visibility for the user; extra criteria are ANDed inside
            // parentheses so an OR in them cannot widen it.
            string where = KBArticleHelper.GetKBArticleBasicWhereExpression(request.UserId, request.SkipAudienceCheck);
            string expr = GetWhereExpression(request);
            if (false == String.IsNullOrEmpty(expr)) {
                where = where + " AND (" + expr + ")";
            }

            // Order text is split on commas and trimmed, so "Subject, ASC" becomes ["Subject",
            // "ASC"]; the default sorts by subject ascending.
            string sort = String.IsNullOrEmpty(request.OrderBy) ? "Subject, ASC" : request.OrderBy;

            string[] orderBy = sort.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orderBy.Length; ++i) {
                orderBy[i] = orderBy[i].Trim();
            }
            // A sort string made only of commas leaves no entries and is passed on as null.
            if (orderBy.Length == 0) {
                orderBy = null;
            }

            // With rating on, AllowRating is 1 only when the user neither created nor last revised
            // the article and has no rating on it yet.
            string select = isRatingEnabled ?
                    @"[Expression-ObjectID] as ObjectId, Subject, SolutionText, Solution, Type.DisplayString as TypeName,
										CreatedOn, ArticleID, T(SPSCommonClassBase).TypeID as TypeId, CreatedBy.LastName as CreatorLastName, CreatedBy.FirstName as CreatorFirstName" +
                        string.Format(@", T(SPSRatingSummaryClassBase)[Average] as RatingAverage,
											CASE WHEN (CreatedBy IS NULL OR CreatedBy <> '{0}') AND (LastRevisedBy IS NULL OR LastRevisedBy <> '{0}') AND NOT EXISTS(SUBQUERY(SPSRatingClassBase As R, R.ID, R.[Expression-ObjectID] = base.[Expression-ObjectID] AND R.User = '{0}')) THEN 1 ELSE 0 END as AllowRating", request.UserId) :
                    @"[Expression-ObjectID] as ObjectId, Subject, SolutionText, Solution, Type.DisplayString as TypeName,
										CreatedOn, ArticleID, T(SPSCommonClassBase).TypeID as TypeId, CreatedBy.LastName as CreatorLastName, CreatedBy.FirstName as CreatorFirstName";
            FragmentRequestBase articlesRequest;
            // Paging needs a positive page size and non-negative index; skip is size times index,
            // e.g. size 20, index 2 skips 40 rows.
            if (request.PageSize > 0 && request.PageIndex >= 0) {
                articlesRequest = new FragmentRequestBase(
                        SVMConst.KbArticleClassId,
                        ColumnSelectOption.List,
                        select,
                        request.PageSize,
                        request.PageSize * request.PageIndex,
                        orderBy);
            }
            else {
                articlesRequest = new FragmentRequestBase(
                        SVMConst.KbArticleClassId,
                        ColumnSelectOption.List,
                        select);
                // Without paging, the ordered extension with 0 and 0 still carries the sort order.
                articlesRequest.AddExtension(
                    new FragmentRequestExtensionOrdered(
                        0,
                        0,
                        orderBy));
            }

            articlesRequest.Where = where;
            articlesRequest.Load();

            // The projection is lazy; rows are read only when AddArticles enumerates it.
            var articles = articlesRequest.DataSet.Tables[articlesRequest.SelectTableName].Rows.Cast<System.Data.DataRow>().Select(row => new KBArticleData {
                AllowRating = isRatingEnabled ? ConvertHelper.ParseInt(row["AllowRating"]) : 0,
                CreatedOn = ConvertHelper.ParseDateTime(row["CreatedOn"]),
                RatingAverage = isRatingEnabled ? (float)ConvertHelper.ParseDouble(row["RatingAverage"], 0) : 0f,
                ArticleId = ConvertHelper.ParseString(row["ArticleId"]),
                Solution = ConvertHelper.ParseString(row["Solution"]),
                SolutionText = ConvertHelper.ParseString(row["SolutionText"]),
                Subject = ConvertHelper.ParseString(row["Subject"]),
                TypeId = ConvertHelper.ParseGuid(row["TypeId"]).ToString(),
                TypeName = ConvertHelper.ParseString(row["TypeName"]),
                ObjectId = ConvertHelper.ParseGuid(row["ObjectId"]),
                CreatorFirstName = ConvertHelper.ParseString(row["CreatorFirstName"]),
                CreatorLastName = ConvertHelper.ParseString(row["CreatorLastName"])
            });

            var response = new KBArticlesSerachResponse();
            response.AddArticles(articles);	// AddArticles just supports argument of typ IEnumerable		

            return response;
        }
        /// <summary>
        /// Gets a collection of the KBArticles modified by the search term
        /// </summary>
        /// <param name="searchTerm">The search term to be used</param>
        /// <returns>An array of KB Articles</returns>
        public KBArticlesSerachResponse GetKBArticles(string searchTerm) {
            var request = new KBArticlesSerachRequest {
                SearchTerm = searchTerm,
                SearchType = SearchCriteriaCondition.AllWords
            };
            return GetKBArticlesAdvanced(request);
        }

        /// <summary>
        /// Only one criterion is used, in this priority: article id, then search term, then article
        /// type; -1 means no type filter.
        /// </summary>
        string GetWhereExpression(KBArticlesSerachRequest request) {
            if (false == String.IsNullOrEmpty(request.ArticleId)) {
                // Single quotes are doubled so the id stays one quoted literal in the expression.
                return String.Format("ArticleID = '{0}'", request.ArticleId.Trim().Replace("'", "''"));
            }
            else if (false == String.IsNullOrEmpty(request.SearchTerm)) {
                Guid[] serachResult = ExecuteSearchInPortal(request.UserId, request.SearchTerm, request.SearchType, request.ArticleType, request.ExcludeOldVersions);
                if (serachResult.Length == 0) {
                    // An always-false condition makes an empty search return no articles instead
                    // of dropping the filter.
                    return "1 = 2";
                }
                else {
                    return AsqlHelper.BuildInCondition("ID", serachResult);
                }
            }
            else if (request.ArticleType != -1) {
                return String.Format("(Type = {0})", request.ArticleType);
            }
            return String.Empty;
        }
        /// <summary>
        /// Sends `KB proposal` to the provided email.
        /// </summary>
        /// <param name="email"><see cref="talnerex.SPS.Contracts.ServiceManager.DataContracts.KbEmailInfo">KB Email Info</see></param>
        /// <remarks>Please make sure that the KbEmailInfo.KbObjId and KbEmailInfo.EmailTo properties are defined, so the email can be composed and sent.</remarks>
        public void SendKbArticle(KbEmailInfo email) {

            // The portal link is only built when requested; it is set on the passed object before
            // sending.
            if (email.AddLinkToPortal) {

                email.KbUrl = URLHelper.GetKbaPreviewUrl(email.KbObjId);
            }

            KbEmailNotification.Instance.SendEmail(email);
        }
    }
}
