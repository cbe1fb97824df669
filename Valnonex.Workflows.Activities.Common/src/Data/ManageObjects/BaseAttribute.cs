/*
 * Base of attribute settings: the attribute name and the operation to apply.
 */
namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public abstract class BaseAttribute
    {
        public string Name { get; set; }
        public AttributeOperation Operation { get; set; }
    }
}
