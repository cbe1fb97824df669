/*
 * Builds a report gallery page: on load it fetches the reports matching a fixed filter, wraps each
 * one as a content item, and lays them out as tiles in an HTML table. Items that fail to convert
 * are dropped, and the rest are sorted by title. The table is placed two tiles per row, with
 * spacer rows between rows, and is added to the placeholder before the base OnLoad runs. Each
 * tile's link opens its report URL in a new browser window.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using re = talnerex.SPS.WebUI.Components.Controls.Reports;
using q = talnerex.SPS.WebUI.Components.Controls.Quickstart;
using urlformatter = talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters;
using Converter=System.Converter<talnerex.SPS.WebUI.Components.ReportingService2008.CatalogItem, talnerex.SPS.WebUI.Components.Controls.Quickstart.ContentItem>;
using System.Web.UI.WebControls;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public partial class Reports : BasePage
    {
        /// <summary>
        /// Passed to ReportHelper.GetReports to choose which catalog items appear.
        /// </summary>
        private const string ReportFilter = "Service Portal";
        /// <summary>
        /// Parsed into a Guid and handed to every ReportContentItem.
        /// </summary>
        private const string ReportParameter = "fd6d1195-074d-43bb-9dca-bebb2191c8a2";

        public override Guid TabulatorId
        {
            get { return Constants.TabulatorId_Reports; }
        }

        protected override void OnLoad(EventArgs e)
        {
            MainPlaceHolder.Controls.Add(GenerateQuckStartPanels());
            base.OnLoad(e);
        }

        public Control GenerateQuckStartPanels()
        {
            HtmlTable table = new HtmlTable();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Border = 0;
            table.Width = "100%";

            List<q.ContentItem> contentItems = new List<q.ContentItem>();

                GetReports(contentItems);
            
            GenerateQuickStartControls(table.Rows, contentItems);

            return table;
        }

        private static void GetReports(List<q.ContentItem> contentItems)
        {
            // Any exception while wrapping a catalog item yields null instead of failing the page;
            // those nulls are removed just below.
            Converter contentItem = delegate(talnerex.SPS.WebUI.Components.ReportingService2008.CatalogItem item)
            {
                try
                {
                    return new q.ReportContentItem(item,
                        new Guid(Reports.ReportParameter));
                }
                catch
                {
                }

                return null;
            };
            var items = new re.ReportHelper().GetReports(ReportFilter);

            contentItems.AddRange(Array.ConvertAll(items, contentItem));
            contentItems.RemoveAll(delegate(q.ContentItem item)
            {
                return item == null;
            });

            // Orders tiles by culture-sensitive title comparison, so placement is alphabetical
            // left to right, top to bottom.
            contentItems.Sort(delegate(q.ContentItem left, q.ContentItem right)
            {
                return left.Title.CompareTo(right.Title);
            });
        }

        private static void GenerateQuickStartControls(HtmlTableRowCollection parentRows, IList<q.ContentItem> contentItems)
        {
            // With no reports, no rows are created and the page shows an empty table.
            if (contentItems == null || contentItems.Count == 0)
                return;

            int rowCount;

            // This is count/2 rounded up: 5 reports give 3 rows with the last right cell left
            // empty, and 4 give 2 rows.
            if (contentItems.Count % 2 == 1)
            {
                rowCount = (contentItems.Count + 1) / 2;
            }
            else
            {
                rowCount = contentItems.Count / 2;
            }

            int contentItemCounter = 0;
            for (int rowCounter = 0; rowCounter < rowCount; rowCounter++)
            {
                HtmlTableRow contentRow;
                HtmlTableCell cell;

                // A 10-high spacer row whose one cell spans the three columns separates content
                // rows; none is placed before the first row.
                if (rowCounter != 0)
                {
                    parentRows.Add(contentRow = new HtmlTableRow());
                    contentRow.Height = "10";

                    contentRow.Cells.Add(cell = new HtmlTableCell());
                    cell.ColSpan = 3;
                }

                // Each content row has a left tile cell, a separator cell and a right tile cell,
                // and the counter fills them in sorted order.
                parentRows.Add(contentRow = new HtmlTableRow());

                contentRow.Cells.Add(cell = new HtmlTableCell());
                cell.Attributes.Add("class", "homepageQuickStarCellContainer");
                if (contentItemCounter < contentItems.Count)
                {
                    QuickStartReport control = Reports.FillReportControl(contentItems[contentItemCounter]);
                    cell.Controls.Add(control);
                    contentItemCounter++;
                }

                contentRow.Cells.Add(cell = new HtmlTableCell());
                cell.Attributes.Add("class", "homepageQuickStarCellSeparator");

                contentRow.Cells.Add(cell = new HtmlTableCell());
                cell.Attributes.Add("class", "homepageQuickStarCellContainer");
                if (contentItemCounter < contentItems.Count)
                {
                    QuickStartReport control = Reports.FillReportControl(contentItems[contentItemCounter]);
                    // Only the right-hand tile is stretched to the full cell height.
                    control.Height = Unit.Percentage(100);
                    cell.Controls.Add(control);
                    contentItemCounter++;
                }
            }
        }

        public static QuickStartReport FillReportControl(q.ContentItem contentItem)
        {
            QuickStartReport controlToFill = new QuickStartReport();

            // The link is a javascript: URL that opens a 1024x768 resizable window without
            // toolbar, menu or location bar, with "&report:IsPortal=true" appended to the
            // formatter's URL.
            controlToFill.Link = String.Format(
                "javascript:window.open('{0}', '_blank', 'width=1024, height=768, status=yes, toolbar=no, menubar=no, location=no, resizable=yes')",
                new urlformatter.ReportFormatter(contentItem).GetUrl() + "&report:IsPortal=true" );

            controlToFill.ImageUrl = contentItem.ImgPath;
            controlToFill.Name = contentItem.Title;
            controlToFill.HeaderText = contentItem.Title;
            controlToFill.Description = contentItem.Description;
 
            return controlToFill;
        }
    }
}
