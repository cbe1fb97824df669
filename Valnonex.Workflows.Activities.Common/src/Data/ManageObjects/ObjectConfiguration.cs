/*
 * Root of an object-management setup: the list of fragments it configures.
 */
using System.Collections.Generic;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class ObjectConfiguration
    {
        public IList<BaseFragment> Fragments { get; set; }
    }
}
