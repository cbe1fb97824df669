/*
 * Flags that choose demand removal, creation, or both through All.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    [Flags]
    public enum DemandAction
    {
        Remove = 0x1,
        Create = 0x2,
        All = Remove | Create,
    }
}
