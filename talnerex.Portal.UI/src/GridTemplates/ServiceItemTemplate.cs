using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.GridTemplates
{
    /// <summary>
    /// List item of a service in the catalog and the portal search: its image, name, description
    /// (links removed) and, when the catalog shows prices, how it is paid; it links to the service's
    /// details page, which is where it is ordered. A catalog list in preview mode offers no link.
    /// </summary>
    public class ServiceItemTemplate : BaseGridTemplate
    {
        public HtmlTable mainTable;
        public HtmlTableCell buttonsContainer;
        public HtmlTableCell titleCell;
        public HtmlTableCell descriptionCell;
        public HtmlTableCell priceCell;
        public Image serviceImage;
        public PortalButton DetailsButton;

        public override HtmlTable MainTableControl { get { return mainTable; } }
        public override Control ButtonsContainer { get { return buttonsContainer; } }

        protected override void InitControls()
        {
            titleCell.InnerHtml = GetValue("ServiceName");
            descriptionCell.InnerHtml = CatalogHelper.RemoveHrefFromString(GetValue("ServiceDescription", false));

            string image = GetValue("SSPImagePath", false);
            serviceImage.Visible = !string.IsNullOrEmpty(image);
            serviceImage.ImageUrl = image;

            var price = new List<string>();
            if (GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices)
            {
                foreach (string text in new[] { GetValue("PaymentMethodDisplay"), GetValue("PaymentCycleDisplay") })
                {
                    if (!string.IsNullOrEmpty(text))
                        price.Add(text);
                }
            }
            priceCell.InnerHtml = string.Join(", ", price.ToArray());

            base.InitControls();
        }

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            var catalogList = ListControl as CatalogList;
            Guid serviceId = GetValue<Guid>("ID");
            DetailsButton.Visible = serviceId != Guid.Empty && (catalogList == null || !catalogList.IsPreviewMode);
            if (DetailsButton.Visible)
            {
                var page = Page as BasePage;
                DetailsButton.NavigateUrl = CatalogHelper.GetServiceDetailsUrl(Page, serviceId, page != null ? page.TabulatorId : Guid.Empty, null);
                ItemTemplateButtonsColorPriority.Add(DetailsButton, 1);
            }
        }
    }
}
