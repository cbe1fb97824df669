/*
 * Repair wizard's first page reuses the unassign-services first page unchanged.
 */
using talnerex.Portal.BizLayer;

namespace talnerex.Portal.WebUI.Wizards.RepairServices
{
	public class FirstPage : Wizards.UnassignServices.FirstPage
	{
	}
}
