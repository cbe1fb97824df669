/*
 * Renders the home page as a table built on load: a first row holding an announcement ticker that
 * spans two columns, then rows of quick-start controls, two per row. GenerateQuckStartPanels
 * fetches tabulators and announcements from QuickStartHelper and configures the ticker from the
 * global service catalog configuration. It then passes the table's row collection to
 * GenerateQuickStartControls, which appends the quick-start rows after the announcement row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.Contracts;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Components;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using System.Web.UI.HtmlControls;
using talnerex.SPS.Security;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.SecurePages
{
	public class HomepageQuickStart : BasePage
    {
		public override Guid TabulatorId
		{
			get
			{
				 return Constants.TabulatorId_Homepage;
			}
		}
        protected System.Web.UI.WebControls.PlaceHolder mainPlaceHolder;
		protected override void OnLoad(EventArgs e)
		{
			// The table is added before base.OnLoad runs, so the generated controls are already in
			// the tree when the base load logic executes.
			mainPlaceHolder.Controls.Add(GenerateQuckStartPanels());
            base.OnLoad(e);
		}
		public Control GenerateQuckStartPanels()
		{
			HtmlTable maintTable = new HtmlTable();
			maintTable.Attributes["class"] = "homePageQuickStartMainTable";

			HtmlTableRow firstTableRow = new HtmlTableRow();
			maintTable.Rows.Add(firstTableRow);

			TabulatorInfo[] quickStartTabulators = QuickStartHelper.GetQuickStartTabulators(); 
			AnnouncementInfo[] announcements = QuickStartHelper.GetAnnouncements();

			HtmlTableCell announcementCell = new HtmlTableCell();
			firstTableRow.Cells.Add(announcementCell);
			announcementCell.ColSpan = 2;
			announcementCell.Attributes["class"] = "homePageAnnouncementCell";
			Announcement announcementControl = new Announcement();
			announcementControl.EmptyListMessageResourceID = "Announcement_EmptyMessage";
			announcementControl.EmptyListImageUrl = "~/Images/Icons/48x48/information2.png";
			announcementCell.Controls.Add(announcementControl);
			announcementControl.HeaderText = GetPageString("Announcement");
			announcementControl.Announcements = announcements;
			// Converts the configured display duration to milliseconds by multiplying by 1000, so
			// 5 becomes 5000.
			announcementControl.MillisecondsBetweenAnnouncements = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AnnouncementDisplayDuration * 1000;
			// Hiding this row hides only the ticker; the quick-start rows added below are still
			// shown.
			firstTableRow.Visible =
				GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AnnouncementTickerVisible;
			GenerateQuickStartControls(maintTable.Rows, quickStartTabulators);

			return maintTable;
		}

		private void GenerateQuickStartControls(HtmlTableRowCollection parentRows, TabulatorInfo[] contentItems)
		{
			// A null or empty array leaves the table with just the announcement row.
			if(contentItems == null || contentItems.Length == 0) return;
			// Sorts the caller's array in place using TabulatorInfo's own comparison, which fixes
			// the left-to-right, top-to-bottom order of the quick starts.
			Array.Sort(contentItems);
			int rows;
			
			//Get the number of rows (necessary for table creation)
			if (contentItems.Length % 2 == 1)
			{
				// Odd counts round up so the last item gets a row: 5 items give (5 + 1) / 2 = 3
				// rows, while 4 items give 2.
				rows = (contentItems.Length + 1) / 2;
			}
			else
			{
				rows = contentItems.Length / 2;
			}
			
			// Both cells of every row share this index, and it advances only when a control is
			// placed, so items fill the cells in sorted order.
			int quickstartIndex = 0;

			//Create the "table" row by row
			for (int i = 0; i < rows; i++)
			{
				HtmlTableRow tableRow = new HtmlTableRow();
				parentRows.Add(tableRow);

				//First cell
				HtmlTableCell tableCell = new HtmlTableCell();
				tableRow.Cells.Add(tableCell);
				tableCell.Attributes.Add("class", "homepageQuickStarCellContainer");
				//Create quick start control only if there are tab informations for it
				if (quickstartIndex < contentItems.Length)
				{
                    //Create the quick start 
                    QuickStart control = QuickStartHelper.GenerateQuickStartControl(this.Page, contentItems[quickstartIndex]); 
					control.Height = new Unit("100%");//The user control will resize itself
					tableCell.Controls.Add(control);
					quickstartIndex++;
				}

				//Second cell
				tableCell = new HtmlTableCell();
				// The second cell is always created, so with an odd count the last row ends in an
				// empty cell that keeps the two-column layout.
				tableRow.Cells.Add(tableCell);
				tableCell.Attributes.Add("class", "homepageQuickStarCellContainer");
				//Create quick start control only if there are tab informations for it
				if (quickstartIndex < contentItems.Length)
				{
					TabulatorInfo tab = contentItems[quickstartIndex];
                    //Create the quick start 
                    QuickStart control = QuickStartHelper.GenerateQuickStartControl(this.Page, tab); 
					control.Height = new Unit("100%");//The user control will resize itself
					tableCell.Controls.Add(control);
					quickstartIndex++;
				}

			}
		}

		private bool ExistsTabulator(TabulatorInfo[] tabulatorInfos, Guid tabulatorID)
		{
			bool exists = false;
			foreach (TabulatorInfo tabulatorInfo in tabulatorInfos)
			{
				if (tabulatorInfo.TabulatorID == tabulatorID)
				{
					exists = true;
					break;
				}
			}
			return exists;
		}
    }
}
