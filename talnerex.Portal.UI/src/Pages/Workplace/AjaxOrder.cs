/*
 * Serves static methods that client script calls directly (marked AjaxMethod, with no session
 * state) for order and booking work: delivery addresses, bookings that depend on other bookings,
 * custom approval forms, withdrawal, accept and deny, reminders and rating. Most methods turn
 * their string arguments into Guids or ints and stop early, returning null or an empty array, when
 * nothing parses. They then either query the data layer with FragmentRequestBase.SimpleLoad and
 * expression strings, or forward the request to the order services through PortalServices or
 * GenericServiceFactory.ExecuteRest. Several reads run inside an SpsBizLogicSecurityContext scope.
 * The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Ajax;
using System.Data;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Security;
using Valnonex.Common.Html;

namespace talnerex.Portal.UI.Pages.Workplace {
    public class AjaxOrder {
        /// <summary>
        /// Gets the delivery address of a location or of a recipient's location as name/value pairs
        /// </summary>
        /// <param name="idWrapper">object id and its kind ("location" or "recipient")</param>
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static string[][] GetDeliveryInformation(string[] idWrapper) {
            // Stays null, and is returned as null, when the id is not a Guid or the lookup does
            // not give exactly one row.
            string[][] deliveryLocations = null;
            // The request must have exactly two entries: [0] is the object id and [1] is its kind.
            if (idWrapper == null || idWrapper.Length != 2) {
                throw new System.ArgumentException("Incorrect request parameter", "Checkout");
            }

            if (ConvertHelper.IsGuid(idWrapper[0])) {
                DataTable locationDataTable = null;
                Guid objectId = new Guid(idWrapper[0]);
                // Only "location", in any case, reads the location directly. Any other kind string
                // is loaded as a user id, but only "recipient" later adds the LocationID pair.
                if (idWrapper[1].Equals("location", StringComparison.InvariantCultureIgnoreCase)) {
                    locationDataTable = GetDeliveryDataTable(objectId, false);
                }
                else {
                    locationDataTable = GetDeliveryDataTable(objectId, true);
                }

                // Zero rows or several rows both give null rather than a partial address.
                if (locationDataTable != null && locationDataTable.Rows.Count == 1) {
                    DataRow row = locationDataTable.Rows[0];
                    List<string[]> deliveryLocationsAsList = new List<string[]>();

                    if (idWrapper[1].Equals("recipient", StringComparison.InvariantCultureIgnoreCase)) {
                        // For a recipient the location id comes first, so the result has five
                        // pairs, for example ["LocationID", id], ["Street", ...], ["Zip", ...],
                        // ["City", ...], ["Country", ...]. A location request gets only the last
                        // four.
                        deliveryLocationsAsList.Add(new string[] { "LocationID", row["DeliveryLocationID"].ToString() });
                    }
                    
                    deliveryLocationsAsList.Add(new string[] { "Street", row["DeliveryStreet"].ToString() });
                    deliveryLocationsAsList.Add(new string[] { "Zip", row["DeliveryZip"].ToString() });
                    deliveryLocationsAsList.Add(new string[] { "City", row["DeliveryCity"].ToString() });
                    deliveryLocationsAsList.Add(new string[] { "Country", row["DeliveryCountry"].ToString() });

                    deliveryLocations = deliveryLocationsAsList.ToArray();
                }
            }
            return deliveryLocations;
        }

        /// <summary>
        /// Both branches alias their columns to the same Delivery* names, so the caller reads one
        /// row shape. A recipient is resolved through the user's Location reference, while a
        /// location is read from its own address fields.
        /// </summary>
        private static DataTable GetDeliveryDataTable(Guid objectID, bool isRecipientID) {
            DataTable dt = null;
            if (isRecipientID) {
                using (new SpsBizLogicSecurityContext()) {
                    dt = FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                        @"T(SPSCommonClassBase).Location.T(SPSAddressClassBase).Street as DeliveryStreet,
						T(SPSCommonClassBase).Location.T(SPSAddressClassBase).Zip as DeliveryZip,
						T(SPSCommonClassBase).Location.T(SPSAddressClassBase).City as DeliveryCity,
						T(SPSCommonClassBase).Location.Country as DeliveryCountry,
						T(SPSCommonClassBase).Location.ID as DeliveryLocationID", 
                        string.Format("ID = '{0}'", objectID));
                }
            }
            else {
                using (new SpsBizLogicSecurityContext()) {
                    dt = FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SPSLocationClassBase"),
                        @"T(SPSAddressClassBase).Street as DeliveryStreet,
						T(SPSAddressClassBase).Zip as DeliveryZip,
						T(SPSAddressClassBase).City as DeliveryCity,
						Country as DeliveryCountry,
						ID as DeliveryLocationID",
                        string.Format("ID = '{0}'", objectID));
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns one string array per selected booking that other bookings require: [bookingId,
        /// serviceName, recipientName, relatedId1, relatedName1, relatedId2, relatedName2, ...].
        /// For example, if A is required by B and C, the entry is ["A", "Svc A", "Recipient", "B",
        /// "Svc B", "C", "Svc C"].
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static string[][] GetBookingsWhereSelectedIsRequired(string[] bookings, bool forCostCenterDecider) {
            List<Guid> bookingIds = PageHelper.ParseStringArrayToGuids(bookings);
            // Null when no argument parses as a Guid, but an empty array when the service reports
            // no relations.
            if (bookingIds.Count == 0) return null;

            List<string[]> bookingsWithRelated = new List<string[]>();

            Dictionary<Guid, List<Guid>> bookingRelations = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, Dictionary<Guid, List<Guid>>>(
                svc => svc.GetBookingsWhereCurrentIsRequired(new RelatedBookingsRequestInfo { BookingIds = bookingIds.ToArray(), UserIsCostCenterDecider = forCostCenterDecider, CheckRelated = true }));

            if (bookingRelations != null && bookingRelations.Count > 0) {
                // Builds the union of the selected ids and every related id, skipping duplicates,
                // so all names can be fetched in one GetBookings call.
                List<Guid> allBookingsId = new List<Guid>();
                allBookingsId.AddRange(bookingIds);
                foreach (KeyValuePair<Guid, List<Guid>> pair in bookingRelations) {
                    foreach (Guid id in pair.Value) {
                        if (!allBookingsId.Contains(id)) {
                            allBookingsId.Add(id);
                        }
                    }
                }

                // Additional services and hidden bookings are excluded from this load, so any id
                // not returned here is dropped from the output below.
                BookingsResponseInfo response = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(
                    svc => svc.GetBookings(new BookingsRequestInfo { 
                        WhereExpression = AsqlHelper.BuildInCondition("[Expression-ObjectID]", allBookingsId), 
                        LoadChildren = false, 
                        LoadDeclineReasons = false, 
                        ExcludeAdditionalServices = true,
                        IncludeHidded = false
                    }));

                foreach (KeyValuePair<Guid, List<Guid>> bookingRelation in bookingRelations) {
                    // Relations with a null or empty list yield no entry at all.
                    if (bookingRelation.Value != null && bookingRelation.Value.Count > 0) {
                        List<string> tempList = new List<string>();

                        ServiceBookingInfo booking = response.Bookings.ToList().Find(b => b.ObjectID == bookingRelation.Key);
                        // If the selected booking itself was not loaded, its whole entry is
                        // skipped, related bookings included.
                        if (booking != null) {
                            tempList.Add(bookingRelation.Key.ToString());
                            tempList.Add(booking.ServiceName);
                            tempList.Add(booking.RecipientName);

                            foreach (Guid bookingWhereCurrentRequired in bookingRelation.Value) {
                                ServiceBookingInfo relatedBooking = response.Bookings.ToList().Find(b2 => b2.ObjectID == bookingWhereCurrentRequired);
                                // A related booking that was not loaded is left out, so an entry
                                // can hold fewer id/name pairs than the relation list.
                                if (relatedBooking != null) {
                                    tempList.Add(bookingWhereCurrentRequired.ToString());
                                    tempList.Add(relatedBooking.ServiceName);
                                }
                            }
                            bookingsWithRelated.Add(tempList.ToArray());
                        }
                    }
                }
            }

            return bookingsWithRelated.ToArray();
        }

        /// <summary>
        /// Serializable result row for the client. ObjectId comes from the ObjID column,
        /// DialogControl is the ContentUserControl of the task's custom form page, and BookingName
        /// is "BookingID - service name".
        /// </summary>
        [Serializable]
        public class ApprovalTaskCustomForm {
            public Guid TypeId { get; set; }
            public Guid ObjectId { get; set; }
            public string DialogControl { get; set; }
            public string BookingName { get; set; }
        }

        /// <summary>
        /// Works in three steps. It collects the active approval tasks assigned to the user for
        /// each order. It then reads the custom form page type and control of those tasks. Finally
        /// it loads the bookings whose simple or regular service form has one of those types and
        /// that belong to one of the collected tasks.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static ApprovalTaskCustomForm[] GetApprovedOrdersCustomForms(string[] orderIds, string[] bookingIds) {
            List<Guid> ids = PageHelper.ParseStringArrayToGuids(orderIds);
            List<Guid> taskIds = new List<Guid>();
            List<ApprovalTaskCustomForm> forms = new List<ApprovalTaskCustomForm>();

            foreach (Guid id in ids) {
                Guid[] tasksIds = PortalServices.GetApprovalWorkflowService().GetOrderActiveApprovalTasksAssignedToUser(id);
                // Orders with no active tasks for the user add nothing.
                if (tasksIds.Length > 0) {
                    taskIds.AddRange(tasksIds);
                }
            }

            // With no tasks nothing is queried and an empty array is returned.
            if (taskIds.Count > 0) {
                DataTable tasks = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SVCApprovalTaskClassBase"),
                    string.Format("CustomFormPage.ObjectType as ObjectType, CustomFormPage.ContentUserControl as ContentUserControl"),
                    string.Format("{0} AND CustomFormPage IS NOT NULL", AsqlHelper.BuildInCondition("[Expression-ObjectID]", taskIds)));

                Dictionary<Guid, string> types = new Dictionary<Guid, string>();
                foreach (DataRow row in tasks.Rows) {
                    Guid objTypeId = (Guid)row["ObjectType"];
                    // When several tasks share a form type, the first row's control is kept and
                    // later ones are ignored.
                    if (!types.ContainsKey(objTypeId)) {
                        types.Add(objTypeId, row["ContentUserControl"].ToString());
                    }
                }

                // Only tasks with a non-null CustomFormPage produced rows, so this can be empty
                // even when tasks exist.
                if (types.Count > 0) {
                    // {3} is an optional "ID IN (...) AND " filter, used only when bookingIds is
                    // non-empty. {0} and {4} match the form types on the regular or the simple
                    // form. {1} limits the subquery to the collected tasks, and {2} is the literal
                    // 0 for ApprovalStatus. COALESCE prefers the simple service form's id and type
                    // when both forms exist.
                    tasks = FragmentRequestBase.SimpleLoad(
                        SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase"),
                        string.Format("COALESCE(SimpleServiceForm.ID, ServiceForm.UsedInType) as ObjID, BookingID + ' - ' + Service.Name as BookingName, " +
                            "COALESCE(SimpleServiceForm.TypeId, ServiceForm.TypeID) as FormTypeId"),
                        string.Format("{3} (SimpleServiceForm IS NOT NULL OR ServiceForm IS NOT NULL) AND ({0} OR {4}) AND " +
                            "EXISTS(SUBQUERY(SVCApprovalTaskClassBase AS A, A.ID, A.Bookings.ID = base.ID AND {1})) AND ApprovalStatus = {2}",
                            AsqlHelper.BuildInCondition("ServiceForm.TypeID", types.Keys),
                            AsqlHelper.BuildInCondition("A.[Expression-ObjectID]", taskIds),
                            0,
                            bookingIds == null || bookingIds.Length == 0 ? String.Empty : AsqlHelper.BuildInCondition("ID", bookingIds) + " AND ",
                            AsqlHelper.BuildInCondition("SimpleServiceForm.TypeID", types.Keys)));
                    // The dialog control is looked up in types by the row's FormTypeId. ObjID is
                    // the simple form's id or the regular form's UsedInType.
                    forms.AddRange(tasks.Rows.Cast<DataRow>().Select(
                        row => new ApprovalTaskCustomForm
                        {
                            TypeId = (Guid)row["FormTypeId"],
                            DialogControl = types[(Guid)row["FormTypeId"]],
                            ObjectId = (Guid)row["ObjID"],
                            BookingName = row["BookingName"].ToString()
                        }));
                }
            }
            return forms.ToArray();
        }

        /// <summary>
        /// Returns the requested bookings that PrepareUninstallBookings did not return. For
        /// example, a request for [A, B] with the service returning [A, C] gives [B]. Returns null
        /// when nothing parses.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static Guid[] GetAlreadyReturnedBookings(string[] bookings, bool forCostCenterDecider) {
            List<Guid> bookingIds = PageHelper.ParseStringArrayToGuids(bookings);
            if (bookingIds.Count == 0) return null;

            Guid[] allBookingswithRelated = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, Guid[]>(
                svc => svc.PrepareUninstallBookings(new RelatedBookingsRequestInfo { BookingIds = bookingIds.ToArray(), UserIsCostCenterDecider = forCostCenterDecider, CheckRelated = true }));
            return bookingIds.Where(bookingId => !allBookingswithRelated.ToList().Contains(bookingId)).ToArray();
        }

        /// <summary>
        /// Gets ServiceID, ServiceName and the recipient of each booking, the values of one booking joined by ";;;".
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static string[] GetBookingsData(string[] bookings) {
            List<Guid> bookingIds = PageHelper.ParseStringArrayToGuids(bookings);
            // An empty array here, unlike the null returned by the two methods above.
            if (bookingIds.Count == 0) return new string[0];

            DataTable tasks = null;
            // we clear security context here, otherwise it breaks our logic in some cases
            // such as when user provided rights for specific services, but not recipients
            // security engine rebuilds query to hide all records which he has no rights for
            // in this case we will not receive recipient names which we are interested in
            using (new SpsBizLogicSecurityContext()) {
                // RecipientString takes the display expression configured for the user class and
                // wraps it in Consumer[...], so the name is formatted the same way as elsewhere.
                tasks = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                    string.Format( @"ServiceID as ServiceID, ServiceName As ServiceName, 
                    Consumer[{0}] as RecipientString",
                        SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")),
                    AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingIds));
            }

            List<string> result = new List<string>();
            if (tasks != null) {
                foreach (DataRow row in tasks.Rows) {
                    List<string> fields = new List<string>();
                    fields.Add(DataHelper.GetRowValue(row, "ServiceID"));
                    fields.Add(DataHelper.GetRowValue(row, "ServiceName"));
                    fields.Add(DataHelper.GetRowValue(row, "RecipientString"));

                    // One string per returned row, for example "svcId;;;Service name;;;Recipient".
                    // A value containing ";;;" would break client-side splitting.
                    result.Add(string.Join(";;;", fields.ToArray()));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the service names of the order's bookings that the current user must decide on.
        /// PassThrougHierarchy also visits each booking's ChildServices, so child service names are
        /// included in the flat list.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static string[] GetOrderBookingsAssignedForDecision(string strOrderId) {
            Guid orderId = ConvertHelper.ParseGuid(strOrderId, Guid.Empty);

            // An id that does not parse becomes Guid.Empty and yields an empty array without a
            // service call.
            if (orderId == Guid.Empty) return new string[0];
            List<string> bookingNames = new List<string>();
            using (new SpsBizLogicSecurityContext()) {
                BookingsResponseInfo results = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(
                    svc => svc.GetBookings(new BookingsRequestInfo {OrderObjectId = orderId, ConsiderOnlyCurrentUserApprovals = true, CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode, LoadDeclineReasons = false, LoadChildren = false}));
                talnerex.Portal.Common.Utility.Hierarchy.PassThrougHierarchy(results.Bookings, b => b.ChildServices, b => bookingNames.Add(b.ServiceName));
            }

            return bookingNames.ToArray();
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static string[] GetOrderTitles(string[] strOrderIds) {
            List<Guid> orderIds = PageHelper.ConvertStringsToGuidArray(strOrderIds);
            string[] orderTitles = new string[0];
            // With no parsable ids the empty array from above is returned.
            if (orderIds.Count > 0) {
                using (new SpsBizLogicSecurityContext()) {
                    orderTitles = Components.Order.GetOrderTitles(orderIds.ToArray());
                }    
            }

            return orderTitles;
        }

        // modifies service order amount.
        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static void UpdateServiceBookingOrderAmount(string orderIdString, string serviceBookingId, string orderAmount) {
            Guid bookingId = ConvertHelper.ParseGuid(serviceBookingId, Guid.Empty);
            Guid orderId = ConvertHelper.ParseGuid(orderIdString, Guid.Empty);
            int amount = ConvertHelper.ParseInt(orderAmount, 0);

            // An unparsable amount becomes 0 and is ignored, as is an invalid booking id. An
            // invalid order id is still passed on as Guid.Empty.
            if (amount > 0 && bookingId != Guid.Empty) {
                ISelfServiceOrder orderService = PortalServices.GetOrderService();
                orderService.UpdateServiceBookingOrderAmount(bookingId, amount, orderId);
            }
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static Guid GetUserCostCenter(string userIdString) {
            return Components.Order.GetUserCostCenter(userIdString);
        }

        #region Withdraw order methods

        /// <summary>
        /// Builds the withdrawal comment from a resource template filled with {0} the current user
        /// name, {1} the order or booking name and {2} the reason. A missing or empty template
        /// gives an empty comment.
        /// </summary>
        static string GetWithdrawComments(string resourseName, string name, string withdrawalReason) {
            string withdrawComments = string.Empty;
            string strTemplate = talnerex.SPS.WebUI.Resources.GRM.GetString(typeof(AjaxOrder), resourseName);
            if (!string.IsNullOrEmpty(strTemplate)) {
                withdrawComments = string.Format(strTemplate, SessionHelper.CurrentUserName, name, withdrawalReason);
                // Single quotes are doubled, so "it's" becomes "it''s".
                withdrawComments = withdrawComments.Replace("'", "''");
            }
            return withdrawComments;
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static void WithdrawOrder(string orderId, string orderName, string withdrawalReason) {
            // The comment is built before the id is checked, so an invalid id simply does nothing
            // after that.
            string comments = GetWithdrawComments("WithdrawOrderCommentsFormat", orderName, withdrawalReason);

            Guid orderID = ConvertHelper.ParseGuid(orderId, Guid.Empty);
            if (orderID != Guid.Empty) {
                RequestOrderOperation withdrawInfo = new RequestOrderOperation();
                withdrawInfo.ObjectId = orderID;
                withdrawInfo.Comments = comments;
                PortalServices.GetOrderService().WithdrawOrder(withdrawInfo);
            }
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static bool WithdrawBooking(string bookingId, string bookingName, string withdrawalReason) {
            bool result = false;
            string comments = GetWithdrawComments("WithdrawBookingCommentsFormat", bookingName, withdrawalReason);
            Guid id = ConvertHelper.ParseGuid(bookingId, Guid.Empty);
            if (id != Guid.Empty) {
                RequestOrderOperation withdrawInfo = new RequestOrderOperation();
                withdrawInfo.ObjectId = id;
                withdrawInfo.Comments = comments;
                // Stays false when the id does not parse, without calling the service.
                result = PortalServices.GetOrderService().WithdrawBooking(withdrawInfo);
            }
            return result;
        }
        #endregion

        #region Approve/Decline Orders and Bookings methods

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static void AcceptOrder(string orderIDValue, string rateValue, string comments) {
            Guid orderID = ConvertHelper.ParseGuid(orderIDValue, Guid.Empty);
            if (orderID != Guid.Empty) {
                RatingInfo rateInfo = new RatingInfo();
                rateInfo.Id = orderID;
                // The rate arrives as an enum member name and is converted by CastRatingItem,
                // which throws on an unknown name.
                rateInfo.Rate = CastRatingItem(rateValue);
                rateInfo.Comments = comments;
                PortalServices.GetOrderService().AcceptOrder(rateInfo);
            }
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static void DenyOrder(string orderIDValue, string rateValue, string comments) {
            Guid orderID = ConvertHelper.ParseGuid(orderIDValue, Guid.Empty);
            if (orderID != Guid.Empty) {
                RatingInfo rateInfo = new RatingInfo();
                rateInfo.Id = orderID;
                // The passed rate is ignored; a denial is always recorded as negative.
                rateInfo.Rate = RatingItem.negative;
                rateInfo.Comments = comments;
                PortalServices.GetOrderService().DenyOrder(rateInfo);
            }
        }

        private static RatingItem CastRatingItem(string rateValue) {
            // Enum.Parse is case-sensitive here, so "negative" maps to RatingItem.negative. It
            // throws ArgumentException for an unknown name and ArgumentNullException for null. A
            // numeric string is also accepted.
            return (RatingItem)Enum.Parse(typeof(RatingItem), rateValue);
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static bool AcceptBooking(string bookingIDValue, string rateValue, string comments) {
            bool result = false;
            Guid bookingID = ConvertHelper.ParseGuid(bookingIDValue, Guid.Empty);
            if (bookingID != Guid.Empty) {
                RatingInfo rateInfo = new RatingInfo();
                rateInfo.Id = bookingID;
                // Same name-based conversion as AcceptOrder. An invalid id returns false before
                // the rate is parsed.
                rateInfo.Rate = CastRatingItem(rateValue);
                rateInfo.Comments = comments;
                result = PortalServices.GetOrderService().AcceptBooking(rateInfo);
            }
            return result;
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static bool DenyBooking(string bookingIDValue, string rateValue, string comments) {
            bool result = false;
            Guid bookingID = ConvertHelper.ParseGuid(bookingIDValue, Guid.Empty);
            if (bookingID != Guid.Empty) {
                RatingInfo rateInfo = new RatingInfo();
                rateInfo.Id = bookingID;
                // Like DenyOrder, the rate argument is ignored.
                rateInfo.Rate = RatingItem.negative;
                rateInfo.Comments = comments;
                result = PortalServices.GetOrderService().DenyBooking(rateInfo);
            }
            return result;
        }
        #endregion
        #region Approver interactions

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static void RemindOrderDeciders(string orderIdStr, string remindMessage) {
            Guid orderId = ConvertHelper.ParseGuid(orderIdStr, Guid.Empty);

            if (orderId != Guid.Empty) {
                // The reminder text is stripped from HTML to plain text before it goes into
                // Comments.
                RequestOrderOperation withdrawInfo = new RequestOrderOperation { ObjectId = orderId, Comments = HtmlConverter.ConvertHtmlToPlainText(remindMessage) };
                GenericServiceFactory.ExecuteRest<ICatalogOrderRestService>(svc => svc.RemindOrderDeciders(withdrawInfo));
            }
        }

        [AjaxMethod(HttpSessionStateRequirement.None)]
        public static void RateBooking(string bookingIdStr, int rate, string comments) {
            Guid bookingId = ConvertHelper.ParseGuid(bookingIdStr, Guid.Empty);
            // Unlike the methods above, the id is not checked, so a bad string is sent as
            // Guid.Empty. The int rate is cast to RatingItem without a range check.
            RatingInfo rateInfo = new RatingInfo { Id = bookingId, Rate = (RatingItem)rate, Comments = comments };
            GenericServiceFactory.ExecuteRest<ICatalogOrderRestService>(svc => svc.RateBooking(rateInfo));
        }
        #endregion
    }
}
