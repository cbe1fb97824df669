/*
 * Category dialog control that adds nothing to CategoryBase's registered save hook.
 */
namespace talnerex.Portal.WebUI.DlgControls.SPSArticleCategoryType
{
	public class Services : CategoryBase
	{
	}
}
