/*
 * Add section of a multi fragment: the single fragments to add.
 */
using System.Collections.Generic;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class AddFragments
    {
        public IList<SingleFragment> Items { get; set; }
    }
}
