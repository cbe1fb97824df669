/*
 * Dialog control for a portfolio type's catalog item grid. OnInit configures the multi-fragment
 * grid for wizard-based adding and editing and hooks its row, render and toolbar events.
 * OnPreRender stores the grid's column info in session data, exposes the session Guid to the page,
 * and registers a client script with the context type, object and wizard IDs. Deletion is checked
 * on both sides. The emitted client function flags selections that include a child without its
 * parent. On the server, each deleted row's descendants are removed recursively and their IDs are
 * recorded in CustomData.CatalogItemsToDelete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Ajax;
using System.Data;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebToolbar;
using talnerex.Portal.WebUI.DlgControls;
using talnerex.Portal.WebUI.DlgControls.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Objects.DlgControls.SPSPortfolioType
{
  public class CatalogItems : talnerex.Portal.WebUI.DlgControls.SPSPortfolioType.SPSPortfolioTypeBaseDialog
  {
    private static readonly ILogger Log = LoggerManager.GetLog();

    protected SpsMultiFragmentGridEx SVCPortfolioClassServiceItem;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Ajax.Utility.RegisterTypeForAjax(typeof(DataContextManager));
    }

    protected override void OnInit(EventArgs e)
    {
        SVCPortfolioClassServiceItem.ShowNewButton = false;
        SVCPortfolioClassServiceItem.ShowRemoveButton = true;
        SVCPortfolioClassServiceItem.ShowWizardButton = true;
        SVCPortfolioClassServiceItem.WizardName = "Add Catalog Items - Actions";
        SVCPortfolioClassServiceItem.EditWizardName = "Edit Catalog Item";
        SVCPortfolioClassServiceItem.RelationEditMode = SpsMultiFragmentGridRelationEditMode.SameClass;
        SVCPortfolioClassServiceItem.GridLayout = "SVCPortfolioClassServiceItem_Default";
        SVCPortfolioClassServiceItem.Grid.DeleteRowBatch += Grid_DeleteRowBatch;
        SVCPortfolioClassServiceItem.Grid.InitializeRow += Grid_InitializeRow;
        SVCPortfolioClassServiceItem.Grid.PreRender += Grid_PreRender;
        SVCPortfolioClassServiceItem.Toolbar.PreRender += ToolbarOnPreRender;
        Ajax.Utility.RegisterTypeForAjax(typeof(PortalAjaxService), Page);
        SVCPortfolioClassServiceItem.OnMultiGridToolbarClick = "OnMultiGridToolbarClick_CatalogItems";
        base.OnInit(e);
    }
    
    private void Grid_PreRender(object sender, EventArgs e) {
        // Column indices are resolved on the server at each render and written into the script as
        // numbers, so -1 appears when either data expression has no column. The script collects
        // non-empty article IDs and parent article IDs from rows whose Selected cell is true or
        // 'true'. It then uses jQuery not() to find parents missing from the IDs. For example,
        // selecting child C of parent A without A gives parents [A] and ids [C], so it alerts and
        // returns true.
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "BeforeMultiGridDeleteRowEvent" + SVCPortfolioClassServiceItem.Grid.ClientScriptID, @"
                    function BeforeMultiGridDeleteRowEvent(gn)" + @"
                    {
                        var oGrid = igtbl_getGridById(gn);
                        var oRows = oGrid.Rows;
						var serviceIdColumnIndex = " + GetColumnIndexByExpression("Service.ArticleID")
            + @";
						var parentIdColumnIndex = " + GetColumnIndexByExpression("Parent.Service.ArticleID") + @";

						if (serviceIdColumnIndex === -1 || parentIdColumnIndex === -1) {
							alert('" + GetPageString("NotPossibleToRemoveServiceElements") + @"');
						}
	
	                    var ids = [];
                        var parents = [];

	                    for(var i = oRows.length - 1; i > -1 ; i--)
	                    {
		                    var oRow = oRows.getRow(i);
		
		                    if( oRow.getCellFromKey('Selected').getValue() == true ||
			                    oRow.getCellFromKey('Selected').getValue() == 'true')
		                    {
                                if (oRow.getCell(serviceIdColumnIndex).getValue()) ids.push(oRow.getCell(serviceIdColumnIndex).getValue());
                                if (oRow.getCell(parentIdColumnIndex).getValue()) parents.push(oRow.getCell(parentIdColumnIndex).getValue());
                            }
                        }

				        if ($(parents).not($(ids)).length)
                        {
                            alert('" + GetPageString("NotPossibleToRemoveServiceElements") + @"');
                            return true;
                        }   
                        return false;
                    }
                ",
            true);
    }
    
    /// <summary>
    /// Resolves a data expression in two steps. First it finds the key of the first
    /// FragmentGridColumnInfo whose DataExpression matches; then it finds the grid column with that
    /// key. It returns -1 for an empty expression, for no matching info, or for no column with that
    /// key.
    /// </summary>
    private int GetColumnIndexByExpression(string expression) {
        if (string.IsNullOrEmpty(expression)) return -1;

        var grid = SVCPortfolioClassServiceItem.Grid;
        string key = null;
        foreach (DictionaryEntry pair in grid.FragmentGridColumnInfos) {
            // Entries whose value is not a FragmentGridColumnInfo are skipped.
            var info = pair.Value as FragmentGridColumnInfo;
            if (info == null) continue;
            if (info.DataExpression == expression) {
                key = (string) pair.Key;
                break;
            }
        }
        if (key == null) return -1;
        foreach (UltraGridColumn col in grid.Columns) {
            if (col.Key == key) {
                return col.Index;
            }
        }
        return -1;
    }

    private void Grid_InitializeRow(object sender, RowEventArgs e) {
        var row = (DataRowView) e.Data;
        // Cells are matched by base column name, which is also the lookup into the bound row.
        // DBNull values are left untouched, and a non-decimal value would throw at the unboxing
        // cast.
        string[] moneyFields = {"Amount", "InstallationCharge", "RepairCharge", "UninstallationCharge", "ChargeInSet"};
        foreach (UltraGridCell cell in e.Row.Cells) {
            if (moneyFields.Contains(cell.Column.BaseColumnName) && !DBNull.Value.Equals(row[cell.Column.BaseColumnName]))
                cell.Value = Math.Round((decimal) row[cell.Column.BaseColumnName], 2);
        }
    }
      
    protected override void OnPreRender(EventArgs e) {

        // This variable holds the stored column-info hashtable, not an ID. The grid's hashtable is
        // saved only when nothing is stored yet under this session and key, so the first stored
        // value stays.
        var sessionID = SessionDataContainerHelper.GetSessionData<Hashtable>(SessionManager.ObjectSessionID, "FragmentGridColumnInfos");

        if (sessionID == null) {
            var hashtable = SVCPortfolioClassServiceItem.Grid.FragmentGridColumnInfos;
            SessionDataContainerHelper.SetSessionData(SessionManager.ObjectSessionID, "FragmentGridColumnInfos", hashtable);
        }

        // Declares a global JavaScript variable SessionGuid. ClientID in the key gives each
        // control instance its own registration.
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "SessionGuid_" + ClientID,
            string.Format("<script lang=\"jscript\">var SessionGuid = \"{0}\";</script>", SessionManager.ObjectSessionID));
            
        // Without a data object, both context IDs are sent as the empty Guid.
        var objectID = DataObject == null ? Guid.Empty : DataObject.ObjectID;
        var typeID = DataObject == null ? Guid.Empty : DataObject.TypeID;

        // Names and values are paired by position: type ID, object ID, then a fixed wizard Guid.
        RegisterScriptFile("/SPS/DlgControls/Portal/SPSPortfolioType/CatalogItems.js", false, new[] {"_exportContextTypeId", "_exportContextObjectId", "_exportWizardId"},
            new[] {typeID.ToString(), objectID.ToString(), "94fb946b-ce29-e311-9abe-d43d7e57185c"});

        base.OnPreRender(e);
    }

    private void ToolbarOnPreRender(object sender, EventArgs eventArgs) {
        const string ExportCatalogItemsKey = "ExportCatalogItems";
        const string ExportExcelKey = "ExportExcel";
        var toolbarItems = SVCPortfolioClassServiceItem.Toolbar.Items;
            // An existing ExportCatalogItems button means the replacement already happened, so
            // repeated pre-renders add no duplicate.
            if (toolbarItems.FromKeyButton(ExportCatalogItemsKey) != null) return;
            //Default export button with additional info 
            var oldButton = toolbarItems.FromKeyButton(ExportExcelKey);
            // The standard Excel export button is removed only when the lookup result is in the
            // collection.
            if (toolbarItems.Contains(oldButton)) {
                toolbarItems.Remove(oldButton);
            }
            var exportButton = SpsGridRenderer.RenderToolbarButton(SVCPortfolioClassServiceItem.Toolbar, GRM.GetString("Export"), ExportCatalogItemsKey, "/SPS/Images/XlsExport.png", -1, string.Empty, -1);
            // Clicking this button does not post back to the server.
            exportButton.AutoPostBack = false;
        }

    private void Grid_DeleteRowBatch(object sender, RowEventArgs e) {
      // Rows.Find looks the deleted grid row up by the table's primary key using its DataKey, so
      // the table needs a primary key. When no row matches, nothing is deleted.
      DataRowCollection rows = DataObject.ObjectDataSet.Tables["SVCPortfolioClassServiceItem"].Rows;

      DataRow relation = rows.Find(e.Row.DataKey);
      if (null != relation) {
        Log.Debug("Group relation is found: {0}", relation["id"]);
        // The deleted row's own ID becomes the parent ID for the descendant search.
        Guid parentId = ConvertHelper.ParseGuid(relation["ID"], Guid.Empty);
        FindChildAndDelete(rows, parentId);
      }
    }

    /// <summary>
    /// Works depth first. It records parentId once in CatalogItemsToDelete, then recurses into each
    /// live child before deleting that child. For a chain A→B→C starting at A, it records A, B and
    /// C, deletes C, then deletes B. The starting row itself is not deleted here.
    /// </summary>
    private void FindChildAndDelete(DataRowCollection rows, Guid parentId) {
        if (!CustomData.CatalogItemsToDelete.Contains(parentId)) {
            CustomData.CatalogItemsToDelete.Add(parentId);
        } 
        
        // Walks a snapshot of the rows so indices stay valid when Delete drops newly added rows
        // from the collection.
        DataRow[] snapshot = rows.Cast<DataRow>().ToArray();
        for (int i = snapshot.Length - 1; i >= 0; i--) {
        DataRow row = snapshot[i];
        // Rows already deleted or detached are skipped, as are rows whose Parent is a different
        // ID.
        if ((row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached) ||
            parentId != ConvertHelper.ParseGuid(row["Parent"], Guid.Empty)) continue;
        Guid child = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
            
        // A row listing itself as its own parent is skipped, which stops that row from recursing
        // into itself.
        if (child == parentId) {
          Log.Warning("Circular group relation is found: {0}", child);
          continue;
        }

        Log.Debug("Child relation is found: {0}", child);
        FindChildAndDelete(rows, child);
        row.Delete();
      }
    }

  }
}
