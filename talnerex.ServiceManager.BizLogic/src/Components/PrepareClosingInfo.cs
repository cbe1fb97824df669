/*
 * Carries the options for closing: auto-close flag, reason and error codes, solution text and
 * HTML, and related article IDs.
 */
using System;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class PrepareClosingInfo
    {
        public PrepareClosingInfo()
        {
            // Recipient reset stays on unless a caller turns it off.
            ResetRecipient = true;
        }

        public bool IsAutoClose { get; set; }

        public int Reason { get; set; }

        public int ErrorType { get; set; }

        public bool ResetRecipient { get; set; }

        public string Solution { get; set; }

        public string SolutionHtml { get; set; }

        public Guid[] RelatedKBArticleIDs { get; set; }
    }
}
