/*
 * Builds the data-engine request for service bookings, turns the resulting rows into a tree of
 * ServiceBookingInfo objects with payment display strings, and loads a single order's details.
 * GetBookingsRequest selects a fixed set of aliased booking columns, and
 * GetBookingsInfoFromDataTable reads those aliases back by name, so the two must change together.
 * Rows are linked to their parent booking through a lookup filled in row order, so a child is
 * attached only when its parent row came earlier in the sorted sequence. GetOrderDetails queries
 * by order object id and returns the first match. The two column dictionaries map result aliases
 * to data-engine expressions for order queries.
 */
using Valnonex.Common;
using Valnonex.Contracts.ServiceManagement;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace talnerex.Portal.BizLayer.Components
{
	public static partial class Order
	{
		/// <summary>
		/// The first placeholder is filled with the user class display expression, so RecipientName
		/// is the consumer rendered through it. The second is PortalConsts.ServiceTypeID, so
		/// BookingPosition is 2 for bookings whose service has that type and 1 otherwise. Ordering
		/// by BookingPosition and then ServiceName places those bookings after all others, each
		/// group sorted by name.
		/// </summary>
		private static FragmentRequestBase GetBookingsRequest(string whereExpression, string additionalColumns)
		{
			// Every alias in this string (ServiceFragmentId, CatalogRanking,
			// InstallationBookingUninstalled and so on) is read by name in
			// GetBookingsInfoFromDataTable; renaming one here without renaming it there breaks the
			// row mapping.
			List<string> columns = new List<string>()
			{
				string.Format(@"ID, COALESCE(SimpleServiceForm, ServiceForm) AS ServiceForm, ParentBooking, OrderType, AdditionalInstallationService, Service, Comment, Target, OrderAmount,
							ServiceName, BookingID, [Expression-ObjectID], ServiceID, ApprovalStatus, PaymentAmount, PaymentAmount__CC, Consumer[{0}] as RecipientName,
							Instance, CostCenter, Consumer, InstallationBooking, AdjustmentBooking, ApprovedDate, ServiceElement as ServiceElementID,
							Catalog as BookingCatalog, Catalog.Ranking as CatalogRanking, 
							Catalog.Name as CatalogName,
							Catalog.Currency.CurrencyCode as CatalogCurrencyCode,
							Catalog.Currency.CurrencySymbol as CatalogCurrencySymbol,
							InstallationBooking.Uninstalled as InstallationBookingUninstalled,
							AdjustmentBooking.Service as AdjustmentBookingService,
							AdjustmentBooking.[Expression-ObjectId] as AdjustmentBookingObjectID, Uninstalled,
							Service.UninstallWithoutApproval as UninstallWithoutApproval, ProvisioningStatus,
							Service.RepairWithoutApproval as RepairWithoutApproval,
							Service.T(SPSCommonClassBase).TypeId as ServiceTypeId,
							Service.T(SPSCommonClassBase).State as ServiceState,
							Service.Id as ServiceFragmentId,
							Service.[Expression-ObjectId] as ServiceObjectId,
							Service.AllowIdenticalInstances as ServiceAllowIdenticalInstances,
							Service.CreateMultipleBookings as ServiceCreateMultipleBookings,
							Service.OneFromOptionalRequired as ServiceOneFromOptionalRequired,
							Service.TargetType as ServiceTargetType,
							Service.DeclineBookingIfAllChildrenDeclined AS DeclineBookingIfAllChildrenDeclined,
							COALESCE(SimpleServiceForm.TypeId, ServiceForm.TypeId) as CustomFormTypeId,
							PaymentMethod, PaymentCycle, 
							PaymentMethod.DisplayString as PaymentMethodString,
							PaymentCycle.DisplayString as PaymentCycleString,						
							PriceType, AdditionalInstallationCharge, ChargeType, Order.ID as OrderID, 
							Order.[Expression-ObjectID] as OrderObjectID, Service.SSPImagePath as ServiceImagePath,
							CASE WHEN Service.T(SPSCommonClassBase).TypeId = '{1}' THEN 2 ELSE 1 END as BookingPosition",
				SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"),
				PortalConsts.ServiceTypeID
			)
		};

			// Skipping null or empty input keeps the joined column list from ending in a dangling
			// comma; non-empty text is appended verbatim as extra select columns.
			if (!string.IsNullOrEmpty(additionalColumns))
			{
				columns.Add(additionalColumns);
			}

			// Pairs of column name and direction, applied in order.
			var orderBy = new string[] { "BookingPosition", "ASC", "ServiceName", "ASC" };
			FragmentRequestBase fragmentRequest = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID,
				ColumnSelectOption.All, string.Join(",", columns.ToArray()));
			fragmentRequest.AddExtension(new FragmentRequestExtensionOrdered(0, 0, orderBy));
			// The filter is used exactly as the caller built it.
			fragmentRequest.Where = whereExpression;
			return fragmentRequest;
		}

		/// <summary>
		/// Convenience overload that takes every row and runs no per-booking callback.
		/// </summary>
		private static List<ServiceBookingInfo> GetBookingsInfoFromDataTable(
			DataTable bookingsDataTable,
			IDictionary<Guid, ServiceBookingInfo> bookingsDictionary)
		{
			return GetBookingsInfoFromDataTable(bookingsDataTable, bookingsDictionary, string.Empty, null);
		}

		/// <summary>
		/// Returns only top-level bookings, each carrying its children in ChildServices, while the
		/// optional bookingsDictionary receives every booking, children included, keyed by
		/// FragmentID. A null table yields an empty list. The callback, if given, runs once per
		/// booking after it has been linked to its parent.
		/// </summary>
		private static List<ServiceBookingInfo> GetBookingsInfoFromDataTable(
			DataTable bookingsDataTable,
			IDictionary<Guid, ServiceBookingInfo> bookingsDictionary,
			string bookingsFilter,
			Action<ServiceBookingInfo> action)
		{
			var list = new List<ServiceBookingInfo>();

			if (bookingsDataTable != null)
			{
				// The filter uses DataTable expression syntax, not data-engine syntax; null or
				// empty selects all rows.
				var rows = !string.IsNullOrEmpty(bookingsFilter) ? bookingsDataTable.Select(bookingsFilter) : bookingsDataTable.Select();

				// Linking below depends on this order, because a child finds its parent only if
				// the parent was already added to tempDictionary.
				var rowsSorted = SortDataRowsByParentRelation(rows, "ParentBooking");

				var tempDictionary = new Dictionary<Guid, ServiceBookingInfo>();

				foreach (DataRow dataRow in rowsSorted)
				{
					// A hard cast, so a null ID column throws here rather than falling back like
					// the other fields.
					Guid bookingId = (Guid)dataRow["ID"];
					Guid parentBookingId = ConvertHelper.ParseGuid(dataRow["ParentBooking"], Guid.Empty);

					// Missing values fall back to empty or zero defaults, except PaymentMethod,
					// which defaults to the value 2.
					var bookingInfo = new ServiceBookingInfo()
					{
						FragmentID = ConvertHelper.ParseGuid(dataRow["ID"], Guid.Empty),
						ObjectID = ConvertHelper.ParseGuid(dataRow["Expression-ObjectID"], Guid.Empty),
						ServiceName = ConvertHelper.ParseString(dataRow["ServiceName"], string.Empty),
						ServiceIDString = ConvertHelper.ParseString(dataRow["ServiceID"], string.Empty),
						BookingID = ConvertHelper.ParseString(dataRow["BookingID"], string.Empty),
						Comment = ConvertHelper.ParseString(dataRow["Comment"], string.Empty),
						OrderAmount = ConvertHelper.ParseInt(dataRow["OrderAmount"], 0),
						ServiceID = ConvertHelper.ParseGuid(dataRow["Service"], Guid.Empty),
						CustomFormID = ConvertHelper.ParseGuid(dataRow["ServiceForm"], Guid.Empty),
						CustomFormTypeId = ConvertHelper.ParseGuid(dataRow["CustomFormTypeId"], Guid.Empty),
						TargetID = ConvertHelper.ParseGuid(dataRow["Target"], Guid.Empty),
						InstanceID = ConvertHelper.ParseGuid(dataRow["Instance"], Guid.Empty),
						ApprovalStatus = (BookingApprovalStatus)ConvertHelper.ParseInt(dataRow["ApprovalStatus"], 0),
						AdditionalInstallationService = ConvertHelper.ParseInt(dataRow["AdditionalInstallationService"], 0) == 1,
						AdditionalInstallationCharge = ConvertHelper.ParseDecimal(dataRow["AdditionalInstallationCharge"], decimal.Zero),
						CostCenter = ConvertHelper.ParseGuid(dataRow["CostCenter"], Guid.Empty),
						RepairWithoutApproval = ConvertHelper.ParseBool(dataRow["RepairWithoutApproval"], false),
						UninstallWithoutApproval = ConvertHelper.ParseBool(dataRow["UninstallWithoutApproval"], false),
						Recipient = ConvertHelper.ParseGuid(dataRow["Consumer"], Guid.Empty),
						OrderType = ConvertHelper.ParseInt(dataRow["OrderType"], 0),
						ProvisioningStatus = (BookingProvisioningStatus)ConvertHelper.ParseInt(dataRow["ProvisioningStatus"], 0),
						Price = ConvertHelper.ParseDecimal(dataRow["PaymentAmount"], decimal.Zero),
						CurrencyCode = ConvertHelper.ParseString(dataRow["PaymentAmount__CC"]),
						RecipientName = dataRow["RecipientName"].ToString(),
						OrderID = ConvertHelper.ParseGuid(dataRow["OrderID"], Guid.Empty),
						ServiceImagePath = dataRow["ServiceImagePath"].ToString(),
						Uninstalled = ConvertHelper.ParseInt(dataRow["Uninstalled"], 0) == 1,
						PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(dataRow["PaymentCycle"], 0),
						PaymentCycleDisplayString = ConvertHelper.ParseString(dataRow["PaymentCycleString"], string.Empty),
						PaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(dataRow["PaymentMethod"], 2),
						PaymentMethodDisplayString = ConvertHelper.ParseString(dataRow["PaymentMethodString"], string.Empty),
						ChargeType = (InstallationCharge)ConvertHelper.ParseInt(dataRow["ChargeType"], 0),
						ServiceElementID = ConvertHelper.ParseGuid(dataRow["ServiceElementID"], Guid.Empty),
						ServiceState = ConvertHelper.ParseInt(dataRow["ServiceState"], 0),
					};

					// Stays null when the form type is unknown to the schema, including when no
					// form is set and the id is Guid.Empty.
					bookingInfo.CustomFormTypeName = SPSDataEngineSchemaReader.TypeExists(bookingInfo.CustomFormTypeId) ?
						SPSDataEngineSchemaReader.TypeGetNameFromID(bookingInfo.CustomFormTypeId) : null;

					var catalogId = ConvertHelper.ParseGuid(dataRow["BookingCatalog"], Guid.Empty);

					// Catalog is only assigned when the row references a catalog.
					if(catalogId != Guid.Empty)
					{
						bookingInfo.Catalog = new CatalogInfo()
						{
							Id = catalogId,
							Name = ConvertHelper.ParseString(dataRow["CatalogName"], string.Empty),
							CurrencyCode = ConvertHelper.ParseString(dataRow["CatalogCurrencyCode"], string.Empty),
							CurrencySymbol = ConvertHelper.ParseString(dataRow["CatalogCurrencySymbol"], string.Empty),
							Ranking = ConvertHelper.ParseInt(dataRow["CatalogRanking"], 0)
						};
					}

					// Service is built for every row. The decline flag uses Field<int>, so unlike
					// the ConvertHelper calls it requires a non-null integer in that column.
					bookingInfo.Service = new ServiceInfo()
					{
						ID = ConvertHelper.ParseGuid(dataRow["ServiceFragmentId"], Guid.Empty),
						ObjectID = ConvertHelper.ParseGuid(dataRow["ServiceObjectId"], Guid.Empty),
						ServiceName = bookingInfo.ServiceName,
						TypeID = ConvertHelper.ParseGuid(dataRow["ServiceTypeId"], Guid.Empty),
						State = ConvertHelper.ParseInt(dataRow["ServiceState"], 0),
						AllowIdenticalInstances = ConvertHelper.ParseInt(dataRow["ServiceAllowIdenticalInstances"], 0) == 1,
						CreateMultipleBookings = ConvertHelper.ParseInt(dataRow["ServiceCreatemultipleBookings"], 0) == 1,
						TargetType = (ServiceTargetType)ConvertHelper.ParseInt(dataRow["ServiceTargetType"], 0),
						ImagePath = dataRow["ServiceImagePath"].ToString(),
						DeclineBookingIfChildBookingsDeclined = dataRow.Field<int>("DeclineBookingIfAllChildrenDeclined") == 1
					};

					// DecidedDate is left untouched when the booking has no approval date.
					if(!dataRow.IsNull("ApprovedDate"))
					{
						bookingInfo.DecidedDate = ConvertHelper.ParseDateTime(dataRow["ApprovedDate"]);
					}

					var installationBookingId = ConvertHelper.ParseGuid(dataRow["InstallationBooking"], Guid.Empty);

					// Only a stub with the id and uninstalled flag is created; the full
					// installation booking is not loaded.
					if(installationBookingId != Guid.Empty)
					{
						var installationBooking = new ServiceBookingInfo()
						{
							FragmentID = installationBookingId,
							Uninstalled = ConvertHelper.ParseInt(dataRow["InstallationBookingUninstalled"], 0) == 1
						};
						
						bookingInfo.InstallationBooking = installationBooking;
					}

					var adjustmentBookingId = ConvertHelper.ParseGuid(dataRow["AdjustmentBooking"], Guid.Empty);

					// Likewise a stub holding just the adjustment booking's ids and service.
					if(adjustmentBookingId != Guid.Empty)
					{
						var adjustmentBooking = new ServiceBookingInfo()
						{
							FragmentID = adjustmentBookingId,
							ObjectID = ConvertHelper.ParseGuid(dataRow["AdjustmentBookingObjectID"], Guid.Empty),
							ServiceID = ConvertHelper.ParseGuid(dataRow["AdjustmentBookingService"], Guid.Empty)
						};
						
						bookingInfo.AdjustmentBooking = adjustmentBooking;
					}

					// OrderType and PriceType fall back to AutomaticApprovalStep when the column
					// is empty; OrderType is parsed again here as the enum needed by the payment
					// string.
					var servicetype = (SelfServiceOrderType)ConvertHelper.ParseInt(dataRow["OrderType"], AutomaticApprovalStep);
					var paymentMethod = (PaymentMethod)ConvertHelper.ParseInt(dataRow["PaymentMethod"], 2);
					var paymentCycle = (PaymentCycle)ConvertHelper.ParseInt(dataRow["PaymentCycle"], 0);
					var priceType = (ServicePriceType)ConvertHelper.ParseInt(dataRow["PriceType"], AutomaticApprovalStep);
					// hasParent comes from the raw ParentBooking column, so a booking whose parent
					// was filtered out still gets the child payment text.
					bookingInfo.PaymentString = GetBookingPaymentString(servicetype, paymentMethod, paymentCycle, bookingInfo.AdditionalInstallationService, parentBookingId != Guid.Empty, priceType);
					bookingInfo.PriceType = priceType;

					// Uses Add, so with a standard Dictionary a FragmentID already present from an
					// earlier call throws.
					if (bookingsDictionary != null)
						bookingsDictionary.Add(bookingInfo.FragmentID, bookingInfo);

					ServiceBookingInfo parentBooking;
					// Top-level rows carry Guid.Empty as parent id and normally find no entry
					// here.
					if (tempDictionary.TryGetValue(parentBookingId, out parentBooking))
					{
						// we have already a parent within our collection -> create child relations
						var childServices = new List<ServiceBookingInfo>();
						
						if (parentBooking.ChildServices != null)
						{
							childServices.AddRange(parentBooking.ChildServices);
						}

						// add the new child
						childServices.Add(bookingInfo);
						
						// make sure the parent relation is set for all the children
						foreach (var childService in childServices)
						{
							childService.Parent = parentBooking;
							childService.ParentBookingId = parentBooking.FragmentID;
						}

						parentBooking.ChildServices = childServices.ToArray();
					}

					// Registered after the parent lookup so later rows can attach to this booking;
					// a duplicate ID in the table throws here.
					tempDictionary.Add(bookingId, bookingInfo);

					// A child whose parent row was not processed earlier (filtered out, or placed
					// later) has no Parent and is therefore returned as a top-level booking.
					if(bookingInfo.Parent == null)
					{
						// only take the top level bookings as they include the child booking references
						list.Add(bookingInfo);
					}

					if (action != null)
					{
						action(bookingInfo);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Top-level bookings, additional installation services and bookings with Included price
		/// show their own payment method, plus the payment cycle only for bank transfer, giving for
		/// example "method, cycle". Other child bookings show a single entry: the service-set price
		/// type text when orderType equals AutomaticApprovalStep, otherwise the payment method
		/// display for value 2. Parts are joined with ", ".
		/// </summary>
		private static string GetBookingPaymentString(SelfServiceOrderType orderType, PaymentMethod paymentMethod, PaymentCycle paymentCycle, bool isAdditional, bool hasParent, ServicePriceType priceType = (ServicePriceType)AutomaticApprovalStep)
		{
			List<string> list = new List<string>();

			if (!hasParent || isAdditional || priceType == ServicePriceType.Included)
			{
				list.Add(PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentMethod", "DisplayString", "Value", (int)paymentMethod));

				if (paymentMethod == PaymentMethod.ByBankTransfer)
				{
					list.Add(PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentCycle", "DisplayString", "Value", (int)paymentCycle));
				}
			}
			else
			{
				if (orderType == (SelfServiceOrderType)AutomaticApprovalStep)
				{
					list.Add(PickupBroker.Instance.GetPickupValueString("SVCServiceSetPickupPaymentMethod", "DisplayString", "Value", (int)priceType));
				}
				else
				{	
					list.Add(PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentMethod", "DisplayString", "Value", 2));
				}
			}

			return string.Join(", ", list.ToArray());
		}

		#region Order details

		/// <summary>
		/// With an empty OrderObjectId no query runs and a new, empty OrderDetailsInfo is returned.
		/// Otherwise the order is looked up by object id, approval task ids are initialised for the
		/// current interactive user, and the first order found is returned, or the empty object if
		/// none.
		/// </summary>
		internal static OrderDetailsInfo GetOrderDetails(OrderRequestInfo orderRequestInfo)
		{
			var order = new OrderDetailsInfo();
			var currentUser = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

			if (orderRequestInfo.OrderObjectId != Guid.Empty)
			{
				string whereExpression = string.Format("[Expression-ObjectID] = '{0}'", orderRequestInfo.OrderObjectId);
				// Progress chain loading is the inverse of SkipLoadProgress; approvals and the
				// currency for total costs are passed through unchanged.
				var orderDetailsResponse = GetOrdersDetails(new OrderDetailsRequest
				{
					OrdersWhere = whereExpression,
					GetProgressChain = !orderRequestInfo.SkipLoadProgress,
					OrderCostsCurrencyCode = orderRequestInfo.TotalCostsCurrencyCode,
					LoadApprovals = orderRequestInfo.LoadApprovals
				});
				var orders = orderDetailsResponse.Orders;

				InitOrdersApprovalTaskObjectId(currentUser, orders);

				if (orders != null && orders.Length > 0)
					order = orders[0];
			}

			return order;
		}

		/// <summary>
		/// Keys are result aliases and values the data-engine expressions that produce them. Keys
		/// compare case-insensitively, and a fresh dictionary is built, with display expressions
		/// looked up again, on every access, so callers may modify the result freely.
		/// </summary>
		private static Dictionary<string, string> OrdersDetailsMinimalColumns
		{
			get
			{
				return new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
				{
					{ "ID", "ID" },
					{ "[Expression-ObjectID]", "[Expression-ObjectID]" },
					{ "Type", "Type" },
					{ "OrderTypeString", "Type.DisplayString" },
					{ "SubmittedDate", "SubmittedDate" },
					{ "RequestorName", "Requestor[" + SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression") + "]" },
					{ "RecipientName", "RequestFor[" + SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression") + "]" },
					{ "RecipientID", "RequestFor" },
					{ "RequestorID", "Requestor" },
					{ "StateString", "T(SPSCommonClassBase).State.DisplayString" },
					{ "StateColor", "T(SPSCommonClassBase).State.Color" },
					{ "StateIcon", "T(SPSCommonClassBase).State.Icon" },
					{ "State", "T(SPSCommonClassBase).State" },
					{ "OrderTotalAmount", "OrderTotalAmount" },
					{ "TicketNumber", "TicketNumber" },
					{ "CostCenterID", "ICACostCenter" },
					{ "CostCenterName", "ICACostCenter[" + SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression") + "]" }
				};
			}
		}

		/// <summary>
		/// Copies the minimal set with the same case-insensitive comparer and adds the order form,
		/// reason and delivery fields; the initializer uses Add, so reusing a key already in the
		/// minimal set would throw ArgumentException.
		/// </summary>
		private static Dictionary<string, string> OrdersDetailsColumns
		{
			get
			{
				return new Dictionary<string, string>(OrdersDetailsMinimalColumns, StringComparer.InvariantCultureIgnoreCase)
				{
					{ "OrderForm", "OrderForm" },
					{ "Reason", "Reason" },
					{ "DeliveryRecipient", "DeliveryRecipient" },
					{ "DeliveryLocation", "DeliveryLocation" },
					{ "DeliveryStreet", "DeliveryStreet" },
					{ "DeliveryZip", "DeliveryZip" },
					{ "DeliveryCity", "DeliveryCity" },
					{ "DeliveryCountry", "DeliveryCountry" },
					{ "DeliveryCountryName", "DeliveryCountry.DisplayString" },
					{ "DeliveryRecipientName", "DeliveryRecipient[" + SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression") + "]" },
					{ "DeliveryLocationName", "DeliveryLocation[" + SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression") + "]" }
				};
			}
		}

		#endregion
}
}
