/*
 * Distinguishes a main toolbar from a sub toolbar by style.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Toolbars
{
    public enum ToolbarStyle
    {
        MainToolbar,
        SubToolbar
    }
}
