/*
 * Single sort order; PickupItemsProvider then sorts by DisplayExpression.
 */
namespace talnerex.SPS.WebUI.Components.Utility
{
    public enum PickupSortType
    {
        DisplayString
    }
}
