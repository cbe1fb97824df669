/*
 * Empty approvals tab that inherits all behaviour from PropertyDialogUserControlEx.
 */
namespace talnerex.Portal.WebUI.DlgControls.SPSSelfServiceOrderItemType
{
	using talnerex.SPS.WebUI.Components.Controls.Dialogs;

	public class Approvals : PropertyDialogUserControlEx
	{
	}
}
