using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using Valnonex.Common;
using AsqlHelper = Valnonex.Common.AsqlHelper;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using ConvertHelper = Valnonex.Common.ConvertHelper;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Represents the logic for Order Object.
	/// </summary>
	public static partial class Order
	{
		private static Guid[] GetBookingsObjectIdWithRelated(Guid[] bookingsObjectId, string filter, bool skipParentsOfOptional, out Dictionary<Guid, string> bookingServiceNames)
		{            
            bookingServiceNames = new Dictionary<Guid, string>();

            // A null or empty input returns an empty array and leaves bookingServiceNames empty,
            // with no query run.
            if (bookingsObjectId != null && bookingsObjectId.Length > 0)
			{
				var allOrderBookingIds = new HashSet<Guid>(bookingsObjectId);

				Guid[] bookingOptionalServicesIds;
				if (skipParentsOfOptional)
				{
					// Loads the input bookings that satisfy BookingIsMandatoryExpression; their
					// ids are the ones passed on to the top-parent lookup.
					var bookingParentsInfo = BookingsRequest.GetBookings(new BookingsRequestInfo
					                                                     	{
													                            WhereExpression = Valnonex.Common.AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingsObjectId.ToArray()) + "\r\n" +
																				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND " + WorkplaceExpressions.BookingIsMandatoryExpression
							                                                });
						
					bookingOptionalServicesIds = bookingParentsInfo.Bookings.Select(b => b.ObjectID).Distinct().ToArray();
				}
				else
					bookingOptionalServicesIds = new Guid[] { };

				// With skipParentsOfOptional only the bookings that pass the mandatory expression
				// are used to look up the top parent; without it all input ids are used.
				var topParentBookingOid = GetTopParentBookingsObjectId(skipParentsOfOptional ? bookingOptionalServicesIds : bookingsObjectId, skipParentsOfOptional);

				if (topParentBookingOid != null)
					allOrderBookingIds.Add((Guid)topParentBookingOid);

                // Matches a booking when it or any ancestor up to five ParentBooking levels is in
                // the set, so children deeper than five levels below a listed booking are not
                // collected.
                List<string> query = new List<string>{string.Format("({0} OR ParentBooking.{0} OR ParentBooking.ParentBooking.{0} OR \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tParentBooking.ParentBooking.ParentBooking.{0} OR \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tParentBooking.ParentBooking.ParentBooking.ParentBooking.{0})",
                                                                    AsqlHelper.BuildInCondition("[Expression-ObjectID]", allOrderBookingIds.ToArray()))};
                // The caller's filter is ANDed with the hierarchy condition, so it narrows the
                // related set rather than extending it.
                if (!string.IsNullOrEmpty(filter))
                    query.Add(filter);

                var condition = String.Join(" AND ", query.ToArray());
                
                var bookings = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "[Expression-ObjectID], Service.Name As ServiceName", condition);
                // The set is reused for the result, so after clearing it holds only ids returned
                // by the load; an input id that the condition does not match is dropped from the
                // result.
                allOrderBookingIds.Clear();

                foreach (DataRow bookingRow in bookings.Rows)
                {
                    Guid? bookingObjectId = bookingRow.Field<Guid?>("Expression-ObjectID");

                    if (bookingObjectId != null)
					{
                        allOrderBookingIds.Add((Guid)bookingObjectId);
					}
                    
                    // The first row for a booking id decides its service name; later duplicate
                    // rows keep the name already stored.
                    if (bookingObjectId != null && !bookingServiceNames.ContainsKey((Guid)bookingObjectId))
                    {
                        bookingServiceNames.Add((Guid)bookingObjectId, bookingRow["ServiceName"].ToString());
                    }
                }

                return allOrderBookingIds.ToArray();
			}
			else
				return new Guid[] { };
		}

		/// <summary>
		/// Gets the service bookings info that are basis for the adjustment order.
		/// </summary>
		/// <param name="bookingObjectIds">The object ids of the bookings that should be serviced with adjustment order.</param>
		/// <param name="action">The action that should be performed for each booking before cloning to produce adjustment booking.</param>
		/// <returns></returns>
        public static List<ServiceBookingInfo> GetAdjustmentBookingInfos(Guid[] bookingObjectIds, Action<ServiceBookingInfo> action)
		{
            // The action runs on each booking before it is cloned, so any changes it makes carry
            // into the adjustment booking.
            if (bookingObjectIds == null || bookingObjectIds.Length == 0)
            {
                throw new ArgumentException("No service for adjustment order is defined", "bookingObjectIds");
            }

            var bookingsFragmentIDString = AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingObjectIds);

			return GetBookingsInfos(bookingsFragmentIDString, null,action);
		}

        /// <summary>
		/// Gets the service bookings info that are basis for the repair order.
		/// </summary>
		/// <param name="bookingObjectIds">Object Ids of the bookings that should be serviced with the repair order.</param>
		/// <param name="runApproval">if set to <c>true</c> applicant should be waiting for the approval confirmation.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">gets throws when bookingObjectIds is null or empty</exception>
		public static List<ServiceBookingInfo> GetRepairBookingInfos(Guid[] bookingObjectIds, out bool runApproval)
		{
			return GetBookingInfosForUninstallRepairOrder(bookingObjectIds, SelfServiceOrderType.Repair, null, out runApproval);
		}

		/// <summary>
		/// Gets the service bookings info that are basis for the un installation order.
		/// </summary>
		/// <param name="bookingObjectIds">Object Ids of the bookings that should be serviced with the un installation order.</param>
		/// <param name="runApproval">if set to <c>true</c> applicant should be waiting for the approval confirmation.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">gets throws when bookingObjectIds is null or empty</exception>
		public static List<ServiceBookingInfo> GetUnistallationBookingInfos(Guid[] bookingObjectIds, out bool runApproval)
		{
			return GetBookingInfosForUninstallRepairOrder(bookingObjectIds, SelfServiceOrderType.UninstallApplication, null, out runApproval);
		}

		/// <summary>
		/// Gets the service bookings info that are basis for the un installation order.
		/// </summary>
		/// <param name="bookingObjectIds">Object Ids of the bookings that should be serviced with the un installation order.</param>
		/// <param name="orderInfo">The order information.</param>
		/// <param name="runApproval">if set to <c>true</c> applicant should be waiting for the approval confirmation.</param>
		/// <returns></returns>
		internal static List<ServiceBookingInfo> GetUnistallationBookingInfos(Guid[] bookingObjectIds, OrderInfo orderInfo, out bool runApproval)
		{
			return GetBookingInfosForUninstallRepairOrder(bookingObjectIds, SelfServiceOrderType.UninstallApplication, orderInfo, out runApproval);
		}

		private static List<ServiceBookingInfo> GetBookingInfosForUninstallRepairOrder(Guid[] bookingObjectIds, SelfServiceOrderType orderType, OrderInfo orderInfo, out bool runApproval)
		{
			// Rejected before any query, so an empty selection never produces an empty order.
			if (bookingObjectIds == null || bookingObjectIds.Length == 0)
			{
				throw new ArgumentException($"No service for {orderType} order is defined", nameof(bookingObjectIds));
			}

			var runApprovalResult = false;

			// Uninstall expands the ids through the related-bookings preparation using the
			// recipient and the cost-center decider flag; without orderInfo the user id is
			// Guid.Empty and the decider flag is false. Repair uses its own preparation, and any
			// other type uses the ids unchanged.
			var bookings = orderType == SelfServiceOrderType.UninstallApplication ? PrepareUninstallBookings(new RelatedBookingsRequestInfo
          {
              BookingIds = bookingObjectIds,
              UserId = orderInfo?.RecipientID ?? Guid.Empty,
              UserIsCostCenterDecider = orderInfo != null && orderInfo.RequestorIsCostCenterDecider,
              CheckRelated = true,
          }) :
				orderType == SelfServiceOrderType.Repair ?
					PrepareRepairBookings(bookingObjectIds) :
					bookingObjectIds;

			var bookingsFragmentIDString = AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookings);

			var bookingInfos = GetBookingsInfos(bookingsFragmentIDString, null, (bookingInfo) =>
				{
					// Approval becomes required as soon as one booking lacks the matching
					// without-approval flag, and the short-circuit keeps it true for the rest; an
					// empty result leaves it false.
					if (!runApprovalResult)
						runApprovalResult = orderType == SelfServiceOrderType.UninstallApplication ? !bookingInfo.UninstallWithoutApproval : !bookingInfo.RepairWithoutApproval;

					bookingInfo.ApprovalStatus = BookingApprovalStatus.None;
					bookingInfo.Comment = string.Empty;
					bookingInfo.OrderType = (int)orderType;
					// Only the FragmentID is copied into the child booking, so the requested
					// booking points to itself as the installed booking.
					var currentChilBooking = new ServiceBookingInfo { FragmentID = bookingInfo.FragmentID };
					bookingInfo.InstallationBooking = currentChilBooking; //the booking info comes from the requested booking, so we need to set the current booking itself as the child booking
				});

			runApproval = runApprovalResult;
			return bookingInfos;
		}

		/// <summary>
		/// Creates the installation order on the bases of the specified method arguments 
		/// and starts the custom form processing for each order.
		/// </summary>
		/// <param name="orderInfo">The order common info.</param>
		/// <param name="bookingInfos">The bookings info.</param>
		/// <param name="automaticApproval">if set to <c>true</c> approval should be skipped.</param>
		/// <returns></returns>
		public static Guid CreateInstallationOrder(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos,  bool automaticApproval = false)
		{
				return CreateInstallationOrder(orderInfo, bookingInfos, automaticApproval, false);
		}

		/// <summary>
		/// Creates the installation order on the bases of the specified method arguments 
		/// and starts the custom form processing for each order.
		/// </summary>
		/// <param name="orderInfo">The order common info.</param>
		/// <param name="bookingInfos">The bookings info.</param>
		/// <param name="automaticApproval">if set to <c>true</c> approval should be skipped.</param>
		/// <param name="startApprovalWorkflowImmediately">if set to <c>true</c> the approval must be processed immediately.</param>
		/// <returns></returns>
		internal static Guid CreateInstallationOrder(OrderInfo orderInfo, ICollection<ServiceBookingInfo> bookingInfos, bool automaticApproval, bool startApprovalWorkflowImmediately)
		{
			if (bookingInfos == null || bookingInfos.Count == 0)
			{
				throw new ArgumentException("No service for order is defined", nameof(bookingInfos));
			}

			// create Order Object
			Guid result;
			// Order object, bookings and the start of processing share one transaction; anything
			// that throws before Complete rolls back the whole order.
			using (var transactionScope = new SPSTransactionScope())
			{
				SPSObject orderObject = ObjectRequest.CreateObject(PortalConsts.OrderTypeID);

				// The order is saved before bookings are created because the internal order info
				// and the booking creator are built from the stored order object.
				FillOrderCommonInfo(orderInfo, orderObject, (SelfServiceOrderType)AutomaticApprovalStep);

				if (orderInfo.OrderFormID != Guid.Empty)
				{
					orderObject["SPSSelfServiceOrderItemClassBase"]["OrderForm"] = orderInfo.OrderFormID;
				}

				orderObject.Update();
			
				var customForms = new List<Guid>();
			
				OrderInfoInternal orderInfoInternal = GetOrderInfoInternalFromOrderSpsObject(orderObject);
				BookingCreator bookingCreator = BookingCreator.GetInstance(orderInfoInternal);
				// Built from the whole hierarchy, including ChildServices, and must be set before
				// CreateBookings runs.
				bookingCreator.ServicesUsedAsTargetDependencies = GetServicesUsedAsTargetDependencies(bookingInfos);
                bookingCreator.SelectedCatalogId = orderInfo.CatalogId;

                foreach (ServiceBookingInfo bookingInfo in bookingInfos)
				{
					// A custom form used by several bookings is only logged as a warning; the
					// order is still created.
					if (bookingInfo.CustomFormID != Guid.Empty)
					{
						if (!customForms.Contains(bookingInfo.CustomFormID))
						{
							customForms.Add(bookingInfo.CustomFormID);
						}
						else
							LogHelper.WriteFormat(LogType.WARN,
												  "CreateInstallationOrder: Different bookings of the Order (Object ID = {0}) referes to the same custom form (SPSCommonClassBase.ID = {1})",
												  orderObject.ObjectID,
												  bookingInfo.CustomFormID);						
					}

					// The recipient is read back from the saved order rather than from orderInfo,
					// so every booking gets the value FillOrderCommonInfo stored.
					Guid recipientId = ConvertHelper.ParseGuid(orderObject["SPSSelfServiceOrderItemClassBase"]["RequestFor"], Guid.Empty);
					bookingInfo.Recipient = recipientId;
					bookingInfo.OrderType = AutomaticApprovalStep;
				}

				bookingCreator.CreateBookings(bookingInfos, true);

				// Approval is skipped only when both the global setting and the caller allow it.
				var skipApproval = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowSkippingApproval && automaticApproval;

				StartOrderProcessing(orderObject, true, skipApproval, startApprovalWorkflowImmediately);		

				transactionScope.Complete();
				result = orderObject.ObjectID;
			}

			// The related ticket is handled after the transaction has committed, so a failure
			// there does not roll back the order.
			if (orderInfo.HandlingTicket != null)
				HandleRelatedTicket(result, orderInfo.HandlingTicket);
				
			LogHelper.WriteFormat(LogType.DEBUG,
				"Installation order created (Object ID = '{0}')",
				result);

			return result;
		}

		private static ServiceBookingInfo[] FillBookingsFromCartItems(ShoppingCartItemInfoDetails[] cartItems, Guid recipientID, ICollection<Guid> customForms)
		{
			// A null item list, including a leaf cart item without children, yields an empty array
			// and ends the recursion.
			if (cartItems == null) return new ServiceBookingInfo[] { };
			var bookingInfos = new List<ServiceBookingInfo>();
			// Additional services are not turned into bookings of their own; they are read below
			// as the installation service of their parent item.
			foreach (var cartItem in cartItems.Where(i => !i.IsAdditionalService))
			{
				CatalogServiceFormData cartItemFormData = new CatalogServiceFormData();
				// In the two automatic modes the first form data entry is used whatever its
				// recipient; Individual mode needs an entry for this recipient. Any other mode
				// keeps the new empty form data, and a missing match gives null; both lead to
				// Guid.Empty below.
				switch (cartItem.Service.ServiceFormMode)
				{
					case ServiceFormMode.AutomaticApprovalStep:
					case ServiceFormMode.AutomaticEvaluationTimeout:
						cartItemFormData = cartItem.FormData.FirstOrDefault();
						break;
					case ServiceFormMode.Individual:
						cartItemFormData = cartItem.FormData.FirstOrDefault(f => f.RecipientID == recipientID);
						break;
				}
				var bookingInfo = new ServiceBookingInfo
				{
					Comment = cartItem.Comment,
					OrderAmount = cartItem.Amount,
					ServiceID = cartItem.Service.ID,
					CustomFormID = cartItemFormData?.FormID ?? Guid.Empty,
					ServiceElementID = cartItem.ServiceElementId
				};
				bookingInfos.Add(bookingInfo);

				if (bookingInfo.CustomFormID != Guid.Empty)
				{
					// The customForms list is shared across the recursion, so a form repeated
					// anywhere in the cart tree is logged as a duplicate.
					if (!customForms.Contains(bookingInfo.CustomFormID))
					{
						customForms.Add(bookingInfo.CustomFormID);
					}
					else
						LogHelper.WriteFormat(LogType.WARN, "Different bookings of the Order created out of Shopping Cart contain the same custom form (SPSCommonClassBase.ID = {0})", bookingInfo.CustomFormID);
				}

				// A technical target is looked up only when the item has no target service;
				// otherwise TargetID stays at its default and the dependency goes through
				// TargetServiceId.
				if (cartItem.TargetServiceId == Guid.Empty)
				{
					var targetData = cartItem.TargetData.FirstOrDefault(t => t.RecipientID == recipientID);
					bookingInfo.TargetID = targetData?.TechnicalTargetID ?? Guid.Empty;
				}

				bookingInfo.TargetServiceId = cartItem.TargetServiceId;

				// Only the first additional service among the item's children supplies the
				// installation target and form.
				var installationService = cartItem.Items?.FirstOrDefault(i => i.IsAdditionalService);
				if (installationService != null)
				{
					var installationServiceTargetData = installationService.TargetData.FirstOrDefault(t => t.RecipientID == recipientID);
					bookingInfo.InstallationServiceTargetID = installationServiceTargetData?.TechnicalTargetID ?? Guid.Empty;

					var installationServiceFormData = installationService.FormData.FirstOrDefault(f => f.RecipientID == recipientID);
					bookingInfo.InstallationServiceCustomFormID = installationServiceFormData?.FormID ?? Guid.Empty;
				}

				bookingInfo.ChildServices = FillBookingsFromCartItems(cartItem.Items, recipientID, customForms);
			}
			return bookingInfos.ToArray();
		}

		/// <summary>
		/// Creates the installation order based on specified order item information.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <returns>Object id of created order</returns>
		/// <exception cref="System.InvalidOperationException">Order without shopping cart items cannot be created.</exception>
		public static Guid CreateOrderFromShoppingCart(OrderInfo info)
		{
			// A missing requestor defaults to the interactive user, and the cart is then loaded
			// for that user.
			if (info.RequestorID == Guid.Empty)
			{
				info.RequestorID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
			}
			LogHelper.Log.Debug("Creating order from shopping cart: UserIDs '{0}' => '{1}'", info.RequestorID, info.RecipientID);

			ShoppingCartInfo shoppingCartInfo = ShoppingCart.GetShoppingCartForProcessing(info.RequestorID);
			var customForms = new List<Guid>();

			//validate items
			ShoppingCartValidator validtor = new ShoppingCartValidator();
			// Validation runs before any bookings are built or anything is written.
			validtor.ValidateItems(info.RecipientID, shoppingCartInfo.Items);

			LogHelper.Log.Debug("Filling in bookings from Shopping Cart. Items: {0}", shoppingCartInfo.Items != null && shoppingCartInfo.Items.Length > 0 ? "[" + shoppingCartInfo.Items.Length + "]" : "<null>");
			ServiceBookingInfo[] bookingInfos = FillBookingsFromCartItems(shoppingCartInfo.Items, info.RecipientID, customForms);

			// Checked after filtering out additional services, so a cart holding only additional
			// services also fails here.
			if (bookingInfos.Length == 0)
			{
				throw new InvalidOperationException("Order without shopping cart items cannot be created.");
			}
			else // create Order Object
			{
				Guid result;
				using (var transactionScope = new SPSTransactionScope())
				{
					SPSObject orderObject = ObjectRequest.CreateObject(PortalConsts.OrderTypeID);

					FillOrderCommonInfo(info, orderObject, (SelfServiceOrderType)AutomaticApprovalStep);

					// The requestor stored with the cart overrides the one written by
					// FillOrderCommonInfo.
					orderObject["SPSSelfServiceOrderItemClassBase"]["Requestor"] = shoppingCartInfo.Requestor;

					if (shoppingCartInfo.OrderForm != Guid.Empty)
					{
						orderObject["SPSSelfServiceOrderItemClassBase"]["OrderForm"] = shoppingCartInfo.OrderForm;
					}

					orderObject.Update();

					OrderInfoInternal orderInfoInternal = GetOrderInfoInternalFromOrderSpsObject(orderObject);
					BookingCreator bookingCreator = BookingCreator.GetInstance(orderInfoInternal);
					bookingCreator.ServicesUsedAsTargetDependencies = GetServicesUsedAsTargetDependencies(shoppingCartInfo);
                    bookingCreator.SelectedCatalogId = info.CatalogId;

					bookingCreator.CreateBookings(bookingInfos, false);

					// Shopping-cart orders never skip approval and never start the approval
					// workflow immediately.
					StartOrderProcessing(orderObject, true, false, false);

					result = orderObject.ObjectID;

					transactionScope.Complete();
				}
				LogHelper.WriteFormat(LogType.DEBUG,
					"Installation order was created out of shopping cart(Object ID = '{0}')",
					result);
				return result;
			}
		}

		private static Dictionary<Guid, Guid> GetServicesUsedAsTargetDependencies(ShoppingCartInfo cartInfo)
		{
			var result = new Dictionary<Guid, Guid>();

			Hierarchy.PassThrougHierarchy<ShoppingCartItemInfoDetails>(cartInfo.Items,
																	c => c.Items,
																	c =>
																		{
																			// Items without a service id or target service are
																			// ignored, and the first target service seen for a
																			// service id is kept.
																			if (c.TargetServiceId != Guid.Empty && c.Service.ID != Guid.Empty)
																				if (!result.ContainsKey(c.Service.ID))
																					result.Add(c.Service.ID, c.TargetServiceId);
																		});

			return result;
		}

		private static Dictionary<Guid, Guid> GetServicesUsedAsTargetDependencies(IEnumerable<ServiceBookingInfo> bookings)
		{
			var result = new Dictionary<Guid, Guid>();

			Hierarchy.PassThrougHierarchy<ServiceBookingInfo>(bookings,
			                                                        b => b.ChildServices,
			                                                        b =>
			                                                        {
				                                                        // Same rule as for cart items: entries without
				                                                        // service id or target service are ignored, and the
				                                                        // first mapping for a service id is kept.
				                                                        if (b.TargetServiceId != Guid.Empty && b.ServiceID != Guid.Empty)
					                                                        if (!result.ContainsKey(b.ServiceID))
						                                                        result.Add(b.ServiceID, b.TargetServiceId);
			                                                        });

			return result;
		}

		private static IEnumerable<DataRow> SortDataRowsByParentRelation(IEnumerable dataRows, string columnName)
		{
			var sortedRows = new List<DataRow>();
			var addedIds = new List<Guid>();
			var unprocessedRows = dataRows.Cast<DataRow>().ToList();
			
			var initialRowsCount = unprocessedRows.Count;
			var notSortable = false;

			// Each pass moves every row whose parent is empty or already placed, so parents always
			// precede children. If a pass places nothing, the next pass takes all remaining rows
			// in their current order, which ends the loop even when a parent is absent from the
			// input or the relation has a cycle.
			while (sortedRows.Count != initialRowsCount)
			{
				var i = 0;
				var newItemsForProcessingFound = false;
				while (i < unprocessedRows.Count)
				{
					var row = unprocessedRows[i];
					// A missing or unparsable parent value becomes Guid.Empty and is treated as a
					// root row.
					var parentId = ConvertHelper.ParseGuid(row[columnName], Guid.Empty);						

					var addingIsAllowed = (parentId == Guid.Empty || addedIds.Contains(parentId));

					if (addingIsAllowed || notSortable) //in case there is a parent without related children inside cart or parentId = Guid.Empty
					{
						var id = (Guid) (row["ID"]);
						addedIds.Add(id);
						sortedRows.Add(row);
						unprocessedRows.RemoveAt(i);
						newItemsForProcessingFound = true;
					}
					else
						i++;
				}
				// Set from the pass just finished, so a pass that places nothing switches the next
				// pass to unconditional adding; a pass that places something clears it again.
				notSortable = !newItemsForProcessingFound;
			}
			return sortedRows;
		}

	}
}
