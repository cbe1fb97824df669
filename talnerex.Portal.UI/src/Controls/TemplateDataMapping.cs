/*
 * Pairs a list of type IDs with the DataTable holding rows of those types, which
 * MultiTemplatesGrid pages through and searches by object ID. Neither argument may be null, and
 * both are stored by reference.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace talnerex.Portal.UI.Controls
{
    public class TemplateDataMapping
    {
        private List<Guid> _typeIDs = new List<Guid>();
        private DataTable _data = null;

        public List<Guid> TypeIDs { get { return _typeIDs; } }

        public DataTable Data { get { return _data; } }

        public TemplateDataMapping(List<Guid> typeIDs, DataTable data)
        {
            if (typeIDs == null) throw new ArgumentNullException("typeIDs");
            if (data == null) throw new ArgumentNullException("data");

            _typeIDs = typeIDs;
            _data = data;
        }
    }
}
