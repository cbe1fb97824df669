using System.ComponentModel;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  public class FullTextSearchRequest
  {
    /// <summary>
    /// DefaultValue is only metadata and does not set the property. The initializer sets Operator
    /// to And.
    /// </summary>
    [DefaultValue(SearchLogicalOperator.And)]
    public SearchLogicalOperator Operator { get; set; } = SearchLogicalOperator.And;

    /// <summary>
    /// The 100-character limit is enforced only where StringValidation is checked.
    /// </summary>
    [StringValidation(MaxLength = 100)]
    public string Text { get; set; }

    public bool ConsiderArchivedData { get; set; }

    public int MaxItemsCount { get; set; }

    /// <summary>
    /// Search in titles of description, solution fields
    /// </summary>
    [DefaultValue(SearchCriteriaCondition.All)]
    public SearchCriteriaCondition MatchOptions { get; set; } = SearchCriteriaCondition.All;
  }
}
