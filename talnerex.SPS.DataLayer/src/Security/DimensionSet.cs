/*
 * Immutable set of three Guids, taken in the constructor and exposed read-only as OrgUnit,
 * Location and CostCenter.
 */
using System;

namespace talnerex.SPS.DataLayer.Security
{
    public class DimensionSet
    {
        public DimensionSet(Guid ou, Guid loc, Guid cc)
        {
            _ouId = ou;
            _locId = loc;
            _ccId = cc;
        }

        public Guid OrgUnit => _ouId;

        public Guid Location => _locId;

        public Guid CostCenter => _ccId;

        readonly Guid _ouId;
        readonly Guid _locId;
        readonly Guid _ccId;
    }
}
