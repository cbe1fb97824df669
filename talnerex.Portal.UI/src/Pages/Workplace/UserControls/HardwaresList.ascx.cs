/*
 * Lists, in pages, the hardware assets assigned to the current user, ordered by asset type and
 * then by model. While the list data-binds, GetMDMLocations collects the location IDs of mobile
 * assets into _assetToMDMLocationMap and loads those locations in a single query into
 * _mdmLocationsDataTable. LoadRowTemplate then hands each row's template its matching location
 * row. The DataBinding handler must run before item templates are loaded, because the lookup reads
 * the state it fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.GridTemplates;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    /// <summary>
	/// Summary description for HardwaresList.
	/// </summary>
    public class HardwaresList : ListUserControl
    {
        private string _defaultRowTemplate = "~/Portal/GridTemplates/HardwareItemTemplate.ascx";
        private DataTable _mdmLocationsDataTable;
        /// <summary>
        /// Maps asset ID to its location ID; only mobile assets with a location are added.
        /// </summary>
        private Dictionary<Guid, Guid> _assetToMDMLocationMap = new Dictionary<Guid, Guid>();
        protected PagedDataList hardwareItems;
        protected HtmlTable mainTable;
        
        protected override Guid ObjectClassId
        {
            get
            {
                return PortalConsts.AssetClassBaseID;
            }
        }

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        /// <summary>
        /// Gets instance list.
        /// </summary>
        public PagedDataList DataList
        {
            get
            {
                return GetDataBoundControl();
            }
        }

        #region Override base class members
        /// <summary>
        /// Initializes user control.
        /// OnLoad event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Pager captions are set after base.OnLoad on every request, postback or not.
            InitHardwareItems();
        }

        protected override void OnInit(EventArgs e)
        {
            // Hooked before base.OnInit so location data is loaded whenever the list binds.
            hardwareItems.DataBinding += HardwareItemsDataBinding;
            // Runs before base.OnInit so a RowTemplate already set on the control wins over the
            // default.
            InitRowTemplate();
            base.OnInit(e);
        }

        /// <summary>
        /// Only HardwareItemTemplate rows get a location. The row's AssetLocation is matched
        /// against the loaded locations by ID, and the first match, or null, is passed on. When no
        /// mobile locations were collected, MDMLocationDataRow is not assigned at all.
        /// </summary>
        protected override ITemplate LoadRowTemplate(DataListItem dataListItem)
        {
            var template = base.LoadRowTemplate(dataListItem);
            var hardwareItemRowTemplate = template as HardwareItemTemplate;
            if (hardwareItemRowTemplate != null)
            {
                DataRow currentRow = ((DataRowView)dataListItem.DataItem).Row;
                // add MDM-Location to corresponding row
                if (_assetToMDMLocationMap.Count > 0 && _mdmLocationsDataTable != null)
                {
                    Guid locationId = ConvertHelper.ParseGuid(currentRow["AssetLocation"], Guid.Empty);
                    string filter = string.Format("ID = '{0}'", locationId);
                    var foundRows = _mdmLocationsDataTable.Select(filter);
                    hardwareItemRowTemplate.MDMLocationDataRow = foundRows.Length > 0 ? foundRows[0] : null;
                }
            }
            return template;
        }
        #endregion

        private void HardwareItemsDataBinding(object sender, EventArgs e)
        {
            PagedDataList hardwareDataList = sender as PagedDataList;
            if (hardwareDataList != null)
            {
                // Only a DataView source is handled; any other source leaves the location state
                // untouched.
                DataView dataView = hardwareDataList.DataSource as DataView;
                if (dataView != null)
                {
                    DataTable dataTable = dataView.Table;
                    GetMDMLocations(dataTable);
                }
            }
        }

        /// <summary>
        /// Gets MDM-Locations mobile Hardware-Items 
        /// </summary>
        private void GetMDMLocations(DataTable dataTable)
        {
            if (dataTable != null)
            {
                foreach (DataRow assetRow in dataTable.Rows)
                {
                    Guid itemId = ConvertHelper.ParseGuid(assetRow["Id"], Guid.Empty);
                    Guid locationId = ConvertHelper.ParseGuid(assetRow["AssetLocation"], Guid.Empty);
                    // only push MDM-Locations with mobile-assets
                    if (ConvertHelper.ParseGuid(assetRow["UsedInTypeSPSAssetTypeMobile"], Guid.Empty) != Guid.Empty
                        && locationId != Guid.Empty)
                    {
                        if (_assetToMDMLocationMap.ContainsKey(itemId))
                        {
                            _assetToMDMLocationMap[itemId] = locationId;
                        }
                        else
                        {
                            _assetToMDMLocationMap.Add(itemId, locationId);
                        }
                    }
                }
            }
            if (_assetToMDMLocationMap.Count > 0)
            {
                FragmentRequestBase fragmentRequestMDMLocation = new FragmentRequestBase(
                    "SPSConnectorClassMDMLocation",
                    ColumnSelectOption.CreateDisplayColumns,
                    @"ID, CASE WHEN MDMConsoleUseServicesSettings = 1 THEN MDMServicesHost ELSE MDMSelfServiceHost END As MDMHost, 
					CASE WHEN MDMConsoleUseServicesSettings = 1 THEN MDMServicesProtocol ELSE MDMSelfServiceProtocol END As MDMProtocol, 
					CASE WHEN MDMConsoleUseServicesSettings = 1 THEN MDMServicesPort ELSE MDMSelfServicePort END As MDMPort");

                fragmentRequestMDMLocation.Where = AsqlHelper.BuildInCondition("ID", _assetToMDMLocationMap.Values);
                fragmentRequestMDMLocation.Load();
                // The first table of the result set holds the loaded locations, with the columns
                // named in the query above.
                _mdmLocationsDataTable = fragmentRequestMDMLocation.DataSet.Tables[0];
            }
        }

        private void InitRowTemplate()
        {
            // Falls back to the built-in hardware item template only when no template path was
            // configured.
            if (string.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }



        private void InitHardwareItems()
        {
            hardwareItems.PagerFoundCaptionFormat = GetPageString("PagerFoundCaptionFormat");
            hardwareItems.PagerEntriesPerPageCaption = GetPageString("PagerEntriesPerPageCaption");
        }

        protected override talnerex.Portal.UI.Controls.PagedDataList GetDataBoundControl()
        {
            return hardwareItems;

        }

        protected override string GetAdditionalColumns()
        {
            return WorkplaceHelper.GetHardwareListAdditionalColumns();
        }

        protected override string GetWhereExpression()
        {
            // The user comes from the interactive principal, so the list shows assets assigned to
            // whoever is logged in.
            Guid currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            StringBuilder whereExpressionBuilder = new StringBuilder();
            // constraint to current user
            whereExpressionBuilder.AppendFormat("(AssignedUser = '{0}')", currentUserId);
            // The shared hardware conditions always apply; extra filter text is wrapped in
            // parentheses so its own ORs cannot escape the AND chain. For example, (AssignedUser =
            // 'u') AND <basic> AND (<filter>).
            whereExpressionBuilder.AppendFormat(" AND {0}", WorkplaceHelper.GetBasicHardwareWhereExpression());

            if (!string.IsNullOrEmpty(WhereExpression))
            {
                whereExpressionBuilder.AppendFormat(" AND ({0})", WhereExpression);
            }

            return whereExpressionBuilder.ToString();
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // The array alternates column name and direction.
            selectParams.OrderByArray = new string[] { 
                // order hardware items first by asset type, then by model
                "AssetTypeOrder", "ASC", 
                "SKUModel", "ASC"};

            base.InitSelectParams(selectParams);
        }
    }

}
