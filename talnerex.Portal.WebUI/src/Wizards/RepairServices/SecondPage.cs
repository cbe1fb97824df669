/*
 * Repair wizard's second page: the unassign-services selection page, limited to repair-order
 * bookings, with its required-services check turned off.
 */
using System;

using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;

namespace talnerex.Portal.WebUI.Wizards.RepairServices
{
	public class SecondPage : Wizards.UnassignServices.SecondPage
	{
		public override string AdditionalWhereExpression
		{
			get { return OrderHelper.GetAdditionalWhereForOrderType(SelfServiceOrderType.Repair); }
		}

		protected override void OnInit(EventArgs e)
		{
            // ignore active bookings check
            CheckRequiredServices = false;

			// Set before base.OnInit so the base initialization already sees it.
			base.OnInit(e);
		}
	}
}
