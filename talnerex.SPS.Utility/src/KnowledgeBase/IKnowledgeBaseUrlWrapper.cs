namespace talnerex.SPS.Utility.KnowledgeBase
{
    using System;

    /// <summary>
    /// Builds the help link shown with a knowledge base error or warning.
    /// </summary>
    public interface IKnowledgeBaseUrlWrapper
    {
        string PrepareHelpUrl(Exception exception);

        string PrepareHelpUrl(string knowledgeBaseId);
    }

    public enum KnowledgeBaseWarningSeverityEnum
    {
        Information,
        Warning,
        Error
    }
}
