/*
 * Shows general data for one mobile device from its bound row. At PreRenderComplete it sets the
 * device image and the yes/no texts for enrolled and compromised. At load it hides the rows of
 * MDM-specific fields when the MDM certificate check fails.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class MobileDeviceGeneralInfo : BaseMobileDeviceUserControl
	{
		protected HtmlTable MainTable;

		protected System.Web.UI.WebControls.Image MobileDeviceImage;

		protected HtmlTableCell enrolledCell;

		protected HtmlTableCell compromisedCell;

		protected HtmlTableRow InvNumberLiabilityTableRow;

		protected HtmlTableRow LocationPathManagementTypeTableRow;

		protected HtmlTableCell UUIDLabelTableCell;

		protected HtmlTableCell UUIDValueTableCell;

		protected HtmlTableRow LastSeenLastScanTableRow;

		protected HtmlTableRow LastImportTableRow;

		protected HtmlTableRow EnrolledIsCompromisedTableRow;

		public override HtmlTable MainTableControl => MainTable;

		protected override void OnInit(EventArgs e)
		{
			// Defers filling the values until PreRender has finished for the whole page.
			base.Page.PreRenderComplete += PagePreRenderComplete;
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			InitVisibilityOfMDMAttributes();
			base.OnLoad(e);
		}

		private void PagePreRenderComplete(object sender, EventArgs e)
		{
			string imageName = GetValue("ImageName");
			if (!string.IsNullOrEmpty(imageName))
			{
				// Without an image name, the image keeps the URL from its markup.
				MobileDeviceImage.ImageUrl = ResolveUrl($"~/Images/{imageName}");
			}
			string typeName = "SPSGeneralPickupYesNo";
			string noText = PickupHelper.GetDisplayString(typeName, 0);
			string yesText = PickupHelper.GetDisplayString(typeName, 1);
			// Only the value 1 shows the yes text; any other value shows the no text.
			enrolledCell.InnerText = ((GetValue<int>("IsEnrolled") == 1) ? yesText : noText);
			compromisedCell.InnerText = ((GetValue<int>("IsCompromised") == 1) ? yesText : noText);
		}

		private void InitVisibilityOfMDMAttributes()
		{
			// Rows are only ever hidden here; with a valid certificate they keep their markup
			// visibility.
			if (!CertificateValidator.IsMDMCertificateValid())
			{
				InvNumberLiabilityTableRow.Visible = false;
				LocationPathManagementTypeTableRow.Visible = false;
				UUIDLabelTableCell.Visible = false;
				UUIDValueTableCell.Visible = false;
				LastSeenLastScanTableRow.Visible = false;
				LastImportTableRow.Visible = false;
				EnrolledIsCompromisedTableRow.Visible = false;
			}
		}
	}
}
