/*
 * Attribute set from a PickupReference, where SingleAttribute uses an ObjectReference.
 */
namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class PickupAttribute : BaseAttribute
    {
        public PickupReference ObjectReference { get; set; }

    }
}
