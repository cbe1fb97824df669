/*
 * Approve or decline one change or selected changes; None is the default zero value.
 */
namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public enum ApproveDeclineChangeAction
    {

        #region Enumerations

        None,
        ApproveChange,
        DeclineChange,
        ApproveSelectedChanges,
        DeclineSelectedChanges

        #endregion

    }
}
