/*
 * Renders the collapsed form of a navigation pane as a table. A header row holds an image whose
 * click runs CollapseAction. A content row shows the current tab's title as vertical text. Each
 * visible top-level tab of the workspace gets one icon row. Settings live in ViewState, so they
 * must be set before CreateChildControls builds the table. The client behaviour comes from
 * CollapseControl.js, registered in OnPreRender, and from the handler names written into the
 * attributes.
 */
#region using

using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.WebUI.Components.Logic;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.NavigationPanel
{
    [
        DefaultProperty("Text"),
        ToolboxData("<{0}:CollapsedPanel runat=server></{0}:CollapsedPanel>")
    ]
    public class CollapsedPanel : WebControl
    {
        private const string CollapseButtonIcon = "/SPS/Images/Right.png";

        public CollapsedPanel()
        {
            // This default action applies unless the page assigns another.
            CollapseAction = "ShowNavigationPane()";
        }

        public string CollapseAction
        {
            set { ViewState["CollapseAction"] = value; }
            get
            {
                string returnValue = (string)ViewState["CollapseAction"];
                // An unset or empty value yields "#", so the onclick attribute is never blank.
                return String.IsNullOrEmpty(returnValue) ? "#" : returnValue;
            }
        }

        public string ContentPlaceClick
        {
            set { ViewState["ContentPlaceClick"] = value; }
            get
            {
                string returnValue = (string)ViewState["ContentPlaceClick"];
                return String.IsNullOrEmpty(returnValue) ? "#" : returnValue;
            }
        }

        public Guid WorkspaceId
        {
            // The value is stored as a Guid and read back through its string form. Before any
            // assignment, Guid.Empty is returned.
            get { return ViewState["WorkspaceId"] == null ? Guid.Empty : new Guid(Convert.ToString(ViewState["WorkspaceId"])); }
            set { ViewState["WorkspaceId"] = value; }
        }

        public Guid CurrentTab
        {
            get { return ViewState["CurrentTab"] == null ? Guid.Empty : new Guid(Convert.ToString(ViewState["CurrentTab"])); }
            set { ViewState["CurrentTab"] = value; }
        }

        private HtmlTable BuildUITabs()
        {
            HtmlTable htmlTable =new HtmlTable {CellPadding = 0, CellSpacing = 0};

            htmlTable.Attributes["class"] = "collapsedPanel";
            htmlTable.Attributes["id"] = "collapsingPanel";

            HtmlTableRow headerRow = CreateHeader();
            htmlTable.Rows.Add(headerRow);

            HtmlTableRow contentRow = new HtmlTableRow();
            htmlTable.Rows.Add(contentRow);

            HtmlTableCell contentCell = new HtmlTableCell("td");
            contentRow.Cells.Add(contentCell);
            contentCell.Attributes["class"] = "collapsedContent";
            contentCell.Attributes["onclick"] = "collapsedContentClick(this)";
            contentCell.Attributes["contentClickAction"] = ContentPlaceClick;
            contentCell.Attributes["onmouseover"] = "collapsedTabMouseOver(this, true)";
            contentCell.Attributes["onmouseout"] = "collapsedTabMouseOut(this)";

            HtmlGenericControl contentDiv = new HtmlGenericControl("div");
            contentCell.Controls.Add(contentDiv);

            contentDiv.Attributes["class"] = "verticalText";
            contentDiv.Attributes["id"] = "contentDiv";

            // The tabs are fetched for this control's WorkspaceId and then ordered by
            // TabulatorInfo's own comparison.
            TabulatorInfo[] tabulatorInfoList = TabulatorManager.Instance.GetTopLevelTabs(WorkspaceId);
            Array.Sort(tabulatorInfoList);
            // tabsCount counts every returned tab, including the hidden ones that the loop below
            // skips.
            htmlTable.Attributes.Add("tabsCount", tabulatorInfoList != null ? tabulatorInfoList.Length.ToString() : "0");

            foreach (TabulatorInfo tabulatorInfo in tabulatorInfoList)
            {
                // Hidden tabs get no row and cannot become the content title.
                if(!tabulatorInfo.Visible)
                {
                    continue;
                }
                HtmlTableRow tabRow = new HtmlTableRow();
                htmlTable.Rows.Add(tabRow);

                HtmlTableCell iconCell = new HtmlTableCell("td");
                tabRow.Cells.Add(iconCell);
                // Only the tab whose id equals CurrentTab gets the selected style. The id and
                // target URL are written as attributes for the client click handler.
                iconCell.Attributes["class"] = tabulatorInfo.TabulatorID == CurrentTab ? "collapsedItemSelected" : "collapsedItem";
                iconCell.Attributes["tabId"] = tabulatorInfo.TabulatorID.ToString();
                iconCell.Attributes["targeturl"] = tabulatorInfo.Url;
                iconCell.Attributes["onclick"] = "collapsedTabSelected(this)";
                iconCell.Attributes["onmouseover"] = "collapsedTabMouseOver(this, false)";
                iconCell.Attributes["onmouseout"] = "collapsedTabMouseOut(this)";

                HtmlImage image = new HtmlImage();
                iconCell.Controls.Add(image);
                image.Alt = tabulatorInfo.Title;
                // A tab without an icon falls back to icon24_note.gif in the same image folder.
                image.Src = string.Format("/SPS/Images/{0}", String.IsNullOrEmpty(tabulatorInfo.Icon) ? "icon24_note.gif" : tabulatorInfo.Icon);

                // If no visible tab matches CurrentTab, the content div stays empty.
                if (tabulatorInfo.TabulatorID == CurrentTab)
                {
                    contentDiv.InnerText = tabulatorInfo.Title;
                }
            }

            return htmlTable;
        }

        private HtmlTableRow CreateHeader()
        {
            HtmlTableRow headerRow = new HtmlTableRow();

            HtmlTableCell headerCell = new HtmlTableCell("td");
            HtmlGenericControl headerPanelDiv = new HtmlGenericControl("div") {Attributes = {["class"] = "collapsedHeader"}};

            HtmlGenericControl borderDiv = new HtmlGenericControl("div") {Attributes = {["class"] = "LeftNavigationPaneHeaderRightBorder"}};

            HtmlImage navishImage = new HtmlImage {Alt = string.Empty, Src = CollapseButtonIcon};
            // Clicking the header image runs CollapseAction, which defaults to
            // ShowNavigationPane().
            navishImage.Attributes["onclick"] = CollapseAction;
            navishImage.Attributes["onmouseover"] = "collapsedTabMouseOver(this, true)";
            navishImage.Attributes["onmouseout"] = "collapsedTabMouseOut(this)";
            navishImage.Style.Add(HtmlTextWriterStyle.MarginTop, "6px");

            headerPanelDiv.Controls.Add(navishImage);

            headerCell.Controls.Add(headerPanelDiv);
            headerCell.Controls.Add(borderDiv);
            headerRow.Cells.Add(headerCell);

            return headerRow;
        }

        protected override void CreateChildControls()
        {
            // The table is built here, when child controls are created, so the ViewState values
            // must already be in place.
            Controls.Add(BuildUITabs());
            base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/NavigationPanel/CollapseControl.js", false);

            base.OnPreRender(e);
        }
    }
}
