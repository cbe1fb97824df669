/*
 * Holds the inputs of one approve or decline operation: the action, an argument string, the order
 * and booking ids, the reason and an attachment folder.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Pages;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.ServiceManager.Client;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
	public class ApproveDeclineParams
	{
		/// <summary>
		/// Not initialised, so it defaults to the enum's zero value. Every other field defaults to
		/// an empty string or an empty array rather than null.
		/// </summary>
		public ApproveDeclineAction Action;
		public string Arguments = string.Empty;
		public Guid[] OrderIDs = new Guid[0];
		public string Reason = string.Empty;
		public Guid[] BookingIDs = new Guid[0];
		public string AttachmentFolder = string.Empty;
	}
}
