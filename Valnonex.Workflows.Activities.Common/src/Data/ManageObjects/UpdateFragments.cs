/*
 * Update section: Configuration picks the fragments to target, and Attributes holds the changes
 * applied to them.
 */
using System.Collections.Generic;

using Valnonex.Contracts.Platform.Data;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class UpdateFragments
    {
        public UpdateRemoveConfiguration Configuration { get; set; }
        public IList<BaseAttribute> Attributes { get; set; }
    }
}
