namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Type of a knowledge base article; searches take it as the int value of the article's Type.
    /// </summary>
    public enum KBArticleType
    {
    }
}
