/*
 * Renders a list of ordered or cart services as a grid, with an optional empty view, header and
 * footer templates, and a block of cost totals. Data and most settings come from an adapter set
 * through SetAdapter, so it must be set before PreRender. On every PreRender, BindServices asks
 * the adapter for a DataTable, adds extra columns, and flattens the checkout item tree into one
 * row per service, set member, surcharge, additional service or additional charge. It then binds
 * the grid, and ServicesRowDataBound decorates each row by cell index. The control also handles
 * client callbacks that store a cart item's technical target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Utility;
using System.Data;
using System.Collections.Specialized;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Pages.Workplace;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Components;
using ServicePriceType=talnerex.SPS.Contracts.Portal.DataContracts.ServicePriceType;
using ServiceTargetType=talnerex.SPS.Contracts.Portal.DataContracts.ServiceTargetType;
using InstallationCharge=talnerex.SPS.Contracts.Portal.DataContracts.InstallationCharge;
using ServicePickupPaymentCycle=talnerex.SPS.Contracts.Portal.DataContracts.PaymentCycle;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Components.ServiceList;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{
    /// <summary>
    /// Most IServicesList members forward to _adapter and return false, an empty string or an empty
    /// list when no adapter is set. AdditionalFormsReadonly instead returns true, and
    /// IsOrderCreated reads the adapter without a check.
    /// </summary>
    public class ServicesList : BaseUserControl, IServicesList, ICallbackEventHandler
    {
        #region · Constructors ·

        public ServicesList()
        {
        }

        #endregion

        #region · Protected fields ·

        /// <summary>
        /// Declared protected so the controls in the markup with matching IDs are assigned to these
        /// fields by the ASP.NET page parser.
        /// </summary>
        protected CatalogPopups catalogPopups;
        protected ObjectDataSource servicesDataSource;
        protected PlaceHolder headerContainer;
        protected GridView servicesGridView;
        protected PlaceHolder footerContainer;

        /// <summary>
        /// Assigned only through SetAdapter, which rejects null. The null checks in the forwarding
        /// members cover reads made before that call.
        /// </summary>
        protected IServicesList _adapter;

        #region Totals related UI controls

        /// <summary>
        /// These rows are shown or hidden in InitTotalsRowsVisibility, each by whether its matching
        /// TotalCosts amount is above zero.
        /// </summary>
        protected HtmlTableRow TotalPurchaseAndOneTimeCostsTr;
        protected HtmlTableRow TotalInstallationCostsTr;

        protected HtmlTableRow TotalRecurringCostsInOneYearTr;
        protected HtmlTableRow MonthlyRecurringCostsTr;
        protected HtmlTableRow QuarterlyRecurringCostsTr;
        protected HtmlTableRow SemiAnnualRecurringCostsTr;
        protected HtmlTableRow AnnualRecurringCostsTr;

        protected HtmlTableRow BottomListSpacerTr;

        /// <summary>
        /// Shown together with its bottom spacer only when ShowPrices is true.
        /// </summary>
        protected HtmlTableRow TotalCostsRow;
        protected HtmlTableRow TotalCostsRowBottomSpacer;

        /// <summary>
        /// Holds the breakdown rows. It is hidden when the adapter asks for totals only or prices
        /// are off.
        /// </summary>
        protected HtmlTableRow AdditionalCostsPlaceHolder;
        protected HtmlTableRow spacerRowBeforeTotals;

        #endregion

        #endregion

        #region · Private fields ·

        /// <summary>
        /// Filled on the first read of SelectedRowKeys from the posted form and reused for the rest
        /// of the request.
        /// </summary>
        private string[] _selectedRowKeys;
        /// <summary>
        /// Created lazily by DisabledRemoveItems. InitServiceDelete reads the field directly and
        /// treats null as an empty list.
        /// </summary>
        private List<Guid> _disabledRemoveItems;
        /// <summary>
        /// Set in BindServices during PreRender. Before that it is null, so Render writes the empty
        /// content.
        /// </summary>
        private DataTable _data;

        private ITemplate _emptyTemplate;
        private string _emptyListMessage;
        private string _emptyListImageUrl;
        private ITemplate _headerTemplate;
        private ITemplate _footerTemplate;
        /// <summary>
        /// Cached on the first read of TotalCosts so the adapter is asked only once per request.
        /// </summary>
        private OrderCostsInfo _totalCosts;
        protected HtmlTable mainTable;
        protected HtmlTableCell HeaderSpacer;
        /// <summary>
        /// Used by the two-argument GetDetailsUrl overload as the query part of the details link.
        /// </summary>
        private string _additionalDetailsUrlParams = string.Empty;

        #endregion

        #region · ServicesList implementation ·

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public GridView ServicesGridView
        {
            get { return servicesGridView; }
        }

        /// <summary>
        /// Prices show only when the global catalog setting allows them and this is not a rebook
        /// process. For example, with the setting on during a rebook, this is false. That hides the
        /// Payment and Price columns, the totals rows, and the surcharge and additional charge
        /// rows.
        /// </summary>
        protected bool ShowPrices
        {
            get
            {
                return GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices &&
                       !IsRebookProcess;
            }
        }


        /// <summary>
        /// True only when the last bound row is a child row, whose ParentItem reads as a non-empty
        /// GUID. For example, if a service set's last member ends the list, a spacer separates it
        /// from the totals.
        /// </summary>
        protected bool ShowSpacerBeforeTotals
        {
            get
            {
                bool result = false;
                if (_data != null && _data.Rows.Count > 0)
                {
                    DataRow lastRow = _data.Rows[_data.Rows.Count - 1];
                    Guid parentItem = DataHelper.GetRowValue<Guid>(lastRow, "ParentItem");

                    result = parentItem != Guid.Empty;
                }

                return result;
            }
        }

        public string AdditionalDetailsUrlParams
        {
            get { return _additionalDetailsUrlParams; }
            set { _additionalDetailsUrlParams = value; }
        }

        public List<Guid> NotAllowedChangeQtyItems
        {
            get
            {
                // Without an adapter, each read returns a new empty list, so items added to it are
                // lost.
                return _adapter != null ? _adapter.NotAllowedChangeQtyItems : new List<Guid>();
            }
        }

        public List<Guid> DisabledRemoveItems
        {
            get
            {
                // Created on first use so callers can add item IDs without a null check.
                return _disabledRemoveItems ??
                       (_disabledRemoveItems = new List<Guid>());
            }
        }

        public bool ShowRecipient
        {
            get
            {
                return _adapter != null && _adapter.ShowRecipient;
            }
        }

        public bool ShowRemoveServiceIcon
        {
            get
            {
                return _adapter != null && _adapter.ShowRemoveServiceIcon;
            }
        }

        /// <summary>
        /// Kept in ViewState so the setting survives postbacks. It defaults to false when it was
        /// never set.
        /// </summary>
        public bool ShowCheckBoxes
        {
            get
            {
                object result = ViewState["ShowCheckBoxes"];
                return result != null ? (bool)result : false;
            }
            set
            {
                ViewState["ShowCheckBoxes"] = value;
            }
        }

        /// <summary>
        /// Holds the name of a client function, not a script. InitCheckboxCell turns it into a call
        /// such as "OnSel(this);".
        /// </summary>
        public string OnCheckBoxClickJS
        {
            get
            {
                object result = ViewState["OnCheckBoxClickJS"];

                return result == null ? string.Empty : (string)result;
            }
            set
            {
                ViewState["OnCheckBoxClickJS"] = value;
            }
        }

        /// <summary>
        /// The field name matches the checkbox name written in InitCheckboxCell. Browsers post each
        /// checked box under that shared name, and Request.Form joins the values with commas. For
        /// example, two checked rows give "id1,id2", which yields two keys. No checked box gives an
        /// empty array.
        /// </summary>
        public string[] SelectedRowKeys
        {
            get
            {
                if (_selectedRowKeys == null)
                {
                    // The field is read from the raw form because the checkboxes are literal HTML
                    // and not server controls.
                    string strSelectedRows = Request.Form[ClientID + "RowCheckbox"];
                    _selectedRowKeys = string.IsNullOrEmpty(strSelectedRows) ? new string[0] : strSelectedRows.Split(new char[] { ',' });
                }

                return _selectedRowKeys;
            }
        }

        public DataTable Data
        {
            get { return _data; }
        }

        public ITemplate EmptyTemplate
        {
            get { return _emptyTemplate; }
            set { _emptyTemplate = value; }
        }

        public string EmptyListMessage
        {
            get { return _emptyListMessage; }
            set { _emptyListMessage = value; }
        }

        public string EmptyListImageUrl
        {
            get { return _emptyListImageUrl; }
            set { _emptyListImageUrl = value; }
        }

        public ITemplate HeaderTemplate
        {
            get { return _headerTemplate; }
            set { _headerTemplate = value; }
        }

        public ITemplate FooterTemplate
        {
            get { return _footerTemplate; }
            set { _footerTemplate = value; }
        }

        /// <summary>
        /// Callbacks are registered here so the client script block exists on every request. The
        /// RowDataBound handler is attached before the DataBind that happens in PreRender.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            RegisterCallbacks();
            servicesGridView.RowDataBound += ServicesRowDataBound;
            base.OnInit(e);
        }

        /// <summary>
        /// The order matters. BindServices fills _data before ShowSpacerBeforeTotals reads it.
        /// InitTotalsRowsVisibility then reads the adapter's totals for the same request.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            BindServices();
            spacerRowBeforeTotals.Visible = ShowSpacerBeforeTotals;
            InitTotalsRowsVisibility();

            base.OnPreRender(e);
        }

        /// <summary>
        /// When there is no data or no rows, the whole control, including the header, footer and
        /// totals, is replaced by the empty content.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (Data != null && Data.Rows.Count > 0)
            {
                base.Render(writer);
            }
            else
            {
                RenderEmptyContent(writer);
            }
        }

        /// <summary>
        /// Registers the AJAX types and client scripts that the row markup calls, such as
        /// RemoveCartItem, ShowTechnicalTargetForm and the order amount handlers.
        /// </summary>
        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            AjaxCatalog.RegisterOnPage((BasePage)Page, catalogPopups);
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxOrder), Page);
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Scripts/ShoppingCart.js"));
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Catalog/UserControls/ServicesList.js"));
        }

        /// <summary>
        /// Writes nothing when there is neither an empty template nor a message. When both are set,
        /// the template wins.
        /// </summary>
        protected void RenderEmptyContent(HtmlTextWriter writer)
        {
            if (EmptyTemplate != null || !string.IsNullOrEmpty(EmptyListMessage))
            {
                HtmlTable emptyTable = new HtmlTable();
                emptyTable.Attributes.Add("class", "servicesListEmptyContentTable");

                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell cell = new HtmlTableCell();
                row.Cells.Add(cell);
                emptyTable.Rows.Add(row);

                if (EmptyTemplate != null)
                {
                    // The template is instantiated into the table itself, so the single cell built
                    // above stays empty in this branch.
                    EmptyTemplate.InstantiateIn(emptyTable);
                }
                else
                {
                    // This builds a one-row inner table with the image in the first cell and the
                    // message in the second, both vertically centered.
                    HtmlTable innerTable = new HtmlTable { Height = "100%", CellPadding = 4 };
                    HtmlTableRow innerTableRow = new HtmlTableRow();
                    innerTable.Rows.Add(innerTableRow);

                    HtmlTableCell innerCell = new HtmlTableCell { VAlign = "center" };
                    innerTableRow.Cells.Add(innerCell);

                    Image image = new Image { ImageUrl = EmptyListImageUrl };
                    innerCell.Controls.Add(image);

                    innerCell = new HtmlTableCell { VAlign = "center" };
                    innerTableRow.Cells.Add(innerCell);
                    // The message is assigned as InnerHtml, so any markup it holds is rendered and
                    // not shown as text.
                    innerCell.InnerHtml = EmptyListMessage;

                    cell.Controls.Add(innerTable);
                }

                emptyTable.RenderControl(writer);
            }
        }

        /// <summary>
        /// The header spacer cell is turned on only when a header template exists. The footer has
        /// no matching spacer.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (HeaderTemplate != null)
            {
                HeaderTemplate.InstantiateIn(headerContainer);
                HeaderSpacer.Visible = true;
            }

            if (FooterTemplate != null)
            {
                FooterTemplate.InstantiateIn(footerContainer);
            }
        }

        /// <summary>
        /// Rebinds on every PreRender, including postbacks, so row decoration always works on fresh
        /// DataRowView items.
        /// </summary>
        protected void BindServices()
        {
            _data = GetDataSource(Request.Params);

            servicesGridView.DataSource = _data;
            servicesGridView.DataBind();

            // Only BoundFields whose DataField is Payment or Price are hidden. Template columns
            // are left as they are.
            if (!ShowPrices)
            {
                foreach (DataControlField field in servicesGridView.Columns)
                {
                    if (field is BoundField)
                    {
                        BoundField boundField = field as BoundField;
                        if (boundField.DataField == "Payment" || boundField.DataField == "Price")
                        {
                            field.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Header rows get localized captions. Each data row gets its CSS class, per-row flags and
        /// cell contents. Cell indices here must match the column order in the markup and the
        /// indices used in InitHeader.
        /// </summary>
        private void ServicesRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                InitHeader(e.Row);
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRow dataRow = GetDataRow(e.Row);
                // A DBNull or unparsable parent becomes Guid.Empty, so the row counts as top
                // level. The Convert helper stores empty parents as DBNull for this reason.
                Guid parentItemValue = ConvertHelper.ParseGuid(dataRow["ParentItem"], Guid.Empty);

                bool isParent = parentItemValue == Guid.Empty;
                // Top-level rows get the "selectedRow" class, and child rows start with no class.
                string cssClass = isParent ? "selectedRow" : string.Empty;

                if (dataRow.Table.Columns.Contains("DeclineReason"))
                {
                    string declineReason = dataRow.Table.Columns.Contains("DeclineReason") ? ConvertHelper.ParseString(dataRow["DeclineReason"], string.Empty) : string.Empty;
                    // If the ApprovalStatus column is missing or unparsable, the status becomes 0.
                    var approvalStatus = (BookingApprovalStatus)(dataRow.Table.Columns.Contains("ApprovalStatus") ? ConvertHelper.ParseInt(dataRow["ApprovalStatus"], 0) : 0);

                    if (approvalStatus == BookingApprovalStatus.Declined)
                    {
                        // This is appended to the class, so a declined top-level row carries both
                        // "selectedRow" and "rowDeclinedBooking".
                        cssClass += " rowDeclinedBooking";
                    }

                    if (!string.IsNullOrEmpty(declineReason))
                    {
                        e.Row.Attributes.Add("title", declineReason);
                    }
                }
                
                e.Row.CssClass = cssClass;

                bool showOrderAmountAsTextbox = ShowOrderAmountAsTextbox;
                bool showCheckBoxes = ShowCheckBoxes;
                // The remove icon is offered only on top-level rows. This same flag also feeds the
                // DisabledRemoveItem link parameter in InitServiceIdCell.
                bool showRemoveServiceIcon = ShowRemoveServiceIcon && isParent;

                // The page-level flag must be on first. The row column can then only switch it
                // off. For example, with ShowCheckBoxes true and ShowCheckbox 0 in the row, no
                // checkbox is shown. With ShowCheckBoxes false, the row value is ignored.
                if (showCheckBoxes)
                {
                    if (dataRow.Table.Columns.Contains("ShowCheckbox"))
                    {
                        showCheckBoxes = ConvertHelper.ParseInt(dataRow["ShowCheckbox"], 0) == 1;
                    }
                }

                // This follows the same rule as the checkboxes: the adapter's flag must be on, and
                // a row value other than 1 turns the textbox off for that row.
                if (showOrderAmountAsTextbox)
                {
                    if (dataRow.Table.Columns.Contains("ShowOrderAmountAsTextBox"))
                    {
                        showOrderAmountAsTextbox =
                            ConvertHelper.ParseInt(dataRow["ShowOrderAmountAsTextBox"], 0) == 1;
                    }
                }
                
               
                // show remove only for parent
                InitServiceDelete(e.Row, showRemoveServiceIcon);
                InitCheckboxCell(e.Row, showCheckBoxes);                
                InitQtyCell(e.Row, showOrderAmountAsTextbox);

                // The form and target icons are built only when additional forms are on.
                // FillCommonServiceData writes their columns under the same flag.
                if (ShowAdditionalForms)
                {
                    InitCustomFormCell(e.Row);
                    InitTechnicalTargetCell(e.Row);
                }

                InitRecipientCell(e.Row);
                InitServiceIdCell(e.Row, showRemoveServiceIcon);

                // Cell 9 is the Price column, captioned "Header.Price" in InitHeader. The price is
                // formatted in the row's own catalog currency, and a missing or invalid price
                // shows as zero.
                Guid currencyId = ConvertHelper.ParseGuid(dataRow[@"ServiceCatalogCurrencyId"], Guid.Empty);
                e.Row.Cells[9].Text = FormatPrice(ConvertHelper.ParseCurrency(dataRow["Price"], decimal.Zero), currencyId);
            }
        }

        /// <summary>
        /// Cell indices are fixed here: 1 for the checkbox, 2 for quantity, 5 for recipient, 6 to 9
        /// for ID, name, payment and price. Reordering the grid's columns means updating these and
        /// the indices in the other Init methods.
        /// </summary>
        private void InitHeader(GridViewRow headerRow)
        {
            if (headerRow != null)
            {
                if (ShowCheckBoxes)
                {
                    // Only the header class is set. The checkbox column's caption stays as the
                    // markup defines it.
                    TableCell cell = headerRow.Cells[1];
                    cell.CssClass = @"checkBoxHeaderCell";
                }

                headerRow.Cells[2].Text = GetPageString(@"Header.Quantity");
                // The recipient header is filled only when the adapter shows recipients. Otherwise
                // the cell keeps its markup text.
                TableCell recipientCell = headerRow.Cells[5];
                if (ShowRecipient)
                {
                    recipientCell.Text = GetPageString(@"Header.Recipient");
                    recipientCell.CssClass = "recipientHeaderCell";
                }

                headerRow.Cells[6].Text = GetPageString(@"Header.ServiceID");
                headerRow.Cells[7].Text = GetPageString(@"Header.ServiceName");
                headerRow.Cells[8].Text = GetPageString(@"Header.Payment");
                headerRow.Cells[9].Text = GetPageString(@"Header.Price");
            }
        }

        /// <summary>
        /// A row gets the remove action only when it has a non-empty ID that is not in the disabled
        /// list. Generated surcharge and charge rows have no ID and so never get it.
        /// </summary>
        private void InitServiceDelete(GridViewRow gridRow, bool visible)
        {
            if (gridRow != null & visible)
            {
                DataRow dataRow = GetDataRow(gridRow);
                Guid shopingCartId = dataRow != null
                                         ? ConvertHelper.ParseGuid(dataRow["ID"], Guid.Empty)
                                         : Guid.Empty;
                if (shopingCartId != Guid.Empty && (_disabledRemoveItems == null || !_disabledRemoveItems.Contains(shopingCartId)))
                {
                    // The column header is styled only once at least one row shows the icon, so a
                    // list with no removable rows keeps a plain header.
                    servicesGridView.Columns[0].HeaderStyle.CssClass = "ServiceRemoveHeaderCell";
                    gridRow.Cells[0].CssClass = "shoppingCartRemoveServiceIconCell";
                    // The client call receives the single cart item ID wrapped in a one-element
                    // array.
                    gridRow.Cells[0].Attributes.Add("onclick", string.Format("javascript:RemoveCartItem(null, ['{0}'], null);", shopingCartId));
                }
            }
        }

        /// <summary>
        /// The recipient name is written only for top-level items, because FillCommonServiceData
        /// sets RecipientDisplayName only when ParentItem is empty.
        /// </summary>
        private void InitRecipientCell(GridViewRow row)
        {
            if (row != null)
            {
                if (ShowRecipient)
                {
                    string recipientName = GetRowValue(row, "RecipientDisplayName");

                    HtmlGenericControl recipientSpan = row.FindControl("recipientSpan") as HtmlGenericControl;
                    if (recipientSpan != null)
                    {
                        recipientSpan.InnerText = HtmlEncoder.HtmlEncode(recipientName);
                    }
                }
            }
        }

        /// <summary>
        /// The form icon appears only when the row has a non-empty ServiceFormObjectID, and column
        /// 3's header is styled on the first such row.
        /// </summary>
        private void InitCustomFormCell(GridViewRow row)
        {
            if (row != null)
            {
                Guid serviceFormObjectId = GetRowValue<Guid>(row, "ServiceFormObjectID");
                string objectName = GetRowValue(row, "ServiceName");
                Guid serviceId = GetRowValue<Guid>(row, "Service");


                if (serviceFormObjectId != Guid.Empty)
                {
                    servicesGridView.Columns[3].HeaderStyle.CssClass = "customFormHeaderCell";
                    Control customFormSpan = row.FindControl("customFormSpan");
                    if (customFormSpan != null)
                    {
                        Guid serviceFormTypeId = GetRowValue<Guid>(row, "ServiceFormTypeID");
                        var customFormImage = new HyperLink { ImageUrl = ResolveUrl("~/Images/Icons/16x16/document_text.png") };

                        // The popup's width and height come from metadata of the form type and are
                        // passed to the client as strings.
                        string width = SPSDataEngineSchemaReader.TypeGetMetaInfo(serviceFormTypeId, "Width");
                        string height = SPSDataEngineSchemaReader.TypeGetMetaInfo(serviceFormTypeId, "Height");

                        customFormImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                        // The service name is escaped with JScript escape and unescaped on the
                        // client, so quotes in the name cannot break the string literal. The
                        // readonly flag is lowercased to form a JavaScript true or false literal.
                        customFormImage.Attributes["onclick"] = string.Format("talnerex.AdditionalForms.showCustomForm(unescape('{0}'),'{1}','{2}','{3}',{4},null,'{5}','{6}');", Microsoft.JScript.GlobalObject.escape(objectName), serviceId, serviceFormTypeId, serviceFormObjectId, AdditionalFormsReadonly.ToString().ToLower(), width, height);
                        customFormSpan.Controls.Add(customFormImage);

                    }
                }
            }
        }

        /// <summary>
        /// The target icon appears when the row has a technical target, a target service, or both.
        /// The tooltip is the display name of whichever target was looked up last.
        /// </summary>
        private void InitTechnicalTargetCell(GridViewRow row)
        {
            if (row != null)
            {
                ServiceTargetType serviceTargetType = GetRowValue<ServiceTargetType>(row, "ServiceTargetType");
                Guid technicalTarget = GetRowValue<Guid>(row, "TechnicalTarget");
                Guid targetServiceId = GetRowValue<Guid>(row, "TargetServiceId");
                Guid shoppingCartItemId = GetRowValue<Guid>(row, "ID");

                Guid serviceId = GetRowValue<Guid>(row, "Service");
                string serviceName = GetRowValue(row, "ServiceName");

                if (technicalTarget != Guid.Empty || targetServiceId != Guid.Empty)
                {
                    servicesGridView.Columns[4].HeaderStyle.CssClass = "technicalTargetHeaderCell";
                    Control technicalTargetSpan = row.FindControl("technicalTargetSpan");
                    if (technicalTargetSpan != null)
                    {
                        var technicalTargetImage = new HyperLink { ImageUrl = ResolveUrl("~/Images/Icons/16x16/user_monitor.png") };

                        var targetName = String.Empty;

                        if (technicalTarget != Guid.Empty)
                        {
                            // The technical target's name takes two lookups. The first finds the
                            // target object's type, and the second evaluates that type's
                            // DisplayExpression against the target.
                            Guid classId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSTargetingClassTarget");
                            DataTable content = FragmentRequestBase.BasicLoad(classId, "[Expression-ObjectId] as ObjectID, T(SPSCommonClassBase).TypeID as TypeID", string.Format("ID='{0}'", technicalTarget), 1, 0, new string[] { "ObjectID", "ASC" }, new Guid[0]);
                            Guid typeId = (Guid)content.DataSet.Tables[0].Rows[0]["TypeID"];
                            string typeExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "DisplayExpression");

                            var technicalTargetContent = FragmentRequestBase.SimpleLoad((SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId)), string.Format("{0} AS Name", typeExpression),
                                                                            string.Format("RelatedSPSTargetingClassTarget.ID='{0}'", technicalTarget));

                            targetName = (string)technicalTargetContent.DataSet.Tables[0].Rows[0]["Name"];
                        }

                        // This runs after the technical target lookup, so when both IDs are set
                        // the target service's name replaces the technical target's name in the
                        // tooltip.
                        if (targetServiceId != Guid.Empty)
                        {
                            string typeExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(PortalConsts.ServiceClassBaseID,
                                                                                    "DisplayExpression");
                            var serviceContent =
                                FragmentRequestBase.SimpleLoad(
                                    PortalConsts.ServiceClassBaseID,
                                    string.Format("{0} AS Name", typeExpression),
                                    string.Format("ID = '{0}'", targetServiceId));

                            targetName = (string)serviceContent.DataSet.Tables[0].Rows[0]["Name"];
                        }

                        technicalTargetImage.ToolTip = targetName;
                        // These attribute names match the keys parsed in RaiseCallbackEvent, so
                        // client script can send them back unchanged.
                        technicalTargetImage.Attributes["TechnicalTargetObjectID"] = technicalTarget.ToString();
                        technicalTargetImage.Attributes["TargetServiceId"] = targetServiceId.ToString();
                        technicalTargetImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");

                        // The placeholders are out of order, so ShowTechnicalTargetForm receives
                        // the service ID first, then the cart item ID, the target type as an
                        // integer, the readonly literal, and the escaped name.
                        technicalTargetImage.Attributes["onclick"] = string.Format("ShowTechnicalTargetForm(this,'{3}' ,'{0}','{1}',{2},unescape('{4}'));", shoppingCartItemId, (int)serviceTargetType, AdditionalFormsReadonly.ToString(CultureInfo.InvariantCulture).ToLower(), serviceId, Microsoft.JScript.GlobalObject.escape(serviceName)); 
                        technicalTargetSpan.Controls.Add(technicalTargetImage);
                    }
                }

            }
        }

        /// <summary>
        /// The quantity shows as an editable textbox only when the row allows it and the item is in
        /// neither NotAllowedChangeQtyItems nor DisabledRemoveItems. Otherwise it is plain text,
        /// and an amount of zero or less shows as blank.
        /// </summary>
        private void InitQtyCell(GridViewRow row, bool showAsTextBox)
        {
            if (row != null)
            {
                HtmlGenericControl orderAmountSpan = row.FindControl(@"orderAmountSpan") as HtmlGenericControl;
                if (orderAmountSpan != null)
                {
                    int orderAmount = GetRowValue<int>(row, "OrderAmount");

                    Guid itemId = GetRowValue<Guid>(row, "ID");
                    bool notAllowedChangeQty = NotAllowedChangeQtyItems.Contains(itemId);
                    bool notAllowedRemoveItem = DisabledRemoveItems.Contains(itemId);

                    // The itemId and originalValue attributes let client script find the item and
                    // tell whether the amount changed.
                    orderAmountSpan.Attributes["itemId"] = itemId.ToString();
                    orderAmountSpan.Attributes["originalValue"] = orderAmount.ToString();

                    if (showAsTextBox && !notAllowedChangeQty && !notAllowedRemoveItem)
                    {
                        TextBox orderAmountTextBox = new TextBox { Text = orderAmount.ToString() };
                        orderAmountTextBox.Attributes["originalValue"] = orderAmount.ToString();
                        // The blur handler script comes from the adapter and gets the row's
                        // DataRow. Without an adapter the handler is empty.
                        orderAmountTextBox.Attributes["onblur"] = GetOnOrderAmountChangeJS(GetDataRow(row));
                        orderAmountTextBox.Attributes["onkeypress"] = @"OnOrderAmountEnterPress(this, event); return OnOrderAmountKeyPress(this, event);";
                        orderAmountTextBox.Attributes["onkeyup"] = @"OnOrderAmountKeyUp(this, event);";
                        // Clearing first removes any markup placeholder content, so the span holds
                        // only the textbox.
                        orderAmountSpan.Controls.Clear();
                        orderAmountSpan.Controls.Add(orderAmountTextBox);
                    }
                    else
                    {
                        orderAmountSpan.InnerText = orderAmount > 0 ? orderAmount.ToString() : string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Emits a raw HTML checkbox named ClientID + "RowCheckbox" with the item ID as its value.
        /// That shared name is what SelectedRowKeys reads back from the form.
        /// </summary>
        private void InitCheckboxCell(GridViewRow row, bool visible)
        {
            if (row != null & visible)
            {
                HtmlGenericControl checkBoxSpan = row.FindControl(@"checkBoxSpan") as HtmlGenericControl;
                if (checkBoxSpan != null)
                {
                    Guid itemId = GetRowValue<Guid>(row, "ID");
                    string onCheckBoxClickJS = string.Empty;

                    if (!string.IsNullOrEmpty(OnCheckBoxClickJS))
                    {
                        // For example, OnCheckBoxClickJS "OnSel" becomes the handler
                        // "OnSel(this);". An empty setting leaves onclick empty.
                        onCheckBoxClickJS = string.Format("{0}(this);", OnCheckBoxClickJS);
                    }

                    checkBoxSpan.Controls.Add(new LiteralControl(string.Format("<input type=checkbox class=servicesListCheckBox name=\"{0}RowCheckbox\" value=\"{1}\" onclick=\"{2}\" />", ClientID, itemId, onCheckBoxClickJS)));
                }
            }
        }

        /// <summary>
        /// Rows with an ItemID get a link to the adapter's details URL. Rows without one, such as
        /// surcharge, charge and additional service rows, get ServiceFullName as raw HTML. Those
        /// generated rows therefore encode or build their markup themselves.
        /// </summary>
        private void InitServiceIdCell(GridViewRow row, bool removeEnabled)
        {
            HtmlGenericControl serviceNameSpan = row?.FindControl(@"serviceNameSpan") as HtmlGenericControl;
            if (serviceNameSpan == null)
            {
                return;
            }

            Guid itemId = GetRowValue<Guid>(row, "ItemID");
            string serviceName = GetRowValue(row, "ServiceFullName");

            if (itemId != Guid.Empty)
            {
                var parameters = new List<string>();
                // Assumes the hosting page derives from BasePage, since the cast throws otherwise.
                var tabulatorId = ((BasePage)Page).TabulatorId;

                if (_adapter != null)
                {
                    // Cart links carry the cart item, its parent and a remove flag. For example,
                    // item X with parent P and no remove icon gives
                    // "ShoppingCartItemID=X&ParentShoppingCartItemID=P&DisabledRemoveItem=True".
                    if (_adapter is ShoppingCartServicesList)
                    {
                        // passing shopping cart item identifier to service details
                        var shoppingCartItemId = GetRowValue<Guid>(row, "ShoppingCartItemID");
                        if (shoppingCartItemId != Guid.Empty)
                        {
                            parameters.Add(string.Format("ShoppingCartItemID={0}", shoppingCartItemId));
                        }

                        // passing original parent shopping cart item identifier
                        var parentItemId = GetRowValue<Guid>(row, "ParentItem");
                        if (parentItemId != Guid.Empty)
                        {
                            parameters.Add(string.Format("ParentShoppingCartItemID={0}", parentItemId));
                        }

                        // The flag is true when the item is in the disabled list or the row has no
                        // remove icon, which includes every child row. The bool is written as
                        // "True" or "False".
                        parameters.Add(string.Format("DisabledRemoveItem={0}",
                            _disabledRemoveItems.Contains(shoppingCartItemId) || !removeEnabled));
                    }
                    else if (_adapter is OrderServicesList || _adapter is UninstallBookingsList || _adapter is RepairOrderServicesList)
                    {
                        var serviceId = GetRowValue<Guid>(row, "Service");
                        if (serviceId != Guid.Empty)
                        {
                            parameters.Add(string.Format("ServiceID={0}", serviceId));
                        }
                    }


                }

                // HyperLink.Text is rendered without encoding, hence the explicit HtmlEncode of
                // the service name.
                var hyperlink = new HyperLink
                {
                    NavigateUrl = GetDetailsUrl(this, itemId, tabulatorId, String.Join(@"&", parameters.ToArray())),
                    Text = HtmlEncoder.HtmlEncode(serviceName)
                };


                serviceNameSpan.Controls.Clear();
                serviceNameSpan.Controls.Add(hyperlink);
            }
            else
            {
                serviceNameSpan.InnerHtml = serviceName;
            }
        }

        /// <summary>
        /// This must be called before PreRender. Otherwise GetDataSource returns null and the
        /// control renders only its empty content.
        /// </summary>
        public void SetAdapter(IServicesList adapter)
        {
            if (adapter == null) throw new ArgumentNullException("adapter");
            _adapter = adapter;
        }

        /// <summary>
        /// DataItem is set only while the grid is binding, so this returns null outside
        /// RowDataBound or for rows not bound from a DataView.
        /// </summary>
        private DataRow GetDataRow(GridViewRow gridViewRow)
        {
            DataRow result = null;
            if (gridViewRow != null)
            {
                DataRowView rowView = gridViewRow.DataItem as DataRowView;
                if (rowView != null)
                {
                    result = rowView.Row;
                }
            }

            return result;
        }

        protected string GetRowValue(GridViewRow dataRow, string fieldName)
        {
            return GetRowValue<string>(dataRow, fieldName);
        }

        /// <summary>
        /// Returns default(T) when the grid row has no bound data. The conversion of the column
        /// value itself is left to DataHelper.
        /// </summary>
        protected T GetRowValue<T>(GridViewRow gridRow, string fieldName)
        {
            T result = default(T);

            DataRow dataRow = GetDataRow(gridRow);
            if (dataRow != null)
            {
                result = DataHelper.GetRowValue<T>(dataRow, fieldName);
            }

            return result;
        }

        /// <summary>
        /// This is an overridable hook. It runs before GroupDataTable, so the added columns are
        /// copied into the grouped table and can be filled there.
        /// </summary>
        protected virtual void AppendAdditionalColumns(DataTable dataTable)
        {
            OrderHelper.AppendAdditionalColumns(dataTable, true);
        }

        public string FormatPrice(decimal price, Guid currencyId)
        {
            return DataHelper.FormatPrice(price, currencyId);
        }

        public string FormatPrice(decimal price)
        {
            // Uses the current user's currency, unlike the overload used for grid rows, which
            // takes each row's catalog currency.
            return DataHelper.FormatPrice(price, SessionHelper.CurrentUserCurrency.ID);
        }

        /// <summary>
        /// Returns null when there is no adapter or the adapter returns null. Render then shows the
        /// empty content.
        /// </summary>
        public DataTable GetDataSource(NameValueCollection parameters)
        {
            DataTable result = null;
            if (_adapter != null)
            {
                result = _adapter.GetDataSource(parameters);
                if (result != null)
                {
                    AppendAdditionalColumns(result);
                    result = GroupDataTable(result);
                }
            }

            return result;
        }

        public bool ShowOrderAmountAsTextbox
        {
            get
            {
                return _adapter != null && _adapter.ShowOrderAmountAsTextbox;
            }
        }

        public bool AdditionalFormsReadonly
        {
            get
            {
                // Without an adapter this returns true, so any form opened from the list is
                // read-only.
                return _adapter == null || _adapter.AdditionalFormsReadonly;
            }
        }

        /// <summary>
        /// The value is cached on first read, which normally happens in InitTotalsRowsVisibility
        /// during PreRender. Later changes in the adapter are not seen within the same request.
        /// </summary>
        public OrderCostsInfo TotalCosts
        {
            get { return _totalCosts ?? (_totalCosts = _adapter != null ? _adapter.TotalCosts : new OrderCostsInfo()); }
        }

        public bool ShowOnlyTotalCosts
        {
            get
            {
                return _adapter != null && _adapter.ShowOnlyTotalCosts;
            }
        }

        /// <summary>
        /// Uses the page's tabulator and the AdditionalDetailsUrlParams string set on this control.
        /// </summary>
        public string GetDetailsUrl(Control control, Guid objectId)
        {
            return GetDetailsUrl(control, objectId, ((BasePage)Page).TabulatorId, AdditionalDetailsUrlParams);
        }

        public string GetDetailsUrl(Control control, Guid objectId, Guid tabulatorId, string parameters)
        {
            return _adapter != null ? _adapter.GetDetailsUrl(control, objectId, tabulatorId, parameters) : string.Empty;
        }

        public string GetAdditionalServiceDetailsUrl(Control control, Guid objectId, Guid tabulatorId)
        {
            return _adapter != null ? _adapter.GetAdditionalServiceDetailsUrl(control, objectId, tabulatorId) : string.Empty;
        }

        public string GetOnOrderAmountChangeJS(DataRow data)
        {
            return _adapter != null ? _adapter.GetOnOrderAmountChangeJS(data) : string.Empty;
        }

        public bool IsUninstallationProcess
        {
            get
            {
                return _adapter != null && _adapter.IsUninstallationProcess;
            }
        }

        public bool IsRepairProcess
        {
            get
            {
                return _adapter != null && _adapter.IsRepairProcess;
            }
        }

        public bool IsRebookProcess
        {
            get
            {
                return _adapter?.IsRebookProcess ?? false;
            }
        }

        public bool ShowAdditionalForms
        {
            get
            {
                return _adapter != null && _adapter.ShowAdditionalForms;
            }
        }

        /// <summary>
        /// Builds a new table with only the source's column names and types, with no rows, keys or
        /// defaults copied. It then fills the table from the hierarchical checkout items that
        /// OrderHelper derives from the source rows.
        /// </summary>
        protected virtual DataTable GroupDataTable(DataTable dataTable)
        {
            DataTable result = new DataTable();
            foreach (DataColumn column in dataTable.Columns)
            {
                DataColumn dataColumn = new DataColumn
                                            {
                                                ColumnName = column.ColumnName,
                                                DataType = column.DataType
                                            };

                result.Columns.Add(dataColumn);
            }

            CheckoutServiceInfo[] items = OrderHelper.GetCheckout(dataTable, IsUninstallationProcess, IsRepairProcess, IsRebookProcess, ShowAdditionalForms);

            RenderServices(items, null, ref result);

            return result;
        }

        /// <summary>
        /// Rows are written depth-first for each item: the item, then its set members recursively,
        /// then its surcharge row, then its additional service or charge row. For example, set S
        /// with members A and B plus a surcharge and an installation service gives S, A, B,
        /// surcharge, installation.
        /// </summary>
        private void RenderServices(CheckoutServiceInfo[] items, CheckoutServiceInfo parentItem, ref DataTable result)
        {
            foreach (CheckoutServiceInfo orderInfo in items)
            {
                DataRow serviceRow = result.NewRow();

                FillCommonServiceData(serviceRow, orderInfo);

                // The grouped table has no primary key, so LoadDataRow always appends a new row.
                // Passing true accepts the change at once.
                result.LoadDataRow(serviceRow.ItemArray, true);

                if (orderInfo.ServiceSetServices != null && orderInfo.ServiceSetServices.Count > 0)
                {
                    // The current item is passed as the parent, so a member's surcharge row can
                    // take its payment text from the set's payment cycle.
                    RenderServices(orderInfo.ServiceSetServices.ToArray(), orderInfo, ref result);
                }

                // A surcharge row is added only for combined sets priced with a surcharge and a
                // positive in-set charge. AddSurchargeRow drops it again when prices are hidden.
                if (orderInfo.PriceType == ServicePriceType.CombinedWithSurcharge
                    && orderInfo.ChargeInSet > 0)
                {
                    AddSurchargeRow(orderInfo, parentItem, ref result);
                }

                if (orderInfo.ChargeType == InstallationCharge.AdditionalInstallationService)
                {
                    if (orderInfo.AdditionalService != null)
                    {
                        AddAdditionalServiceRow(orderInfo.AdditionalService, ref result);
                    }
                }
                else if (orderInfo.ChargeType == InstallationCharge.AdditionalCharge)
                {
                    if (orderInfo.AdditionalCharge != null)
                    {
                        AddAdditionalChargeRow(orderInfo.AdditionalCharge, ref result);
                    }
                }
            }
        }

        /// <summary>
        /// The core columns, such as ID, Price and ParentItem, are written without a check and must
        /// exist in the adapter's table. The optional ones are written only when the column is
        /// present.
        /// </summary>
        private void FillCommonServiceData(DataRow serviceRow, CheckoutServiceInfo checkoutItem)
        {
            serviceRow["ID"] = checkoutItem.ID;
            serviceRow["AllowIdenticalInstances"] = checkoutItem.AllowIdenticalInstances;
            serviceRow["CreateMultipleBookings"] = checkoutItem.CreateMultipleBookings ? 1 : 0;
            serviceRow["Payment"] = checkoutItem.Payment;
            serviceRow["Price"] = checkoutItem.Price;
            // Empty GUIDs are stored as DBNull through Convert, so the row handlers parse them
            // back as Guid.Empty.
            serviceRow["ItemID"] = Convert(checkoutItem.ItemID);
            serviceRow["OrderAmount"] = checkoutItem.OrderAmount;
            serviceRow["ServiceArticleID"] = checkoutItem.ServiceArticleID;
            serviceRow["ServiceName"] = checkoutItem.ServiceName;
            serviceRow["ParentItem"] = Convert(checkoutItem.ParentItem);
            // Marks the row as a set when the item has members. The recursive rows for those
            // members follow it.
            serviceRow["IsCombinedService"] = checkoutItem.ServiceSetServices.Count > 0;

            if (serviceRow.Table.Columns.Contains("ServiceElementID")) serviceRow["ServiceElementID"] = Convert(checkoutItem.ServiceElementId);

            if (serviceRow.Table.Columns.Contains("ShowCheckbox")) serviceRow["ShowCheckbox"] = checkoutItem.ShowCheckbox;
            if (serviceRow.Table.Columns.Contains("ShowOrderAmountAsTextbox")) serviceRow["ShowOrderAmountAsTextbox"] = checkoutItem.ShowOrderAmountAsTextbox;
            
            // Written only when additional forms are on, which matches the row handler reading
            // these columns under the same flag.
            if(ShowAdditionalForms)
            {
                serviceRow["ServiceFormObjectID"] = Convert(checkoutItem.ServiceFormObjectID);
                serviceRow["ServiceFormTypeID"] = Convert(checkoutItem.ServiceFormTypeID);
                serviceRow["TechnicalTarget"] = Convert(checkoutItem.TechnicalTarget);
                serviceRow["ServiceTargetType"] = (int) checkoutItem.TargetType;
            }

            if (checkoutItem.ServiceID != Guid.Empty && serviceRow.Table.Columns.Contains("ServiceID"))
            {
                serviceRow["ServiceID"] = checkoutItem.ServiceID;
            }

            serviceRow["ServiceFullName"] = checkoutItem.ServiceFullName;

            // Only top-level items get a recipient name. Set members and generated rows leave the
            // column unset.
            if (ShowRecipient && checkoutItem.ParentItem == Guid.Empty)
            {
                serviceRow["RecipientDisplayName"] = checkoutItem.RecipientDisplayName;
            }

            var shoppingCartItemIDColumnName = "ShoppingCartItemID";
            if (checkoutItem.ShoppingCartItemID != Guid.Empty && serviceRow.Table.Columns.Contains(shoppingCartItemIDColumnName))
            {
                serviceRow[shoppingCartItemIDColumnName] = checkoutItem.ShoppingCartItemID;
            }

            if (serviceRow.Table.Columns.Contains("DeclineReason"))
            {
                // A null reason is stored as DBNull so the row handler's ParseString falls back to
                // an empty tooltip.
                serviceRow["DeclineReason"] = checkoutItem.DeclineReason != null ? (object)checkoutItem.DeclineReason : DBNull.Value;
            }

            var orderObjectId = "OrderObjectId";
            if (serviceRow.Table.Columns.Contains(orderObjectId))
            {
                serviceRow[orderObjectId] = checkoutItem.OrderObjectId;
            }

            var serviceCatalogId = "ServiceCatalogId";
            if (serviceRow.Table.Columns.Contains(serviceCatalogId) && checkoutItem.ServiceCatalogId != Guid.Empty)
            {
                serviceRow[serviceCatalogId] = checkoutItem.ServiceCatalogId;
            }

            var serviceCatalogCurrencySymbol = "ServiceCatalogCurrencySymbol";
            if (serviceRow.Table.Columns.Contains(serviceCatalogCurrencySymbol))
            {
                serviceRow[serviceCatalogCurrencySymbol] = checkoutItem.ServiceCatalogCurrencySymbol;
            }

            var serviceCatalogCurrencyId = @"ServiceCatalogCurrencyId";
            if (serviceRow.Table.Columns.Contains(serviceCatalogCurrencyId))
            {
                serviceRow[serviceCatalogCurrencyId] = checkoutItem.ServiceCatalogCurrencyId;
            }

            var additionalServiceCatalogCurrencySymbol = "AdditionalServiceCatalogCurrencySymbol";
            if (serviceRow.Table.Columns.Contains(additionalServiceCatalogCurrencySymbol))
            {
                serviceRow[additionalServiceCatalogCurrencySymbol] = checkoutItem.AdditionalServiceCatalogCurrencySymbol;
            }

            var additionalServiceCatalogCurrencyId = "AdditionalServiceCatalogCurrencyId";
            if (serviceRow.Table.Columns.Contains(additionalServiceCatalogCurrencyId))
            {
                serviceRow[additionalServiceCatalogCurrencyId] = checkoutItem.AdditionalServiceCatalogCurrencyId;
            }

            var approvalStatus = "ApprovalStatus";
            if (serviceRow.Table.Columns.Contains(approvalStatus))
            {
                serviceRow[approvalStatus] = checkoutItem.BookingApprovalStatus;
            }

            var service = "Service";
            if (serviceRow.Table.Columns.Contains(service))
            {
                serviceRow[service] = checkoutItem.ServiceID;
            }

            var serviceTypeId = "ServiceTypeId";
            if (serviceRow.Table.Columns.Contains(serviceTypeId))
            {
                serviceRow[serviceTypeId] = checkoutItem.ServiceTypeId;
            }

            var serviceIsMandatory = "ServiceIsMandatory";
            if (serviceRow.Table.Columns.Contains(serviceIsMandatory))
            {
                serviceRow[serviceIsMandatory] = checkoutItem.ServiceIsMandatory;
            }

            var targetServiceId = "TargetServiceId";
            if (serviceRow.Table.Columns.Contains(targetServiceId))
            {
                serviceRow[targetServiceId] = checkoutItem.TargetServiceId;
            }

            var hasNotProceededApprovalTasks = "HasNotProceededApprovalTasks";
            if (serviceRow.Table.Columns.Contains(hasNotProceededApprovalTasks))
            {
                serviceRow[hasNotProceededApprovalTasks] = checkoutItem.HasNotProceededApprovalTasks;
            }
        }

        /// <summary>
        /// Skipped when prices are hidden or the charge is zero. The row has no ItemID or ID, so it
        /// gets no link, checkbox target or remove action.
        /// </summary>
        private void AddAdditionalChargeRow(CheckoutServiceInfo checkoutItem, ref DataTable result)
        {
            if (!ShowPrices || checkoutItem.Price == decimal.Zero)
            {
                return;
            }

            DataRow serviceRow = result.NewRow();
            // Encoded here because InitServiceIdCell writes ServiceFullName as raw HTML for rows
            // without an ItemID.
            serviceRow["ServiceFullName"] = HtmlEncoder.HtmlEncode(checkoutItem.ServiceFullName);

            serviceRow["ParentItem"] = checkoutItem.ParentItem;
            serviceRow["Payment"] = checkoutItem.Payment;
            serviceRow["Price"] = checkoutItem.Price;
            serviceRow["ServiceCatalogCurrencySymbol"] = checkoutItem.ServiceCatalogCurrencySymbol;
            serviceRow["ServiceCatalogCurrencyId"] = checkoutItem.ServiceCatalogCurrencyId;

            if (serviceRow.Table.Columns.Contains("DeclineReason"))
            {
                serviceRow["DeclineReason"] = checkoutItem.DeclineReason != null ? (object)checkoutItem.DeclineReason : DBNull.Value;
            }

            result.LoadDataRow(serviceRow.ItemArray, true);
        }

        /// <summary>
        /// The payment text is the localized "Once" unless the enclosing set has a different
        /// payment cycle. Top-level sets have no parent, so their surcharge always reads "Once".
        /// </summary>
        private void AddSurchargeRow(CheckoutServiceInfo checkoutItem, CheckoutServiceInfo parentItem, ref DataTable result)
        {
            if (!ShowPrices || checkoutItem.ChargeInSet == decimal.Zero) { return; }
            string onceText = GetPageString("Once");
            if (parentItem != null && parentItem.PaymentCycle != ServicePickupPaymentCycle.Once)
            {
                onceText = PickupHelper.GetDisplayString("SVCServicePickupPaymentCycle", (int)parentItem.PaymentCycle);
            }

            DataRow serviceRow = result.NewRow();
            // The row name is the display string for a fixed pickup code, not the service's own
            // name.
            serviceRow["ServiceFullName"] = PickupHelper.GetDisplayString("SVCServiceSetPickupPaymentMethod", 20);
            serviceRow["ParentItem"] = checkoutItem.ParentItem;
            serviceRow["Payment"] = onceText;
            serviceRow["Price"] = checkoutItem.ChargeInSet;
            serviceRow["ServiceCatalogCurrencySymbol"] = checkoutItem.ServiceCatalogCurrencySymbol;
            serviceRow["ServiceCatalogCurrencyId"] = checkoutItem.ServiceCatalogCurrencyId;

            result.LoadDataRow(serviceRow.ItemArray, true);
        }

        /// <summary>
        /// Adds the installation, uninstallation or repair service as its own row. ItemID is
        /// DBNull, so InitServiceIdCell writes the prebuilt caption and anchor HTML from
        /// ServiceFullName instead of a hyperlink.
        /// </summary>
        private void AddAdditionalServiceRow(CheckoutServiceInfo checkoutItem, ref DataTable result)
        {
            DataRow serviceRow = result.NewRow();

            // Uninstallation takes precedence over repair, and installation is the default when
            // neither process applies.
            string messageCaption = IsUninstallationProcess ? @"UnInstallationService" : IsRepairProcess ? @"RepairService" : @"InstallationService";

            string caption = GetPageString(messageCaption);
            
            serviceRow["ItemID"] = DBNull.Value;
            serviceRow["ID"] = checkoutItem.ID;
            serviceRow["OrderAmount"] = checkoutItem.OrderAmount;
            serviceRow["ServiceArticleID"] = checkoutItem.ServiceArticleID;
            serviceRow["ServiceName"] = checkoutItem.ServiceName;
            serviceRow["ParentItem"] = checkoutItem.ParentItem;
            serviceRow["ServiceID"] = checkoutItem.ServiceID;

            if (ShowAdditionalForms)
            {
                serviceRow["ServiceFormObjectID"] = checkoutItem.ServiceFormObjectID;
                serviceRow["ServiceFormTypeID"] = checkoutItem.ServiceFormTypeID;
                serviceRow["ServiceTargetType"] = (int) checkoutItem.TargetType;
                serviceRow["TechnicalTarget"] = checkoutItem.TechnicalTarget;
            }

            string detailsUrl;
            var parameters = new List<string>();
            // Order lists link to the item's details with a ServiceID parameter. Other lists use
            // the adapter's details URL for the additional service itself. Both pass an empty
            // tabulator.
            if (_adapter is OrderServicesList)
            {
                parameters.Add(string.Format("ServiceID={0}", checkoutItem.ServiceID));
                detailsUrl = GetDetailsUrl(this, checkoutItem.ItemID, Guid.Empty, String.Join(@"&", parameters.ToArray()));
            }
            else
            {
                detailsUrl = GetAdditionalServiceDetailsUrl(this, checkoutItem.ServiceID, Guid.Empty);
            }

            // The URL is attribute-encoded and the name HTML-encoded, because this string is
            // written unencoded into the name cell.
            serviceRow["ServiceFullName"] = string.Format("{0}: <a href=\"{1}\">{2}</a>", caption,
                HttpUtility.HtmlAttributeEncode(detailsUrl), HtmlEncoder.HtmlEncode(checkoutItem.ServiceName));

            // Without prices, Payment and Price stay unset, so the columns, which are also hidden
            // then, show nothing for this row.
            if (ShowPrices)
            {
                serviceRow["Payment"] = checkoutItem.Payment;
                serviceRow["Price"] = checkoutItem.Price;
            }

            if (serviceRow.Table.Columns.Contains("DeclineReason"))
            {
                serviceRow["DeclineReason"] = checkoutItem.DeclineReason;
            }

            var serviceCatalogCurrencySymbol = "ServiceCatalogCurrencySymbol"; ;
            if (serviceRow.Table.Columns.Contains(serviceCatalogCurrencySymbol))
            {
                // The row is priced in the additional service's own catalog currency, not the
                // parent item's currency.
                serviceRow[serviceCatalogCurrencySymbol] = checkoutItem.AdditionalServiceCatalogCurrencySymbol;
            }

            var serviceCatalogCurrencyId = "ServiceCatalogCurrencyId";
            if (serviceRow.Table.Columns.Contains(serviceCatalogCurrencyId))
            {
                serviceRow[serviceCatalogCurrencyId] = checkoutItem.AdditionalServiceCatalogCurrencyId;
            }
            
            if (serviceRow.Table.Columns.Contains("ApprovalStatus"))
            {
                serviceRow["ApprovalStatus"] = checkoutItem.BookingApprovalStatus;
            }
            
            if (serviceRow.Table.Columns.Contains("AdditionalInstallationService"))
            {
                // Marks the row so code that reads the column can tell it apart from ordinary
                // service rows.
                serviceRow["AdditionalInstallationService"] = 1;
            }

            result.LoadDataRow(serviceRow.ItemArray, true);
        }

        /// <summary>
        /// Maps Guid.Empty to DBNull so empty references are stored as nulls in the grid's table.
        /// </summary>
        private object Convert(Guid value)
        {
            if (value == Guid.Empty)
            {
                return DBNull.Value;
            }

            return value;
        }

        #endregion

        #region Client callbacks

        /// <summary>
        /// Defines a client function UpdateTechnicalTarget(arg, context) that starts an ASP.NET
        /// callback to this control. The result goes to the client function
        /// UpdateTechnicalTargetResult. The doubled braces survive string.Format as single braces.
        /// </summary>
        private void RegisterCallbacks()
        {
            string cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "UpdateTechnicalTargetResult", "context");
            string cbScript = string.Format("function UpdateTechnicalTarget(arg,context){{ {0}; }}", cbReference);

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "updateTechnicalTarget", cbScript, true);
        }

        /// <summary>
        /// Returns what RaiseCallbackEvent stored. That stays an empty string when the argument had
        /// no cart item or the update failed.
        /// </summary>
        public string GetCallbackResult()
        {
            return _cbresult;
        }

        private string _cbresult = string.Empty;

        /// <summary>
        /// The argument is a list such as
        /// "CartItemID=a;TechnicalTargetObjectID=b;TargetServiceId=c". Unknown keys are ignored and
        /// unparsable GUIDs become empty. For example, "CartItemID=a;TechnicalTargetObjectID=b"
        /// updates item a with target b and an empty service, and returns "b;" plus the empty
        /// GUID's text.
        /// </summary>
        public void RaiseCallbackEvent(string eventArgument)
        {
            Guid cartItemId = Guid.Empty;
            Guid technicalTargetObjectId = Guid.Empty;
            Guid targetServiceId = Guid.Empty;

            if (!string.IsNullOrEmpty(eventArgument))
            {
                string[] parameters = eventArgument.Split(";".ToCharArray());
                for (int i = 0; i < parameters.Length; i++)
                {
                    // The split is limited to three parts, so an entry with more than one '='
                    // yields three parts and is skipped by the length check below.
                    string[] parts = parameters[i].Split("=".ToCharArray(), 3);
                    if (parts.Length == 2)
                    {
                        if (string.CompareOrdinal(parts[0], "CartItemID") == 0)
                        {
                            cartItemId = ConvertHelper.ParseGuid(parts[1], Guid.Empty);
                        }
                        else if (string.CompareOrdinal(parts[0], "TechnicalTargetObjectID") == 0)
                        {
                            technicalTargetObjectId = ConvertHelper.ParseGuid(parts[1], Guid.Empty);
                        }
                        else if (string.CompareOrdinal(parts[0], "TargetServiceId") == 0)
                        {
                            targetServiceId = ConvertHelper.ParseGuid(parts[1], Guid.Empty);
                        }
                    }
                }

                if (cartItemId != Guid.Empty)
                {
                    var success = ShoppingCartHelper.UpdateCartItemTecnicalTarget(cartItemId, technicalTargetObjectId, targetServiceId);
                    if (success)
                    {
                        // The stored targets are echoed back so the client can update the icon's
                        // attributes without reloading.
                        _cbresult = string.Format("{0};{1}", technicalTargetObjectId, targetServiceId);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Each breakdown row is shown only when its amount is above zero. For example, monthly
        /// costs of 10 with all others at zero leave only the monthly row, the one-year recurring
        /// row and the bottom spacer visible.
        /// </summary>
        private void InitTotalsRowsVisibility()
        {
            AdditionalCostsPlaceHolder.Visible = !ShowOnlyTotalCosts && ShowPrices;
            TotalCostsRow.Visible = TotalCostsRowBottomSpacer.Visible = ShowPrices;

            //InitPurchaseCosts
            TotalPurchaseAndOneTimeCostsTr.Visible = TotalCosts.TotalPurchaseAndOneTimeCosts > decimal.Zero;
            TotalInstallationCostsTr.Visible = TotalCosts.TotalInstallationCosts > decimal.Zero;

            TotalRecurringCostsInOneYearTr.Visible = TotalCosts.TotalRecurringCostsInOneYear > decimal.Zero;
            MonthlyRecurringCostsTr.Visible = TotalCosts.MonthlyRecurringCosts > decimal.Zero;
            QuarterlyRecurringCostsTr.Visible = TotalCosts.QuarterlyRecurringCosts > decimal.Zero;
            SemiAnnualRecurringCostsTr.Visible = TotalCosts.SemiAnnualRecurringCosts > decimal.Zero;
            AnnualRecurringCostsTr.Visible = TotalCosts.AnnualRecurringCosts > decimal.Zero;

            BottomListSpacerTr.Visible = TotalCosts.Total > decimal.Zero;
        }
        
        /// <summary>
        /// Before the order exists, the total comes from the cached TotalCosts. Afterwards it comes
        /// from the adapter's own order total.
        /// </summary>
        public decimal OrderTotal
        {
            get
            {
                if (!IsOrderCreated)
                {
                    return TotalCosts.Total;
                }

                return _adapter.OrderTotal;
            }

            set
            {
                
            }
        }

        /// <summary>
        /// Reads the adapter without a null check, so an adapter must be set before OrderTotal or
        /// this property is read. Subclasses can override it.
        /// </summary>
        public virtual bool IsOrderCreated
        {
            get
            {
                return _adapter.IsOrderCreated;
            }
        }
    }
}
