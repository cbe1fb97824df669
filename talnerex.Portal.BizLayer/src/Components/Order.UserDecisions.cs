using Valnonex.Common;
using Valnonex.DataLayer.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Valnonex.BizLogic.Common;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using System.Linq;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.Provisioning;
using talnerex.SPS.ComplianceRules;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Provides methods to work with the existing and create new orders
    /// </summary>
    public static partial class Order
    {
        #region Public Constants

        /// <summary>
        /// The approval time for the booking has expired and approval has been automatically approved.
        /// </summary>
        public const int AutomaticApprovalStep = 10;

        #endregion // Public Constants
        #region Fields

        private static readonly object _lockObject = new object();

        #endregion // Fields

        #region Cancel order(s)

        /// <summary>
        /// Checks whether cancel of the specified orders are allowed.
        /// If not allowed will trow a pandora exception.
        /// </summary>
        /// <param name="objectsId">The object identifiers of the orders.</param>
        static void CheckCancelOrdersAllowed(IEnumerable<System.Guid> objectsId)
        {
            // check which orders are OK for cancel
            var ordersRequest = new FragmentRequestBase(PortalConsts.OrderClassName, ColumnSelectOption.OnlyItems, "TicketNumber")
            {
                Where = string.Format("{0} AND {1}", AsqlHelper.BuildInCondition("[Expression-ObjectID]", objectsId),
                                                     AsqlHelper.BuildInCondition("T(SPSCommonClassBase).State NOT", new int[] { (int)OrderState.Deleted, (int)OrderState.Approved, (int)OrderState.Rejected }))
            };
            ordersRequest.Load();
            var notAllowedOrderIds = new List<string>();
            foreach(DataRow row in ordersRequest.DataSet.Tables[0].Rows)
            {
                notAllowedOrderIds.Add(ConvertHelper.ParseString(row["TicketNumber"]));
            }
            if (notAllowedOrderIds.Any())
                throw new PandoraException(string.Format(GRM.GetString(typeof(Order), "CancelOrderNotAllowed"), string.Join(", ", notAllowedOrderIds)));
        }

        /// <summary>
        /// Checks whether cancel of the specified bookings are allowed.
        /// If not allowed will trow a pandora exception.
        /// </summary>
        /// <param name="objectsId">The object identifiers of the bookings.</param>
        static void CheckCancelBookingsAllowed(IEnumerable<Guid> objectsId)
        {
            // check which orders are OK for cancel
            var bookingsRequest = new FragmentRequestBase(PortalConsts.ServiceBookingClassName, ColumnSelectOption.OnlyItems, "BookingID")
            {
                Where = string.Format("{0} AND {1}", AsqlHelper.BuildInCondition("[Expression-ObjectID]", objectsId),
                                                     AsqlHelper.BuildInCondition("T(SPSCommonClassBase).State NOT", new int[] { (int)OrderState.Deleted, (int)OrderState.Approved, (int)OrderState.Rejected }))
            };
            bookingsRequest.Load();
            var notAllowedBookingIds = new List<string>();
            foreach (DataRow row in bookingsRequest.DataSet.Tables[0].Rows)
            {
                notAllowedBookingIds.Add(ConvertHelper.ParseString(row["BookingID"]));
            }
            if (notAllowedBookingIds.Any())
                throw new PandoraException(string.Format(GRM.GetString(typeof(Order), "CancelBookingNotAllowed"), string.Join(", ", notAllowedBookingIds)));
        }
        #endregion // Cancel order(s)

        #region Orders Uninstall

        /// <summary>
        /// Builds the cart items hierarchy.
        /// </summary>
        /// <param name="allCartItems">All cart items.</param>
        /// <param name="cartItemInfo">The cart item information.</param>
        /// <param name="bookingId">The booking identifier.</param>
        /// <param name="parentBookingId">The parent booking identifier.</param>
        /// <param name="result">The result.</param>
        private static void BuildReturnItemsHierarchy(IDictionary<System.Guid, ShoppingCartItemInfoDetails> allCartItems, ShoppingCartItemInfoDetails cartItemInfo, System.Guid bookingId, System.Guid parentBookingId,
            ref List<ShoppingCartItemInfoDetails> result)
        {
            if (allCartItems.ContainsKey(parentBookingId))
            {
                var parentItem = allCartItems[parentBookingId];
                var itemList = new List<ShoppingCartItemInfoDetails>();
                if (parentItem.Items != null)
                {
                    itemList.AddRange(parentItem.Items);
                }
                itemList.Add(cartItemInfo);
                foreach (var item in itemList)
                {
                    ((ShoppingCartItemInfo)item).ParentItem = parentBookingId;
                }
                parentItem.Items = itemList.ToArray();
            }
            allCartItems.Add(bookingId, cartItemInfo);
            if (parentBookingId == System.Guid.Empty)
            {
                result.Add(cartItemInfo);
            }
        }

        /// <summary>
        /// Creates a shopping cart with the data needed for uninstalling the specified bookings and all dependent bookings.
        /// </summary>
        /// <param name="bookingObjectIds">Object identifiers of the bookings that should be uninstalled.</param>
        /// <returns>The shopping cart with the uninstall items.</returns>
        public static ShoppingCartInfo PrepareUninstallShoppingCart(Guid[] bookingObjectIds)
        {
            var shoppingCart = new ShoppingCartInfo();
            var uninstallBookingIds = PrepareUninstallBookings(bookingObjectIds);

            var bookingsResponse = BookingsRequest.GetBookings(new BookingsRequestInfo()
            {
                WhereExpression = AsqlHelper.BuildInCondition("[Expression-ObjectID]", uninstallBookingIds),
                LoadChildren = true,
                ExcludeAdditionalServices = true,
                UseCatalogFromBookingOrRecipient = true
            });
            shoppingCart.Costs = bookingsResponse.UninstallCosts;

            var cartItems = new List<ShoppingCartItemInfoDetails>();
            var allCartItems = new Dictionary<Guid, ShoppingCartItemInfoDetails>();
            CreateCartItemsForBookings(bookingsResponse.Bookings, null, allCartItems, ref cartItems);
            shoppingCart.Items = cartItems.ToArray();

            return shoppingCart;
        }

        /// <summary>
        /// Creates the cart items for the bookings and their child bookings.
        /// </summary>
        /// <param name="bookings">The bookings.</param>
        /// <param name="parentBookingInfo">The parent booking.</param>
        /// <param name="allCartItemsInfo">All cart items.</param>
        /// <param name="cartItems">The resulting top level cart items.</param>
        private static void CreateCartItemsForBookings(IEnumerable<ServiceBookingInfo> bookings, ServiceBookingInfo parentBookingInfo,
            IDictionary<Guid, ShoppingCartItemInfoDetails> allCartItemsInfo, ref List<ShoppingCartItemInfoDetails> cartItems)
        {
            if (bookings == null)
                return;

            foreach (var booking in bookings)
            {
                var bookingId = booking.FragmentID;
                var parentBookingId = booking.ParentBookingId;
                var serviceId = booking.ServiceID;

                var cartItem = new ShoppingCartItemInfoDetails(serviceId)
                {
                    IsCombinedService = booking.Service.IsCombinedService,
                    ParentServiceId = parentBookingInfo?.ServiceID ?? Guid.Empty,
                    Price = decimal.Zero,
                    PaymentDisplayString = booking.PaymentString,
                    ServiceBooking = booking,
                    Service = booking.Service
                };
                BuildReturnItemsHierarchy(allCartItemsInfo, cartItem, bookingId, parentBookingId, ref cartItems);

                // add the uninstallation service as an additional item
                if (booking.Service.ChargeType == InstallationCharge.AdditionalService && booking.Service.UnInstallationService != null)
                {
                    var uninstallationService = (ServiceInfo)booking.Service.UnInstallationService;
                    var uninstallItem = new ShoppingCartItemInfoDetails(uninstallationService.ID)
                    {
                        IsAdditionalService = true,
                        Amount = booking.Service.AmountInstallation,
                        ParentServiceId = booking.Service.ID,
                        Service = uninstallationService,
                        Price = uninstallationService.Price,
                        PaymentDisplayString = GetBookingPaymentString(SelfServiceOrderType.Return, uninstallationService.PaymentMethod,
                            uninstallationService.PaymentCycle, true, true, ServicePriceType.Uninstallation)
                    };
                    BuildReturnItemsHierarchy(allCartItemsInfo, uninstallItem, Guid.NewGuid(), cartItem.ServiceBooking.FragmentID, ref cartItems);
                }

                CreateCartItemsForBookings(booking.ChildServices, booking, allCartItemsInfo, ref cartItems);
            }
        }

        #endregion // Orders Uninstall
        #region Orders Information

        /// <summary>
        /// Gets the order bookings infos.
        /// </summary>
        /// <param name="orderID">The order identifier.</param>
        /// <returns>The bookings of the order.</returns>
        public static List<ServiceBookingInfo> GetOrderBookingsInfos(Guid orderID)
        {
            return GetOrderBookingsInfos(orderID, null);
        }

        /// <summary>
        /// Gets the order bookings infos.
        /// </summary>
        /// <param name="orderID">The order identifier.</param>
        /// <param name="bookingsDictionary">The bookings dictionary.</param>
        /// <param name="action">Additional action that will be executed on each finished ServiceBookingInfo.</param>
        /// <returns>The bookings of the order.</returns>
        public static List<ServiceBookingInfo> GetOrderBookingsInfos(Guid orderID, Dictionary<Guid, ServiceBookingInfo> bookingsDictionary, Action<ServiceBookingInfo> action)
        {
            return GetBookingsInfos(string.Format(@"Order = '{0}'", orderID), bookingsDictionary, action);
        }

        #endregion // Orders Information

        #region Order Rebook

        /// <summary>
        /// Prepares the bookings for rebooking, including the related and dependent bookings.
        /// </summary>
        /// <param name="bookingObjectIds">Object identifiers of the bookings that should be rebooked.</param>
        /// <param name="userID">The user identifier.</param>
        /// <returns>The object identifiers of the bookings to rebook.</returns>
        static internal Guid[] PrepareRebookBookings(Guid[] bookingObjectIds, Guid? userID = null)
        {

            // Booking containing relation if the services are checked against themselves
            if (bookingObjectIds != null && bookingObjectIds.Length > 0)
            {
                var result = new List<Guid>(bookingObjectIds);
                var checkRebook =
                    RebookHelper.CheckRebook(bookingObjectIds, userID ?? Guid.Empty);

                switch (checkRebook.Result)
                {
                    case CheckRebookResult.ElementsRequired:
                    case CheckRebookResult.ElementsIncompatible:
                        {
                            // Service Dependencies found
                            foreach (var bookings in checkRebook.BookingsRelations.Values)
                            {
                                result.AddRange(bookings);
                            }
                        }
                        break;
                    default:
                        break;
                }

                return GetBookingsObjectIdWithRelatedParentAndChild(result.ToArray(),
                    "(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0) AND InstallationBooking IS NULL");
            }
            return Array.Empty<Guid>();
        }
        #endregion // Order Rebook

        #region User Decides

        /// <summary>
        /// Gets the user decide order list.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The orders.</returns>
        internal static OrderDetailsInfo[] GetUserDecideOrderList(Guid userId, string filter)
        {
            return GetUserDecideOrderList(new OrdersRequestInfo() { UserId = userId, Filter = filter }).Orders;
        }

        /// <summary>
        /// Gets the user decide order list.
        /// </summary>
        /// <param name="ordersRequestInfo">The order request information.</param>
        /// <returns>The orders response.</returns>
        /// <exception cref="ArgumentNullException">userId</exception>
        internal static OrdersResponseInfo GetUserDecideOrderList(OrdersRequestInfo ordersRequestInfo)
        {
            Guid userId = ordersRequestInfo.UserId;

            if (userId == Guid.Empty)
            {
                userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }

            if (userId == Guid.Empty)
                throw new ArgumentNullException("userId");

            string additionalWhere = "";

            if (ordersRequestInfo.DecideAllowed)
            {
                additionalWhere = string.Format(" AND T.T(SpsCommonClassBase).State = {0}", 10022);
            }

            string ordersWhere =
                string.Format("(ID in (SUBQUERY(SVCApprovalTaskClassBase As T, T.Order.ID, T.Recipient {0} {1})) OR \r\n" +
                                 "ID in (SUBQUERY(SVCApprovalTaskClassBase As T, T.Order.ID, T.RecipientRole IS NOT NULL AND T.RecipientRole IN SUBQUERY([SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] as sc, sc.members.T(SPSScRoleClassBase).ID, sc.memberof {0}) {1})))", // via role
                                 AsqlHelper.BuildInCondition("", ApprovalHelper.GetUserRepresentatives(userId)),
                                additionalWhere);

            if (!string.IsNullOrEmpty(ordersRequestInfo.Filter))
            {
                ordersWhere = ordersWhere + " AND (" + ordersRequestInfo.Filter + ")";
            }

            var costsCode = ordersRequestInfo.TotalCostsCurrencyCode;
            if (string.IsNullOrEmpty(costsCode))
            {
                costsCode = Utility.Common.GetUserPrefferedCurrencyCode(ordersRequestInfo.UserId);
            }

            var result = GetOrdersDetails(new OrderDetailsRequest()
            {
                OrdersWhere = ordersWhere,
                GetProgressChain = false,
                OrderCostsCurrencyCode = costsCode,
                PageIndex = ordersRequestInfo.PageIndex,
                PageSize = ordersRequestInfo.PageSize,
                OrderBy = ordersRequestInfo.OrderBy,
                MinimalResultSet = ordersRequestInfo.MinimalResultSet,
                OnlyServicesRelatedToDecider = ordersRequestInfo.OnlyServicesRelatedToDecider
            });

            //get Approval Object id for each booking
            InitOrdersApprovalTaskObjectId(userId, result.Orders);

            if (!ordersRequestInfo.MinimalResultSet)
            {
                //set decide date (should be called after the call "IPortalSecurity.AssignPermissionAndMaskBookings")
                SetOrderDecideDate(result.Orders);

                //get Bookings waiting for decision information 
                var bookingsWaitingApprovalByOrder = BookingsWaitingApprovalByOrder(userId, result.Orders);

                foreach (var order in result.Orders)
                {
                    List<Guid> bookingsWaitingIds;
                    if (bookingsWaitingApprovalByOrder.TryGetValue(order.OrderObjectId, out bookingsWaitingIds))
                        SetBookingAllowedForDecisionState(order.Bookings, bookingsWaitingIds);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the bookings that waiting for approval by order From list of Orders.
        /// result containing dictionary where Key is Order Object id  and dictionary value is bookings that waiting approval.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="orders">The orders.</param>
        /// <returns>The bookings waiting for approval, grouped by order.</returns>
        private static Dictionary<Guid, List<Guid>> BookingsWaitingApprovalByOrder(Guid userId, IReadOnlyCollection<OrderDetailsInfo> orders)
        {
            if (orders == null || orders.Count <= 0)
                return new Dictionary<Guid, List<Guid>>();

            var result = new Dictionary<Guid, List<Guid>>();
            var orderIds = orders.Select(o => o.OrderObjectId);
            var tempDictionary = ApprovalHelper.GetUserBookingsWaitingForDecision(userId, AsqlHelper.BuildInCondition("Order.UsedInTypeSPSSelfServiceOrderItemType", orderIds));

            //build dictionary where Key is Order OBj id and value is bookings ids that waiting approval by the order
            foreach (var item in tempDictionary.Where(b => b.Value != Guid.Empty))
            {
                List<Guid> bookingsWaitingInOrder;
                if (!result.TryGetValue(item.Value, out bookingsWaitingInOrder))
                {
                    bookingsWaitingInOrder = new List<Guid>();
                    result.Add(item.Value, bookingsWaitingInOrder);
                }
                bookingsWaitingInOrder.Add(item.Key);
            }
            return result;
        }

        /// <summary>
        /// sets the AllowedForDecision state to those bookings that are probably allowed
        /// The bookings need firstly to have "Not Decided" state and contained in a list of bookings that waiting for decision.
        /// </summary>
        /// <param name="bookings">The bookings.</param>
        /// <param name="bookingsWaitingDecision">The bookings waiting decision.</param>
        private static void SetBookingAllowedForDecisionState(IEnumerable<ServiceBookingInfo> bookings, ICollection<Guid> bookingsWaitingDecision)
        {
            if (bookings == null || bookingsWaitingDecision == null)
                return;
            foreach (var booking in bookings)
            {
                //check the bookings state
                if (booking.ApprovalStatus == BookingApprovalStatus.NotDecided &&
                    // check bookings waiting for approval
                    bookingsWaitingDecision.Contains(booking.ObjectID))
                {
                    booking.AllowedForDecision = true;
                }

                if (booking.ChildServices != null && booking.ChildServices.Length > 0)
                {
                    SetBookingAllowedForDecisionState(booking.ChildServices, bookingsWaitingDecision);
                }
            }
        }

        /// <summary>
        /// building the order "Decide Date".
        /// </summary>
        /// <param name="orders">The orders.</param>
        private static void SetOrderDecideDate(OrderDetailsInfo[] orders)
        {
            if (orders == null)
                return;

            foreach (var order in orders)
            {
                var bookingAmount = 0;
                var bookingDecidesAmount = 0;
                DateTime? lastDecideDate = null;

                CheckIfBookingsDecideDate(order.Bookings, ref bookingDecidesAmount, ref bookingAmount, ref lastDecideDate);

                if (lastDecideDate != null)
                    order.DecidedDate = lastDecideDate;
            }
        }

        /// <summary>
        /// Check if booking decide date and group them in approvedAmount and allAmount.
        /// </summary>
        /// <param name="bookings">The bookings.</param>
        /// <param name="approvedAmount">The approved amount.</param>
        /// <param name="allAmount">All amount.</param>
        /// <param name="lastDecideDate">The decide date.</param>
        private static void CheckIfBookingsDecideDate(IEnumerable<ServiceBookingInfo> bookings, ref int approvedAmount, ref int allAmount, ref DateTime? lastDecideDate)
        {
            foreach (var booking in bookings)
            {
                //get the main booking and all the child bookings
                allAmount++;

                if (booking.ApprovalStatus == BookingApprovalStatus.Approved || booking.ApprovalStatus == BookingApprovalStatus.Denied)
                {
                    approvedAmount++;
                    lastDecideDate = booking.DecidedDate;
                }

                if (booking.ChildServices != null && booking.ChildServices.Length > 0)
                {
                    CheckIfBookingsDecideDate(booking.ChildServices, ref approvedAmount, ref allAmount, ref lastDecideDate);
                }
            }
        }

        #endregion

        #region Booking management

        /// <summary>
        /// Finishes the booking provisioning.
        /// </summary>
        /// <param name="bookingObjectId">The Object identifier.</param>
        public static void FinishBookingProvisioning(Guid bookingObjectId)
        {
            FinishBookingProvisioning(bookingObjectId, true);
        }

        /// <summary>
        /// Finishes the booking provisioning.
        /// </summary>
        /// <param name="bookingObjectId">The booking identifier.</param>
        /// <param name="successfully">true, if successfully completed; otherwise, false.</param>
        /// <exception cref="System.InvalidOperationException">Service Booking with Object Id = '{0}' not found in Database</exception>
        internal static void FinishBookingProvisioning(Guid bookingObjectId, bool successfully)
        {
            var bookingValues = ObjectReader.GetValues(PortalConsts.ServiceBookingTypeID, bookingObjectId,
                "RelatedSVCServiceBookingClassBase.ID As BookingId, " +
                "RelatedSVCServiceBookingClassBase.ProvisioningStatus as BookingState");
            if (bookingValues.Count == 0)
                throw new InvalidOperationException(string.Format("Service Booking with Object Id = '{0}' not found in Database", bookingObjectId));
            var bookingId = (Guid)bookingValues["BookingId"];

            var bookingState = ConvertHelper.ParseInt(bookingValues["BookingState"], 0);

            switch (bookingState)
            {
                case 0:
                    var provState = successfully ? BookingProvisioningStatus.Successfull : BookingProvisioningStatus.Failed;
                    ProvisioningWatcher.CompleteBookingProvisioningWorkflow(bookingId, provState);
                    break;
                case 3:
                    //Booking elements are not planned due to order restrictions - order could be closed
                    Guid orderId = ConvertHelper.ParseGuid(ObjectReader.GetValue(PortalConsts.ServiceBookingTypeID, bookingObjectId, "RelatedSVCServiceBookingClassBase.Order"));
                    ProvisioningStateHelper.TryToCloseOrder(orderId);
                    break;
            }
        }

        /// <summary>
        /// Builds the required bookings relations. Dictionary
        /// </summary>
        /// <param name="whereExp">The where exp.</param>
        /// <param name="orderRecipient">The order recipient.</param>
        /// <param name="returnObjectId">if set to <c>true</c> [return object id].</param>
        /// <returns>The required bookings by booking.</returns>
        public static Dictionary<Guid, Guid[]> BuildRequiredBookingsRelations(string whereExp, Guid orderRecipient, bool returnObjectId)
        {
            return BuildRequiredBookingsRelations(whereExp, orderRecipient, returnObjectId, true);
        }


        /// <summary>
        /// Builds the required bookings relations.
        /// </summary>
        /// <param name="whereExp">The where exp.</param>
        /// <param name="orderRecipient">The order recipient.</param>
        /// <param name="returnObjectId">if set to <c>true</c> [return object id].</param>
        /// <param name="addRequiredBookingToParent">if set to <c>true</c> [add required booking to parent].</param>
        /// <returns>The required bookings by booking.</returns>
        public static Dictionary<Guid, Guid[]> BuildRequiredBookingsRelations(string whereExp, Guid orderRecipient, bool returnObjectId, bool addRequiredBookingToParent)
        {
            var result = new Dictionary<Guid, Guid[]>();

            // Load required services for bookings

            var idClumn = returnObjectId ? "[Expression-ObjectID] As ID, ParentBooking.[Expression-ObjectID] AS ParentBooking" : "ID, ParentBooking";

            var dt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "Service, ParentBooking.Service As ParentBookingService," +
                                                                 idClumn,
                                                            whereExp);

            if (dt.Rows.Count > 0)
            {
                // Map service id to booking
                var services = new List<Guid>();
                var parentRelations = new Dictionary<Guid, Guid>();
                var serviceRelations = new Dictionary<Guid, Dictionary<Guid, int>>();

                foreach (DataRow r in dt.Rows)
                {
                    var serviceId = (Guid)r["Service"];
                    var bookingId = (Guid)r["ID"];
                    var parentId = ConvertHelper.ParseGuid(r["ParentBooking"], Guid.Empty);

                    if (!services.Contains(serviceId))
                    {
                        services.Add(serviceId);
                    }

                    if (parentId != Guid.Empty)
                    {
                        parentRelations.Add(bookingId, parentId);
                    }

                    AddValues(serviceRelations, serviceId, bookingId);
                }

                // Get required elements for relations
                var required = ServiceHelper.GetDirectRequiredServices(services.ToArray(), orderRecipient);

                if (required.Length > 0)
                {
                    // Build required relations - dictionary bookingid services required by
                    foreach (var dependency in required)
                    {
                        foreach (var dependentBookingId in serviceRelations[dependency.Key].Keys)
                        {
                            // Get the next element that the current bookings required
                            var next = new List<Guid>();

                            foreach (var requirementServiceId in dependency.Value)
                            {
                                if (serviceRelations.ContainsKey(requirementServiceId))
                                {
                                    // Bookings for the required service
                                    var reqToBookings = serviceRelations[requirementServiceId];
                                    // take the next not required booking
                                    var reqToBooking = reqToBookings.Keys.FirstOrDefault(id => reqToBookings[id] == 0);
                                    if (reqToBooking == Guid.Empty)
                                    {
                                        // if all bookings used as requirements take the first
                                        reqToBooking = reqToBookings.Keys.FirstOrDefault();
                                    }

                                    // if there is a booking with remaining required services
                                    if (reqToBooking != Guid.Empty)
                                    {
                                        next.Add(reqToBooking);
                                        // Increase counter for the required booking
                                        reqToBookings[reqToBooking] = reqToBookings[reqToBooking] + 1;
                                    }
                                }
                            }

                            if (next.Count > 0)
                            {
                                result.Add(dependentBookingId, next.ToArray());
                            }
                        }
                    }

                    if (addRequiredBookingToParent)
                    {
                        // add child bookings as required bookings for parent
                        foreach (var kp in parentRelations)
                        {
                            AddValues(result, kp.Key, kp.Value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the values.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void AddValues(IDictionary<Guid, Guid[]> result, Guid key, Guid value)
        {
            if (result.ContainsKey(key))
            {
                var values = new List<Guid>(result[key]) { value };
                result[key] = values.ToArray();
            }
            else
            {
                result.Add(key, new[] { value });
            }
        }

        /// <summary>
        /// Adds the values.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void AddValues(IDictionary<Guid, Dictionary<Guid, int>> result, Guid key, Guid value)
        {
            if (!result.ContainsKey(key))
            {
                result.Add(key, new Dictionary<Guid, int>());
            }

            result[key].Add(value, 0);
        }

        #endregion
    }
}
