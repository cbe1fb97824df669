namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// How the words of a full-text search are combined. AllWords and All search for all words
    /// (And); Phrase searches the whole text as one term (Coordinated).
    /// </summary>
    public enum SearchCriteriaCondition
    {
        And = 0,
        Or = 1,
        Coordinated = 2,
        OnlyCriteria = 3,
        InFLECTIONAL = 4,
        AllWords = And,
        All = And,
        Phrase = Coordinated
    }
}
