/*
 * Declares service contracts only, with no behaviour of their own. There is one interface each for
 * tasks, workflow-started tasks, change requests, knowledge base articles and current
 * announcements. The methods take and return ids as Guid values or as the data contract types of
 * the DataContracts namespaces.
 */
using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle;

namespace talnerex.SPS.Contracts.ServiceManager.ServiceContracts
{
  /// <summary>Tasks: create and close.</summary>
  public interface ITaskService
  {
    /// <summary>
    /// This Close overload takes the closing values as separate arguments; the other overload
    /// bundles them in a TaskCloseInfo.
    /// </summary>
    Guid[] Close(Guid[] taskIds, string solution, int reason, bool sendMailToUsers, bool disableProceedWorkflow);

    Guid CreateTask(TaskInfo info);

    Guid[] Close(Guid[] taskIds, TaskCloseInfo info);
  }

  /// <summary>Tasks started by a workflow.</summary>
  public interface IWorkflowTaskService
  {
    void Close(Guid[] taskIds);
  }

  /// <summary>Change requests: create, close, withdraw, comment.</summary>
  public interface IChangeService
  {
    Guid[] Close(Guid[] changeIds, ChangeCloseInfo info);

    Guid CreateChange(ChangeInfo info);

    void Withdraw(Guid changeObjectId, string comments, bool journalEntryVisibleInPortal);

    void AddComment(Guid changeObjectId, string comment, bool visibleInPortal);

    void NotifyChangeRequestCreated(Guid changeId, Guid changeTemplateId);
  }

  /// <summary>Knowledge base articles: search, rate, request, expire, send.</summary>
  public interface IKBArticleService
  {
    void RequestNewKBArticle(string description);

    void Rate(RatingInfo info);

    /// <summary>
    /// This Rate overload takes the article id, the rating and the comments as separate arguments
    /// instead of a RatingInfo.
    /// </summary>
    void Rate(Guid kbArticleID, int rate, string comments);

    /// <summary>
    /// Returns only ids, while ExecuteSearch returns a KBSearchResultset built from a
    /// KBSearchAdvanced filter.
    /// </summary>
    Guid[] ExecuteSearchInPortal(Guid userId, string keyword, SearchCriteriaCondition condition, int articleType, bool excludeOldVersions);

    KBSearchResultset ExecuteSearch(KBSearchAdvanced filters);

    void ExpireArticle(Guid articleId);

    KBArticlesSerachResponse GetKBArticlesAdvanced(KBArticlesSerachRequest request);

    KBArticlesSerachResponse GetKBArticles(string searchTerm);

    void SendKbArticle(KbEmailInfo email);
  }

  /// <summary>Announcements shown to users now.</summary>
  public interface IAnnouncementService
  {
    Announcement[] GetCurrentAnnouncements(string additionalFilter);
  }
}
