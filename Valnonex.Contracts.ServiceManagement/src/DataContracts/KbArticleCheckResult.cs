/*
 * Object id and subject of an article returned by a check.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class KbArticleCheckResult
    {
        public Guid ObjectID { get; set; }
        public string Subject { get; set; }
    }
}
