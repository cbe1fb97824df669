/*
 * Abstract base that marks object references used for pickup and adds no members.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public abstract class PickupReference : ObjectReference {}
}
