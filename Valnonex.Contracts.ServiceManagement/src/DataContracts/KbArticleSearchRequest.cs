/*
 * Full-text search request for KB articles, with optional filters on type, keywords, number,
 * subject, category, application, state and SSP publication.
 */
using System;
using System.ComponentModel;
using Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class KbArticleSearchRequest : FullTextSearchRequest
{
    /// <summary>
    /// Expression-bodied with no setter, so each read builds the same fixed Guid.
    /// </summary>
    public Guid TypeId => new Guid("0a6a2d09-ed94-4738-8773-54a96981f8c2");
    public KBArticleType? Type { get; set; }
    public bool TypeNotSet { get; set; }
    public string Keywords { get; set; }
    public string TicketNumber { get; set; }
    public string Subject { get; set; }
    public string CategoryName { get; set; }
    public string ApplicationName { get; set; }
    /// <summary>
    /// DefaultValue here and on ExcludeOldVersions is metadata only; a new instance holds State 0
    /// and ExcludeOldVersions false until assigned.
    /// </summary>
    [DefaultValue(-1)]
    public int State { get; set; }
    [DefaultValue(true)]
    public bool ExcludeOldVersions { get; set; }
    public bool OnlyPublishedToSSP { get; set; }
}
