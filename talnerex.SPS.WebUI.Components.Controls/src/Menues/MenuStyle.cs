/*
 * Distinguishes a main menu from a sub menu by style.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    public enum MenuStyle
    {
        MainMenu,
        SubMenu
    }
}
