/*
 * Shows the details of one order. The order ID is read from the request parameters. The data-bound
 * base class loads the order's row using the columns and filter built here, and BindData keeps the
 * resulting table. In OnPreRender, InitControls fills the child controls from the first row and
 * picks a services-list adapter by order type. When that row carries an approval task, it also
 * turns on approval checkboxes, the My/All choice and the required-booking relations array. After
 * every control has pre-rendered, PagePreRenderComplete writes startup JavaScript: the order ID
 * for approval, an automatic decision from the Action query value, a not-found dialog, and the
 * bookings serialized as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.HtmlControls;
using Ajax;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Catalog;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Components;
using talnerex.Portal.Client.Common;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public partial class OrderDetailsInfo : DataBoundUserControl
	{
		/// <summary>
		/// Set only when the My/All choice raises ItemSelected during a postback, which happens
		/// before PreRender. It starts false, so on a first request the "All" item is preselected.
		/// </summary>
		private bool _showOnlyMyApprovals = false;
		protected bool ShowOnlyMyApprovals { get { return _showOnlyMyApprovals; } }

		protected override Guid ObjectClassId { get { return talnerex.Portal.Common.DataContracts.PortalConsts.OrderClassBaseID; } }

		private string _requiredServicesRelationsViewStateKey = "RequiredServicesRelations";

		/// <summary>
		/// Contains ConsumerID, ResultID pairs. Required by JS code which uses ratings. 
		/// </summary>
		public string RequiredServicesRelation
		{
			// Holds a comma-joined list of quoted ID pairs built by BuildBookingsRelations. It is
			// kept in ViewState so postbacks reuse it without querying again, and it is null until
			// first built.
			get
			{
				return (string)this.ViewState[this._requiredServicesRelationsViewStateKey];
			}
			set { this.ViewState[this._requiredServicesRelationsViewStateKey] = value; }
		}

		public override HtmlTable MainTableControl { get { return null; } }

		private Guid _orderID = Guid.Empty;

		public Guid OrderID
		{
			get
			{
				// Guid.Empty marks "not yet read", so if the request has no order ID the lookup
				// runs again on every access.
				if (this._orderID == Guid.Empty)
				{
					this._orderID = Components.Order.GetOrderIDFromRequestParams(Request.Params);
				}
				return this._orderID;
			}
		}

		public Guid ApprovalTaskID
		{
			// Returns Guid.Empty until InitControls has stored a value, for example during OnInit
			// of a first request.
			get { return this.ViewState["ApprovalTaskID"] is Guid ? (Guid)this.ViewState["ApprovalTaskID"] : Guid.Empty; }
			set { this.ViewState["ApprovalTaskID"] = value; }
		}

		private bool _hasApproval = false;

		private bool? _isDeciderView;

		public bool IsDeciderView
		{
			get
			{
				// Worked out once per request and cached in the nullable field.
				if (!this._isDeciderView.HasValue)
				{
					BasePage basePage = this.Page as BasePage;
					string backUrl = basePage != null ? basePage.BackUrl : string.Empty;
					// The test is > 0, so a back URL that starts exactly with "Decide.aspx" does
					// not count, while "~/Decide.aspx" (found at index 2) does.
					this._isDeciderView = backUrl.IndexOf("Decide.aspx", StringComparison.OrdinalIgnoreCase) > 0;
					
					if (!this._isDeciderView.Value)
					{
						string action = Request.QueryString["Action"];
						if (!string.IsNullOrEmpty(action))
						{
							// Only approve, decline or decide (any letter case) set decider view;
							// any other Action value leaves it false.
							this._isDeciderView = string.Compare(action, "approve", true) == 0 || string.Compare(action, "decline", true) == 0 || string.Compare(action, "decide", true) == 0;
						}
					}
				}

				return this._isDeciderView.Value;
			}
		}

		private  DataTable _data;
		public DataTable Data { get {return _data;}}


		protected override void OnInit(EventArgs e)
		{
			orderAdditionalInformation.InformationSourceType = OrderAdditionalInformationSourceType.Order;
			orderDeliveryInformation.SourceType = OrderDeliveryInformationSourceType.Order;
			// The delivery control gets the order ID here, before any child control loads its
			// data.
			orderDeliveryInformation.SourceObjectID = OrderID;
			// Startup scripts are built at PreRenderComplete because by then InitControls has
			// stored ApprovalTaskID and the services list has its data.
			this.Page.PreRenderComplete += PagePreRenderComplete;
			btnBack.Click += new EventHandler(btnBack_Click);
			this.btnChoiceMyAll.ItemSelected += new EventHandler<PortalChoiceButtonItemSelectedEventArgs>(ButtonChoiceMyAllItemSelected);
			base.OnInit(e);
		}

		void ButtonChoiceMyAllItemSelected(object sender, PortalChoiceButtonItemSelectedEventArgs e)
		{
			// A missing selection counts as "My"; the tag comparison is case-sensitive, so only an
			// exact "My" matches.
			this._showOnlyMyApprovals = e.SelectedItem == null || string.Compare(e.SelectedItem.Tag, "My", StringComparison.InvariantCulture) == 0;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Must run before RenderRequiredBookingInfo, which depends on the _hasApproval flag
			// set here.
			InitControls();

			RenderRequiredBookingInfo();
		}


		private void btnBack_Click(object sender, EventArgs e)
		{
			NavigateBack();
		}

		#region Registration
		protected override void RegisterScripts()
		{
			base.RegisterScripts();
			// Registers the server types AjaxOrder and AjaxCatalog for client-side calls, plus
			// this control's script file.
			Ajax.Utility.RegisterTypeForAjax(typeof(AjaxOrder), this.Page);
			PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Pages/Workplace/UserControls/OrderDetailsInfo.js"));

			Ajax.Utility.RegisterTypeForAjax(typeof(AjaxCatalog), this.Page);
		}
		#endregion

		#region Bookings
		/// <summary>
		/// Serialize bookings data to string
		/// </summary>
		/// <param name="bookingsData"></param>
		/// <returns></returns>
		private string GetOrderDetailsJSon(DataRowCollection bookingsData)
		{
			// Pairs the order ID with the booking rows turned into contract objects; the JSON text
			// is pushed onto the client's ordersList.
			SPS.Contracts.Portal.DataContracts.OrderDetailsInfo ordersDetails = new SPS.Contracts.Portal.DataContracts.OrderDetailsInfo
			{
				OrderObjectId = this.OrderID,
				Bookings = Components.Order.GetBookingsInfoFromDataRows(bookingsData.Cast<DataRow>().ToArray())
			};
			DataContractJsonSerializer ser = new DataContractJsonSerializer();
			return ser.ToJson(ordersDetails);
		}
		#endregion

		#region Events
		private void PagePreRenderComplete(object sender, EventArgs e)
		{
			AdditionalOrderInformation.Visible = this.orderAdditionalInformation.OrderFormObjectTypeID != Guid.Empty;
			string startupScript = null;
			// If there is an approval task, the order ID for approval is declared; if there is no
			// approval and no data, the not-found dialog is shown; otherwise this block adds
			// nothing.
			if (this.ApprovalTaskID != Guid.Empty)
			{
				startupScript = string.Format("var OrderIDForApprovement = '{0}';", OrderID);
				// Only on a first request, so a postback does not trigger the decision again. An
				// Action of "decide" makes this a decider view but adds no automatic call.
				if (!IsPostBack 
					&& this.IsDeciderView)
				{
					string action = Request.QueryString["Action"];
					if (!string.IsNullOrEmpty(action))
					{
						if (string.Compare(action, "approve", true) == 0)
						{
							startupScript += "talnerex.DOM.onReady(function() {DecideOrderOnDocumentReady(true);});";
						}
						else if (string.Compare(action, "decline", true) == 0)
						{
							startupScript += "talnerex.DOM.onReady(function() {DecideOrderOnDocumentReady(false);});";
						}
					}
				}
			}
			else if (this.Data == null || this.Data.Rows.Count == 0)
			{
				this.OrderNotFoundError.Visible = true;
				this.OrderNotFoundError.Buttons[0].OnClientClick = "RedirectToHomePage";
				// The doubled braces stand for single braces in string.Format; the function sends
				// the browser to the portal home.
				startupScript = string.Format(@"function RedirectToHomePage() {{location.href = '{0}';}};
					talnerex.DOM.onReady(function() {{OrderNotFoundError.show();}});", this.ResolveUrl("~/Portal/"));
			}

			if (startupScript != null)
				PageHelper.RegisterStartupJS(this.Page, "OrderIDForApprovement", startupScript);

			// This is registered on every request, even when the order was not found, and uses
			// "{}" when the list has no data. The window.ordersList guard lets several instances
			// on one page add to the same array.
			startupScript = string.Format(@"
				var orderServicesListControlID = '{0}'; 
				if(!window.ordersList) var ordersList = []; ordersList.push({1});
				var shoppingCart = new talnerex.Objects.createObject('ShoppingCart');", 
					this.orderServicesList.ClientID, 
					this.orderServicesList.Data != null ? GetOrderDetailsJSon(this.orderServicesList.Data.Rows) : "{}");
			PageHelper.RegisterStartupJS(this.Page, "OrderDetailsStartupJS", startupScript);
		}
		#endregion

		#region Initializers
		private void InitControls()
		{
			OrderProgressPanel.HeaderText = GetPageString("OrderProgress.Header");
			OrderHeaderPanel.HeaderText = GetPageString("OrderHeader.Header");
			this.AdditionalOrderInformation.HeaderText = GetPageString("OrderAdditionalInformation");
			ShoppingCartPanel.HeaderText = GetPageString("ShoppingCartPanel.Header");
			DeliveryInformationPanel.HeaderText = GetPageString("Delivery.Header");
			
			// With no order ID only the panel headers are set and _hasApproval stays false.
			if (this.OrderID != Guid.Empty)
			{
				if (this.Data != null)
				{
					// Only the first row is read; with zero rows the child controls stay
					// unconfigured.
					DataRow dataRow = this.Data.Rows.Count > 0 ? this.Data.Rows[0] : null;
					if (dataRow != null)
					{
						// GetAdditionalColumns selects NULL for this column unless the view is a
						// decider view, so outside decider views the approval ID is always
						// Guid.Empty.
						Guid approvalTaskId = ConvertHelper.ParseGuid(dataRow["ApprovalTaskObjID"], Guid.Empty);
						this.ApprovalTaskID = approvalTaskId;
						this._hasApproval = approvalTaskId != Guid.Empty;
						orderSummary.OrderSummaryData = this.Data;
						orderSummary.ApprovalTaskID = approvalTaskId;

						/********** switch order type and assign correct OrderServicesList **********/
						talnerex.Portal.UI.Components.IServicesList servicesListAdapter = null;
		
						// Return and repair lists take the My/All filter. The rebook list does
						// not, but it fills the delivery recipient from the bookings. The default
						// list shows the amount as a textbox and applies the filter only when
						// there is an approval.
						SelfServiceOrderType orderType = DataHelper.GetRowValue<SelfServiceOrderType>(dataRow, "OrderType");
						switch (orderType)
						{
							case SelfServiceOrderType.ReturnOrder:
								UninstallOrderServicesList reutnList = new UninstallOrderServicesList();
								reutnList.ShowOnlyMyApprovals = ShowOnlyMyApprovals;
								servicesListAdapter = reutnList;
								orderDeliveryInformation.IsReturnProcess = true;
								break;
							case SelfServiceOrderType.RepairOrder:
								Components.ServiceList.RepairOrderServicesList repaireList = new Components.ServiceList.RepairOrderServicesList();
								repaireList.ShowOnlyMyApprovals = ShowOnlyMyApprovals;
								servicesListAdapter = repaireList;
								orderDeliveryInformation.IsRepairProcess = true;
								break;
							case SelfServiceOrderType.IndividualRebookOrder:
								Components.ServiceList.AdjustmentOrderServicesList adjustmentList = new Components.ServiceList.AdjustmentOrderServicesList();
								servicesListAdapter = adjustmentList;
								orderDeliveryInformation.IsRebookProcess = true;
								InitRebookOrderDeliveryRecipient(this.Data);
								break;
							default:
								Components.OrderServicesList orderServicesList = new Components.OrderServicesList();
								if (this._hasApproval)
								{
									orderServicesList.ShowOrderAmountAsTextbox = true;
									orderServicesList.ShowOnlyMyApprovals = ShowOnlyMyApprovals;
								}
								servicesListAdapter = orderServicesList;
								break;
						}

						// The adapter is set before the checkbox flag that follows.
						this.orderServicesList.SetAdapter(servicesListAdapter);
						/********** switch order type and assign correct OrderServicesList **********/

						this.orderServicesList.ShowCheckBoxes = _hasApproval;
						btnApproveSelected.Visible = _hasApproval;

						this.orderProgress.OrderID = OrderID;
						this.orderProgress.OrderType = orderType;
						this.orderProgress.State = (OrderState)dataRow["OrderState"];
						// "Order" is the alias given to the order item display expression in
						// GetAdditionalColumns.
						this.orderProgress.Name = dataRow["Order"].ToString();
						this.orderProgress.RecipientID = DataHelper.GetRowValue<Guid>(dataRow, "RecipientID");
						this.orderProgress.RequestorID = DataHelper.GetRowValue<Guid>(dataRow, "RequestorID");
						this.orderProgress.IsDeciderView = this.IsDeciderView;
						this.orderProgress.AllServicesOperational = IsServiceStateOperational(this.OrderID);
						// The ExistsOtherDeciders subquery is worked out for the current session
						// user; only a value of exactly 1 counts as true.
						this.orderProgress.ExistsOtherDeciders = DataHelper.GetRowValue<int>(dataRow, "ExistsOtherDeciders") == 1;
					}
				}

				// This runs whether or not a data row was found, ranking the approve and back
				// buttons by the numbers given.
				var buttons = new Dictionary<PortalButton, int>();
				buttons.Add(this.btnApproveSelected, 1);
				buttons.Add(this.btnBack, 2);
				ButtonsHelper.ColorButtonWithHighestPriority(buttons);

				if (this._hasApproval)
				{
					btnBack.Visible = false;
					this.btnChoiceMyAll.Visible = true;
					// Items are added only on the first request, so postbacks do not add duplicate
					// My/All entries.
					if (!this.IsPostBack)
					{
						this.btnChoiceMyAll.Items.Add(new PortalChoiceItem() { Selected = ShowOnlyMyApprovals, Text = GetPageString("My"), Tag = "My" });
						this.btnChoiceMyAll.Items.Add(new PortalChoiceItem() { Selected = !ShowOnlyMyApprovals, Text = GetPageString("All"), Tag = "All" });
					}
				}
				else
				{
					this.btnChoiceMyAll.Visible = false;
				}
			}
		}

		/// <summary>
		/// Checks if Service state is operational
		/// </summary>
		/// <param name="orderId"></param>
		/// <returns>true - at least one service state belongs to the state category Operational.</returns>
		private bool IsServiceStateOperational(Guid orderId)
		{
			// Counts only top-level bookings (no parent booking) of this order whose service state
			// is BvActive.
			int operationalState = (int)ArticleState.BvActive; //Operational
			string expression = string.Format("Service.T(SPSCommonClassBase).State={0} AND ParentBooking IS NULL AND Order.[Expression-ObjectID]='{1}'", operationalState, orderId);
			DataTable data = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase"), "COUNT(base.*) AS OperationalServicesCount", expression);
			// The aggregate query returns one row; a count above zero means at least one such
			// service.
			return ConvertHelper.ParseInt(data.Rows[0]["OperationalServicesCount"], 0) > 0;
		}

		/// <summary>
		/// In case if this is rebook process, we must set delivery address depending on existing service consumers
		/// </summary>
		/// <param name="orderData"></param>
		private void InitRebookOrderDeliveryRecipient(DataTable orderData)
		{
			if (orderData != null)
			{
				DataTable bookingData = Components.Order.GetOrdersBookings(orderData);
				if (bookingData != null)
				{
					foreach (DataRow row in bookingData.Rows)
					{
						// The first booking of plain Order type sets both rebook fields, and the
						// loop stops there. If no booking matches, both fields are left unset.
						if (ConvertHelper.ParseInt(row["OrderType"]) == (int)SelfServiceOrderType.Order)
						{
							Guid recipientId = ConvertHelper.ParseGuid(row["Consumer"], Guid.Empty);
							Guid costCenterId = ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty);
							this.orderDeliveryInformation.RebookRecipientId = recipientId;
							this.orderDeliveryInformation.RebookCostCenterId = costCenterId;
							break;
						}
					}
				}
			}
		}

		#endregion

		#region Booking Requirement Info

		/// <summary>
		/// Registers client side data structures, which will be used render html for required booking.
		/// </summary>
		protected void RenderRequiredBookingInfo()
		{
			// Relations are needed only for approval views; _hasApproval is set in InitControls
			// earlier in the same PreRender.
			if (!this._hasApproval)
				return;

			// Built once and then read back from ViewState. An empty string (no relations) is not
			// null, so it is not rebuilt and is still registered as the array content.
			if (this.RequiredServicesRelation == null)
			{
				this.RequiredServicesRelation = BuildBookingsRelations();
			}

			if (this.RequiredServicesRelation != null)
			{
				this.Page.ClientScript.RegisterArrayDeclaration("m_requiredServicesRelations", this.RequiredServicesRelation);
			}
		}


		private string BuildBookingsRelations()
		{
			// Reading Rows[0] is safe here because _hasApproval is true only after InitControls
			// found a first row.
			Guid recipientID = ConvertHelper.ParseGuid(this.Data.Rows[0]["RecipientID"], Guid.Empty);
			// Required-booking relations are filtered by the order's object ID and its recipient;
			// adjustment relations use the row's ID column.
			Dictionary<Guid, Guid[]> ordersRelations = OrderHelper.BuildRequiredBookingsRelations(string.Format("Order.[Expression-ObjectID] = '{0}'", OrderID), recipientID, false);
			Guid orderId = ConvertHelper.ParseGuid(this.Data.Rows[0]["ID"], Guid.Empty);
			Dictionary<Guid, Guid[]> adjustmentOrdersRelations = OrderHelper.BuildAdjustmentBookingsRelations(orderId, false);
			List<string> keyValues = new List<string>();
			BuildBookingsRelationsString(ordersRelations, ref keyValues);
			BuildBookingsRelationsString(adjustmentOrdersRelations, ref keyValues);
			// Example: {A: [B, C]} gives the items "'A', 'B'" and "'A', 'C'", joined as "'A',
			// 'B','A', 'C'": a flat list of key and required-ID values, one after the other.
			return string.Join(",", keyValues.ToArray());
		}

		/// <summary>
		/// The key is repeated once for each required ID; a null or empty dictionary adds nothing.
		/// </summary>
		private void BuildBookingsRelationsString(Dictionary<Guid, Guid[]> relations, ref List<string> keyValues)
		{
			if (relations != null && relations.Count > 0)
			{
				foreach (KeyValuePair<Guid, Guid[]> relation in relations)
				{
					foreach (Guid requiredBookingId in relation.Value)
					{
						keyValues.Add(string.Format("'{0}', '{1}'", relation.Key, requiredBookingId));
					}
				}
			}
		}
		#endregion

		#region OverridenDataManager methods
		protected override string GetAdditionalColumns()
		{
			string declinedBookingsCountSubquery = GetDeclinedBookingsCountSubquery();
			// {0} and {1} are the display expressions for users and cost centers, {2} is the
			// open-approval expression (or NULL), {3} is the order item display, {4} is the
			// other-deciders subquery for the current user, and {5} is the declined bookings
			// count.
			return string.Format(@"OrderTotalAmount, RequestFor[{0}] as Recipient,
                RequestFor as RecipientID,
                Requestor[{0}] as Requestor,
				Requestor as RequestorID,
                ICACostCenter[{1}] as CostCenter,
                SubmittedDate as Submitted,
                Type.DisplayString as Type,
                Type as OrderType,
                T(SPSCommonClassBase).State.DisplayString as Status,
                {3} as Order,
                TicketNumber,
                DeliveryRecipient.DisplayName as DeliveryRecipient,
                DeliveryLocation as DeliveryLocationID,
                DeliveryStreet, DeliveryZip, DeliveryCity, DeliveryCountry,
                Reason as DeliveryComment,
                ID as ID,
                T(SPSCommonClassBase).State as OrderState,
                [Expression-ObjectID] as [Expression-ObjectID],
                {2} As ApprovalTaskObjID, {4}, {5} as DeclinedBookingsCount",
				SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"),
				SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression"),
				IsDeciderView ? Components.Order.GetOrderOpennedApprovalsExpressions() : "NULL",
				SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSSelfServiceOrderItemClassBase", "DisplayExpression"),
				Components.Order.ExistOtherDecidersForOrderSubQuery(SessionHelper.CurrentUserID, "ExistsOtherDeciders"),
				declinedBookingsCountSubquery);
		}

		private string GetDeclinedBookingsCountSubquery()
		{
			// Counts this order's bookings whose approval status is Declined; base.ID is the order
			// row of the outer query.
			return string.Format("SUBQUERY(SVCServiceBookingClassBase as B, Count(B.*), B.Order = base.ID AND B.ApprovalStatus = {0})",
				(int)SPS.Contracts.Portal.DataContracts.ApprovalStatus.Declined);
		}

		protected override string GetWhereExpression()
		{
			// Limits the query to the single order whose object ID came from the request.
			return string.Format("[Expression-ObjectID] = '{0}'", this.OrderID);
		}


		protected override void InitSelectParams(FragmentRequestParams selectParams)
		{
			// All properties are requested before the base class applies its own settings.
			selectParams.ColumnSelectionOption = ColumnSelectOption.AllProperties;
			base.InitSelectParams(selectParams);
		}

		protected override void BindData(DataTable data)
		{
			// This only stores the table; the child controls are filled later, in OnPreRender
			// through InitControls.
			this._data = data;
		}
		#endregion
	}
}
