/*
 * A plain data holder for a license entry's ids and its optional parent id.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.License
{
    public class LicenseHierarchyInfo
    {
        public Guid Id { get; set; }
        public Guid AssigmentId { get; set; }
        public Guid? ParentId { get; set; }
        public string ItemId { get; set; }
    }
}
