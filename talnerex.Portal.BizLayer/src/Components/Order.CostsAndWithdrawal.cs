/*
 * Carries out the order-level business steps: reacting to provisioning by journaling or closing
 * tickets linked to an order, starting approval workflows, filling new order attributes, computing
 * and storing cost totals, and withdrawing pending orders. CalculateCosts passes each item through
 * CalcPaymentCosts, which adds into one shared OrderCostsInfo that is rounded only at the end.
 * UpdateOrderTotalCost depends on RecalculateOrder, which returns one of the booking cost sets
 * chosen by order type. WithdrawOrder works in a fixed sequence: state and user checks, booking
 * comments and states, the order object, then approval tasks and related activities.
 * GetBookingWithChildIDs collects a booking and two levels of its descendants for
 * UpdateServiceBookingOrderAmount.
 */
using System;
using System.Data;
using System.Linq;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using IChangeService = Valnonex.Contracts.ServiceManagement.ServiceContracts.IChangeService;
using ITaskService = Valnonex.Contracts.ServiceManagement.ServiceContracts.ITaskService;
using Valnonex.Hosting.Contracts;
using Valnonex.Resources;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.BizLayer;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    public static partial class Order
    {
        /// <summary>
        /// Finds every activity whose configuration items include the order and acts on each one's
        /// related-incident handling setting. A row is skipped when neither the incident nor the
        /// service request type attribute is set. A TicketHandling value other than the two handled
        /// cases leaves the activity untouched.
        /// </summary>
        public static void ProcessOrderRelatedIncidentsOnProvisioning(Guid orderObjectId)
        {
            // The query returns one row per activity, with its object id and the handling and
            // used-in-type attributes that the loop reads, filtered to activities whose
            // configuration items reference the order object id.
            FragmentRequestBase incidentRequest = new FragmentRequestBase("SPSActivityClassIncident",
                ColumnSelectOption.None, "[Expression-ObjectID] AS ObjId, " +
                                         $"T({PortalConsts.CommonClassBase}).State as State, " +
                                         Incident.HandleRelatedIncidentAttributeNameConst + ", " +
                                         Task.UsedInTypeSPSActivityTypeIncidentAttributeName + ", " +
                                         Task.UsedInTypeSPSActivityTypeServiceRequestAttributeName)
            {
                Where = string.Format(
                    "T(SPSActivityClassBase).ConfigurationItems.T(SPSCommonClassBase).[Expression-ObjectID] = '{0}'",
                    orderObjectId)
            };
            incidentRequest.Load();
            foreach (DataRow row in incidentRequest.DataSet.Tables[0].Rows)
            {
                // A missing or unparsable handling value becomes 0 before the cast, so such rows
                // fall to whichever TicketHandling member has that value.
                TicketHandling step =
                    (TicketHandling) Valnonex.Common.ConvertHelper.ParseInt(
                        row[Incident.HandleRelatedIncidentAttributeNameConst], 0);
                Guid id = Valnonex.Common.ConvertHelper.ParseGuid(row["ObjId"], Guid.Empty);
                Guid typeId = Guid.Empty;
                // The incident attribute is tested first, so a row that has both type attributes
                // set is handled as an incident.
                if (Valnonex.Common.ConvertHelper.ParseGuid(row[Task.UsedInTypeSPSActivityTypeIncidentAttributeName],
                        Guid.Empty) != Guid.Empty)
                {
                    typeId = SVMConst.IncidentTypeId;
                }
                else if (Valnonex.Common.ConvertHelper.ParseGuid(
                             row[Task.UsedInTypeSPSActivityTypeServiceRequestAttributeName], Guid.Empty) !=
                         Guid.Empty)
                {
                    typeId = SVMConst.ServiceRequestTypeId;
                }

                // typeId is still empty only when neither type attribute held a GUID; such
                // activities cannot be journaled or closed and are skipped.
                Guid typeIsNotFound = Guid.Empty;
                if (typeIsNotFound.Equals(typeId))
                {
                    continue;
                }

                switch (step)
                {
                    case TicketHandling.AfterProvisioning:
                        // After provisioning, a journal entry with code 210 is written in the
                        // current identity's name, and then EditActivities runs for this single
                        // type and id pair.
                        JournalEntry approval = new JournalEntry(id, typeId, 210)
                        {
                            Creator = SpsIdentity.Current.UserFragmentID
                        };
                        JournalManager.AddJournalEntry(approval);
                        ICommonActivityService service =
                            ContainerFactory.Resolver.Get<ICommonActivityService>();
                        service.EditActivities(new[] {typeId}, new[] {id});
                        break;
                    case TicketHandling.AfterProvisioningCompleted:
                        // The same localized solution text is used as both the plain and the HTML
                        // solution for incidents, and as the comment for service requests.
                        string comment = GRM.GetString(typeof(Order),
                            "HandleRelatedIncidentCloseAfterProvisioningSolution");

                        if (typeId.Equals(SVMConst.IncidentTypeId))
                        {
                            ISvmIncidentService svcService = ContainerFactory.Resolver.Get<ISvmIncidentService>();
                            // Incidents and service requests are closed through different services
                            // with different info types, but both use closing reason 402 and
                            // notify the initiator.
                            svcService.Close(new[] {id},
                                new IncidentCloseInfo()
                                {
                                    ClosingReason = 402,
                                    SolutionText = comment,
                                    SolutionHTML = comment,
                                    SendMailToInitiator = true
                                });
                        }
                        else if (typeId.Equals(SVMConst.ServiceRequestTypeId))
                        {
                            ITicketService svcService = ContainerFactory.Resolver.Get<ITicketService>();
                            CloseIncidentInfo info = new CloseIncidentInfo()
                            {
                                Reason = 402,
                                Comments = comment,
                                Id = id,
                                SendMailToInitiator = true
                            };
                            svcService.Close(info, typeId);
                        }

                        break;
                }

            }
        }

        /// <summary>
        /// Fire and forget: the task from Task.Run is never awaited, so the caller returns at once
        /// and any failure shows only in the log. The body runs under a SYSTEM principal whose
        /// security fragment is the creator, then puts back the pool thread's previous principal in
        /// finally so later work on that thread does not inherit it.
        /// </summary>
        private static void StartApprovalWorkflowAsync(Guid orderId, bool automaticApproval, Guid creatorId)
        {
            LogHelper.Log.Info(
                string.Format("Start approval Workflow Async for Order = '{0}'. Automatic Approval = '{1}'.",
                    orderId, automaticApproval));

            System.Threading.Tasks.Task.Run(() =>
            {
                // This captures the principal of the pool thread running the task, not the
                // caller's, and that is the one put back afterwards.
                var currentPrinciple = System.Threading.Thread.CurrentPrincipal;

                try
                {
                    System.Threading.Thread.CurrentPrincipal =
                        new SpsPrincipal(
                            new SpsIdentity(loginName: "SYSTEM",
                                userFragmentId: Guid.Empty,
                                securityFragmentId: creatorId,
                                businessLogicToken: Guid.Empty,
                                engineToken: Guid.Empty),
                            new string[] {"c94b9fd8-f594-4720-97b2-99a0edbfc7aa"});

                    // StartApprovalWorkflow catches and logs its own exceptions, so the catch here
                    // mainly covers building the principal.
                    StartApprovalWorkflow(orderId, automaticApproval, creatorId);
                }
                catch (Exception ex)
                {
                    LogHelper.Log.Error("Start approval Workflow Async failed", ex.InnerException);
                }
                finally
                {
                    // restore the current principal
                    System.Threading.Thread.CurrentPrincipal = currentPrinciple;
                }
            });
        }

        /// <summary>
        /// Resolves ApprovalWorkflowService and either starts the manual approval workflow for the
        /// creator or approves the order automatically with an empty approver id and true.
        /// Exceptions are logged and swallowed, so callers get no signal that the workflow did not
        /// start.
        /// </summary>
        private static void StartApprovalWorkflow(Guid orderId, bool automaticApproval, Guid creatorId)
        {
            try
            {
                LogHelper.Log.Info(
                    $"Start approval Workflow for Order = '{orderId}'. Automatic Approval = '{automaticApproval}'.");

                var approvalWorkflowService = ContainerFactory.Resolver.Get<ApprovalWorkflowService>();
                if (!automaticApproval)
                {
                    approvalWorkflowService.StartApprovalWorkflow(orderId, creatorId);
                }
                else
                {
                    approvalWorkflowService.AutomaticApproveOrder(orderId, Guid.Empty, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("Start approval Workflow failed", ex.InnerException);
            }
        }

        /// <summary>
        /// Fills common order info like CostCenter, RequestFor, OrderType, OrderState, RequestReason etc.
        /// </summary>
        /// <param name="info">Order Info</param>
        /// <param name="orderObj">Order Object</param>
        /// <param name="orderType">Order Type</param>
        public static void FillOrderCommonInfo(OrderInfo info, SPSObject orderObj,
            SelfServiceOrderType orderType)
        {
            // The requestor defaults to the interactive user. A non-empty info.RequestorID
            // overrides it. If both are empty the method throws before writing anything to
            // orderObj.
            Guid requestorId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (info.RequestorID != Guid.Empty)
            {
                requestorId = info.RequestorID;
            }

            if (requestorId == Guid.Empty)
            {
                throw new ArgumentException("Order Requestor is not defined");
            }

            // The recipient falls back to the requestor, so the recipient lookup below always has
            // a non-empty id.
            Guid orderRecipientId = info.RecipientID != Guid.Empty ? info.RecipientID : requestorId;

            Guid shopApplCostCenterId = info.CostCenterID;
            Guid applLocationId = info.DeliveryLocationID;

            // Если не передан, берем ЦО, OU, Location получателя ордера
            DataTable recipientDataTable = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.UserClassBase),
                "T(SPSCommonClassBase).CostCenter As CostCenter, T(SPSCommonClassBase).OU As OU, T(SPSCommonClassBase).Location As Location",
                string.Format("ID = '{0}'", orderRecipientId));

            // Rows[0] requires the recipient user to exist; if no row matches, the indexer throws
            // and the order is left partly unfilled only in memory.
            DataRow recipientDataRow = recipientDataTable.Rows[0];

            Guid recipientUserCostCenterID =
                Valnonex.Common.ConvertHelper.ParseGuid(recipientDataRow["CostCenter"], Guid.Empty);
            Guid recipientUserLocationId =
                Valnonex.Common.ConvertHelper.ParseGuid(recipientDataRow["Location"], Guid.Empty);
            Guid recipientUserOU =
                Valnonex.Common.ConvertHelper.ParseGuid(recipientDataRow["OU"], Guid.Empty);

            // Defaults are taken from the recipient only when the cost center is missing, or when
            // the order is picked up at a location and no location was given. For example, with
            // IsDeliveryToAddress true, a cost center set and no location, the block is skipped
            // and the location stays empty.
            if (shopApplCostCenterId == Guid.Empty || (!info.IsDeliveryToAddress && applLocationId == Guid.Empty))
            {
                if (shopApplCostCenterId == Guid.Empty)
                {
                    shopApplCostCenterId = recipientUserCostCenterID;
                }

                // Fallback chain for the cost center: the value from the request, then the
                // recipient's cost center, then the fixed global cost center with a warning. After
                // this step it cannot be empty.
                if (shopApplCostCenterId == Guid.Empty)
                {
                    LogHelper.Log.Warning(
                        "Order Fill: Neither shopping cart items nor the recipient has Cost Center! Assigning Global CC!");
                    shopApplCostCenterId = new Guid("816361E3-13E6-4B44-96A9-FB44C63A8E36");
                }

                // This also runs for address delivery when the block was entered because the cost
                // center was missing, but a location filled in that way is ignored below because
                // of the IsDeliveryToAddress test.
                if (applLocationId == Guid.Empty)
                {
                    applLocationId = recipientUserLocationId;
                }
            }

            // These attributes go on the self-service order item part of the object. Both
            // timestamps are taken in UTC when the order is filled.
            orderObj[PortalConsts.SelfServiceOrderItemClassBase]["ICACostCenter"] =
                shopApplCostCenterId;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.RequestorAttributeName] = requestorId;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.RequestForAttributeName] =
                orderRecipientId;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase]["Type"] = orderType;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.ReasonAttributeName] = info.Reason;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.StateChangedDateAttributeName] =
                DateTime.UtcNow;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase]["submittedDate"] =
                DateTime.UtcNow;

            // Address fields are copied only when they are non-empty, and the country only when it
            // is zero or more, so unset values do not overwrite what the object already holds.
            if (!string.IsNullOrEmpty(info.DeliveryStreet))
            {
                orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryStreetAttributeName] =
                    info.DeliveryStreet;
            }

            if (!string.IsNullOrEmpty(info.DeliveryZIP))
            {
                orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryZIPAttributeName] =
                    info.DeliveryZIP;
            }

            if (!string.IsNullOrEmpty(info.DeliveryCity))
            {
                orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryCityAttributeName] =
                    info.DeliveryCity;
            }

            if (info.DeliveryCountry >= 0)
            {
                orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryCountryAttributeName] =
                    info.DeliveryCountry;
            }

            // For delivery to a location, the location's address replaces any address fields
            // copied above. If the location row is not found, the values from the request remain.
            if (applLocationId != Guid.Empty && !info.IsDeliveryToAddress)
            {
                orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryLocationAttributeName] =
                    applLocationId;

                DataTable locationTable = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.LocationClassBase),
                    $@"Country AS {PortalConsts.DeliveryCountryAttributeName}, 
                      T(SPSAddressClassBase).ZIP AS {PortalConsts.DeliveryZIPAttributeName}, 
                      T(SPSAddressClassBase).City AS {PortalConsts.DeliveryCityAttributeName}, 
                      T(SPSAddressClassBase).Street AS {PortalConsts.DeliveryStreetAttributeName}",
                    $"ID='{applLocationId}'");

                if (locationTable.DataSet.Tables[0].Rows.Count > 0)
                {
                    DataRow locationRow = locationTable.DataSet.Tables[0].Rows[0];
                    orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryStreetAttributeName] =
                        locationRow[PortalConsts.DeliveryStreetAttributeName];
                    orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryZIPAttributeName] =
                        locationRow[PortalConsts.DeliveryZIPAttributeName];
                    orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryCityAttributeName] =
                        locationRow[PortalConsts.DeliveryCityAttributeName];
                    // A missing or non-numeric country on the location is stored as 0.
                    orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryCountryAttributeName] =
                        Valnonex.Common.ConvertHelper.ParseInt(
                            locationRow[PortalConsts.DeliveryCountryAttributeName],
                            0);
                }
            }

            // This writes back into the caller's info object: for non-address delivery,
            // DeliveryUserID defaults to the recipient.
            if (info.DeliveryUserID == Guid.Empty && !info.IsDeliveryToAddress)
            {
                info.DeliveryUserID = orderRecipientId;
            }

            if (info.DeliveryUserID != Guid.Empty)
            {
                orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.DeliveryRecipientAttributeName] =
                    info.DeliveryUserID;
            }

            // The common part receives the recipient's OU and location, not the delivery location,
            // along with the resolved cost center. Empty recipient values leave the existing
            // attributes as they are.
            if (recipientUserOU != Guid.Empty)
            {
                orderObj[PortalConsts.CommonClassBase][PortalConsts.OUAttributeName] = recipientUserOU;
            }

            if (shopApplCostCenterId != Guid.Empty)
            {
                orderObj[PortalConsts.CommonClassBase]["CostCenter"] = shopApplCostCenterId;
            }

            if (recipientUserLocationId != Guid.Empty)
            {
                orderObj[PortalConsts.CommonClassBase][PortalConsts.LocationAttributeName] = recipientUserLocationId;
            }

            // Every filled order starts as OrderPendingApproval, which is the only state
            // WithdrawOrder accepts.
            orderObj[PortalConsts.CommonClassBase][PortalConsts.State] = (int) OrderState.OrderPendingApproval;
        }

        /// <summary>
        /// Calculates the Order costs.
        /// </summary>
        /// <param name="infoList">The info list.</param>
        /// <returns></returns>
        public static OrderCostsInfo CalculateCosts(CalculationInfo[] infoList)
        {
            // Adds up hire, purchase, installation and recurring totals across items. Items marked
            // as additional services are skipped. When an item does not consider additional
            // installation costs, its additional fields are zeroed on the caller's CalculationInfo
            // object itself, not on a copy.
            OrderCostsInfo result = new OrderCostsInfo();
            foreach (CalculationInfo calcInfo in infoList)
            {
                if (calcInfo.IsAdditionalService)
                {
                    continue;
                }

                if (!calcInfo.ConsiderAdditionalInstallationCosts)
                {
                    calcInfo.AdditionalInstallationCharge = decimal.Zero;
                    calcInfo.AdditionaAmount = decimal.Zero;
                    calcInfo.AdditionalServiceAmount = decimal.Zero;
                }

                // Example: OrderAmount 2 and PaymentAmount 10.5 give a fullPrice of 21, which is
                // added to TotalHire and then passed on as the item's main price.
                decimal fullPrice = (decimal) calcInfo.OrderAmount * calcInfo.PaymentAmount;
                result.TotalHire += fullPrice;
                switch (calcInfo.ChargeType)
                {
                    // Flatrate adds the additional installation charge once per ordered unit. For
                    // example, a charge of 5 with OrderAmount 2 adds 10 to TotalInstallationCosts.
                    case InstallationCharge.Flatrate:
                        result.TotalInstallationCosts += (calcInfo.AdditionalInstallationCharge *
                                                          calcInfo.OrderAmount);
                        break;
                    case InstallationCharge.Price:
                        // In Price mode the additional service is costed like an item of its own:
                        // AdditionaAmount × AdditionalServiceAmount × OrderAmount, for example 3 ×
                        // 2 × 2 = 12. It is then routed by the additional service's own payment
                        // method and cycle.
                        decimal additionalServiceFullPrice = calcInfo.AdditionaAmount *
                                                             calcInfo.AdditionalServiceAmount *
                                                             calcInfo.OrderAmount;
                        CalcPaymentCosts(calcInfo, ref result, additionalServiceFullPrice, true);
                        break;
                }

                // The main price is routed after any additional service, so both calls add into
                // the same result.
                CalcPaymentCosts(calcInfo, ref result, fullPrice, false);
            }

            // Rounding happens once, after all items, using Math.Round's default to-even midpoint
            // rule for decimals (2.345 becomes 2.34, 2.355 becomes 2.36). Per-item sums are
            // therefore never rounded on their own.
            result.AnnualRecurringCosts = Math.Round(result.AnnualRecurringCosts, 2);
            result.MonthlyRecurringCosts = Math.Round(result.MonthlyRecurringCosts, 2);
            result.QuarterlyRecurringCosts = Math.Round(result.QuarterlyRecurringCosts, 2);
            result.SemiAnnualRecurringCosts = Math.Round(result.SemiAnnualRecurringCosts, 2);
            result.TotalHire = Math.Round(result.TotalHire, 2);
            result.TotalInstallationCosts = Math.Round(result.TotalInstallationCosts, 2);
            result.TotalPurchase = Math.Round(result.TotalPurchase, 2);

            return result;
        }

        /// <summary>
        /// Calculates the Order costs.
        /// </summary>
        /// <param name="calcInfo">The calc info.</param>
        /// <param name="result">The result.</param>
        /// <param name="fullPrice">The full price.</param>
        /// <param name="isAdditionalService">if set to <c>true</c> [is additional service].</param>
        private static void CalcPaymentCosts(CalculationInfo calcInfo, ref OrderCostsInfo result, decimal fullPrice,
            bool isAdditionalService)
        {
            // The flag picks which payment method and cycle on calcInfo drive the routing, so one
            // item can be costed once for its additional service and once for itself.
            PaymentMethod paymentMethod = isAdditionalService
                ? calcInfo.AdditionalServicePaymentMethod
                : calcInfo.CalculationPaymentMethod;
            PaymentCycle paymentCycle = isAdditionalService
                ? calcInfo.AdditionalServicePaymentCycle
                : calcInfo.CalculationPaymentCycle;
            // A price of zero or less adds only the surcharge to TotalPurchase, whatever the
            // payment method.
            if (fullPrice <= decimal.Zero)
            {
                result.TotalPurchase += calcInfo.Surcharge;
            }
            else
            {
                switch (paymentMethod)
                {
                    // A one-time additional service counts as installation cost and gets no
                    // surcharge. A one-time main item counts as purchase, with the surcharge
                    // added.
                    case PaymentMethod.OneTimePayment:
                        if (isAdditionalService)
                        {
                            result.TotalInstallationCosts += fullPrice;
                        }
                        else
                        {
                            result.TotalPurchase += fullPrice;
                            result.TotalPurchase += calcInfo.Surcharge;
                        }

                        break;
                    case PaymentMethod.RecurringPayment:
                        // For recurring payments the surcharge is added into the amount before it
                        // goes into a cycle bucket. For example, 21 plus a surcharge of 1 adds 22
                        // to MonthlyRecurringCosts. A cycle or method not listed here adds
                        // nothing.
                        fullPrice += calcInfo.Surcharge;
                        switch (paymentCycle)
                        {
                            case PaymentCycle.Montly:
                                result.MonthlyRecurringCosts += fullPrice;
                                break;
                            case PaymentCycle.Quartely:
                                result.QuarterlyRecurringCosts += fullPrice;
                                break;
                            case PaymentCycle.Biannual:
                                result.SemiAnnualRecurringCosts += fullPrice;
                                break;
                            case PaymentCycle.Annual:
                                result.AnnualRecurringCosts += fullPrice;
                                break;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Updates the order total cost.
        /// </summary>
        /// <param name="orderId">The order id.</param>
        /// <exception cref="System.ArgumentNullException">orderId</exception>
        public static void UpdateOrderTotalCost(Guid orderId)
        {
            // Recalculates the order in the default currency and writes the total only if it
            // differs from the stored OrderTotalAmount. A missing order produces a warning, not an
            // exception.
            if (orderId == Guid.Empty)
            {
                throw new ArgumentNullException("orderId");
            }

            string currencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
            OrderCostsInfo costsInfo =
                RecalculateOrder(new RecalculateOrderInfo()
                {
                    OrderObjectId = orderId,
                    ConsiderOnlyCurrentUserApprovals = false,
                    CostsCurrencyCode = currencyCode
                });

            // The stored total is read first so that an unchanged total causes no fragment update.
            DataTable orderTable = FragmentRequestBase.SimpleLoad(PortalConsts.OrderClassBaseID,
                "ID,OrderTotalAmount,OrderTotalAmount__CC",
                string.Format("[Expression-ObjectID] = '{0}'", orderId));
            if (orderTable.Rows.Count > 0)
            {
                DataRow row = orderTable.Rows[0];
                decimal costsSum = Valnonex.Common.ConvertHelper.ParseDecimal(
                    row["OrderTotalAmount"], decimal.Zero);
                // Only the amount is compared; when it matches, the stored currency code is left
                // as it is even if it differs from the default currency.
                if (costsSum == costsInfo.Total)
                {
                    return;
                }

                // The fragment is loaded by the ID read from the row, not by the object id, and
                // only the two total columns are written.
                SPSFragment orderFragment = FragmentRequest.GetSPSFragment(PortalConsts.OrderClassBaseID,
                    (Guid) row["ID"],
                    "OrderTotalAmount,OrderTotalAmount__CC");

                orderFragment["OrderTotalAmount"] = costsInfo.Total;
                orderFragment["OrderTotalAmount__CC"] = currencyCode;
                orderFragment.Update();
            }
            else
            {
                LogHelper.WriteFormat(LogType.WARN,
                    string.Format("Order total costs were not updated, Order with ID = {0} is not found", orderId));
            }
        }

        /// <summary>
        /// Recalculates the order.
        /// </summary>
        /// <param name="recalculateOrderInfo">The calculate order information.</param>
        /// <returns></returns>
        public static OrderCostsInfo RecalculateOrder(RecalculateOrderInfo recalculateOrderInfo)
        {
            // Bookings and all their cost sets are loaded before the order type is known. The type
            // only decides which set is returned.
            var bookings = BookingsRequest.GetBookings(new BookingsRequestInfo()
            {
                OrderObjectId = recalculateOrderInfo.OrderObjectId,
                ConsiderOnlyCurrentUserApprovals = recalculateOrderInfo.ConsiderOnlyCurrentUserApprovals,
                CostsCurrencyCode = recalculateOrderInfo.CostsCurrencyCode
            });
            OrderType orderType = (OrderType) recalculateOrderInfo.OrderType;
            // When the caller does not give a type, it is read from the order item's Type
            // attribute. A missing row or a value that does not parse becomes Unknown or 0 and
            // ends up in the default branch.
            if (orderType == OrderType.Unknown)
            {
                DataTable orderRows =
                    FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.SelfServiceOrderItemClassBase),
                        "Type",
                        $"[Expression-ObjectID]='{recalculateOrderInfo.OrderObjectId}'");
                if (orderRows.Rows.Count > 0)
                {
                    orderType = (OrderType) Valnonex.Common.ConvertHelper.ParseInt(orderRows.Rows[0]["Type"], 0);
                }
            }

            // Uninstall, Repair and Rebook each have their own cost set. Any other type, including
            // Unknown, returns the install costs.
            switch (orderType)
            {
                case OrderType.Uninstall:
                    return bookings.UninstallCosts;
                case OrderType.Repair:
                    return bookings.RepairCosts;
                case OrderType.Rebook:
                    return bookings.RebookCosts;
                default:
                    return bookings.InstallCosts;
            }
        }

        /// <summary>
        /// Recalculates the order.
        /// </summary>
        /// <param name="orderId">The order id.</param>
        /// <returns></returns>
        [Obsolete("Use RecalculateOrder(RecalculateOrderInfo)")]
        public static OrderCostsInfo RecalculateOrder(Guid orderId)
        {
            // This overload sets only the order id and the approvals flag; the currency code and
            // order type keep whatever defaults RecalculateOrderInfo gives them.
            return RecalculateOrder(new RecalculateOrderInfo()
            {
                OrderObjectId = orderId,
                ConsiderOnlyCurrentUserApprovals = false
            });
        }

        /// <summary>
        /// Gets the child bookings.
        /// </summary>
        /// <param name="serviceBookingId">The service booking id.</param>
        /// <param name="bookingObjId">The booking object id.</param>
        /// <returns></returns>
        private static System.Collections.Generic.List<Guid> GetBookingWithChildIDs(Guid serviceBookingId,
            Guid bookingObjId, string idColumnName)
        {
            // An empty filter string means only the id-hierarchy condition is applied.
            return GetBookingWithChildIDs(serviceBookingId, bookingObjId, idColumnName, string.Empty);
        }

        /// <summary>
        /// Gets the IDs of booking with child ones or empty list if passed IDs were incorrect.
        /// </summary>
        /// <param name="serviceBookingId">The service booking id.</param>
        /// <param name="bookingObjId">The booking object id.</param>
        /// <param name="idColumnName">Name of the id column.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        private static System.Collections.Generic.List<Guid> GetBookingWithChildIDs(Guid serviceBookingId,
            Guid bookingObjId, string idColumnName, string filter)
        {
            // If both ids are empty there is nothing to match, and an empty list is returned
            // without querying.
            if (serviceBookingId == Guid.Empty && bookingObjId == Guid.Empty)
            {
                return new System.Collections.Generic.List<Guid>();
            }

            System.Collections.Generic.List<Guid> returnList = new System.Collections.Generic.List<Guid>();
            Guid serviceBookingTypeId =
                SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase");
            // serviceBookingId takes precedence over bookingObjId. The condition matches the
            // booking itself, its children and its grandchildren by ID or by object id. For
            // example, for booking A with child B and grandchild C, all three match, but a
            // great-grandchild does not.
            System.Collections.Generic.List<string> filters =
                new System.Collections.Generic.List<string>()
                {
                    serviceBookingId != Guid.Empty
                        ? string.Format(
                            "(ID = '{0}' OR ParentBooking = '{0}' OR ParentBooking.ParentBooking = '{0}')",
                            serviceBookingId)
                        : string.Format(
                            "([Expression-ObjectID] = '{0}' OR ParentBooking.[Expression-ObjectID] = '{0}' OR ParentBooking.ParentBooking.[Expression-ObjectID] = '{0}')",
                            bookingObjId)
                };
            if (!string.IsNullOrEmpty(filter))
            {
                filters.Add(filter);
            }

            // idColumnName is selected under the alias ID, so callers can collect a column other
            // than the booking's ID while the row reader below stays the same.
            FragmentRequestBase selectRequest = new FragmentRequestBase(serviceBookingTypeId,
                ColumnSelectOption.None, idColumnName + " as ID")
            {
                Where = string.Join(" AND ", filters.ToArray())
            };

            selectRequest.Load();
            // Rows whose selected column is empty or not a GUID are dropped, so the list holds
            // only non-empty ids, in the order the query returned them.
            returnList.AddRange(
                selectRequest.DataSet.Tables[0].Rows.Cast<DataRow>()
                    .Select(row => Valnonex.Common.ConvertHelper.ParseGuid(row["ID"], Guid.Empty))
                    .Where(bookingId => bookingId != Guid.Empty));
            return returnList;
        }

        /// <summary>
        /// Updates the service booking order amount.
        /// </summary>
        /// <param name="serviceBookingID">The service booking ID.</param>
        /// <param name="orderAmount">The order amount.</param>
        /// <returns>True if update successfully</returns>
        [Obsolete("ServiceBooking object does not have OrderAmount attribute")]
        public static bool UpdateServiceBookingOrderAmount(Guid serviceBookingID, int orderAmount)
        {
            // The lock on _lockObject serializes concurrent calls in this process. Each booking in
            // the hierarchy is loaded and updated one at a time, so a failure partway leaves the
            // earlier bookings already updated.
            lock (_lockObject)
            {
                System.Collections.Generic.List<Guid> bookingFragments =
                    GetBookingWithChildIDs(serviceBookingID, Guid.Empty, "ID");

                foreach (Guid bookingFragmentID in bookingFragments)
                {
                    SPSFragment bookingFragment = FragmentRequest.GetSPSFragment(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase"),
                        bookingFragmentID);
                    bookingFragment[PortalConsts.OrderAmountColumn] = orderAmount;
                    ((SPSDataRelationBase) bookingFragment).Update();
                }
            }

            // True is returned whenever no exception was thrown; failures come out as exceptions,
            // never as false.
            return true;
        }

        /// <summary>
        /// Updates the order bookings count. Added back compatibility.
        /// </summary>
        /// <param name="serviceBookingID">The service booking ID.</param>
        /// <param name="orderAmount">The order amount.</param>
        /// <param name="orderObjectId">The order object Id.</param>
        [Obsolete("Use UpdateServiceBookingOrderAmount(Guid, int)")]
        public static void UpdateServiceBookingOrderAmount(Guid serviceBookingID, int orderAmount, Guid orderObjectId)
        {
            UpdateServiceBookingOrderAmount(serviceBookingID, orderAmount);
        }

        /// <summary>
        /// Withdraws the order.
        /// </summary>
        /// <param name="orderID">The order ID.</param>
        /// <param name="comments">The comments.</param>
        public static void WithdrawOrder(Guid orderID, string comments)
        {
            // HTML comments are turned into plain text once, so the bookings, the order reason,
            // the approval tasks and the change withdrawals all receive the same plain text.
            if (Valnonex.Common.Html.HtmlConverter.IsHtml(comments))
            {
                comments = Valnonex.Common.Html.HtmlConverter.ConvertHtmlToPlainText(comments);
            }

            SPSObject orderObj = ObjectRequest.GetSPSObject(PortalConsts.OrderTypeID,
                orderID);

            // A missing or unparsable state counts as OrderPendingApproval, so such an order can
            // be withdrawn. Any other state stops the withdrawal before anything is written.
            var commonState = Valnonex.Common.ConvertHelper.ParseInt(orderObj[PortalConsts.CommonClassBase][PortalConsts.State], (int)OrderState.OrderPendingApproval);
            if (commonState != (int)OrderState.OrderPendingApproval)
            {
                throw new InvalidOperationException("Order cannot be withdrawn as it was already approved");
            }

            var currentUserFragmentID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // When there is no interactive user fragment, the requestor and recipient check is
            // skipped and anyone reaching this point may withdraw the order.
            if (currentUserFragmentID != Guid.Empty)
            {
                if (currentUserFragmentID != Valnonex.Common.ConvertHelper.ParseGuid(orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.RequestorAttributeName], Guid.Empty)
                    && currentUserFragmentID != Valnonex.Common.ConvertHelper.ParseGuid(orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.RequestForAttributeName], Guid.Empty))
                {
                    throw new InvalidOperationException("Withdraw operation is available only for Requestor or Recipient of the Order");
                }
            }

            // Bookings of the order are marked Withdrawn and given the comment first. Their common
            // state, then the order's state and reason, follow as separate updates.
            UpdateWithdrawComments(comments,
                $"Order.[Expression-ObjectID] = '{orderID}'");

            // The filter reaches bookings through their Order reference, so only bookings of this
            // order change state.
            UpdateBookingsState(
                $"T(SvcServiceBookingClassBase).Order.[Expression-ObjectID] = '{orderID}'",
                OrderState.WithdrawnAwaitingApproval);

            orderObj[PortalConsts.CommonClassBase][PortalConsts.State] = (int)OrderState.WithdrawnAwaitingApproval;
            orderObj[PortalConsts.SelfServiceOrderItemClassBase][PortalConsts.ReasonAttributeName] = comments;
            orderObj.Update();

            // After the order is saved, its approval tasks are closed with the same comments. Then
            // each active activity linked to the order's bookings is handed to the callback.
            talnerex.Portal.BizLayer.Approval.ApprovalTask.CloseWithdrawOrderApprovalTasks(orderID, comments);
            ProcessActiveActivitiesRelatedToBookingsWorkflow(new [] {orderID}, true, (typeId, objectId) =>
            {
                // Change requests are withdrawn with the comments as reason. Tasks are closed with
                // reason 411 and activity action 20. Activities of any other type are left as they
                // are. The services are resolved again for each activity.
                if (typeId == SVMConst.ChangeRequestTypeId)
                {
                    WithdrawInfo withdrawInfo = new WithdrawInfo()
                        {ObjectId = objectId, Reason = comments};

                    var withdrawService = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<IChangeService>();
                    withdrawService.Withdraw(withdrawInfo);
                }
                else if (typeId == SVMConst.TaskTypeId)
                {
                    var closeInfo = new CloseTicketInfo()
                    {
                        Id = objectId,
                        Reason = 411,
                        ActivityAction = 20
                    };
                    var closeService = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<ITaskService>();
                    closeService.Close(closeInfo);
                }
            });
        }

        /// <summary>
        /// Updates the withdraw comments.
        /// </summary>
        /// <param name="comments">The comments.</param>
        /// <param name="whereExpression">The where expression.</param>
        private static void UpdateWithdrawComments(string comments, string whereExpression)
        {
            // Sets the approval, provisioning, acceptance and accounting status columns to
            // ApprovalStatus.Withdrawn, stamps the approved date with the current UTC time and
            // stores the comment, for every service booking matching whereExpression, in one
            // update command.
            UpdateQueryCommand command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,
                PortalConsts.ApprovalStatusColumn + ", " +
                PortalConsts.ProvisioningStatusColumn + ", " +
                PortalConsts.AcceptanceStatusColumn + ", " +
                PortalConsts.AccountingStatusColumn + ", " +
                PortalConsts.ApprovedDateColumn + ", " +
                PortalConsts.CommentColumn,
                string.Format("{0} as {1}, ", (int) ApprovalStatus.Withdrawn, PortalConsts.ApprovalStatusColumn) +
                string.Format("{0} as {1}, ", (int) ApprovalStatus.Withdrawn,
                    PortalConsts.ProvisioningStatusColumn) +
                string.Format("{0} as {1}, ", (int) ApprovalStatus.Withdrawn,
                    PortalConsts.AcceptanceStatusColumn) +
                string.Format("{0} as {1}, ", (int) ApprovalStatus.Withdrawn,
                    PortalConsts.AccountingStatusColumn) +
                $"{Valnonex.Common.AsqlHelper.PrepareDateTime(DateTime.UtcNow, true)} as {PortalConsts.ApprovedDateColumn}, @comments as {PortalConsts.CommentColumn}",
                whereExpression);
            // The comment is bound as the @comments text parameter, not formatted into the
            // expression, so quotes in user text do not change the statement.
            command.AsqlParameters.Add("@comments", talnerex.SPS.DataLayer.Query.AttributeType.TextType, comments);
            command.Execute();
        }

        /// <summary>
        /// Updates the bookings state.
        /// </summary>
        /// <param name="whereExpression">The where expression.</param>
        /// <param name="bookingState">State of the booking.</param>
        private static void UpdateBookingsState(string whereExpression, OrderState bookingState)
        {
            // A blank filter returns without running the update, so an empty expression can never
            // touch every row.
            if (string.IsNullOrWhiteSpace(whereExpression)) return;

            // The update runs on the common class base, so the state attribute changes on every
            // object matching the filter, not just on one fragment.
            UpdateQueryCommand command = new UpdateQueryCommand(PortalConsts.CommonClassBaseID,
                PortalConsts.StateAttributeName,
                string.Format("{0} as {1}", (int) bookingState, PortalConsts.StateAttributeName), whereExpression);
            command.Execute();
        }
    }
}
