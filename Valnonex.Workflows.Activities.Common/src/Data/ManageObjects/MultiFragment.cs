/*
 * Fragment with separate add, update and remove sections. None is created by default, so each may
 * be null.
 */
using Valnonex.Contracts.Platform.Data;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class MultiFragment : BaseFragment
    {
        public AddFragments AddFragments { get; set; }
        public UpdateFragments UpdateFragments { get; set; }
        public RemoveFragments RemoveFragments { get; set; }
    }
}
