/*
 * Link to a related object: its id, a display title and a URL.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class RelatedObjectLink
    {
        public Guid Id { set; get; }
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
