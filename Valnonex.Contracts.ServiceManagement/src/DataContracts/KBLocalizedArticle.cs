/*
 * One language version of an article: its locale id, language title and id, subject and solution
 * text.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class KBLocalizedArticle
    {
        public int Lcid { get; set; }

        public string LanguageTitle { get; set; }

        public Guid LanguageId { get; set; }

        public string Subject { get; set; }

        public string Solution { get; set; }
    }
}
