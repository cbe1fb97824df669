/*
 * Static helpers for order pages: they read orders, bookings and approval data through fragment
 * queries, object readers and order services, and shape the results into titles, data tables,
 * booking info and progress chains. Booking trees are fetched as flat rows in one query; nested
 * service info is then rebuilt from parent links within that same row set. Booking approval,
 * provisioning and acceptance statuses fold into one order state in a fixed order of precedence.
 * Progress chains pass from the order service through local-date conversion of their first item
 * and HTML encoding before reaching the UI. The other helpers are stateless one-shot queries that
 * depend on the current session or principal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Components.DataTableConverters;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using Valnonex.Web.UI.Controls;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using ProgressChainItem = talnerex.SPS.Contracts.Portal.DataContracts.ProgressChainItem;
using ProgressStep = Valnonex.Contracts.Common.ProgressStep;
using ServiceBookingInfo = talnerex.SPS.Contracts.Portal.DataContracts.ServiceBookingInfo;
using BookingsResponseInfo = Valnonex.ServiceCatalog.Contracts.DataContracts.BookingsResponseInfo;
using ICatalogOrderService = talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogOrderService;

namespace talnerex.Portal.UI.Components
{
	/// <summary>
	/// Contains constants and helper methods for work with orders
	/// </summary>
	public static class Order
	{
		/// <summary>
		/// State value that the two decider subqueries compare against the approval task's State
		/// column.
		/// </summary>
		private const Int32 ApprovalTaskOpenState = 10022;

		#region get visualization step for ProvisioningProcess

		/// <summary>
		/// Returns the VisualizationStep of the newest booking (by CreatedDate, descending) whose
		/// service uses the given provisioning process, or -1 when no booking has a step. The
		/// unboxing cast requires the column to come back as Int32.
		/// </summary>
		private static Int32 FindVisualizationStepForProvisioningProcess(Guid process)
		{
			FragmentRequestBase request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.AllColumns, "CreatedDate, VisualizationStep");
			request.Where = $"Service.ProvisioningProcess = '{process}' AND VisualizationStep IS NOT NULL";
			request.AddExtension(new FragmentRequestExtensionOrdered(1, 0, new[] { "CreatedDate", "DESC" }));
			request.Load();

			DataRowCollection rows = request.DataSet.Tables[0].Rows;
			if (rows.Count > 0)
			{
				return (Int32)rows[0]["VisualizationStep"];
			}
			return -1;
		}

		#endregion
		#region GetOrders

		/// <summary>
		/// Looks up a localized string keyed by the Order type and the given id.
		/// </summary>
		private static String GetPageString(String id)
		{
			return GRM.GetString(typeof(Order), id);
		}

		#endregion

		#region GetOrderTitle

		/// <summary>
		/// Builds "TicketNumber - TypeDisplayString" for each order found. ISNULL turns a missing
		/// part into an empty string, so an order without a ticket gives " - Type". Titles follow
		/// the query's row order, not the input order, and unknown ids simply produce no entry.
		/// Null or empty input returns an empty array without querying.
		/// </summary>
		public static String[] GetOrderTitles(Guid[] ordersObjectID)
		{
			List<String> orderTitles = new List<String>();
			if (ordersObjectID != null && ordersObjectID.Length > 0)
			{
				FragmentRequestBase fragmentRequest = new FragmentRequestBase(PortalConsts.OrderClassBaseID, ColumnSelectOption.AllColumns, "ISNULL(TicketNumber,'') + ' - ' + ISNULL(Type.DisplayString,'') As OrderTitle");
				fragmentRequest.Where = AsqlHelper.BuildInCondition("[Expression-objectID]", ordersObjectID);
				fragmentRequest.Load();
				foreach (DataRow row in fragmentRequest.DataSet.Tables[0].Rows)
				{
					orderTitles.Add(row["OrderTitle"].ToString());
				}
			}
			return orderTitles.ToArray();
		}

		#endregion

		#region GetOrdersWithApprovals

		/// <summary> Returns string with expression for filtering bookings which have assigned approval tasks </summary>
		public static string GetOrdersWithCurrentUserAssignedApprovalsExpression()
		{
			return WorkplaceExpressions.GetOrdersWithCurrentUserAssignedApprovalsExpression(SessionHelper.CurrentUserRepresentatives);
		}

		/// <summary> Returns string with template for filtering orders which have approval tasks</summary>
		private static string GetOrderApprovalsExpressionsTemplate()
		{
			return WorkplaceExpressions.GetOrderApprovalsExpressionsTemplate("base", SessionHelper.CurrentUserRepresentatives);
		}

		/// <summary> Returns string with template for filtering orders which have approval tasks</summary>
		public static string GetOrderApprovalsExpressionsTemplate(string orderAlias)
		{
			return WorkplaceExpressions.GetOrderApprovalsExpressionsTemplate(orderAlias, SessionHelper.CurrentUserRepresentatives);
		}

		/// <summary> Returns string with expression for filtering orders which have opened approval tasks</summary>
		public static string GetOrderOpennedApprovalsExpressions()
		{
			return WorkplaceExpressions.GetOrderOpennedApprovalsExpressions(SessionHelper.CurrentUserRepresentatives);
		}

		#endregion

		#region GetOrderJsCode

		/// <summary>
		/// The returned script calls the client AcceptOrder function, and its trailing "return
		/// false" cancels the element's default action when used as an inline handler.
		/// </summary>
		public static string GetAcceptOrderJsCode(Guid orderId, OrderState state)
		{
			return $"AcceptOrder('{orderId}'); return false;";
		}

		#endregion

		#region GetOrder...FromParams

		/// <summary>
		/// OrderID wins when it parses. Otherwise both ObjectTypeID and ObjectID must parse, and
		/// the type decides the lookup: an order type uses ObjectID directly, while approval and
		/// booking types read the related order. For example, OrderID missing, ObjectTypeID =
		/// ApprovalTypeID and no "ID" parameter resolves the order through ObjectID. Any other
		/// combination returns Guid.Empty.
		/// </summary>
		public static Guid GetOrderIDFromRequestParams(NameValueCollection requestParams)
		{
			Guid id = Guid.Empty;

			Guid orderID = ConvertHelper.ParseGuid(requestParams["OrderID"], Guid.Empty);
			Guid oid = ConvertHelper.ParseGuid(requestParams["ObjectTypeID"], Guid.Empty);
			Guid objId = ConvertHelper.ParseGuid(requestParams["ObjectID"], Guid.Empty);

			if (orderID != Guid.Empty)
			{
				id = orderID;
			}
			else if (oid != Guid.Empty && objId != Guid.Empty)
			{
				if (oid == PortalConsts.OrderTypeID)
				{
					id = objId;
				}
				else if (oid == PortalConsts.ApprovalTypeID)
				{
					#region approval case

					string approvalId = requestParams["ID"];
					Guid approvalID = Guid.Empty;
					if (!String.IsNullOrEmpty(approvalId))
					{
						approvalID = ConvertHelper.ParseGuid(approvalId, Guid.Empty);
					}
					// Without a usable "ID" the approval is reached through the object reader from
					// ObjectID; with one, the approval task class is read directly by that ID.
					if (approvalID == Guid.Empty)
					{
						//passing not real approval ID - ordering system
						id = ConvertHelper.ParseGuid(ObjectReader.GetValue(oid, objId, "RelatedSVCApprovalTaskClassBase.Order.[Expression-ObjectID]"), Guid.Empty);
					}
					else
					{
						//passing real approval ID
						id = ConvertHelper.ParseGuid(ClassReader.GetValue(
														"SVCApprovalTaskClassBase",
														approvalID,
														"Order.[Expression-ObjectID]"), Guid.Empty);
					}

					#endregion approval case
				}
				else if (oid == PortalConsts.ServiceBookingTypeID)
				{
					id = ConvertHelper.ParseGuid(ObjectReader.GetValue(oid, objId, "RelatedSVCServiceBookingClassBase.Order.[Expression-ObjectID]"), Guid.Empty);
				}
			}

			return id;
		}

		#endregion

		#region CanAcceptOrder

		/// <summary>
		/// The button shows only while the order is open or reopened and its recipient is the
		/// current interactive user. The Guid.Empty check keeps an order without a recipient from
		/// ever matching.
		/// </summary>
		public static Boolean GetAcceptButtonVisibility(OrderState orderState, Guid orderRecipient)
		{
			return (orderState == OrderState.OrderOpen || orderState == OrderState.OrderReopened)
				&& orderRecipient != Guid.Empty
				&& orderRecipient == SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
		}

		#endregion

		/// <summary>
		/// Reads count rows starting at fromIndex, so fromIndex + count must not exceed the row
		/// count. Values that do not parse become Guid.Empty and are still added.
		/// </summary>
		private static Guid[] GetOrderIdsFromTable(DataTable ordersDataTable, String orderIdColumn, Int32 fromIndex, Int32 count)
		{
			List<Guid> ordersList = new List<Guid>();
			if (ordersDataTable != null)
			{
				Int32 lastIdx = fromIndex + count;
				for (Int32 i = fromIndex; i < lastIdx; i++)
				{
					Guid orderId = ConvertHelper.ParseGuid(ordersDataTable.Rows[i][orderIdColumn], Guid.Empty);
					ordersList.Add(orderId);
				}
			}
			return ordersList.ToArray();
		}

		/// <summary>
		/// Loads bookings of the orders in the given row window through the catalog REST service.
		/// It returns null when the table is null or the window is empty.
		/// </summary>
		public static DataTable GetOrdersBookings(DataTable ordersDataTable, Int32 fromIndex, Int32 count)
		{
			DataTable bookingsTable = null;

			if (ordersDataTable != null)
			{
				Guid[] orderIds = GetOrderIdsFromTable(ordersDataTable, "Expression-ObjectId", fromIndex, count);
				if (orderIds != null && orderIds.Length > 0)
				{
					// The NOT EXISTS drops bookings whose service appears, with Hidden = 1, in an
					// article group row tied to the parent booking's service. Only the id list is
					// interpolated into the expression.
					String whereExpr = $@"{AsqlHelper.BuildInCondition("Order.[Expression-ObjectID]", orderIds)} AND NOT EXISTS(Subquery(SPSArticleGroupClassArticle as artg, artg.id, 
                        artg.Article = base.Service.ID AND base.ParentBooking.Service = artg.T(SPSArticleClassBase).ID AND artg.Hidden=1))";

					BookingsResponseInfo bookingsInfo =
						GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(svc => svc.GetBookings(
						new BookingsRequestInfo
						{
							WhereExpression = whereExpr
						}));
					bookingsTable = OrderServicesListTableConverter.ConvertToDataTable(bookingsInfo.Bookings);
				}
			}

			return bookingsTable;
		}

		/// <summary>
		/// Covers every row of the table, or returns null for a null table.
		/// </summary>
		public static DataTable GetOrdersBookings(DataTable ordersDataTable)
		{
			DataTable bookingsTable = null;
			if (ordersDataTable != null)
			{
				bookingsTable = GetOrdersBookings(ordersDataTable, 0, ordersDataTable.Rows.Count);
			}
			return bookingsTable;
		}

		#region GetBookingInfo

		/// <summary>
		/// Returns list with descendants service ids for specified booking
		/// </summary>
		/// <param name="bookingIds">Bookings for which getting descendants services</param>
		/// <param name="filter">Filter for child bookings</param>
		/// <param name="rootServiceInfo">Root service info</param>
		public static List<Guid> GetBookingRelatedBookingsServices(List<Guid> bookingIds, string filter, ref CombinedServiceInfo rootServiceInfo)
		{
			// Blank service ids are dropped and duplicates collapse, so several bookings of one
			// service give one entry. rootServiceInfo is filled as a side effect by
			// GetBookingInfo.
			List<Guid> bookingRelatedBookingsServicesIDs = GetBookingInfo(bookingIds, filter, ref rootServiceInfo)
				.Select(dataRow => DataHelper.GetRowValue<Guid>(dataRow, "Service"))
				.Where(id => id != Guid.Empty)
				.Distinct()
				.ToList();
			return bookingRelatedBookingsServicesIDs;
		}

		/// <summary>
		/// Returns the bookings whose own id or the id of one of their first four ancestors is in
		/// bookingIds, so each given booking brings itself and descendants down to four levels
		/// below it. The standard service booking filter always applies, and the optional filter is
		/// ANDed with it. bookingIds[0] is treated as the root: when its row is present,
		/// rootServiceInfo is replaced with its rebuilt tree; otherwise the caller's value stays.
		/// </summary>
		public static List<DataRow> GetBookingInfo(List<Guid> bookingIds, string filter, ref CombinedServiceInfo rootServiceInfo)
		{
			List<DataRow> dataRows = new List<DataRow>();
			if (bookingIds != null && bookingIds.Count > 0)
			{
				FragmentRequestBase fragmentRequest = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.AllColumns,
					@"ID as BookingID, [Expression-ObjectId] as BookingObjectID, ParentBooking.[Expression-ObjectId] as FirstParentBookingObjectID,
									Service, Service.[Expression-ObjectID] as ServiceObjectID, Service.ArticleID as ArticleID, Service.Name as ServiceName, ServiceElement");
				
				var whereClauses = new List<string> { OrderHelper.GetServiceBookingBaseWhereExpression(SelfServiceOrderType.NotSet, false, false) };				
				if (!String.IsNullOrEmpty(filter))
				{
					whereClauses.Add(filter);
				}
				var combinedClauses = new List<string>();
				combinedClauses.Add(AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingIds));
				combinedClauses.Add(AsqlHelper.BuildInCondition("ParentBooking.[Expression-ObjectId]", bookingIds));
				combinedClauses.Add(AsqlHelper.BuildInCondition("ParentBooking.ParentBooking.[Expression-ObjectId]", bookingIds));
				combinedClauses.Add(AsqlHelper.BuildInCondition("ParentBooking.ParentBooking.ParentBooking.[Expression-ObjectId]", bookingIds));
				combinedClauses.Add(AsqlHelper.BuildInCondition("ParentBooking.ParentBooking.ParentBooking.ParentBooking.[Expression-ObjectId]", bookingIds));
				whereClauses.Add(String.Join(" OR ", combinedClauses.ToArray()));

				// Each clause is wrapped in parentheses so the ORed ancestor conditions stay
				// grouped before the AND.
				fragmentRequest.Where = String.Join(" AND ", whereClauses.ConvertAll(where => $"({@where})").ToArray());
				fragmentRequest.Load();

				foreach (DataRow row in fragmentRequest.DataSet.Tables[0].Rows)
				{
					dataRows.Add(row);
				}

				if (bookingIds.Count > 0)
				{
					// SingleOrDefault throws if the root id appears in more than one row, for
					// example when bookingIds repeats it within the loaded descendants.
					var rootRow = fragmentRequest.DataSet.Tables[0].Select().SingleOrDefault(r => ConvertHelper.ParseGuid(r["BookingObjectID"]).Equals(bookingIds[0]));
					if (rootRow != null) rootServiceInfo = GetCombinedServiceInfo(rootRow);					
				}
			}
			return dataRows;
		}

		/// <summary>
		/// Rebuilds the service tree recursively from the flat rows of the same table. A row
		/// becomes a child when its FirstParentBookingObjectID equals this row's BookingObjectID.
		/// Depth is therefore bounded by the ancestor levels loaded in GetBookingInfo.
		/// </summary>
		private static CombinedServiceInfo GetCombinedServiceInfo(DataRow rootRow)
		{
			var root = new CombinedServiceInfo
			{
				ID = DataHelper.GetRowValue<Guid>(rootRow, "Service"),
				BookingObjectId = DataHelper.GetRowValue<Guid>(rootRow, "BookingObjectID"),
				Hidden = false
			};

			var childRows = rootRow.Table.Select().Where(r =>
				!r.IsNull("FirstParentBookingObjectID") && ConvertHelper.ParseGuid(r["FirstParentBookingObjectID"]).Equals(root.BookingObjectId)).ToList();

			foreach (DataRow childRow in childRows)
			{
				var childServiceInfo = GetCombinedServiceInfo(childRow);
				if (childServiceInfo != null) root.ChildElements.Add(childServiceInfo);
			}

			return root;
		}

		#endregion

		#region ExistOtherDecidersForOrderSubQuery
		/// <summary>
		/// Produces a CASE column named columnName that is 1 when the order has an approval task in
		/// ApprovalTaskOpenState whose recipient role has no members or a member other than
		/// exceptUserID, or whose recipient is someone else, and 0 otherwise. The caller's query
		/// must alias the order as base.
		/// </summary>
		public static String ExistOtherDecidersForOrderSubQuery(Guid exceptUserID, String columnName)
		{
			return String.Format(@"
				CASE WHEN 
					EXISTS(SUBQUERY(SVCApprovalTaskClassBase as AprTask, AprTask.ID, 
						base.ID = AprTask.Order AND AprTask.T(SPSCommonClassbase).State = {0} AND 
						AprTask[RecipientRole.T(SPSSecurityClassRole)[Members.ID IS NULL OR Members.ID <> '{1}'] OR Recipient <> '{1}']))
				THEN 1 ELSE 0 END AS {2}", ApprovalTaskOpenState, exceptUserID, columnName);
		}
		#endregion ExistOtherDecidersForOrderSubQuery

		#region ExistOtherDecidersForBookingSubQuery
		/// <summary>
		/// Same 1/0 decider column as the order variant, but reached through the relation table
		/// between approval tasks and bookings, with base matched against its ApprovalTasks side.
		/// </summary>
		public static String ExistOtherDecidersForBookingSubQuery(Guid exceptUserID, String columnName)
		{
			return String.Format(@"
				CASE WHEN
					EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] as T, T.ID, 
						T.ApprovalTasks = base.ID AND T.Bookings.T(SPSCommonClassbase).State = {0} AND 
						T.Bookings[RecipientRole.T(SPSSecurityClassRole)[Members.ID IS NULL OR Members.ID <> '{1}'] OR Recipient <> '{1}']))
				THEN 1 ELSE 0 END  as {2}", ApprovalTaskOpenState, exceptUserID, columnName);
		}
		#endregion ExistOtherDecidersForBookingSubQuery

		#region GetOrderTitle

		/// <summary>
		/// Returns null when the order is not found. A DBNull ticket number or type is formatted as
		/// an empty string.
		/// </summary>
		public static String GetOrderTitle(Guid orderID)
		{
			FragmentRequestBase fragmentRequest = new FragmentRequestBase(PortalConsts.OrderClassBaseID, ColumnSelectOption.AllColumns, "TicketNumber, Type.DisplayString as Type");
			fragmentRequest.Where = $"[Expression-objectID] = '{orderID}'";
			fragmentRequest.Load();

			DataRowCollection rows = fragmentRequest.DataSet.Tables[0].Rows;
			if (rows.Count > 0)
			{
				return $"{rows[0]["TicketNumber"]} - {rows[0]["Type"]}";
			}
			return null;
		}

		#endregion

		#region ConvertBookingStatesToOrderState

		/// <summary>
		/// Approval status is checked first, then provisioning, then acceptance. For example,
		/// approval Waiting with provisioning Failed gives WaitingApproval, and provisioning
		/// Running with acceptance Accepted gives Provisioning. Acceptance values not listed in the
		/// switch fall through to Fulfilled.
		/// </summary>
		public static OrderState ConvertBookingStatesToOrderState(
			BookingProvisioningStatus provisionStatus,
			BookingApprovalStatus approvalStatus,
			BookingAcceptanceStatus acceptanceStatus)
		{
			// any waiting approval results to waiting approval
			if (approvalStatus == BookingApprovalStatus.Waiting)
				return OrderState.WaitingApproval;

			if (approvalStatus == BookingApprovalStatus.Rejected)
				return OrderState.Rejected;

			// any failed approval results to terminated state
			if (approvalStatus == BookingApprovalStatus.Failed)
				return OrderState.Terminated;

			if (provisionStatus == BookingProvisioningStatus.Waiting)
				return OrderState.Proceeding;

			if (provisionStatus == BookingProvisioningStatus.Running)
				return OrderState.Provisioning;

			if (provisionStatus == BookingProvisioningStatus.Failed)
				return OrderState.Terminated;

			switch (acceptanceStatus)
			{
				case BookingAcceptanceStatus.NotAccepted:
					return OrderState.OrderOpen;

				case BookingAcceptanceStatus.Accepted:
					return OrderState.Fulfilled;

				case BookingAcceptanceStatus.Rejected:
					return OrderState.OrderReopened;

				case BookingAcceptanceStatus.Failed:
					return OrderState.Terminated;
			}

			return OrderState.Fulfilled;
		}

		#endregion

		#region ConvertProgressStepsData / ConvertProgressChainData

		/// <summary>
		/// Recursively maps steps to chain items, HTML-encoding the title, description and status
		/// text. The icon URL is copied unchanged. Null or empty input gives an empty array, so
		/// ChildItems is never null.
		/// </summary>
		public static ProgressChainItem[] ConvertProgressStepsData(ProgressStep[] items)
		{
			if (items == null || items.Length == 0)
				return new ProgressChainItem[0] { };

			var result = new ProgressChainItem[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				result[i] = new ProgressChainItem
				{
					Title = HtmlEncoder.HtmlEncode(items[i].Title),
					Text1 = HtmlEncoder.HtmlEncode(items[i].Description),
					Text2 = HtmlEncoder.HtmlEncode(items[i].Status),
					IsActiveStep = items[i].Active,
					ImageUrl = items[i].Icon,
					ChildItems = ConvertProgressStepsData(items[i].Steps),
				};
			}
			return result;
		}

		/// <summary>
		/// Recursive, like ConvertProgressStepsData, and encodes the four text fields of every item
		/// at every level. Image fields and the active flag are copied as they are.
		/// </summary>
		public static ProgressChainLink[] ConvertProgressChainData(ProgressChainItem[] items)
		{
			if (items == null || items.Length == 0)
				return new ProgressChainLink[0] { };

			var result = new ProgressChainLink[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				result[i] = new ProgressChainLink
				{
					Title = HtmlEncoder.HtmlEncode(items[i].Title),
					Text1 = HtmlEncoder.HtmlEncode(items[i].Text1),
					Text2 = HtmlEncoder.HtmlEncode(items[i].Text2),
					Description = HtmlEncoder.HtmlEncode(items[i].Description),
					IsActiveStep = items[i].IsActiveStep,
					ImageSkinID = items[i].ImageSkinID,
					ImageUrl = items[i].ImageUrl,
					ChildItems = ConvertProgressChainData(items[i].ChildItems),
				};
			}
			return result;
		}

		#endregion

		#region GetProgressChainForBooking

		/// <summary>
		/// The generic order service is cast to the portal catalog contract to reach the booking
		/// overload. Only the first item's date is localized, before encoding.
		/// </summary>
		internal static ProgressChainLink[] BuildProgressChainForBooking(Guid bookingObjectId)
		{
			var items = ((ICatalogOrderService)PortalServices.GetOrderService()).BuildProgressChainForBooking(bookingObjectId);
			
			if (items != null && items.Length > 0)
			{
				ChangeProgressChainItemCreatingDateToLocal(items[0]);				
			}

			return ConvertProgressChainData(items);
		}

		#endregion

		#region GetProgressChainForOrder

		/// <summary>
		/// Same flow as the booking variant, using the order-level chain from the order service.
		/// </summary>
		internal static ProgressChainLink[] BuildProgressChainForOrder(Guid orderId)
		{
			var items = PortalServices.GetOrderService().BuildProgressChainForOrder(orderId);

			if (items != null && items.Length > 0)
			{
				ChangeProgressChainItemCreatingDateToLocal(items[0]);
			}

			return ConvertProgressChainData(items);
		}

		/// <summary>
		/// Overwrites Text2 with the creation date converted from UTC to local time as a short
		/// date. Items without a date keep their Text2.
		/// </summary>
		private static void ChangeProgressChainItemCreatingDateToLocal(ProgressChainItem chainItem)
		{
			if (chainItem != null && chainItem.CreatedDate.HasValue)
			{
				chainItem.Text2 = ConvertHelper.UTCtoLocalTime(chainItem.CreatedDate.Value).ToShortDateString();
			}
		}

		#endregion

		/// <summary>
		/// Returns Guid.Empty when the id does not parse or when the cost centre value read is not
		/// a Guid, such as a missing value.
		/// </summary>
		internal static Guid GetUserCostCenter(string userIdString)
		{
			Guid userCostCenter = Guid.Empty;
			var orderedBy = ConvertHelper.ParseGuid(userIdString, Guid.Empty);
			if (orderedBy != Guid.Empty)
			{
				object costCenter = ClassReader.GetValue(
					"SPSUserClassBase",
					orderedBy,
					"T(SPSCommonClassBase).CostCenter");
				userCostCenter = costCenter is Guid ? (Guid)costCenter : Guid.Empty;
			}

			return userCostCenter;
		}

		#region Booking helpers

		/// <summary>
		/// Maps booking rows to ServiceBookingInfo and skips rows without an ID. Integer flags
		/// count as true only when equal to 1. The service name is HTML-encoded once and shared by
		/// the booking and its service. The service type id selects ServiceSet, ConfigurationGroup
		/// or ServiceBundle, or else Other.
		/// </summary>
		internal static ServiceBookingInfo[] GetBookingsInfoFromDataRows(IEnumerable<DataRow> bookingsData)
		{
			var result = new List<ServiceBookingInfo>();

			foreach (var row in bookingsData)
			{
				var bookingId = DataHelper.GetRowValue<Guid>(row, "ID");
				if (bookingId == Guid.Empty) continue;

				var parentId = DataHelper.GetRowValue<Guid>(row, "ParentItem");
				var isAdditionalService = DataHelper.GetRowValue<int>(row, "AdditionalInstallationService") == 1;
				var itemApprovalStatus = DataHelper.GetRowValue<int>(row, "ApprovalStatus");
				var itemState = DataHelper.GetRowValue<int>(row, "ServiceStatus");
				var serviceId = DataHelper.GetRowValue<Guid>(row, "Service");
				var createMultipleBookings = DataHelper.GetRowValue<int>(row, "CreateMultipleBookings");
				var allowIdenticalInstances = DataHelper.GetRowValue<int>(row, "AllowIdenticalInstances");
				var serviceTypeId = DataHelper.GetRowValue<Guid>(row, "ServiceTypeId");
				var serviceIsMandatory = DataHelper.GetRowValue<int>(row, "ServiceIsMandatory") == 1;
				var serviceName = DataHelper.GetRowValue(row, "ServiceName").HtmlEncode();
				var orderAmount = DataHelper.GetRowValue<int>(row, "OrderAmount");
				var serviceElement = DataHelper.GetRowValue<Guid>(row, "ServiceElementID");

				// Missing or unparsable values count as 0, meaning no pending approval tasks.
				var hasNotProceededApprovalTasks = ConvertHelper.ParseInt(row["HasNotProceededApprovalTasks"], 0) == 1;
				
				CombinedServiceType combinedType = CombinedServiceType.Other;
				if (serviceTypeId == PortalConsts.ServiceSetTypeID)
				{
					combinedType = CombinedServiceType.ServiceSet;
				}
				else if (serviceTypeId == PortalConsts.ConfigurationGroupTypeID)
				{
					combinedType = CombinedServiceType.ConfigurationGroup;
				}
				else if (serviceTypeId == PortalConsts.ServiceBundleTypeID)
				{
					combinedType = CombinedServiceType.ServiceBundle;
				}

				result.Add(new ServiceBookingInfo
				{
					OrderAmount = orderAmount,
					FragmentID = bookingId,
					ParentBookingId = parentId,
					AdditionalInstallationService = isAdditionalService,
					ApprovalStatus = (BookingApprovalStatus)itemApprovalStatus,
					ServiceName = serviceName,
					ServiceID = serviceId,
					ServiceState = itemState,
					HasNotProceededApprovalTasks = hasNotProceededApprovalTasks,
					ServiceElementID = serviceElement,
					Service = new ServiceInfo
					{
						ID = serviceId,
						ServiceName = serviceName,
						TypeID = serviceTypeId,
						CombinedServiceType = combinedType,
						AllowIdenticalInstances = allowIdenticalInstances == 1,
						CreateMultipleBookings = createMultipleBookings == 1,
						IsMandatory = serviceIsMandatory,
					}
				});
			}

			return result.ToArray();
		}

		/// <summary>
		/// A new list is built on each call, so callers may change it without affecting others.
		/// </summary>
		internal static List<OrderState> GetOrderStatesForReorderAction()
		{
			return new List<OrderState>
				{
					OrderState.Proceeding, OrderState.Fulfilled, OrderState.OrderOpen, OrderState.OrderReopened, OrderState.Provisioning
				};
		}

		#endregion
	}
}
