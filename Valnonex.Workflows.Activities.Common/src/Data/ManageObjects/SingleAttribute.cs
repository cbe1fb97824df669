/*
 * Attribute set from one ObjectReference of any kind: static, query, dynamic or input variable.
 */
namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class SingleAttribute : BaseAttribute
    {
        public ObjectReference ObjectReference { get; set; }
    }
}
