/*
 * Repair wizard's third page: the unassign-services third page, with both delivery options
 * relabelled from this page's strings.
 */
using System.Web.UI.WebControls;

using talnerex.Portal.BizLayer;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;

namespace talnerex.Portal.WebUI.Wizards.RepairServices
{
	public class ThirdPage : Wizards.UnassignServices.ThirdPage
	{
		protected override void InitLabels()
		{
			base.InitLabels();

			this.DeliveryToRecipient.Text = GetPageString("DeliveryToRecipient");
			DeliveryToAddress.Text = GetPageString("DeliveryToAddress");
		}
	}
}
