/*
 * Builds paged order details for the portal. GetOrdersDetails selects order rows through a column
 * fragment. It then loads those orders' bookings from archived and current storage, attaches them
 * to each order and computes per-user actions and costs. It fetches one row past the page to
 * decide whether a total count query is needed. The approval helpers build AND-joined filter
 * expressions and return maps from order or booking object IDs to approval arrays.
 * InitOrdersApprovalTaskObjectId uses those maps to fill an order's approval data and set its
 * decide flag.
 */
using Valnonex.BizLogic.Common.Components;
using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Hosting.Contracts;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using PortalConsts = talnerex.Portal.Common.DataContracts.PortalConsts;

namespace talnerex.Portal.BizLayer.Components
{
    public static partial class Order
    {
        /// <summary>
        /// Returns an empty list with TotalCount 0 when OrdersWhere is null or empty, so no query
        /// runs without a filter.
        /// </summary>
        internal static OrdersResponseInfo GetOrdersDetails(OrderDetailsRequest orderDetailsRequest)
        {
            var list = new List<OrderDetailsInfo>();
            var count = 0;

            if (!string.IsNullOrEmpty(orderDetailsRequest.OrdersWhere))
            {
                // Copies the static column set so that adding sort columns below never changes the
                // shared dictionary. The minimal set is chosen when MinimalResultSet is requested.
                var columns = new Dictionary<string, string>(orderDetailsRequest.MinimalResultSet
                    ? OrdersDetailsMinimalColumns
                    : OrdersDetailsColumns);

                var orderBy = !string.IsNullOrEmpty(orderDetailsRequest.OrderBy)
                    ? orderDetailsRequest.OrderBy
                    : "SubmittedDate, DESC";

                // The order string is a comma-separated sequence of column/direction pairs. For
                // example, the default "SubmittedDate, DESC" splits to ["SubmittedDate", "DESC"]
                // after trimming.
                var splitedOrderBy = orderBy.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < splitedOrderBy.Length; i++)
                {
                    splitedOrderBy[i] = splitedOrderBy[i].Trim();
                }

                // Steps by two, through the extra i++ below, so only the column names at even
                // positions are checked, never the direction words. With ["SubmittedDate","DESC"],
                // only index 0 is examined. A sort column missing from the chosen set is added
                // from the full set so the query can order by its alias. Names unknown to the full
                // set are not added.
                for (var i = 0; i < splitedOrderBy.Length; i++)
                {
                    if (!columns.ContainsKey(splitedOrderBy[i]) && OrdersDetailsColumns.ContainsKey(splitedOrderBy[i]))
                    {
                        columns.Add(splitedOrderBy[i], OrdersDetailsColumns[splitedOrderBy[i]]);
                    }

                    i++;
                }

                // This happens only when OrderBy contains nothing but commas, for example ",,";
                // the ordered extension then receives null instead of an empty array.
                if (splitedOrderBy.Length == 0)
                {
                    splitedOrderBy = null;
                }

                // Asks for one row more than the page size, so a full page plus one row reveals
                // that further pages exist. A page size of zero or less is passed through
                // unchanged.
                var orderFetchCount = orderDetailsRequest.PageSize > 0
                    ? orderDetailsRequest.PageSize + 1
                    : orderDetailsRequest.PageSize;

                // Zero-based row offset of the page, for example PageSize 20 and PageIndex 2 start
                // at row 40.
                var orderFatchStart = orderDetailsRequest.PageSize * orderDetailsRequest.PageIndex;

                // Each column entry becomes "expression as alias", joined with ", ". The result
                // rows are later read by those alias keys, such as "ID" and "StateString".
                var ordersFragment = new FragmentRequestBase(PortalConsts.OrderClassBaseID,
                                                             ColumnSelectOption.Columns,
                                                             string.Join(", ",
                                                                         columns.Select(d => d.Value + " as " + d.Key)))
                {
                    Where = orderDetailsRequest.OrdersWhere
                };

                ordersFragment.AddExtension(new FragmentRequestExtensionOrdered(orderFetchCount, orderFatchStart, splitedOrderBy));
                ordersFragment.UseTempIdTable = true;
                ordersFragment.SuppressRecompile = true;
                ordersFragment.Load();

                var orderClassBaseDataTable = ordersFragment.DataSet.Tables["SPSSelfServiceOrderItemClassBase"];

                var ordersIds = new List<Guid>();

                foreach (DataRow order in orderClassBaseDataTable.Rows)
                {
                    // Collects distinct non-empty order IDs to load bookings in a single request.
                    // Rows whose ID does not parse are skipped here.
                    var id = ConvertHelper.ParseGuid(order["ID"], Guid.Empty);

                    if (id != Guid.Empty && !ordersIds.Contains(id))
                    {
                        ordersIds.Add(id);
                    }
                }

                var orderBookings = Array.Empty<ServiceBookingInfo>();

                if (ordersIds.Count > 0)
                {
                    var ordersRequest = new BookingsRequestInfoExt
                    {
                        WhereExpression = "Order.[ID] in (@Orders)",
                        LoadDecidePermissions = true,
                        LoadApprovals = orderDetailsRequest.LoadApprovals,
                        MinimalResultSet = orderDetailsRequest.MinimalResultSet,
                        OnlyServicesRelatedToDecider = orderDetailsRequest.OnlyServicesRelatedToDecider
                    };
                    // The @Orders parameter carries the whole ID list for the IN condition in the
                    // where expression.
                    ordersRequest.WhereParameters.Add("@Orders", ordersIds);

                    List<ServiceBookingInfo> archivedBookings;
                    // Archived bookings are loaded first. Their FragmentIDs are then used to drop
                    // duplicates from the current-data load, so a booking found in both places is
                    // kept only as archived.
                    using (new SchemaContextScope(ArchiveContext.ArchivedOnly))
                    {
                        archivedBookings = BookingsRequest.GetBookings(ordersRequest).Bookings.ToList();
                        // Marks each booking and, recursively, its child services with the storage
                        // it came from.
                        archivedBookings.ForEach(b => AddArchivedField(b, true));
                    }

                    List<ServiceBookingInfo> currentBookings;
                    using (new SchemaContextScope(ArchiveContext.CurrentOnly))
                    {
                        currentBookings = BookingsRequest.GetBookings(ordersRequest).Bookings.ToList()
                                                         .Where(b => archivedBookings.All(ab => ab.FragmentID != b.FragmentID)).ToList();
                        currentBookings.ForEach(b => AddArchivedField(b, false));
                    }

                    orderBookings = archivedBookings.Union(currentBookings).ToArray();
                }

                foreach (DataRow order in orderClassBaseDataTable.Rows)
                {
                    // State defaults to -1 and OrderType to AutomaticApprovalStep when the row
                    // values do not parse. Guid fields default to Guid.Empty.
                    var orderInfo = new OrderDetailsInfo
                    {
                        OrderId = ConvertHelper.ParseGuid(order["ID"], Guid.Empty),
                        OrderObjectId = ConvertHelper.ParseGuid(order["Expression-ObjectID"], Guid.Empty),
                        TicketNumber = order["TicketNumber"].ToString(),
                        OrderTypeDisplayString = order["OrderTypeString"].ToString(),
                        CreatedDate = order["SubmittedDate"] as DateTime?,
                        RequesterName = order["RequestorName"].ToString(),
                        RecipientName = order["RecipientName"].ToString(),
                        StateDisplayString = order["StateString"].ToString(),
                        StateColor = order["StateColor"].ToString(),
                        StateIcon = order["StateIcon"].ToString(),
                        State = ConvertHelper.ParseInt(order["State"], -1),
                        RecipientID = ConvertHelper.ParseGuid(order["RecipientID"], Guid.Empty),
                        RequestorID = ConvertHelper.ParseGuid(order["RequestorID"], Guid.Empty),
                        OrderType = ConvertHelper.ParseInt(order["Type"], AutomaticApprovalStep),
                        CostCenterID = ConvertHelper.ParseGuid(order["CostCenterID"], Guid.Empty),
                        CostCenterName = order["CostCenterName"].ToString()
                    };

                    // These fields are read only when the full column set was selected, because
                    // the minimal set is not read for them.
                    if (!orderDetailsRequest.MinimalResultSet)
                    {
                        orderInfo.DeliveryUserID = ConvertHelper.ParseGuid(order["DeliveryRecipient"], Guid.Empty);
                        // An order with no delivery user is treated as delivered to an address.
                        orderInfo.IsDeliveryToAddress = orderInfo.DeliveryUserID == Guid.Empty;

                        orderInfo.DeliveryLocationID = ConvertHelper.ParseGuid(order["DeliveryLocation"], Guid.Empty);
                        orderInfo.DeliveryStreet = order["DeliveryStreet"].ToString();
                        orderInfo.DeliveryZIP = order["DeliveryZip"].ToString();
                        orderInfo.DeliveryCity = order["DeliveryCity"].ToString();
                        orderInfo.DeliveryCountry = ConvertHelper.ParseInt(order["DeliveryCountry"], 0);
                        orderInfo.DeliveryCountryName = order["DeliveryCountryName"].ToString();

                        orderInfo.OrderFormID = ConvertHelper.ParseGuid(order["OrderForm"], Guid.Empty);

                        orderInfo.Reason = order["Reason"].ToString();
                        // A decline reason is fetched separately, by the order's object ID, only
                        // when State equals 1043.
                        if (orderInfo.State == 1043)
                        {
                            orderInfo.DeclineReason = BookingsHelper.GetOrderDeclineInfo(orderInfo.OrderObjectId).Reason;
                        }
                        if (orderDetailsRequest.GetProgressChain)
                        {
                            orderInfo.ProgressChain = OrderProgress.BuildProgressChainForOrder(orderInfo.OrderObjectId);
                        }
                    }

                    var orderFragmentId = ConvertHelper.ParseGuid(order["ID"], Guid.Empty);
                    // Attaches the bookings loaded above whose OrderID matches this row's ID. An
                    // order with no loaded bookings gets an empty array.
                    orderInfo.Bookings = orderBookings.ToList().FindAll(b => b.OrderID == orderFragmentId).ToArray();

                    // Runs after Bookings and State are set, because the reorder check inspects
                    // both.
                    InitOrderAllowedActions(orderInfo);

                    // Costs are computed from this order's bookings in the requested currency,
                    // with the stored integer type cast to OrderType.
                    orderInfo.Costs = BookingsRequest.GetBookingsCosts(orderInfo.Bookings, (OrderType)orderInfo.OrderType, orderDetailsRequest.OrderCostsCurrencyCode);

                    list.Add(orderInfo);
                }

            	// More pages exist only when paging is active and the extra lookahead row came
            	// back. A negative PageIndex disables this check.
            	var hasMorePages = orderDetailsRequest.PageSize > 0 && orderDetailsRequest.PageIndex >= 0 && list.Count > orderDetailsRequest.PageSize;

                // With more pages, the total comes from a count query over the same filter.
                // Otherwise the total follows from the offset, for example 7 rows on PageIndex 2
                // with PageSize 20 gives 47.
                count = hasMorePages
                    ? DataLayerHelper.GetTotalCount(PortalConsts.OrderClassBaseID, ordersFragment.Where)
                    : list.Count + orderDetailsRequest.PageSize * orderDetailsRequest.PageIndex;

                if (hasMorePages)
                {
                    // Drops the lookahead row. With PageSize 20, 21 rows came back and index 20 is
                    // removed.
                    list.RemoveAt(orderDetailsRequest.PageSize);
                }
            }

            var result = new OrdersResponseInfo
            {
                Orders = list.ToArray(),
                TotalCount = count
            };

            return result;
        }

        /// <summary>
        /// Sets the flag on the booking and then walks ChildServices depth-first. A null child
        /// collection ends the recursion for that branch.
        /// </summary>
        static void AddArchivedField(ServiceBookingInfo booking, bool isArchived)
        {
            booking.Archived = isArchived;
            booking.ChildServices?.ToList().ForEach(child => AddArchivedField(child, isArchived));
        }

        /// <summary>
        /// Derives the action flags for the current interactive user from the order's requester,
        /// recipient, state, type and bookings, plus the catalog's button switches. A null order is
        /// ignored.
        /// </summary>
        private static void InitOrderAllowedActions(OrderDetailsInfo orderDetailsInfo)
        {
            if (orderDetailsInfo != null)
            {
                var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                var serviceCatalogAttributes = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;

                var stateIsNotFinal = new List<OrderState>
                                      {
                                          OrderState.OrderStepWaiting,
                                          OrderState.InProgress,
                                          OrderState.DecisionRequired,
                                          OrderState.CancelRequested,
                                          OrderState.DeclineConfirmed
                                      };

                var isRequestingOrRecipient = userId == orderDetailsInfo.RequestorID ||
                                              userId == orderDetailsInfo.RecipientID;

                // Decide is allowed only when an approval task object ID has been set.
                // InitOrdersApprovalTaskObjectId is what assigns that ID, and it also sets
                // DecideAllowed itself.
                orderDetailsInfo.DecideAllowed = orderDetailsInfo.ApprovalTaskObjId != Guid.Empty;
                // Accept applies only to the recipient, and only in the DecisionRequired or
                // CancelRequested state.
                orderDetailsInfo.AcceptAllowed = userId == orderDetailsInfo.RecipientID &&
                                                 ((OrderState)orderDetailsInfo.State == OrderState.DecisionRequired ||
                    								 (OrderState)orderDetailsInfo.State == OrderState.CancelRequested);
                // Withdraw and remind, below, need the NotStarted state, a requester or recipient,
                // and the matching catalog setting enabled.
                orderDetailsInfo.WithdrowAllowed = (OrderState)orderDetailsInfo.State == OrderState.NotStarted && isRequestingOrRecipient && serviceCatalogAttributes.ShowWithdrawButton;
                // Reorder needs a requester or recipient, an AutomaticApprovalStep order in one of
                // the listed non-final states, and at least one failed top-level booking, meaning
                // one with no parent booking ID.
                orderDetailsInfo.ReorderAllowed = (userId == orderDetailsInfo.RequestorID || userId == orderDetailsInfo.RecipientID) &&
                                                  orderDetailsInfo.OrderType == AutomaticApprovalStep &&
                                                  stateIsNotFinal.Contains((OrderState)orderDetailsInfo.State) &&
                                                  orderDetailsInfo.Bookings.Any(info => info.ServiceState == (int)BookingState.Failed &&
                                                                                        info.ParentBookingId == Guid.Empty);
                orderDetailsInfo.RemindAllowed = (OrderState)orderDetailsInfo.State == OrderState.NotStarted && isRequestingOrRecipient && serviceCatalogAttributes.ShowRemindButton;
            }
        }

        /// <summary>
        /// Does nothing for a null array or an empty user ID. Approvals are matched for the user
        /// and the representatives returned by ProxyPerson, and each order found in the map gets
        /// them.
        /// </summary>
        internal static void InitOrdersApprovalTaskObjectId(Guid userId, OrderDetailsInfo[] orders)
        {
            if (orders != null && userId != Guid.Empty)
            {
                var orderObjectIds = orders.Select(o => o.OrderObjectId).ToArray();
                if (orderObjectIds.Length != 0)
                {
                    var userRepresentatives = ProxyPerson.GetUserRepresentatives(userId).ToArray();
                    var orderToApprovalMap = GetOrdersToApprovalMap(orderObjectIds, userRepresentatives);

                    if (orderToApprovalMap.Count > 0)
                    {
                        foreach (var order in orders)
                        {
                            if (orderToApprovalMap.ContainsKey(order.OrderObjectId))
                            {
                                var approvalInfos = orderToApprovalMap[order.OrderObjectId];
                                order.Approvals = approvalInfos;

                                // The first approval's object ID becomes the task to decide on
                                // when it is not empty.
                                if (approvalInfos != null && approvalInfos.FirstOrDefault()?.ObjectId != Guid.Empty)
                                {
                                    order.ApprovalTaskObjId = approvalInfos[0].ObjectId;
                                }

                                // Set for every order present in the map, independent of whether a
                                // task ID was assigned.
                                order.DecideAllowed = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty map for null or empty input. Otherwise the basic filters are ANDed with
        /// an IN condition over the bookings' object IDs and passed, with the booking object-ID
        /// column, to GetObjectToApprovalsMap.
        /// </summary>
        internal static Dictionary<Guid, ApprovalInfo[]> GetBookingsToApprovalMap(Guid[] bookingsObjectId,
                                                                                 bool onlyActiveApprovals = true,
                                                                                 Guid[] userRepresentatives = null)
        {
            var result = new Dictionary<Guid, ApprovalInfo[]>();
            if (bookingsObjectId != null && bookingsObjectId.Length > 0)
            {
                var whereExpressionsList = new List<string>(GetOrdersToApprovalMapBasicWhereExpressionItems(userRepresentatives, onlyActiveApprovals));
                whereExpressionsList.Add(AsqlHelper.BuildInCondition("Bookings.[Expression-ObjectId]", bookingsObjectId));

                result = GetObjectToApprovalsMap(string.Join(" AND ", whereExpressionsList), "Bookings.[Expression-ObjectId]");
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the booking variant, but always limited to active approvals and filtered
        /// by the order's item-type usage.
        /// </summary>
        public static Dictionary<Guid, ApprovalInfo[]> GetOrdersToApprovalMap(Guid[] ordersObjectId,
                                                                             Guid[] userRepresentatives = null)
        {
            var result = new Dictionary<Guid, ApprovalInfo[]>();
            if (ordersObjectId != null && ordersObjectId.Length > 0)
            {
                var whereExpressionsList = new List<string>(GetOrdersToApprovalMapBasicWhereExpressionItems(userRepresentatives));
                whereExpressionsList.Add(AsqlHelper.BuildInCondition("Order.UsedInTypeSPSSelfServiceOrderItemType", ordersObjectId));

                result = GetObjectToApprovalsMap(string.Join(" AND ", whereExpressionsList), "Order.[Expression-ObjectId]");
            }

            return result;
        }

        /// <summary>
        /// Adds a representative filter only when representatives are given. When limited to active
        /// approvals, it also adds two state conditions with the literal values 1040 and 10022. The
        /// caller joins the returned items with " AND ", so an empty list adds no condition.
        /// </summary>
        internal static List<string> GetOrdersToApprovalMapBasicWhereExpressionItems(Guid[] userRepresentatives,
                                                                                     bool onlyActiveApprovals = true)
        {
            var whereExpressionList = new List<string>();
            if (userRepresentatives != null && userRepresentatives.Any())
            {
                whereExpressionList.Add(Common.DataExpressions.WorkplaceExpressions.GetUsersApprovalsWhereExpressions(userRepresentatives, ""));
            }

            if (onlyActiveApprovals)
            {
                whereExpressionList.Add($"(Order.T(SpsCommonClassBase).State = {1040})");
                whereExpressionList.Add($"(T(SPSCommonClassBase).State = {10022})");
            }

            return whereExpressionList;
        }
    }
}
