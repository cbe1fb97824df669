/*
 * Holds three ways to pick targets: an all-objects flag, a filter expression and a list of
 * referenced objects.
 */
using System.Collections.Generic;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class UpdateRemoveConfiguration
    {
        public bool AllObjects { get; set; }
        public ObjectExpression Filter { get; set; }
        public IEnumerable<ObjectReference> ReferencedObjects { get; set; }
    }
}
