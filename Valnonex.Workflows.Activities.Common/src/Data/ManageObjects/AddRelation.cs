/*
 * Lists the object references to relate when a relation attribute adds entries.
 */
using System.Collections.Generic;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class AddRelation
    {
        public IList<ObjectReference> RelatedObjects { get; set; }
    }
}
