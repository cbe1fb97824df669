/*
 * Pairs a list of type IDs with the URL of the grid template control that MultiTemplatesGrid loads
 * for them. The list must not be null, and the URL must not be null or empty.
 */
using System;
using System.Collections.Generic;

namespace talnerex.Portal.UI.Controls
{
    public class TemplateUrlMapping
    {
        private List<Guid> _typeIDs = new List<Guid>();
        private string _url = string.Empty;

        public List<Guid> TypeIDs { get { return _typeIDs; } }

        public string Url { get { return _url; } }

        public TemplateUrlMapping(List<Guid> typeIDs, string url)
        {
            if (typeIDs == null) throw new ArgumentNullException("typeIDs");
            if (string.IsNullOrEmpty(url)) throw new ArgumentNullException("data");

            _typeIDs = typeIDs;
            _url = url;
        }
    }
}
