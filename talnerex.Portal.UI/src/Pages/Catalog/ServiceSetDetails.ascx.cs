using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Catalog
{
    /// <summary>
    /// The parts of a combined service (set, bundle, configuration group) on the service details
    /// page, one row each under its group, indented by nesting level: a check box (a radio button
    /// in a group of alternatives) checked for preselected and mandatory parts, fixed for mandatory
    /// ones and for a booking, the name and, when prices are shown, the price. The tree is set by
    /// ServiceDetailsItems from the service details; for a booking (BookingID) it is loaded here from
    /// the booking and its child bookings.
    /// </summary>
    public class ServiceSetDetails : BaseUserControl
    {
        protected HtmlTable serviceSetTable;

        public CombinedServiceInfo CombinedServiceInfo { get; set; }

        public override HtmlTable MainTableControl
        {
            get { return serviceSetTable; }
        }

        public Guid BookingId
        {
            get { return ConvertHelper.ParseGuid(Request["BookingID"], Guid.Empty); }
        }

        /// <summary>
        /// True when a part that is not hidden, at any depth, has a price.
        /// </summary>
        public bool HasServicesWithPrice
        {
            get { return CombinedServiceInfo != null && HasPricedElements(CombinedServiceInfo.ChildElements); }
        }

        private static bool HasPricedElements(IEnumerable<CombinedServiceInfo> elements)
        {
            return elements != null && elements.Any(s => !s.Hidden && (s.Price > 0 || HasPricedElements(s.ChildElements)));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Before the details control's PreRender, which puts the booked prices on this tree.
            if (CombinedServiceInfo == null && BookingId != Guid.Empty)
            {
                CombinedServiceInfo bookedService = null;
                Components.Order.GetBookingInfo(new List<Guid> { BookingId }, null, ref bookedService);
                CombinedServiceInfo = bookedService;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            serviceSetTable.Rows.Clear();
            if (CombinedServiceInfo != null)
            {
                AddRows(CombinedServiceInfo.ChildElements, BookingId != Guid.Empty);
            }
            Visible = serviceSetTable.Rows.Count > 0;
        }

        private void AddRows(List<CombinedServiceInfo> elements, bool isBooking)
        {
            if (elements == null)
            {
                return;
            }
            bool showPrices = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
            string groupName = null;
            foreach (CombinedServiceInfo element in elements.Where(s => !s.Hidden).OrderBy(s => s.Group).ThenBy(s => s.PositionInGroup))
            {
                if (!string.IsNullOrEmpty(element.GroupName) && element.GroupName != groupName)
                {
                    HtmlTableRow groupRow = new HtmlTableRow();
                    groupRow.Cells.Add(new HtmlTableCell { ColSpan = 3, InnerText = element.GroupName });
                    groupRow.Attributes["class"] = "serviceSetGroup";
                    serviceSetTable.Rows.Add(groupRow);
                }
                groupName = element.GroupName;

                HtmlInputControl selector = element.IsAlternativeSet ? (HtmlInputControl)new HtmlInputRadioButton { Checked = element.IsPreselected || element.OrderIsMandatory }
                    : new HtmlInputCheckBox { Checked = element.IsPreselected || element.OrderIsMandatory };
                selector.Name = "serviceSetGroup_" + element.ServiceGroupId;
                selector.Value = element.ID.ToString();
                selector.Disabled = isBooking || element.OrderIsMandatory;
                selector.Attributes["serviceId"] = element.ID.ToString();
                selector.Attributes["groupId"] = element.ServiceGroupId.ToString();

                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell selectorCell = new HtmlTableCell();
                selectorCell.Controls.Add(selector);
                row.Cells.Add(selectorCell);
                HtmlTableCell nameCell = new HtmlTableCell { InnerText = element.ServiceFullName ?? element.ServicePortalName ?? element.ServiceName };
                nameCell.Style["padding-left"] = (Math.Max(element.NestingLevel - 1, 0) * 16) + "px";
                row.Cells.Add(nameCell);
                string priceText = showPrices && !element.PricesHidden && element.Price > 0
                    ? string.Format("{0} {1}", DataHelper.FormatPrice(element.Price, element.Catalog != null ? element.Catalog.CurrencyID : Guid.Empty), element.PaymentMethodDisplayString).Trim()
                    : string.Empty;
                row.Cells.Add(new HtmlTableCell { InnerText = priceText });
                serviceSetTable.Rows.Add(row);

                AddRows(element.ChildElements, isBooking);
            }
        }
    }
}
