/*
 * Creates and processes self-service orders that uninstall or rebook existing service bookings,
 * and finishes provisioning for orders. For uninstalling, GetUnistallationBookingInfosInternal
 * loads the bookings and nests child bookings under their parents. The bookings are then either
 * written straight away as approved and completed (ManualBookingsUninstalling) or placed on a new
 * order (CreateUninstallOrder). In CreateUninstallOrder the order object is saved before its
 * fragment values are read back for BookingCreator. StartOrderProcessing then recalculates costs
 * and starts approval. CreateAdjustmentOrder groups rebooked bookings by recipient and creates one
 * or more orders, depending on whether a new cost center, a new user or both are given.
 */
using Valnonex.BizLogic.Common;
using Valnonex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using OrderCostsInfo = Valnonex.ServiceCatalog.Contracts.DataContracts.OrderCostsInfo;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.BizLayer.Provisioning;

namespace talnerex.Portal.BizLayer.Components
{
	public static partial class Order
	{

		/// <summary>
		/// Sets the order state to Completed first and then processes the incidents related to this
		/// order.
		/// </summary>
		public static void FinishProvisioning(Guid orderId)
		{
			ProvisioningStateHelper.SetOrderState((int)OrderState.Completed, orderId);
			ProcessOrderRelatedIncidentsOnProvisioning(orderId);
		}

		/// <summary>
		/// Maps the order object's self-service fragment and common fragment into an
		/// OrderInfoInternal. A null object gives a fresh OrderInfoInternal with default values,
		/// and unparsable guid columns fall back to Guid.Empty.
		/// </summary>
		private static OrderInfoInternal GetOrderInfoInternalFromOrderSpsObject(SPSObject orderObject)
		{
			OrderInfoInternal result = new OrderInfoInternal();
			if (orderObject != null)
			{
				DataRow fragment = orderObject["SPSSelfServiceOrderItemClassBase"];

				// Unlike the guid fields below, this cast has no fallback, so a missing Type value
				// fails here.
				result.Type = (SelfServiceOrderType)fragment["Type"];
				result.FragmentID = ConvertHelper.ParseGuid(fragment["ID"], Guid.Empty);
				result.RecipientID = ConvertHelper.ParseGuid(fragment["RequestFor"], Guid.Empty);
				result.ICACostCenterID = ConvertHelper.ParseGuid(fragment["ICACostCenter"], Guid.Empty);
				result.OrgUnitID = ConvertHelper.ParseGuid(orderObject["SPSCommonClassBase"]["OU"], Guid.Empty);
				result.CostCenterID = ConvertHelper.ParseGuid(orderObject["SPSCommonClassBase"]["CostCenter"], Guid.Empty);
				result.LocationID = ConvertHelper.ParseGuid(orderObject["SPSCommonClassBase"]["Location"], Guid.Empty);
			}
			return result;
		}

		/// <summary>
		/// Returns the object IDs of the newly created uninstall bookings. Null or empty input
		/// returns an empty array without touching the store.
		/// </summary>
		public static Guid[] ManualBookingsUninstalling(Guid[] installBookingsId)
		{
			List<Guid> resultBookingsIds = new List<Guid>();
			if (installBookingsId?.Length > 0)
			{
				Guid[] bookingIds = CreateUninstallBookingsManually(installBookingsId);
				if (bookingIds.Length > 0)
				{
					resultBookingsIds.AddRange(bookingIds);
				}
			}
			return resultBookingsIds.ToArray();
		}

		/// <summary>
		/// Each key of installBookingOrderInfo is an install booking's fragment ID. Only the
		/// top-level uninstall infos whose InstallationBooking points at that ID are created, using
		/// a BookingCreator built from that booking's own order info. The new bookings are then
		/// marked approved, provisioned and completed, and the original bookings are flagged as
		/// uninstalled.
		/// </summary>
		private static Guid[] CreateUninstallBookingsManually(Guid[] installBookingObjectId)
		{
			var unistallationBookingInfo = GetUnistallationBookingInfosInternal(installBookingObjectId, out var installBookingOrderInfo);
			List<Guid> uninstalledBookingIds = new List<Guid>();
			foreach (var orderInfoPair in installBookingOrderInfo)
			{
				var bookingInfos = unistallationBookingInfo.BookingInfos.Values
											.Where(bi => bi.InstallationBooking.FragmentID == orderInfoPair.Key)
											.ToArray();
				if (bookingInfos.Length > 0)
				{
					BookingCreator orderCreator = BookingCreator.GetInstance(orderInfoPair.Value);
					var bookingInfosWithIds = orderCreator.CreateBookings(bookingInfos, false);
					// The same booking ID may be returned for more than one install booking, so
					// IDs already collected are skipped.
					foreach (var newBooking in bookingInfosWithIds.Where(i => !uninstalledBookingIds.Contains(i.ObjectID)))
					{
						uninstalledBookingIds.Add(newBooking.ObjectID);
					}
				}
			}
			// -> mark new bookings as provisioned (due to approval are already done)
			string now = AsqlHelper.PrepareDateTime(DateTime.UtcNow, true);

			UpdateQueryCommand command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID, "ApprovalStatus, ProvisioningStatus, ApprovedDate", string.Format("'{0}' as ApprovalStatus, '{1}' as ProvisioningStatus, {2} as ApprovedDate", 1, 1, now), AsqlHelper.BuildInCondition("[Expression-ObjectId]", uninstalledBookingIds));
			command.Execute();
			// Sets State in the common fragment of the new bookings, separate from the approval
			// and provisioning columns set just above.
			UpdateBookingsStatus(AsqlHelper.BuildInCondition("[Expression-ObjectId]", uninstalledBookingIds), OrderState.Completed);

			// Only the IDs passed in by the caller are flagged, not the extra IDs that
			// PrepareUninstallBookings may have added.
			command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID, "Uninstalled", "'1' as Uninstalled", AsqlHelper.BuildInCondition("[Expression-ObjectId]", installBookingObjectId));
			command.Execute();
			return uninstalledBookingIds.ToArray();
		}

		/// <summary>
		/// Writes the integer value of status into the State column of every common-fragment row
		/// matched by the given where condition.
		/// </summary>
		private static void UpdateBookingsStatus(string where, OrderState status)
		{
			UpdateQueryCommand command = new UpdateQueryCommand(PortalConsts.CommonClassBaseID, "State", string.Format("{0} as State", (int)status), where);
			command.Execute();
		}

		/// <summary>
		/// Recalculates the order's costs in the default currency, stores the total and currency
		/// code on the order and saves it. If runApproval is true, it then starts the approval
		/// workflow, either synchronously or asynchronously. All of this runs inside the
		/// business-logic security context, which is also disposed on the early return.
		/// </summary>
		private static void StartOrderProcessing(SPSObject orderObj, bool runApproval, bool automaticApproval, bool startApprovalWorkflowImmediately = false)
		{
			LogHelper.Log.Info($"Start order processing for Order ObjectId = '{orderObj.ObjectID}'. Automatic Approval = '{automaticApproval}'.");
			using (new SpsBizLogicSecurityContext())
			{
				string currentCurrencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
				//Get recalculated order costs:
				OrderCostsInfo costs = RecalculateOrder(new RecalculateOrderInfo
				{
					OrderObjectId       = orderObj.ObjectID,
					ConsiderOnlyCurrentUserApprovals = false,
					CostsCurrencyCode   = currentCurrencyCode
				});

				//Set order costs:
				orderObj["SPSSelfServiceOrderItemClassBase"]["OrderTotalAmount"] = costs.Total;
				orderObj["SPSSelfServiceOrderItemClassBase"]["OrderTotalAmount__CC"] = currentCurrencyCode;
				orderObj.Update();

				// When no approval is needed, the caller must finish approval itself, as
				// CreateUninstallOrder does.
				if (!runApproval)
				{
					return;
				}

				// Read from the interactive principal and passed to the workflow as the user who
				// started it.
				Guid currentUserFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

				if (startApprovalWorkflowImmediately)
				{
					StartApprovalWorkflow(orderObj.ObjectID, automaticApproval, currentUserFragmentId);
				}
				else
				{
					StartApprovalWorkflowAsync(orderObj.ObjectID, automaticApproval, currentUserFragmentId);
				}
			}
		}

		/// <summary>
		/// Throws on null or empty input. The given IDs are expanded by PrepareUninstallBookings,
		/// and all matching bookings are loaded with their service, catalog and common-fragment
		/// values. Each booking is turned into a ServiceBookingInfo: bookings without a known
		/// parent become top-level entries in result.BookingInfos, and the others are nested in
		/// their parent's ChildServices. The out dictionary maps each booking's fragment ID to the
		/// order data for uninstalling it.
		/// </summary>
		internal static UnistallationBookingInfo GetUnistallationBookingInfosInternal(Guid[] bookingIds, out Dictionary<Guid, OrderInfoInternal> installBookingOrderInfo)
		{
			if (bookingIds == null || bookingIds.Length == 0)
				throw new ArgumentException("No service for uninstall order is defined", "bookingIds");

			installBookingOrderInfo = new Dictionary<Guid, OrderInfoInternal>();

			Guid[] allBookingIds = PrepareUninstallBookings(bookingIds);
			string where = AsqlHelper.BuildInCondition("[Expression-ObjectID]", allBookingIds);

			FragmentRequestList list = new FragmentRequestList
			{
				new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.Custom, "ID, COALESCE(SimpleServiceForm, ServiceForm) AS ServiceForm, Service.AdditionalUninstallationService as AdditionalUninstallationService,\r\n\t\t\t\t\tParentBooking, AdditionalInstallationService, Service, Comment, Target, OrderAmount, Consumer,\r\n\t\t\t\t\tService.UninstallWithoutApproval as UninstallWithoutApproval,\r\n\t\t\t\t\tService.UsedInTypeSPSArticleTypeGroup as ServiceSet,\r\n\t\t\t\t\tService.UninstallationCharge as UninstallationCharge,\r\n\t\t\t\t\tService.AdditionalUninstallationService.Amount As AdditionalUninstallationServiceAmount,\r\n\t\t\t\t\tService.AmountUninstallation as AdditionaAmountUninstallation,\r\n\t\t\t\t\tService.AdditionalUninstallationCharge as AdditionalUninstallationCharge,\r\n\t\t\t\t\tCatalog as BookingCatalog, Catalog.Ranking as CatalogRanking, \r\n\t\t\t\t\tCatalog.Name as CatalogName,\r\n\t\t\t\t\tCatalog.Currency.CurrencyCode as CatalogCurrencyCode,\r\n\t\t\t\t\tCatalog.Currency.CurrencySymbol as CatalogCurrencySymbol,\r\n\t\t\t\t\tT(SPSCommonClassBase).OU as OrgUnit, T(SPSCommonClassBase).Location as Location,\r\n\t\t\t\t\tT(SPSCommonClassBase).CostCenter as CostCenter, CostCenter as ICACostCenter")
			};
			list["SVCServiceBookingClassBase"].Where = where;
			list.Load();

			// A row is attached to its parent only if the parent row was processed earlier. The
			// sort must therefore place parents before their children, and a child whose parent
			// was not loaded becomes a top-level entry.
			var childRecords = SortDataRowsByParentRelation(list.ListDataSet.Tables["SVCServiceBookingClassBase"].Rows, "ParentBooking");

			UnistallationBookingInfo result = new UnistallationBookingInfo();
			Dictionary<Guid, ServiceBookingInfo> parentBookings = new Dictionary<Guid, ServiceBookingInfo>();
			foreach (DataRow row in childRecords)
			{

				Guid bookingId = (Guid)row["ID"];
				Guid parentBookingId = ConvertHelper.ParseGuid(row["ParentBooking"], Guid.Empty);
				var bookingInfo = new ServiceBookingInfo
				{
					Comment = ConvertHelper.ParseString(row["Comment"], string.Empty),
					OrderAmount = ConvertHelper.ParseInt(row["OrderAmount"], 0),
					ServiceID = ConvertHelper.ParseGuid(row["Service"], Guid.Empty),
					CustomFormID = ConvertHelper.ParseGuid(row["ServiceForm"], Guid.Empty),
					TargetID = ConvertHelper.ParseGuid(row["Target"], Guid.Empty),
				};

				Guid catalogId = ConvertHelper.ParseGuid(row["BookingCatalog"], Guid.Empty);
				if (catalogId != Guid.Empty)
				{
					bookingInfo.Catalog = new CatalogInfo
					{
						Id = catalogId,
						Name = ConvertHelper.ParseString(row["CatalogName"], string.Empty),
						CurrencyCode = ConvertHelper.ParseString(row["CatalogCurrencyCode"], string.Empty),
						CurrencySymbol = ConvertHelper.ParseString(row["CatalogCurrencySymbol"], string.Empty),
						Ranking = ConvertHelper.ParseInt(row["CatalogRanking"], 0)
					};
				}

				// Kept both on the info and on the InstallationBooking reference below.
				// CreateUninstallOrder reads them to choose the order's recipient and cost center.
				bookingInfo.InstallationBookingRecipient = ConvertHelper.ParseGuid(row["Consumer"], Guid.Empty);
				bookingInfo.InstallationBookingCostCenter = ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty);

				var installationBooking = new ServiceBookingInfo
				{
					FragmentID = bookingId,
					Recipient = bookingInfo.InstallationBookingRecipient,
					CostCenter = bookingInfo.InstallationBookingCostCenter,
				};

				// FragmentID links this uninstall info to its install booking;
				// CreateUninstallBookingsManually matches on it.
				bookingInfo.InstallationBooking = installationBooking;

				// The booking's consumer becomes the recipient of the uninstallation, and its
				// organisation unit, location and cost centers are carried over from the install
				// booking.
				OrderInfoInternal installOrderInfo = new OrderInfoInternal
				{
					Type = SelfServiceOrderType.Uninstallation,
					OrgUnitID = ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty),
					LocationID = ConvertHelper.ParseGuid(row["Location"], Guid.Empty),
					ICACostCenterID = ConvertHelper.ParseGuid(row["ICACostCenter"], Guid.Empty),
					CostCenterID = ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty),
					//use recipient for uninstallation as an instller
					RecipientID = ConvertHelper.ParseGuid(row["Consumer"], Guid.Empty)
				};

				// Only the first order info per booking ID is kept.
				if (!installBookingOrderInfo.ContainsKey(bookingId))
				{
					installBookingOrderInfo.Add(bookingId, installOrderInfo);
				}

				// Once any row lacks UninstallWithoutApproval, approval is required and stays
				// required. For example, flags true, false, true give RunApproval true; a missing
				// flag counts as false and so also requires approval.
				if (!result.RunApproval)
				{
					result.RunApproval = !ConvertHelper.ParseBool(row["UninstallWithoutApproval"], false);
				}

				if (parentBookings.ContainsKey(parentBookingId))
				{
					ServiceBookingInfo parentInfo = parentBookings[parentBookingId];
					// The children array is rebuilt with the new child appended, keeping earlier
					// children in load order.
					List<ServiceBookingInfo> simpleChildBookings = new List<ServiceBookingInfo>();
					if (parentInfo.ChildServices != null)
					{
						simpleChildBookings.AddRange(parentInfo.ChildServices);
					}
					simpleChildBookings.Add(bookingInfo);
					parentInfo.ChildServices = simpleChildBookings.ToArray();
				}
				else
				{
					result.BookingInfos.Add(bookingId, bookingInfo);
				}
				// Registers every booking as a possible parent for later rows. A booking ID
				// appearing twice in the loaded rows would make this Add throw.
				parentBookings.Add(bookingId, bookingInfo);
			}
			return result;
		}

		/// <summary>
		/// Creates the order for uninstallation.
		/// </summary>
		/// <param name="info">Order common information.</param>
		/// <param name="bookingIds">The booking ids for uninstall.</param>
		/// <param name="automaticApproval">if set to <c>true</c> automatic approval give.</param>
		/// <returns>Order ObjectID</returns>
		public static Guid CreateUninstallOrder(OrderInfo info, Guid[] bookingIds, bool automaticApproval)
		{
			// Copies the common order fields into an UninstallOrderInfo; fields not copied keep
			// their UninstallOrderInfo defaults.
			UninstallOrderInfo uninstallOrderInfo = new UninstallOrderInfo
			{
				AutomaticApproval = automaticApproval,
				BookingIds = bookingIds,
				CatalogId = info.CatalogId,
				CostCenterID = info.CostCenterID,
				DeliveryCity = info.DeliveryCity,
				DeliveryCountry = info.DeliveryCountry,
				DeliveryLocationID = info.DeliveryLocationID,
				DeliveryStreet = info.DeliveryStreet,
				DeliveryUserID = info.DeliveryUserID,
				DeliveryZIP = info.DeliveryZIP,
				IsDeliveryToAddress = info.IsDeliveryToAddress,
				OrderFormID = info.OrderFormID,
				Reason = info.Reason,
				RecipientID = info.RecipientID,
				RequestorID = info.RequestorID,
				ShoppingCartObjectId = info.ShoppingCartObjectId
			};
			return CreateUninstallOrder(uninstallOrderInfo);
		}

		/// <summary>
		/// Collects the bookings to uninstall, derives the order's recipient and cost center from
		/// them, then creates and saves the order object. It then creates the uninstall bookings
		/// under the order and starts order processing. Returns the order's object ID.
		/// </summary>
		public static Guid CreateUninstallOrder(UninstallOrderInfo uninstallOrderInfo)
		{
			List<ServiceBookingInfo> uninstallBookingInfos = GetUnistallationBookingInfos(uninstallOrderInfo.BookingIds, uninstallOrderInfo, out bool runApproval);

			Guid recipient = Guid.Empty;
			Guid costCenter = Guid.Empty;
			bool recipientEquals = true;
			bool costCenterEquals = true;

			// RecipientID and CostCenterID take the last non-empty install value seen. Separately,
			// recipient and costCenter take the first non-empty booking value, and any booking
			// that differs from it clears the matching flag. For example, recipients A, A, B clear
			// recipientEquals, while Empty, A leaves it set with recipient A.
			foreach (ServiceBookingInfo bookingInfo in uninstallBookingInfos)
			{
				if (bookingInfo.InstallationBookingRecipient != Guid.Empty)
				{
					uninstallOrderInfo.RecipientID = bookingInfo.InstallationBookingRecipient;
				}
				if (bookingInfo.InstallationBookingCostCenter != Guid.Empty)
				{
					uninstallOrderInfo.CostCenterID = bookingInfo.InstallationBookingCostCenter;
				}
				if (recipient == Guid.Empty)
				{
					recipient = bookingInfo.Recipient;
				}
				if (costCenter == Guid.Empty)
				{
					costCenter = bookingInfo.CostCenter;
				}
				if (bookingInfo.Recipient != recipient)
				{
					recipientEquals = false;
				}
				if (bookingInfo.CostCenter != costCenter)
				{
					costCenterEquals = false;
				}
			}

			//Recipient and CostCenter for order takes from bookings
			//if recipient and cost center for all bookings are equals
			if (recipientEquals)
			{
				uninstallOrderInfo.RecipientID = recipient;
			}
			if (costCenterEquals)
			{
				uninstallOrderInfo.CostCenterID = costCenter;
			}

			SPSObject orderObject = ObjectRequest.CreateObject(PortalConsts.OrderTypeID);

			FillOrderCommonInfo(uninstallOrderInfo, orderObject, SelfServiceOrderType.Uninstallation);

			// Saved before reading its fragments, so the internal info reflects the values
			// FillOrderCommonInfo wrote.
			orderObject.Update();

			OrderInfoInternal orderInfoInternal = GetOrderInfoInternalFromOrderSpsObject(orderObject);

			BookingCreator creator = BookingCreator.GetInstance(orderInfoInternal);
			creator.UseCatalogFromBooking = true;

			// Every entry in the list is marked as an uninstallation before the bookings are
			// created.
			foreach (ServiceBookingInfo info in uninstallBookingInfos)
			{
				info.OrderType = (int)SelfServiceOrderType.Uninstallation;
			}

			creator.CreateBookings(uninstallBookingInfos, false);

			// Automatic approval applies only if the global configuration allows skipping approval
			// and the caller asked for it.
			bool runAA = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowSkippingApproval && uninstallOrderInfo.AutomaticApproval;
			StartOrderProcessing(orderObject, runApproval, runAA, false);
			// StartOrderProcessing started no workflow in this case, so the order is approved here
			// directly.
			if (!runApproval)
			{
				ApprovalWatcher.AutomaticOrderApprovement(orderObject.ObjectID, new Guid[0], true, Guid.Empty, runApproval);
			}

			if (uninstallOrderInfo.HandlingTicket != null)
			{
				HandleRelatedTicket(orderObject.ObjectID, uninstallOrderInfo.HandlingTicket);
			}
			LogHelper.WriteFormat(LogType.DEBUG, "Uninstallation order was created (Object ID = '{0}')", orderObject.ObjectID);
			return orderObject.ObjectID;
		}

		/// <summary>
		/// Does nothing when handlingInfo is null. Otherwise it handles the ticket by its type and
		/// links the order's related common-class entry to the ticket's configuration items.
		/// </summary>
		private static void HandleRelatedTicket(Guid orderObjectId, HandlingTicketInfo handlingInfo)
		{
			if (handlingInfo == null) { return; }

			Guid ticketType;
			// Only the exact name SPSActivityTypeServiceRequest selects the service request type;
			// any other name, including null, selects the incident type.
			switch (handlingInfo.TicketTypeName)
			{
				case "SPSActivityTypeServiceRequest":
					ticketType = SVMConst.ServiceRequestTypeId;
					break;
				default:
					ticketType = SVMConst.IncidentTypeId;
					break;
			}

			HandlingTicketHelper.HandleRelatedTicket(handlingInfo, ticketType);

			// Update of related CIClassBase:

			var ticketObject = ObjectRequest.GetSPSObject(ticketType, handlingInfo.TicketObjectId);
			var relatedTable = ticketObject.Related["SPSActivityClassBase", "ConfigurationItems"];
			var orderLinkedClassId = ConvertHelper.ParseGuid(ObjectReader.GetValue(PortalConsts.OrderTypeID, orderObjectId, "RelatedSPSCommonClassBase.ID"), Guid.Empty);
			// If the order has no related common-class ID, the ticket is not updated.
			if (orderLinkedClassId != Guid.Empty)
			{
				relatedTable.AddRef(orderLinkedClassId);
				ticketObject.Update();
			}
		}

		/// <summary>
		/// Null input returns an empty array. Otherwise at least one of a new cost center or a new
		/// user is required, and the bookings left after PrepareRebookBookings must not be empty;
		/// each rule throws ArgumentException when broken. Returns the object IDs of all created
		/// orders.
		/// </summary>
		public static Guid[] CreateAdjustmentOrder(AdjustmentOrderInfo adjustmentOrder)
		{
			List<Guid> result = new List<Guid>();
			if (adjustmentOrder != null)
			{
				if (adjustmentOrder.NewCostCenterId == Guid.Empty && adjustmentOrder.NewUserId == Guid.Empty)
				{
					throw new ArgumentException("Cost Center or New user must be specified.");
				}

				BookingApprovalStatus installBookingApprovalStatus = adjustmentOrder.ApproveInstallBookings ? BookingApprovalStatus.Approved : BookingApprovalStatus.NotApproved;
				BookingApprovalStatus uninstallBookingApprovalStatus = adjustmentOrder.ApproveUninstallBookings ? BookingApprovalStatus.Approved : BookingApprovalStatus.NotApproved;

				adjustmentOrder.Bookings = PrepareRebookBookings(adjustmentOrder.Bookings, adjustmentOrder.NewUserId);

				if (adjustmentOrder.Bookings?.Length > 0)
				{
					Dictionary<Guid, List<ServiceBookingInfo>> recipientBookings = new Dictionary<Guid, List<ServiceBookingInfo>>();
					Guid recipientFromBooking = Guid.Empty;
					Guid costCenterFromBooking = Guid.Empty;
					// The callback groups top-level bookings (no parent booking) by recipient. It
					// also remembers the last non-empty recipient and cost center seen and clears
					// each booking's comment.
					List<ServiceBookingInfo> adjustmentBookingInfos = GetAdjustmentBookingInfos(adjustmentOrder.Bookings, (bookingInfo) =>
					{
						if (bookingInfo.Recipient != Guid.Empty)
						{
							List<ServiceBookingInfo> bookingInfos = new List<ServiceBookingInfo>();
							if (recipientBookings.ContainsKey(bookingInfo.Recipient))
							{
								bookingInfos = recipientBookings[bookingInfo.Recipient];
							}
							if (bookingInfo.ParentBookingId == Guid.Empty)
							{
								bookingInfos.Add(bookingInfo);
							}
							recipientBookings[bookingInfo.Recipient] = bookingInfos;
							recipientFromBooking = bookingInfo.Recipient;
						}
						if (bookingInfo.CostCenter != Guid.Empty)
						{
							costCenterFromBooking = bookingInfo.CostCenter;
						}
						//We need to clear comments on rebooking
						bookingInfo.Comment = string.Empty;
					});
					// With both a new cost center and a new user, one order holds every booking.
					// Only this branch passes UseUninstallWithoutApproval; the others pass false.
					if (adjustmentOrder.NewCostCenterId != Guid.Empty && adjustmentOrder.NewUserId != Guid.Empty)
					{
						OrderInfo orderInfo = GetAdjustmentOrderInfo(adjustmentOrder.NewCostCenterId, adjustmentOrder.NewUserId, adjustmentOrder.Comments);
						Guid orderObjectId = CreateAdjustmentOrder(orderInfo, adjustmentBookingInfos, installBookingApprovalStatus, uninstallBookingApprovalStatus, adjustmentOrder.UseUninstallWithoutApproval);
						result.Add(orderObjectId);
					}
					else if (adjustmentOrder.NewCostCenterId != Guid.Empty)
					{
						// With only a new cost center, bookings spanning several recipients get
						// one order per recipient. For example, top-level bookings for A, A, B
						// give two orders: one with A's two bookings and one with B's booking.
						bool moreOneRecipient = recipientBookings.Keys.Count > 1;
						if (moreOneRecipient)
						{
							foreach (KeyValuePair<Guid, List<ServiceBookingInfo>> bookings in recipientBookings)
							{
								OrderInfo orderInfo = GetAdjustmentOrderInfo(adjustmentOrder.NewCostCenterId, bookings.Key, adjustmentOrder.Comments);
								Guid orderObjectId = CreateAdjustmentOrder(orderInfo, bookings.Value, installBookingApprovalStatus, uninstallBookingApprovalStatus, false);
								result.Add(orderObjectId);
							}
						}
						else
						{
							// A single recipient gets one order, with the recipient taken from the
							// bookings.
							OrderInfo orderInfo = GetAdjustmentOrderInfo(adjustmentOrder.NewCostCenterId, recipientFromBooking, adjustmentOrder.Comments);
							Guid orderObjectId = CreateAdjustmentOrder(orderInfo, adjustmentBookingInfos, installBookingApprovalStatus, uninstallBookingApprovalStatus, false);
							result.Add(orderObjectId);
						}
					}
					else if (adjustmentOrder.NewUserId != Guid.Empty)
					{
						// With only a new user, one order is created using the last non-empty cost
						// center found on the bookings.
						OrderInfo orderInfo = GetAdjustmentOrderInfo(costCenterFromBooking, adjustmentOrder.NewUserId, adjustmentOrder.Comments);
						Guid orderObjectId = CreateAdjustmentOrder(orderInfo, adjustmentBookingInfos, installBookingApprovalStatus, uninstallBookingApprovalStatus, false);
						result.Add(orderObjectId);
					}
				}
				else
				{
					throw new ArgumentException("Bookings to rebook must be specified.");
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Any status other than Approved becomes false and maps back to NotApproved in the new
		/// overload.
		/// </summary>
		[Obsolete("Use CreateAdjustmentOrder(AdjustmentOrderInfo adjustmentOrder)")]
		public static Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser, BookingApprovalStatus installBookingApprovalStatus, BookingApprovalStatus uninstallBookingApprovalStatus, bool useUninstallWithoutApproval = false)
		{
			return CreateAdjustmentOrder(new AdjustmentOrderInfo
			{
				Bookings = bookings,
				NewCostCenterId = newCostCenter,
				NewUserId = newUser,
				ApproveInstallBookings = installBookingApprovalStatus == BookingApprovalStatus.Approved,
				ApproveUninstallBookings = uninstallBookingApprovalStatus == BookingApprovalStatus.Approved,
				UseUninstallWithoutApproval = useUninstallWithoutApproval
			});
		}

		/// <summary>
		/// The requestor is the current interactive user, and the recipient is also used as the
		/// delivery user.
		/// </summary>
		private static OrderInfo GetAdjustmentOrderInfo(Guid costCenter, Guid recipient, string comments)
		{
			return new OrderInfo
			{
				RequestorID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, //Current user
				RecipientID = recipient,
				DeliveryUserID = recipient,
				CostCenterID = costCenter,
				Reason = comments
			};
		}

		/// <summary>
		/// Applies FillInstallAdjustmentBookingInfo to each booking and then, recursively, to its
		/// children, so a parent is always filled before its descendants. A null list ends that
		/// branch.
		/// </summary>
		private static void InitInstallAdjustmentChildBookings(OrderInfo orderInfo, IReadOnlyList<ServiceBookingInfo> installBookings, BookingApprovalStatus installApprovalStatus, BookingApprovalStatus uninstallApprovalStatus, bool useUninstallBookingApprovalFromService = false)
		{
			if (installBookings == null)
			{
				return;
			}

			foreach (ServiceBookingInfo bookingInfo in installBookings)
			{
				FillInstallAdjustmentBookingInfo(orderInfo, bookingInfo, installApprovalStatus, uninstallApprovalStatus, useUninstallBookingApprovalFromService);
				if (bookingInfo.ChildServices != null)
				{
					InitInstallAdjustmentChildBookings(orderInfo, bookingInfo.ChildServices, installApprovalStatus, uninstallApprovalStatus, useUninstallBookingApprovalFromService);
				}
			}
		}
	}
}
