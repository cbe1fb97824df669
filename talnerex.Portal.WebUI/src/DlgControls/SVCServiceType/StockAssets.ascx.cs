/*
 * Shows the stock assets of a service's SKU article in a grid with a toolbar. The first request
 * sets the toolbar title and wires its client click handler. It also shows Excel export only when
 * the page is a DialogContentContainer and loads the grid. Every request then registers a startup
 * script that adjusts the surrounding table layout.
 */
using System;
using System.Web.UI.WebControls;

namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
	using System.Drawing;

	using Infragistics.WebUI.UltraWebGrid;

	using talnerex.Portal.Common.DataContracts;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.DataLayer.DataReader;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
	using talnerex.SPS.WebUI.Components.Controls.Grids;
	using talnerex.Portal.WebUI.DlgControls.ServiceCommon;

	public class StockAssets : ServiceBaseUserControl
	{
		protected talnerex.SPS.WebUI.Components.Controls.Toolbars.BasicToolbar Toolbar;
		protected FragmentGridStandardQuery AssetsGrid;
		protected System.Web.UI.HtmlControls.HtmlTable StockAssetContainer;

		private bool IsPageFirstLoad
		{
			get
			{
				if (this.ViewState["IsPageFirstLoad"] == null)
				{
					this.ViewState["IsPageFirstLoad"] = true;
				}

				return (bool)this.ViewState["IsPageFirstLoad"];
			}

			set
			{
				this.ViewState["IsPageFirstLoad"] = value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			if (this.IsPageFirstLoad)
			{
				var titleLabel = this.Toolbar.Items.FromKey("Title") as Infragistics.WebUI.UltraWebToolbar.TBLabel;
				if (titleLabel != null)
				{
					titleLabel.Text = this.GetPageString("Assets");
				}

				bool isDialogContainer = this.Page is DialogContentContainer;
				var exportExcel = this.Toolbar.Items.FromKey("ExportExcel") as Infragistics.WebUI.UltraWebToolbar.TBarButton;
				if (exportExcel != null)
				{
					// The Tag holds the grid's client script ID for the client-side
					// OnGridToolbarClick handler.
					exportExcel.Tag = this.AssetsGrid.ClientScriptID;
					exportExcel.Visible = isDialogContainer;
				}

				this.Toolbar.ClientSideEvents.Click = "OnGridToolbarClick";
				this.RefreshGrid();

				this.IsPageFirstLoad = false;
			}

			this.FixLayout();
			base.OnLoad(e);
		}

		public void RefreshGrid()
		{
			// Layout columns from SPSAssetClassBase_Default are added only while the grid has
			// fewer than five columns, so repeated calls do not add them again once the layout has
			// filled the grid.
			if (this.AssetsGrid.Columns.Count < 5)
			{
				this.AssetsGrid.BackColor = Color.White;
				this.AssetsGrid.DisplayLayout.GroupByBox.Hidden = true;
				this.AssetsGrid.AddColumnsByGridLayout("SPSAssetClassBase_Default");
			}

			this.AssetsGrid.EnableOpenDataDialogOnDblclk = true;

			Guid skuId = ConvertHelper.ParseGuid(this.DataObject["SPSArticleClassBase"]["SKU"], Guid.Empty);
			// Lists assets whose SKU equals the article's SKU and whose common State is 702.
			string whereClause = string.Format("SKU='{0}' AND T(SPSCommonClassBase).State=702", skuId);
			this.AssetsGrid.LoadFragmentList(SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.ClassNameSPSAssetClassBase), null, whereClause);
		}

		private void FixLayout()
		{
			// The script starts at the container's parent and climbs until it has passed two TABLE
			// ancestors. It then removes the last child of that table's last child and sets height
			// 100% on the element that is now last in that chain. It does nothing when the
			// container is absent. The fixed key registers the script once per page.
			Page.ClientScript.RegisterStartupScript(
				typeof(StockAssets),
				"fixLayout",
				string.Format(@"<script>var sspControl = document.getElementById('{0}');
						var i = 0;
						if(typeof(sspControl) != 'undefined' && sspControl != null)
						{{
							var node = sspControl.parentNode;
							while (i<2)
							{{
								node = node.parentNode;
								if(node.tagName == 'TABLE')
								{{
								  i = i+1;
								}}
							}}
							node.lastChild.removeChild(node.lastChild.lastChild);
							node.lastChild.lastChild.lastChild.setAttribute('height','100%');
						}}
						</script>", this.StockAssetContainer.ClientID));
		}
	}
}
