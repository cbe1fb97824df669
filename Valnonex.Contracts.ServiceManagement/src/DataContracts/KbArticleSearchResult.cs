/*
 * Wraps found KB article items together with a constant ticket class name string that has no
 * setter.
 */
using Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class KbArticleSearchResult
{
    public KbArticleSearchResultItem[] KbArticles { get; set; }
    public string TicketClassName => "SVMKBArticleClassBase";
}
