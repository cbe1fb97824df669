/*
 * Contract that answers a data query request with a list of Guid pairs.
 */
using System;
using System.Collections.Generic;
using Valnonex.Pandora.Contracts.DataQuery;

namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
    public interface IDataQueryDirectService
    {
        IList<(Guid, Guid)> GetData( DataQueryRequestInfo request );
    }
}
