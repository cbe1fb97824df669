/*
 * Bundles a fragment SQL text and a batch SQL text with the query parameters that the given
 * SPSParameterCollection writes into a private list at construction. Callers see that list only
 * through a read-only wrapper, so they cannot add or remove entries.
 */
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;

namespace talnerex.SPS.DataLayer.Persistence
{
    public class RequestSql
    {
        private readonly string _sqlRequestText;
        private readonly string _batchRequestText;
        private readonly List<QueryParameter> _parameters = new List<QueryParameter>();

        internal RequestSql(string sqlRequestText, string batchRequestText, SPSParameterCollection spsParameters)
        {
            _sqlRequestText = sqlRequestText;
            _batchRequestText = batchRequestText;

            spsParameters.FillParameterList(_parameters);
        }

        public string FragmentRequestText => _sqlRequestText;
        public string BatchRequestText    => _batchRequestText;

        /// <summary>
        /// AsReadOnly wraps the private list rather than copying it, and each read of this property
        /// returns a new wrapper.
        /// </summary>
        public IList<QueryParameter> QueryParameters => _parameters.AsReadOnly();
    }
}
