/*
 * Remove section, whose Configuration chooses which fragments are removed.
 */
using Valnonex.Contracts.Platform.Data;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class RemoveFragments
    {
        public UpdateRemoveConfiguration Configuration { get; set; }
    }
}
