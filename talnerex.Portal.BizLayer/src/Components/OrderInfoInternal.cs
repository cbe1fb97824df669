/*
 * Extends OrderInfo with fragment, org unit, location and ICACostCenterID identifiers, plus an
 * order type.
 */
using System;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;
using Valnonex.Resources;
using talnerex.Portal.BizLayer.Utility;

namespace talnerex.Portal.BizLayer.Components
{
    public class OrderInfoInternal : OrderInfo
    {
        public OrderInfoInternal()
        {
            // Every new instance starts as Request, so callers only set Type for other kinds, such
            // as Return.
            Type = SelfServiceOrderType.Request;
        }

        public Guid FragmentID { get; set; }

        public SelfServiceOrderType Type { get; set; }

        public Guid OrgUnitID { get; set; }

        public Guid LocationID { get; set; }

        public Guid ICACostCenterID { get; set; }
    }
}
