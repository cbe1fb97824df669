/*
 * Lists one of two things in a single grid: assets matching the current article's SKU, or licenses
 * for its software. ShowSKUAssets chooses between them; it defaults to true and is kept in
 * ViewState. On the first load, RefreshGrid builds the toolbar, then the layout, then the data,
 * and IsPageFirstLoad, also kept in ViewState, keeps later postbacks from reloading. The layout
 * and the loader both read ShowSKUAssets, so set it before calling RefreshGrid. When an ancestor
 * is an IPrintContainer, the toolbar is skipped and Render writes its own print markup instead of
 * the normal output.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.WebUI.DlgControls.ServiceCommon;
using Infragistics.WebUI.UltraWebToolbar;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using Valnonex.Web.UI.Controls;
using PropertyDialogs = talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;

namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
    public partial class RelatedItemsList : ServiceBaseUserControl
    {
        #region Private Members

        /// <summary>
        /// Gets or sets the value indicating first page load
        /// </summary>
        public bool IsPageFirstLoad
        {
            get
            {
                // A missing entry is stored as true, so the first request reads true and OnLoad
                // switches it to false after loading.
                if (this.ViewState["IsPageFirstLoad"] == null)
                {
                    this.ViewState["IsPageFirstLoad"] = true;
                }
                return (bool)(this.ViewState["IsPageFirstLoad"]);
            }
            set
            {
                this.ViewState["IsPageFirstLoad"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to show SKU assets
        /// </summary>
        public bool ShowSKUAssets
        {
            get
            {
                // A missing entry is written as true, so assets are the default mode until a
                // caller sets false.
                if (this.ViewState["ShowSKUAssets"] == null)
                {
                    this.ViewState["ShowSKUAssets"] = true;
                }
                return (bool)(this.ViewState["ShowSKUAssets"]);
            }
            set
            {
                this.ViewState["ShowSKUAssets"] = value;
            }
        }
        #endregion Private Members

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            // The grid loads once per ViewState lifetime; later postbacks skip RefreshGrid unless
            // a caller invokes it directly.
            if (IsPageFirstLoad)
            {
                RefreshGrid();
                IsPageFirstLoad = false;
            }

            base.OnLoad(e);
        }

        #endregion Overrides

        #region Public Methods

        public void RefreshGrid()
        {
            // Print containers get no toolbar, since RenderPrintView outputs only the title, grid
            // and spacer.
            if (!IsContainerForPrint(this))
            {
                InitGridToolbar();
            }

            InitGridLayout();
            InitGridData();

            Grid.EnableOpenDataDialogOnDblclk = true;
        }

        #endregion Public Methods

        #region Init

        /// <summary>
        /// Initiate grid toolbar
        /// </summary>
        private void InitGridToolbar()
        {
            // Buttons are added only while the toolbar is empty, so repeated refreshes don't add a
            // second export button; that button is visible only when the page is a property dialog
            // container.
            if (Toolbar.Items.Count == 0)
            {
                bool isPropertyDialog = Page is PropertyDialogs.DialogContentContainer;
                SpsGridRenderer.RenderToolbarButton(Toolbar, "", "ExportExcel", "/SPS/Images/XlsExport.png", -1,
                                                    Grid.ClientScriptID).Visible =
                    isPropertyDialog;
            }

            // The title and click handler are set again on every refresh, so the title follows the
            // current ShowSKUAssets mode.
            SpsGridRenderer.RenderToolbarTitle(Toolbar, Title);
            Toolbar.ClientSideEvents.Click = "OnGridToolbarClick";
        }

        /// <summary>
        /// Initiate grid layout
        /// </summary>
        private void InitGridLayout()
        {
            Grid.CssClass += " CommonBorderNoTop";
            Grid.DisplayLayout.FrameStyle.CssClass += " RelatedItemsListGrid";

            Grid.DisplayLayout.GroupByBox.Hidden = true;
            // Existing columns are cleared before the layout's columns are added, so switching
            // modes between refreshes replaces the columns instead of stacking them.
            Grid.ResetColumns();

            string gridLayout = ShowSKUAssets ? "SPSAssetClassBase_Default" : "SPSAssetClassLicense_Default";
            Grid.AddColumnsByGridLayout(gridLayout);
        }

        /// <summary>
        /// Initiate grid data
        /// </summary>
        private void InitGridData()
        {
            if (ShowSKUAssets)
            {
                LoadSKUAssets();
            }
            else
            {
                LoadSoftwareLicenses();
            }
        }

        #endregion Init

        #region Private Methods

        /// <summary>
        /// Renders the control
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        protected override void Render(HtmlTextWriter writer)
        {
            if (IsContainerForPrint(this))
            {
                RenderPrintView(writer);
            }
            else
                base.Render(writer);
        }

        /// <summary>
        /// Load sku assets
        /// </summary>
        private void LoadSKUAssets()
        {
            // A missing or non-GUID SKU falls back to Guid.Empty rather than throwing, and the
            // filter also keeps only assets with state code 702.
            Guid skuId = ConvertHelper.ParseGuid(DataObject["SPSArticleClassBase"]["SKU"], Guid.Empty);
            string filter = string.Format("SKU='{0}' AND T(SPSCommonClassBase).State = 702", skuId);
            Grid.LoadFragmentList(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassBase"), null, filter);
        }

        /// <summary>
        /// Load software licenses
        /// </summary>
        private void LoadSoftwareLicenses()
        {
            // Uses the same Guid.Empty fallback as LoadSKUAssets; licenses are filtered only by
            // software, with no state condition.
            Guid softwareId = ConvertHelper.ParseGuid(DataObject["SPSArticleClassBase"]["Software"], Guid.Empty);
            string filter = string.Format("Software = '{0}'", softwareId);
            Grid.LoadFragmentList(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"), null, filter);
        }

        /// <summary>
        /// Check is container for print
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        private bool IsContainerForPrint(Control ctrl)
        {
            // Walks up the parent chain until a parent implements IPrintContainer or the root is
            // reached. For example, control → panel (IPrintContainer) stops at the panel and
            // returns true, while climbing to the top with no such ancestor returns false.
            while (ctrl.Parent != null && !(ctrl.Parent is IPrintContainer))
            {
                ctrl = ctrl.Parent;
            }

            return ctrl.Parent is IPrintContainer;
        }

        private string Title
        {
            get
            {
                // Both the toolbar and the print view use this localized title.
                return ShowSKUAssets ? GetPageString("Assets") : GetPageString("Licenses");
            }
        }
        #endregion Private Methods

        #region Private methods

        private void RenderPrintView(HtmlTextWriter writer)
        {
            HtmlGenericControl mainContainer = new HtmlGenericControl("div");
            mainContainer.Attributes["class"] = "gridContainer";

            HtmlGenericControl title = new HtmlGenericControl("div");
            mainContainer.Controls.Add(title);
            title.Attributes["class"] = "titleContainer";
            title.InnerText = Title;

            // The grid is switched to print view and added to the wrapper after the title div, so
            // it renders below the title.
            Grid.PrintView = true;
            mainContainer.Controls.Add(Grid);

            HtmlGenericControl spacer = new HtmlGenericControl("div");
            spacer.Style["height"] = "100%";
            mainContainer.Controls.Add(spacer);

            // The wrapper is rendered into a string first and then written to the page's writer in
            // one piece.
            StringBuilder sb = new StringBuilder();
            HtmlTextWriter htw = new HtmlTextWriter(new StringWriter(sb));
            mainContainer.RenderControl(htw);
            writer.Write(sb.ToString());
        }
        #endregion
    }
}
