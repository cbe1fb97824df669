namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// State of a service (SPSArticleClassBase), stored as int in its SPSCommonClassBase State
    /// column. 1012 is the operational (active) state the portal checks elsewhere.
    /// </summary>
    public enum ArticleState
    {
        BvWaitingForApproval = 1011,
        BvActive = 1012,
        /// <summary>The active state under the names the catalog's details page uses.</summary>
        Approved = BvActive,
        Activated = BvActive
    }
}
