/*
 * Paging, sorting, filtering and search inputs for a portal KB article search; the nullable
 * context marks which strings may be null.
 */
#nullable enable
using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  public class KbArticleSearchPortalRequest
  {
    /// <summary>
    /// PageIndex and PageSize have no initializers, so both start at 0.
    /// </summary>
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public string? OrderBy { get; set; }
    public string? SearchExpression { get; set; }
    public Guid CategoryId { get; set; } = Guid.Empty;
    public string? WhereExpression { get; set; }
    public string? ArticleId { get; set; }
    public int ArticleType { get; set; }
    public bool IsExcludeOldArticles { get; set; }
    public SearchCriteriaCondition SearchCondition { get; set; }
  }
}
