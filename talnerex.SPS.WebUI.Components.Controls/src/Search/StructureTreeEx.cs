/*
 * Composite web control that lays out a three-row table: an optional toolbar, a StructureTree, and
 * a cell holding a popup menu for static structures. The constructor creates the inner
 * StructureTree, toolbar and popup menu up front, so the structure properties, which read and
 * write the inner tree, can be set before the page loads. OnLoad then reads ShowToolbar,
 * ShowPopupMenu and the control's Width to decide what goes into the rows. OnPreRender publishes
 * the popup menu's client id to page script.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using System.Data;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    /// <summary>
    /// The table cells below are created in OnLoad, so they are null until the control has loaded.
    /// </summary>
    [ToolboxData("<{0}:StructureTreeEx runat=server></{0}:StructureTreeEx>")]
    public class StructureTreeEx : Table, INamingContainer
	{
        protected TableCell tableCell1;
        protected TableCell tableCell2;
        protected TableCell tableCell3;
		
        protected BasicToolbar toolbar;
        protected BasePopupMenu popupMenu;

		protected string treeType;
		protected Guid structureID;
		protected bool showToolbar;

        protected string structureTreeType;

        /// <summary>
        /// Created in the constructor and never replaced, so the properties that forward to it can
        /// be used at any point in the control's life cycle.
        /// </summary>
        protected StructureTree structureTree;

        protected string treeWidth;
		
		/// <summary>
		/// Shows / hides the toolbar of the tree structure
		/// </summary>
		public bool ShowToolbar
		{
			get
			{
				return this.showToolbar;
			}
			set
			{
				this.showToolbar = value;
			}
		}

        public string StructureTreeType
        {
            get
            {
                return this.structureTree.StructureTreeType;
            }
            set
            {
                this.structureTree.StructureTreeType = value;
            }
        }

        /// <summary>
        /// Structur-ID der anzuzeigenden Struktur
        /// </summary>
        public Guid StructureID
        {
            get 
            {
                return this.structureTree.StructureID;
            }
            set 
            {
                this.structureTree.StructureID = value;
            }
        }

        public string StructureName
        {
            get
            {
                return this.structureTree.StructureName;
            }
        }

        public SPSObject SpsObject
        {
            get
            {
                return this.structureTree.SpsObject;
            }
            set
            {
                this.structureTree.SpsObject = value;
            }
        }

        public DataTable StructureNodesDataTable
        {
            get
            {
                return this.structureTree.StructureNodesDataTable;
            }
        }

        public StructureTree StructureTree
        {
            get { return structureTree; }
        }

        protected bool showPopupMenu;
        public bool ShowPopupMenu
        {
            get { return this.showPopupMenu; }
            set { this.showPopupMenu = value; }
        }

        public BasePopupMenu PopupMenu
        {
            get { return popupMenu; }
        }

        public BasicToolbar Toolbar
        {
            get { return toolbar; }
        }

        /// <summary>
        /// ID is fixed to "StructureTreeEx", so the ClientIDs of children such as the popup menu
        /// are built from it; the default folder images are set on the inner tree before any page
        /// data exists.
        /// </summary>
        public StructureTreeEx()
		{
			CssClass = "structureTree";

            CellPadding = 0;
            CellSpacing = 0;
            this.ID = "StructureTreeEx";
            this.structureTree = new StructureTree();

            this.structureTree.DefaultImage = "/SPS/Images/Icons/16x16/folder_closed.png";
            this.structureTree.DefaultSelectedImage = "/SPS/Images/Icons/16x16/folder.png";

            toolbar = CreateToolBar();
            popupMenu = CreatePopupMenu();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Rows and cells are built anew and added to the table on every OnLoad call.
            TableRow toolbarRow = new TableRow();
            TableRow treeRow = new TableRow();
            TableRow popupMenuRow = new TableRow();
                        
            this.tableCell1 = new TableCell();
            this.tableCell2 = new TableCell();
            this.tableCell3 = new TableCell();
            
            toolbarRow.Cells.Add(this.tableCell1);
            treeRow.Cells.Add(tableCell2);
            popupMenuRow.Cells.Add(tableCell3);

            this.Rows.Add(toolbarRow);            
            this.Rows.Add(treeRow);
            this.Rows.Add(popupMenuRow);

            // The toolbar row is fixed at 24px to match the toolbar height set in CreateToolBar,
            // and the tree row is given 100% height.
            toolbarRow.Height = Unit.Parse("24px");
            treeRow.Height = Unit.Parse("100%");
                        
            // ShowToolbar has to be set before Load; changing it afterwards has no effect on this
            // request's layout.
            toolbarRow.Visible = this.showToolbar;

            if (showToolbar == true)
            {
                tableCell1.Controls.Add(this.toolbar);
                tableCell1.Style.Add("border-width", "0");
                tableCell1.Style.Add("border-bottom", "1px solid");
                toolbar.BorderStyle = BorderStyle.None;
            }

            // The popup menu is placed in the page only for static structures, and the client
            // NodeClick handler StructureTreeNodeClick is wired only in that case.
            if (showPopupMenu == true &&
                structureTree.StructType == StructureType.Static)
            {
                structureTree.ClientSideEvents.NodeClick = "StructureTreeNodeClick";
                tableCell3.Controls.Add(this.popupMenu);
            }

            tableCell2.Style.Add("border-width", "0");

            // Width is copied from this table when Load runs, so a width set later is not passed
            // on to the tree.
            structureTree.Width = this.Width;
            structureTree.BorderStyle = BorderStyle.None;
            structureTree.BorderWidth = Unit.Pixel(0);
            
            structureTree.CheckBoxes = false;

            tableCell2.Controls.Add(structureTree);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Registers a script variable holding the popup menu's ClientID with underscores
            // removed; because type and key are fixed, only the first registration on a page takes
            // effect when several instances exist.
            Page.ClientScript.RegisterStartupScript(
                this.GetType(),
                "StructureExPopupMenuVariable",
                string.Format("<script>var structureTreeExPopupMenuID = '{0}'</script>", this.popupMenu.ClientID.Replace("_", ""))
                );
            base.OnPreRender(e);
        }

        /// <summary>
        /// Erstellt das Popup-Menu
        /// </summary>
        protected BasePopupMenu CreatePopupMenu()
        {
            // Each menu item carries its command in Tag (New, Edit, Delete), and clicks go to the
            // client handler StructureTreePopupMenu_ItemClick.
            BasePopupMenu popupMenu = new BasePopupMenu();

            popupMenu.ID = "StructureTreeExPopupMenu";
            popupMenu.MenuStyle = MenuStyle.SubMenu;
            popupMenu.MenuClientSideEvents.ItemClick = "StructureTreePopupMenu_ItemClick";

            AddPopupMenuItem(popupMenu, Resources.GRM.GetString("New"), "New", "/SPS/Images/Icons/16x16/folder_add.png");
            AddPopupMenuItem(popupMenu, Resources.GRM.GetString("Edit"), "Edit", "/SPS/Images/Icons/16x16/folder_edit.png");
            AddPopupMenuItem(popupMenu, Resources.GRM.GetString("Delete"), "Delete", "/SPS/Images/Icons/16x16/folder_delete.png");
            
            return popupMenu;
        }

        protected Item AddPopupMenuItem(
            BasePopupMenu popupMenu, 
            string itemText, 
            string itemTag, 
            string itemImageUrl)
        {
            Item item = new Item();
            // Only the display text is HTML-encoded; the tag and image URL are stored as given.
            item.Text = HtmlEncoder.HtmlEncode(itemText);
            item.Tag = itemTag;
            item.ImageUrl = itemImageUrl;

            popupMenu.Items.Add(item);
                
            return item;
        }

        /// <summary>
        /// Erstellt die Toolbar der Structure
        /// </summary>
        protected BasicToolbar CreateToolBar()
        {
            BasicToolbar toolbar = new BasicToolbar();

            toolbar.ID = "StructureTreeToolbar";
            
            toolbar.Height = Unit.Pixel(24);
            toolbar.ItemWidthDefault = Unit.Pixel(60);
            toolbar.ToolbarStyle = ToolbarStyle.SubToolbar;
            toolbar.Width = Unit.Percentage(100);

            // RenderToolbarButton returns the created button, so its tool tip can be set inline;
            // the delete button additionally has its DisabledImage cleared.
            BoundControls.SpsGridRenderer.RenderToolbarButton(toolbar, Resources.GRM.GetString("New"), "New", "/SPS/Images/Icons/16x16/folder_add.png", -1, string.Empty).ToolTip = "Add node";
            Infragistics.WebUI.UltraWebToolbar.TBarButton deleteButton = BoundControls.SpsGridRenderer.RenderToolbarButton(toolbar, Resources.GRM.GetString("Delete"), "Delete", "/SPS/Images/Icons/16x16/folder_delete.png", -1, string.Empty);
            deleteButton.ToolTip = "Delete node";
            deleteButton.DisabledImage = string.Empty;
            
            // An empty label with 100% width takes up the toolbar width left over after the
            // buttons.
            Infragistics.WebUI.UltraWebToolbar.TBLabel label = toolbar.Items.AddLabel("");
            label.DefaultStyle.Width = Unit.Percentage(100);

            return toolbar;
        }
    }
}
