/*
 * Relation attribute that adds objects through Add and picks the objects to drop through Remove's
 * selection settings.
 */
using Valnonex.Contracts.Platform.Data;
using Valnonex.Workflows.Activities.Common.Data;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class MultipleRelationAttribute : BaseAttribute
    {
        public AddRelation Add { get; set; }
        public UpdateRemoveConfiguration Remove { get; set; }
    }
    
}
