/*
 * Empty BasePage subclass that adds nothing to the inherited page.
 */
namespace talnerex.Portal.UI.Pages.CustomForm
{
    public class StaticContentContainer : BasePage
    {

    }
}
