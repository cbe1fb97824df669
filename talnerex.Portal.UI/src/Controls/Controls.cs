/*
 * Enumerations for confirmation message kinds, header tab side, and where a paged list's pager
 * appears.
 */
namespace talnerex.Portal.UI.Controls
{
    public enum ConfirmationType
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Question = 3,
        Success = 4
    }

    public enum HeaderTabsPosition
    {
        Left = 0,
        Right = 1
    }

    public enum PagedDataListPagerPosition
    {
        Both = 0,
        Top = 1,
        Bottom = 2
    }

}
