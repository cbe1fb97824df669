using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.GridTemplates
{
    /// <summary>
    /// List item of a hardware asset of the user (HardwaresList): its image, name, type, model,
    /// state and location; computers and mobile devices link to their details page. A mobile device
    /// managed by a mobile device management location (MDMLocationDataRow: MDMProtocol, MDMHost,
    /// MDMPort) also links to that location's self service.
    /// </summary>
    public class HardwareItemTemplate : BaseGridTemplate
    {
        /// <summary>AssetTypeOrder of computers and of mobile devices (WorkplaceHelper.GetHardwareListAdditionalColumns).</summary>
        private const int ComputerOrder = 0;
        private const int MobileOrder = 5;

        public HtmlTable mainTable;
        public HtmlTableCell buttonsContainer;
        public HtmlTableCell titleCell;
        public HtmlTableCell descriptionCell;
        public Image hardwareImage;
        public HtmlAnchor mdmLink;
        public PortalButton DetailsButton;

        public override HtmlTable MainTableControl { get { return mainTable; } }
        public override Control ButtonsContainer { get { return buttonsContainer; } }

        /// <summary>The mobile device management location of the asset; null for other assets.</summary>
        public DataRow MDMLocationDataRow { get; set; }

        protected override void InitControls()
        {
            titleCell.InnerHtml = GetValue("AssetName");
            var lines = new List<string>();
            foreach (string line in new[] { GetValue("AssetType"), (GetValue("ManufacturerDisplayName") + " " + GetValue("SKUModel")).Trim(), GetValue("HardwareState"), GetValue("LocationName") })
            {
                if (!string.IsNullOrEmpty(line))
                    lines.Add(line);
            }
            descriptionCell.InnerHtml = string.Join("<br/>", lines.ToArray());

            string image = GetValue("AssetSubTypeImage", false);
            hardwareImage.Visible = !string.IsNullOrEmpty(image);
            hardwareImage.ImageUrl = image;

            mdmLink.Visible = MDMLocationDataRow != null;
            if (MDMLocationDataRow != null)
            {
                string port = ConvertHelper.ParseString(MDMLocationDataRow["MDMPort"], string.Empty);
                mdmLink.HRef = string.Format("{0}://{1}{2}", ConvertHelper.ParseString(MDMLocationDataRow["MDMProtocol"], "https"),
                    ConvertHelper.ParseString(MDMLocationDataRow["MDMHost"], string.Empty), string.IsNullOrEmpty(port) ? string.Empty : ":" + port);
                mdmLink.InnerText = GetPageString("MDMSelfService");
            }

            base.InitControls();
        }

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            Guid assetId = GetValue<Guid>("ID");
            int order = GetValue<int>("AssetTypeOrder");
            DetailsButton.Visible = assetId != Guid.Empty && (order == ComputerOrder || order == MobileOrder);
            if (DetailsButton.Visible)
            {
                DetailsButton.NavigateUrl = order == ComputerOrder
                    ? ResolveUrl("~/Portal/Pages/Workplace/ComputerDetails.aspx?ComputerID=" + assetId)
                    : ResolveUrl("~/Portal/Pages/Workplace/MobileDeviceDetails.aspx?MobileDeviceID=" + assetId);
                ItemTemplateButtonsColorPriority.Add(DetailsButton, 1);
            }
        }
    }
}
