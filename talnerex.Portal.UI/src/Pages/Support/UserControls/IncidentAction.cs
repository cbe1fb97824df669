/*
 * Distinguishes New from Edit; New is the default zero value.
 */
namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public enum IncidentAction
    {
        New,
        Edit
    }
}
