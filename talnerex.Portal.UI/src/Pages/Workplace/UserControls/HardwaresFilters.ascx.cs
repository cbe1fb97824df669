/*
 * Search panel for the hardware list. It offers an asset-type drop-down, a model prefix and
 * cost-center and workplace pickers. The drop-down is filled only on the first request. The search
 * button calls the base class's UpdateWhereClause, and the GenerateWhereExpression override
 * returns the clause built from whichever criteria are set, joined with AND.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    /// <summary>
    /// Specifies a user control for hardwares filters.
    /// </summary>
    public class HardwaresFilters : BaseSearchControl
    {
        protected talnerex.Portal.UI.Controls.Panel hardwaresFiltersPanel;
        protected PortalDropDown hardwaresTypes;
        protected TextBox tbModel;
        protected PortalButton buttonSearch;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink costCenter;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink workplace;
        protected HtmlTable mainTable;

        #region Overrides

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        /// <summary>
        /// The list is built only when not posting back, so the selection posted back with a search
        /// is not overwritten.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                InitControls();
            }
            base.OnLoad(e);
        }

        protected override void OnInit(EventArgs e)
        {
            hardwaresFiltersPanel.HeaderText = GetPageString("SearchPanel.Header");
            // Wired in OnInit so the click handler exists before postback events are raised.
            buttonSearch.Click += ButtonSearchServerClick;
            base.OnInit(e);
        }

        private void ButtonSearchServerClick(object sender, EventArgs e)
        {
            UpdateWhereClause();
        }

        protected override string GenerateWhereExpression()
        {
            return ConstructHardwareSearchWhereClause();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes user control.
        /// </summary>
        private void InitControls()
        {
            FillAssetTypeDropDown();
        }

        private void FillAssetTypeDropDown()
        {
            // Asset classes used in SPSAssetClassBase are the candidate entries; the DataTable
            // below holds ID, display name and a sort key for binding.
            Guid[] assetTypes = SPSDataEngineSchemaReader.ClassUsedInTypes("SPSAssetClassBase");
            DataTable dataTable = new DataTable("Types");
            dataTable.Columns.Add(new DataColumn("ID", typeof(Guid)));
            dataTable.Columns.Add(new DataColumn("DisplayName", typeof(string)));
            // Every row added later without an explicit SortOrder gets 1 from this default, which
            // places it after the "All" row.
            dataTable.Columns.Add("SortOrder", typeof(int)).DefaultValue = 1;

            // The "All" row carries Guid.Empty and SortOrder 0.
            DataRow dataRow = dataTable.NewRow();
            dataRow["ID"] = Guid.Empty;
            dataRow["DisplayName"] = GetPageString("All");
            dataRow["SortOrder"] = 0;
            dataTable.Rows.Add(dataRow);

            // Fixed Software-Asset-Type
            Guid softwareAssetTypeId = new Guid("b9502c2f-9cb1-4247-96f1-c71240ff1e3a");

            foreach (Guid assetId in assetTypes)
            {
                string displayName = SPSDataEngineSchemaReader.TypeGetCultureInfo(assetId);
                // Exclude disabled-types and Software-Asset-Type
                if (ConvertHelper.ParseBool(SPSDataEngineSchemaReader.TypeGetMetaInfo(SPSDataEngineSchemaReader.TypeGetNameFromID(assetId), "DisableUINew"), false) == false
                    && !assetId.Equals(softwareAssetTypeId))
                {
                    dataRow = dataTable.NewRow();
                    dataRow["ID"] = assetId;
                    dataRow["DisplayName"] = displayName;
                    dataTable.Rows.Add(dataRow);
                }
            }

            // Marks all added rows as unchanged before the view is bound.
            dataTable.AcceptChanges();

            // The sort is by SortOrder and then DisplayName, so the "All" row stays first
            // whatever its localized text.
            dataTable.DefaultView.Sort = "SortOrder, DisplayName";
            hardwaresTypes.DataMember = "Types";
            hardwaresTypes.DataSource = dataTable.DefaultView;
            hardwaresTypes.DataTextField = "DisplayName";
            hardwaresTypes.DataValueField = "ID";
            hardwaresTypes.DataBind();
        }

        /// <summary>
        /// Constructs search where clause for hardware.
        /// </summary>
        private string ConstructHardwareSearchWhereClause()
        {
            StringBuilder whereClauseBuilder = new StringBuilder();

            // Index 0 is the "All" row, so only a real type selection adds a condition.
            if (hardwaresTypes.SelectedIndex > 0)
            {
                // A condition is prefixed with " AND" only when the builder already holds text.
                // For example, a type plus model "ab" gives " T(SPSCommonClassBase).TypeID = '…'
                // AND (SKU.Model Like 'ab%' OR Model Like 'ab%')". With nothing set the result is
                // an empty string.
                whereClauseBuilder.AppendFormat(" T(SPSCommonClassBase).TypeID = '{0}'", DataHelper.GetSqlSafeString(hardwaresTypes.SelectedValue));
            }

            if (tbModel.Text.Length > 0)
            {
                if (whereClauseBuilder.Length > 0)
                {
                    whereClauseBuilder.Append(" AND");
                }

                // Prefix match on either model column: the text is followed by %.
                whereClauseBuilder.AppendFormat(" (SKU.Model Like '{0}%' OR Model Like '{0}%')",
                    DataHelper.GetSqlSafeString(tbModel.Text));
            }

            // A picker with nothing chosen reports Guid.Empty and adds no condition.
            if (costCenter.ReferencedFragmentID != Guid.Empty)
            {
                if (whereClauseBuilder.Length > 0)
                {
                    whereClauseBuilder.Append(" AND");
                }

                whereClauseBuilder.AppendFormat(" T(SPSCommonClassBase).CostCenter = '{0}'", costCenter.ReferencedFragmentID);
            }

            if (workplace.ReferencedFragmentID != Guid.Empty)
            {
                if (whereClauseBuilder.Length > 0)
                {
                    whereClauseBuilder.Append(" AND");
                }

                whereClauseBuilder.AppendFormat(" Workplace = '{0}'", workplace.ReferencedFragmentID);
            }

            return whereClauseBuilder.ToString();

        }

        #endregion
    }
}
