/*
 * Plain data holder with three Guid values and an integer state, without any behavior.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components
{
    internal class ProcessObjectInfo
    {
        public Guid ObjectId { get; set; }

        public Guid Id { get; set; }

        public int State { get; set; }

        public Guid TypeId { get; set; }
    }
}
