/*
 * A pickup reference holding a fixed value, shown to users as its DisplayString.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public class StaticPickupReference : PickupReference
    {
        public object Value { get; set; }
        public string DisplayString { get; set; }

        public override string ToString()
        {
            return DisplayString;
        }
    }
}
