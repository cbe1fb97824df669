/*
 * Adds a name and an argument key to PickupReference, and uses the name alone as its text form.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public class InputVariablePickupReference : PickupReference
    {
        public string Name { get; set; }
        public string ArgumentKey { get; set; }

        public override string ToString()
        {
            // Gives null when Name was never set.
            return Name;
        }
    }
}
