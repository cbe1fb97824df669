/*
 * Shows a preview of catalog services for the object chosen by SearchUserID and SearchType as a
 * paged, nested grid of up to four data layers, with a header layer before every data layer below
 * the top. OnInit wires grid events and client handlers, OnLoad sets custom paging from the total
 * service count, and OnPreRender exposes the grid's client ID to page script. LoadGrid builds the
 * layers through GetLayer and GetHeaderLayer and hands them to the LayerView. Each deeper layer is
 * fed by the table and service collection of the layer above it. Layer names and orders come from
 * the shared tableNames array, whose positions set both display order and parent-child relations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.Portal.WebUI.Controls.LayerControl;
using talnerex.Portal.WebUI.Utility;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.Portal.WebUI.Controls.CatalogControls
{
    public enum Direction
    {
        CatalogService,
        ServiceToCatalog
    }
    /// <summary>
    /// Passed together with SearchUserID to GetServices and to each data layer.
    /// </summary>
    public enum SearchType
    {
        User,
        Role,
        Location,
        OrgUnit
    }
    public class PreviewCatalogItems : BaseUserControl
    {
        /// <summary>
        /// Positions in this array are the layer orders: data layers sit at indexes 0, 2, 4 and 6,
        /// header layers at 1, 3 and 5, and each layer's relation points at the name one index
        /// further on.
        /// </summary>
        private static readonly string[] tableNames = new string[]
            {
                "tableFirst",
                "tableSecondHeader",
                "tableSecond",
                "tableThirdHeader",
                "tableThird",
                "tableFourthHeader",
                "tableFourth"
            };

        protected LayerView LayerID;

        public Guid SearchUserID { get; set; }
        public SearchType SearchType { get; set; }
        /// <summary>
        /// Kept in ViewState so it survives postbacks; the first read on a fresh ViewState writes
        /// true back, and it stays true until LoadGrid finishes a forced load.
        /// </summary>
        public bool IsDataFirstLoad
        {
            get
            {
                if (ViewState["IsDataFirstLoad"] == null)
                {
                    ViewState["IsDataFirstLoad"] = true;
                }

                return (bool)ViewState["IsDataFirstLoad"];
            }
            set
            {
                ViewState["IsDataFirstLoad"] = value;
            }
        }

        public LayerView MainLayerView
        {
            get
            {
                return LayerID;
            }
        }

        /// <summary>
        /// Returns null when ViewState holds no list; non-forced loads in LoadGrid then fall back
        /// to an empty layer list.
        /// </summary>
        public List<LayerBase> LayerList
        {
            get
            {
                if (ViewState["MainLayerList"] == null) return null;
                return (List<LayerBase>)ViewState["MainLayerList"];
            }
            set
            {
                ViewState["MainLayerList"] = value;
            }
        }

        public int PageIndex { get; set; }
        public int TotalCount { get; set; }

        /// <summary>
        /// Read from the user profile on every access, so each use within a request calls
        /// GetUserProfile again.
        /// </summary>
        private int PageSize
        {
            get
            {
                return UserProfileManager.Instance.GetUserProfile(default(Guid)).GridPageSize;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            this.LayerID.ClientHandlers.AfterColumnSizeChangeHandler = "ColumnChangeHandler";
            this.LayerID.ClientHandlers.InitializeLayoutHandler = "InitializeLayoutHandler";

            BasicGrid grid = MainLayerView.MainGrid;
            if (grid != null)
            {
                // The grid's paging event is re-raised through IndexChanged so code outside this
                // control can react to page changes.
                grid.PageIndexChanged += new PageIndexChangedEventHandler(grid_PageIndexChanged);
            }

            base.OnInit(e);
        }

        public event PageIndexChangedEventHandler IndexChanged;

        /// <summary>
        /// Forwards the original sender and arguments; does nothing when IndexChanged has no
        /// subscribers.
        /// </summary>
        private void grid_PageIndexChanged(object sender, PageEventArgs e)
        {
            if (IndexChanged != null)
                IndexChanged(sender, e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The count comes from calling GetServices with -1 for both paging arguments, whereas
            // LoadGrid passes PageSize and PageIndex to fetch a single page.
            TotalCount = LayerPreview.GetServices(SearchUserID, SearchType, -1, -1).Count();

            var grid = MainLayerView.MainGrid;
            if (grid != null)
            {
                grid.DisplayLayout.Pager.AllowPaging = true;
                // With custom paging the pager figures come from the TotalRows and PageCount set
                // here rather than from the rows bound to the grid.
                grid.DisplayLayout.Pager.AllowCustomPaging = true;
                grid.TotalRows = TotalCount;
                grid.DisplayLayout.Pager.PageSize = PageSize;
                // Rounded up so a partial last page counts: 45 services at page size 20 give 45 /
                // 20 = 2.25, so 3 pages.
                grid.DisplayLayout.Pager.PageCount = (int)Math.Ceiling((double)TotalCount / PageSize);

                grid.DisplayLayout.ClientSideEvents.AfterRowExpandedHandler = "OnAfterRowExpanded";
            }

            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Publishes the grid's client ID as the global PreviewGridControl so page script can
            // find the grid; the fixed key means the block is emitted once per page.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "PreviewGridControl",
                     string.Format("var PreviewGridControl = '{0}';", MainLayerView.MainGrid.ClientID),
                     true);
            RegisterScriptFile(ResolveUrl("~/ServiceCatalog/Controls/CatalogControls/PreviewCatalogItems.js"), false);

            base.OnPreRender(e);
        }

        /// <summary>
        /// A forced load queries one page of services and builds the layers; otherwise the grid is
        /// rebuilt from the list cached in ViewState, or from an empty list when none is cached.
        /// </summary>
        public void LoadGrid(bool isForcedLoading = false)
        {
            List<LayerBase> layers = new List<LayerBase>();
            if (isForcedLoading)
            {
                // Without a search object this shows an alert and returns early, so BuildGrid is
                // not called and IsDataFirstLoad keeps its value.
                if (SearchUserID.Equals(Guid.Empty))
                {
                    RegisterStartupAlert(
                        GetPageString("Error.InputTitle"),
                        GetPageString("Error.Services"));
                    return;
                }
                bool hasData = true;
                var serviceData = LayerPreview.GetServices(SearchUserID, SearchType, PageSize, PageIndex);
                var servicelayerData = GetLayer(Array.IndexOf(tableNames, "tableFirst"), serviceData);
                layers.Add(servicelayerData);
                // Each deeper layer takes the layer above it as parent and reads that layer's
                // table and OutServiceCollection inside GetLayer.
                var secondLayer = GetLayer(Array.IndexOf(tableNames, "tableSecond"), serviceData, servicelayerData);
                // Header layers are created before the row check but added only when their data
                // layer has rows, and each header goes into the list just before its data layer,
                // matching tableNames order.
                var secondLayerHeader = GetHeaderLayer(Array.IndexOf(tableNames, "tableSecondHeader"), secondLayer);
                // A missing or empty result table stops the descent: if the second layer has no
                // rows, only the top layer reaches BuildGrid.
                hasData = secondLayer.ResultDataTable != null && secondLayer.ResultDataTable.Rows.Count > 0;
                if (hasData)
                {
                    layers.Add(secondLayerHeader);
                    layers.Add(secondLayer);
                    var thirdLayer = GetLayer(Array.IndexOf(tableNames, "tableThird"), serviceData, secondLayer);
                    var thirdLayerHeader = GetHeaderLayer(Array.IndexOf(tableNames, "tableThirdHeader"), thirdLayer);
                    hasData = thirdLayer.ResultDataTable != null && thirdLayer.ResultDataTable.Rows.Count > 0;
                    if (hasData)
                    {
                        layers.Add(thirdLayerHeader);
                        layers.Add(thirdLayer);
                        var fourthLayer = GetLayer(Array.IndexOf(tableNames, "tableFourth"), serviceData, thirdLayer);
                        var fourthLayerHeader = GetHeaderLayer(Array.IndexOf(tableNames, "tableFourthHeader"), fourthLayer);
                        hasData = fourthLayer.ResultDataTable != null && fourthLayer.ResultDataTable.Rows.Count > 0;
                        if (hasData)
                        {
                            layers.Add(fourthLayerHeader);
                            layers.Add(fourthLayer);
                        }
                    }
                }
                // Set only after a forced load that got past the input check.
                IsDataFirstLoad = false;
            }
            else
            {
                if (LayerList != null) layers = LayerList;
            }

            MainLayerView.BuildGrid(layers, true);
        }

        /// <summary>
        /// Builds one data layer named by its tableNames index; the top layer reads the fetched
        /// services directly, while a deeper layer takes its Source table and input collection from
        /// the first layer in layers.
        /// </summary>
        private LayerPreview GetLayer(int layerOrder, IEnumerable<ServiceData> servicecollection, params LayerPreview[] layers)
        {
            string layerName = tableNames[layerOrder];

            LayerPreview layer = new LayerPreview(layerName)
            {
                AllowUpdate = true,
                Expandable = true,
                KeyField = "ID",
                OrderLayer = layerOrder,
                SearchObjectId = SearchUserID,
                SearchType = SearchType
            };

            // Only index 0 is the top band with visible headers; its ServiceName cell shows the
            // type icon next to the name.
            if (layerName.Equals(tableNames[0]))
            {
                layer.IsTopBand = true;
                layer.HeadersVisible = true;
                layer.Actions = new List<CustomAction>
                {
                    new CustomAction
                    {
                        ColumnName = "ServiceName",
                        Layername = layerName,
                        Execute =
                            (cell, rowView) =>
                            {
                                // TypeID must be present and parse as a Guid, or Guid.Parse throws
                                // while the cell is rendered.
                                var typeID = Guid.Parse(rowView["TypeID"].ToString());
                                HtmlImage img = CatalogItemsHtmlHelper.CreateHtmlImage(CatalogItemsHtmlHelper.GetIconPath(typeID));
                                cell.Value = CatalogItemsHtmlHelper.GetCellOutherHtml(img, rowView["ServiceName"]);
                            }
                    }
                };
                // Keys are each service's Id as a string, paired with the service object and its
                // runtime type.
                layer.InServiceCollection =
                    servicecollection.Select(s => new KeyService { Key = s.Id.ToString(), Value = s, ValueType = s.GetType() })
                                     .ToList();
            }
            else
            {
                layer.Actions = new List<CustomAction>
                {
                    new CustomAction
                    {
                        ColumnName = "ServiceName",
                        Layername = layerName,
                        Execute =
                            (cell, rowView) =>
                            {
                                // Appending ParentID gives each parent row its own group, so rows
                                // sharing a GroupName under different parents get separate group
                                // names.
                                var groupName = rowView["GroupName"].ToString() + rowView["ParentID"];
                                var serviceName = rowView["ServiceName"].ToString();
                                var isDefaultChecked = System.Convert.ToBoolean(rowView["DefaultChecked"]);
                                var typeID = Guid.Parse(rowView["TypeID"].ToString());
                                HtmlImage img = CatalogItemsHtmlHelper.CreateHtmlImage(CatalogItemsHtmlHelper.GetIconPath(typeID));
                                // Rows flagged IsAlternativeSet get a checkbox and the rest a
                                // radio button in groupName; both start checked according to
                                // DefaultChecked.
                                Control check = System.Convert.ToBoolean(rowView["IsAlternativeSet"])
                                                     ? (Control)CatalogItemsHtmlHelper.CreateCheckBox(serviceName, isDefaultChecked, false)
                                                     : (Control)CatalogItemsHtmlHelper.CreateRadioButton(serviceName, groupName, isDefaultChecked, false);
                                Control content = CatalogItemsHtmlHelper.CreateCellContent(img, check, null, serviceName);
                                cell.Value = CatalogItemsHtmlHelper.GetCellOutherHtml(content, null);
                            }
                    }
                };
                // With no parent passed, Source and InServiceCollection stay unset.
                if (layers.Any())
                {
                    layer.Source = layers[0].GetTable();
                    layer.InServiceCollection = layers[0].OutServiceCollection;
                }
            }

            // Every layer except the last name links its UniqueBottomKey to UniqueTopKey of the
            // next name; for example index 2, tableSecond, links to index 3, tableThirdHeader.
            if (layerOrder < (tableNames.Length - 1))
            {
                layer.Relation = new Relation
                {
                    BaseTableName = layerName,
                    BaseColumnName = "UniqueBottomKey",
                    ForaignTableName = tableNames[layerOrder + 1],
                    ForaignColumnName = "UniqueTopKey"
                };
            }

            // Column mappings are taken from this control's type, so every data layer gets the
            // same set.
            layer.Columns = LayerPreview.GetContentMappingFields(typeof(PreviewCatalogItems));
            return layer;
        }

        /// <summary>
        /// Builds a header layer over the data layer in layers[0], using that layer's table as
        /// Source; at least one layer must be passed or the indexer throws.
        /// </summary>
        private LayerPreview GetHeaderLayer(int layerOrder, params LayerPreview[] layers)
        {
            string layerName = tableNames[layerOrder];

            LayerPreview layer = new LayerPreview(layerName)
            {
                AllowUpdate = true,
                Expandable = true,
                KeyField = "ID",
                OrderLayer = layerOrder,
                IsHeader = true,
            };

            // Header orders 1, 3 and 5 pass this test and link to the data layer after them, such
            // as 3 to 4, tableThird; order 0 or 6 gets no relation.
            if (layerOrder > 0 && layerOrder < (tableNames.Length - 1))
            {
                layer.Relation = new Relation
                {
                    BaseTableName = layerName,
                    BaseColumnName = "UniqueBottomKey",
                    ForaignTableName = tableNames[layerOrder + 1],
                    ForaignColumnName = "UniqueTopKey"
                };
            }

            layer.Source = layers[0].GetTable();
            layer.Columns = LayerPreview.GetHeaderMappingFields();
            return layer;
        }
    }
}
