namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// State (SPSCommonClassBase.State) of a service: 1012 is active (ArticleState.BvActive).
    /// </summary>
    public enum SPSCommonState
    {
        Active = ArticleState.BvActive
    }
}
