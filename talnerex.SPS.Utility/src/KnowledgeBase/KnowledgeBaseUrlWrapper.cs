/*
 * Supplies help URLs for knowledge base errors and warnings through one shared instance. Both
 * PrepareHelpUrl overloads ignore their argument and return the same constant, so every code,
 * every exception and a null argument all lead to one help page.
 */
namespace talnerex.SPS.Utility.KnowledgeBase
{
    using System;

    public sealed class KnowledgeBaseUrlWrapper : IKnowledgeBaseUrlWrapper
    {
        private const string NewHelpURI = "https://help.vendor.example/40Service_Management/010ServiceStore_Platform_Guide/020Installation_and_Setup/07_Troubleshooting";

        private static class SingletonProvider
        {
            internal static readonly KnowledgeBaseUrlWrapper Instance = new KnowledgeBaseUrlWrapper();
        }

        public static KnowledgeBaseUrlWrapper Instance => SingletonProvider.Instance;

        public string PrepareHelpUrl(Exception exception)
        {
            return NewHelpURI;
        }

        public string PrepareHelpUrl(string knowledgeBaseId)
        {
            return NewHelpURI;
        }
    }
}
