/*
 * Builds the dialog toolbar and can add a menu row and a title row. The toolbar holds up to nine
 * buttons: New, Refresh, Apply, Delete, Revert, Print, History, Cancel and OK, each with its own
 * ButtonState. The constructor sets default states. Each state setter stores the value and, once
 * the toolbar has items, updates or removes the matching button. OnInit adds the menu only when
 * EnableMenu is already true. Page_Load builds the buttons on the first request only and can
 * register a client-side click handler. OnPreRender sets the title visibility, pads the menu and
 * calls BasicToolbar.FixToolBar.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.UltraWebToolbar;

using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Controls.Menues;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class DlgControlBar : BaseUserControl
    {
        protected BasicMenu MenuDlgControl;
        protected HtmlTableRow RowTitle;
        protected HtmlGenericControl Title;
        protected BasicToolbar ToolbarDlgControl;
        protected HtmlTableRow RowDlgControl;


        #region members
        /// <summary>
        /// Backing fields for the button states. The properties below push a change to the toolbar
        /// before storing it here.
        /// </summary>
        private ButtonState _new;
        private ButtonState _refresh;
        private ButtonState _delete;
        private ButtonState _apply;
        private ButtonState _ok;
        private ButtonState _dNavigator;
        private ButtonState _cancel;
        private ButtonState _print;
        private ButtonState _history;
        private ButtonState _revert;

        /// <summary>
        /// Name of a client-side function. It is called with the clicked button's key, and its
        /// result decides whether the click and the postback are cancelled.
        /// </summary>
        private string _OnClientSideSubmit;
        private string _OnClientSideMenuClick;
        private bool _EnableMenu;
        private bool _EnableHistoryMenu;
        private bool _EnableDataNavigator;
        private bool _EnableTitle;
        #endregion

        #region Buttons Enumeration
        /// <summary>
        /// The key passed to ButtonStateChanged must equal the key CreateToolBarCollection gives
        /// the button. During construction the toolbar is still null, so the setter only stores the
        /// value.
        /// </summary>
        public ButtonState New
        {
            get { return _new; }
            set { this.ButtonStateChanged("New", value); _new = value; }
        }
        public ButtonState Revert
        {
            get { return _revert; }
            set { this.ButtonStateChanged("Revert", value); _revert = value; }
        }
        public ButtonState Refresh
        {
            get { return _refresh; }
            set { this.ButtonStateChanged("Refresh", value); _refresh = value; }
        }
        public ButtonState Delete
        {
            get { return _delete; }
            set { this.ButtonStateChanged("Delete", value); _delete = value; }
        }
        public ButtonState Apply
        {
            get { return _apply; }
            set { this.ButtonStateChanged("Apply", value); _apply = value; }
        }
        public ButtonState Ok
        {
            get { return _ok; }
            // The toolbar key is "OK" in upper case, matching arrKeys in CreateToolBarCollection.
            set { this.ButtonStateChanged("OK", value); _ok = value; }
        }
        public ButtonState DataNavigator
        {
            get { return _dNavigator; }
            // CreateToolBarCollection adds no button with the key "DataNavigationControl", so this
            // setter changes the toolbar only if some other code adds that button.
            set { this.ButtonStateChanged("DataNavigationControl", value); _dNavigator = value; }
        }
        public ButtonState Cancel
        {
            get { return _cancel; }
            set { this.ButtonStateChanged("Cancel", value); _cancel = value; }
        }
        public ButtonState Print
        {
            get { return _print; }
            set { this.ButtonStateChanged("Print", value); _print = value; }
        }
        public ButtonState History
        {
            get { return _history; }
            set { this.ButtonStateChanged("History", value); _history = value; }
        }

        public string OnClientSideSubmit
        {
            get { return this._OnClientSideSubmit; }
            set { this._OnClientSideSubmit = value; }
        }

        public string OnClientSideMenuClick
        {
            get { return this._OnClientSideMenuClick; }
            set { this._OnClientSideMenuClick = value; }
        }

        /// <summary>
        /// Read in OnInit, so it must be set before initialization for the menu to be created.
        /// </summary>
        public bool EnableMenu
        {
            get { return this._EnableMenu; }
            set { this._EnableMenu = value; }
        }

        /// <summary>
        /// When true, History is switched to Show after the buttons are built on the first request,
        /// which enables the History button.
        /// </summary>
        public bool EnableHistoryMenu
        {
            get { return this._EnableHistoryMenu; }
            set { this._EnableHistoryMenu = value; }
        }

        public bool EnableDataNavigator
        {
            get { return this._EnableDataNavigator; }
            set { this._EnableDataNavigator = value; }
        }

        /// <summary>
        /// Applied to RowTitle.Visible in OnPreRender, so it can still be changed during Load.
        /// </summary>
        public bool EnableTitle
        {
            get { return this._EnableTitle; }
            set { this._EnableTitle = value; }
        }

        #endregion

        #region Properties
        public BasicMenu Menu
        {
            get { return this.MenuDlgControl; }
        }

        public BasicToolbar Toolbar
        {
            get { return this.ToolbarDlgControl; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// By default History and Revert are disabled and the other buttons are shown.
        /// EnableDataNavigator is not set here and keeps false.
        /// </summary>
        public DlgControlBar()
        {
            this.New = ButtonState.Show;
            this.Ok = ButtonState.Show;
            this.Apply = ButtonState.Show;
            this.Cancel = ButtonState.Show;
            this.Refresh = ButtonState.Show;
            this.Print = ButtonState.Show;
            this.History = ButtonState.Disable;
            this.Delete = ButtonState.Show;
            this.Revert = ButtonState.Disable;
            this.DataNavigator = ButtonState.Show;

            this.EnableMenu = false;
            this.EnableHistoryMenu = false;
            this.EnableTitle = false;
        }
        #endregion

        #region Page events

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Builds the toolbar before the client script is bound to its Click event.
            this.CreateToolBarCollection();
			if (this.OnClientSideSubmit != null)
			{
				// The doubled braces are String.Format escapes for the JavaScript block braces,
				// and {0} becomes the function name. For example, "checkSubmit" produces
				// "oEvent.cancel = checkSubmit( oButton.Key );".
				string OnSubmitCallBack = "<script lang=\"jscript\">" +
                    "\r\n\t\t\t\t\t\tfunction ToolbarDlgControl_Click(oToolbar, oButton, oEvent)" +
					"\r\n\t\t\t\t\t\t{{" +
                    "\r\n\t\t\t\t\t\t\toEvent.cancel = {0}( oButton.Key );"+ 
                    "\r\n\t\t\t\t\t\t\toEvent.cancelPostBack = oEvent.cancel;" +
					"\r\n\t\t\t\t\t\t}}" +
					"\r\n\t\t\t\t\t\t</script>";
				OnSubmitCallBack = String.Format(OnSubmitCallBack, this.OnClientSideSubmit);
				// The script is registered under a fixed key for this type, so if several bars on
				// one page use different handlers, only the first registered block is emitted.
				this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "DlgControlBar_SubmitHandler", OnSubmitCallBack);
				this.ToolbarDlgControl.ClientSideEvents.Click = "ToolbarDlgControl_Click";
			}
            if(this.OnClientSideMenuClick!= null)
            {
                this.Menu.MenuClientSideEvents.ItemClick = this.OnClientSideMenuClick;
            }
        }

        /// <summary>
        /// The menu cell is appended to RowDlgControl, so that row must already exist here. The
        /// menu is created before InitializeComponent and base.OnInit run.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Menu
            if (this.EnableMenu)
            {
                this.MenuDlgControl = new BasicMenu();
                this.MenuDlgControl.ID = "MenuDlgControl";
                this.MenuDlgControl.Width = Unit.Percentage(100);

                HtmlTableCell menuContainer = new HtmlTableCell();
                menuContainer.Attributes["class"] = "MenuDlgControlContainer";
                menuContainer.Controls.Add(this.MenuDlgControl);
                menuContainer.Width = "100%";

                this.RowDlgControl.Cells.Add(menuContainer);
            }

            InitializeComponent();
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Set before base.OnPreRender so the row's visibility is final before the base
            // rendering steps run.
            this.RowTitle.Visible = this.EnableTitle;
            base.OnPreRender(e);

			// Append and empty item to occupy all available space (Fix for Opera)
			if (this.MenuDlgControl != null)
			{
				// A disabled, empty item at 100% width fills the rest of the menu row. It is
				// appended each time OnPreRender runs.
				Item emptyItem = MenuDlgControl.Items.Add("", "");
				emptyItem.Enabled = false;
                emptyItem.Style.Width = Unit.Percentage(100);
				emptyItem.CssClass = "MainToolbarLeftAlignAnchor";
			}	

            BasicToolbar.FixToolBar(this);
        }

        #endregion
     
        #region Web Form Designer generated code
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region internal
        /// <summary>
        /// Does nothing until the toolbar exists and holds items, so the constructor's assignments
        /// only store state. Hide removes the button, Disable sets Enabled to false and Show sets
        /// it to true. For example, setting Print to Disable after the buttons are built finds the
        /// "Print" button and disables it.
        /// </summary>
        private void ButtonStateChanged(string buttonKey, ButtonState state)
        {
            TBarButton button = null;
            if (this.ToolbarDlgControl != null && this.ToolbarDlgControl.Items.Count > 0
                && ((button = this.ToolbarDlgControl.Items.FromKey(buttonKey) as TBarButton) != null))
            {
                if (state == ButtonState.Hide) this.ToolbarDlgControl.Items.Remove(button);
                button.Enabled = state == ButtonState.Disable ? false : true;
            }
        }

    #region "ToolbarDlgControl Functions"


        /// <summary>
        /// Each icon has a disabled counterpart. The images are paired by position in the arrays
        /// inside CreateToolBarCollection.
        /// </summary>
        const string NewImage = "/SPS/Images/Icons/24x24/document_new.png";
        const string RefreshImage = "/SPS/Images/Icons/24x24/nav_refresh_blue.png";
        const string DiskImage = "/SPS/Images/Icons/24x24/floppy_disk.png";
        const string DeleteImage = "/SPS/Images/Icons/24x24/delete.png";
        const string RevertImage = "/SPS/Images/Icons/24x24/undo.png";
        const string PrinterImage = "/SPS/Images/Icons/24x24/printer.png";
        const string CancelImage = "/SPS/Images/Icons/24x24/exit.png";
        const string OkImage = "/SPS/Images/Icons/24x24/floppy_disk_ok.png";
        const string HistoryImage = "/SPS/Images/Icons/24x24/clock_reset.png";
        const string NewImageDisabled = "/SPS/Images/Icons/24x24/document_new_disabled.png";
        const string RefreshImageDisabled = "/SPS/Images/Icons/24x24/nav_refresh_blue_disabled.png";
        const string DiskImageDisabled = "/SPS/Images/Icons/24x24/floppy_disk_disabled.png";
        const string DeleteImageDisabled = "/SPS/Images/Icons/24x24/delete_disabled.png";
        const string RevertImageDisabled = "/SPS/Images/Icons/24x24/undo_disabled.png";
        const string PrinterImageDisabled = "/SPS/Images/Icons/24x24/printer_disabled.png";
        const string CancelImageDisabled = "/SPS/Images/Icons/24x24/exit_disabled.png";
        const string OkImageDisabled = "/SPS/Images/Icons/24x24/floppy_disk_ok_disabled.png";
        const string HistoryImageDisabled = "/SPS/Images/Icons/24x24/clock_reset_disabled.png";








        /// <summary>
        /// Builds the buttons only on the first request; postbacks skip this block. Every array
        /// below is indexed by the same i, so position i describes one button across all of them.
        /// Only New, Cancel and OK get captions; the other buttons show an icon with a tooltip.
        /// </summary>
        private void CreateToolBarCollection()
        {
            string strButtonCancel = GetPageString("Button.Cancel");

            // TBarButton size
            int[] ButtonSize = { 60, 35, 35, 35, 35, 35, 35, 70, 60, 25 };
            if (!IsPostBack)
            {

                ButtonState[] arrStates = new ButtonState[] { this.New, this.Refresh, this.Apply, this.Delete, this.Revert, this.Print, this.History, this.Cancel, this.Ok};
                string[] arrKeys = new string[] { "New", "Refresh", "Apply", "Delete", "Revert", "Print", "History", "Cancel", "OK" };
                string[] arrCaptions = new string[] { GetPageString("Button.New"), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, strButtonCancel, GetPageString("Button.OK") };

                string[] arrToolTips = new string[] { GetPageString("Button.New"), GetPageString("Button.Refresh"), GetPageString("Button.Apply"), GetPageString("Button.Delete"), GetPageString("Button.Revert"), GetPageString("Button.Print"), GetPageString("Button.History"), strButtonCancel, GetPageString("Button.OK") };
                string[] arrImages = new string[] { NewImage, RefreshImage, DiskImage,
                                                     DeleteImage, RevertImage, PrinterImage,
                                                     HistoryImage, CancelImage, OkImage};
                string[] arrDisableImages = new string[] { NewImageDisabled, RefreshImageDisabled, DiskImageDisabled,
                                                     DeleteImageDisabled, RevertImageDisabled, PrinterImageDisabled,
                                                     HistoryImageDisabled, CancelImageDisabled, OkImageDisabled};

                for (int i = 0; i < arrStates.Length; i++)
                {
                    // A hidden button is never added, so a later state change for its key finds
                    // nothing to update.
                    if (arrStates[i] == ButtonState.Hide) continue;

                    TBarButton button = ToolbarDlgControl.Items.AddButton(arrCaptions[i], arrKeys[i]);
                    button.Image = arrImages[i];
                    button.DisabledImage = arrDisableImages[i];
                    button.Enabled = arrStates[i] == ButtonState.Disable ? false : true;

                    button.DefaultStyle.Width = Unit.Pixel(ButtonSize[i]);
                    button.DefaultStyle.Height = Unit.Pixel(25);
                    button.DefaultStyle.CssClass = "MainToolbarDefault";
                    button.ToolTip = arrToolTips[i];

                    //check for separator
                    if (i == 4 || i == 6)
                    {
                        TBSeparator separator = ToolbarDlgControl.Items.AddSeparator();
                        separator.Image = "/SPS/Images/Icons/24x24/PropertyDialog_Toolbar_Separator.png";
                    }
                }

                if (this.EnableHistoryMenu)
                {
                    // Goes through the setter, so ButtonStateChanged enables the History button
                    // that was just added. If History was hidden, no button exists and nothing
                    // changes.
                    this.History = ButtonState.Show;
                }
            }
            // Runs on every request, including postbacks.
            ToolbarDlgControl.BrowserTarget = BrowserTarget.Self;
        }
        #endregion
    #endregion
    }
}
