/*
 * Creates approval tasks for a set of service bookings through the catalog order service, then
 * waits for them to be decided. Execute reads the booking ids and progress step, and turns the
 * decider and role references into descriptors with GetDecisionMakers. It resolves the custom form
 * ids and calls the service inside one workflow context scope. The returned task ids become child
 * references and the output value, and are handed to SendPush, which sends one push notification
 * per order. When the service returns a bookmark id, the workflow idles until the bookmark
 * resumes, and OnReadComplete then reports to the bookmark service that resuming has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Activities;
using System.Data;
using System.Diagnostics;
using System.Globalization;

using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Contracts.Platform.Data;
using Valnonex.PushNotification.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using ActivityContext = System.Activities.ActivityContext;

namespace Valnonex.Workflows.Activities.Approval
{
    using Valnonex.Contracts.ServiceManagement.ServiceContracts;

    [DisplayName("Service Approval")]
    public class ServiceApprovalActivity : ObjectReferenceActivity
    {

        #region constructors
        public ServiceApprovalActivity()
        {
            this.DisplayName = "Service Approval";
        }
        #endregion

        #region Properties

        /// <summary>
        /// Either decider list may be null, and Execute then leaves the matching descriptor on the
        /// request unset; an empty but non-null list still yields a descriptor with nothing filled
        /// in.
        /// </summary>
        [OverloadGroup("Decider")]
        [Category("Properties")]
        [DisplayName("Decision Makers")]
        public List<ObjectReference> DecisionMakers { get; set; }

        [OverloadGroup("Decider")]
        [Description("References the multiple User Role objects")]
        [DisplayName("Decision Maker Roles")]
        [Category("Properties")]
        public List<ObjectReference> DecisionMakerRoles { get; set; }

        /// <summary>
        /// Resolved in Execute to a single id through an object reference processor and sent as
        /// CustomFormPageId.
        /// </summary>
        [Description("Reference to Dialog Page to request additional data during Approval")]
        [DisplayName("Custom Form Page")]
        [Category("Properties")]
        public ObjectReference CustomFormPage { get; set; }

        /// <summary>
        /// Hidden from the designer and read only when CustomFormUX is null; like CustomFormUX, it
        /// contributes an id only when it is a static reference.
        /// </summary>
        [Browsable(false)]
        public ObjectReference CustomFormUXBase { get; set; }

        [Description("Reference to Custom UUX Dialog Page to request additional data during Approval")]
        [DisplayName("Custom Form UUX")]
        [Category("Properties")]
        public ObjectReference CustomFormUX { get; set; }

        /// <summary>
        /// Execute reads the Id of the bound value, so this argument must be supplied with a
        /// non-null step.
        /// </summary>
        [DisplayName("Portal Progress")]
        [Category("Properties")]
        public InArgument<VisualizationStep> ProcessStep { get; set; }
        #endregion

        #region Properties

        /// <summary>
        /// The same ids go to the approval task request and serve as the context for resolving
        /// non-dynamic decider references.
        /// </summary>
        [RequiredArgument]
        [DisplayName("Service Booking IDs")]
        [Category("Inputs")]
        public InArgument<Guid[]> BookingObjectIds { get; set; }

        /// <summary>
        /// Copied as is into SkipTasksWithoutRecipients on the request.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Skip Empty Task Creation")]
        public bool SkipEmptyTaskCreation { get; set; }

        [Category("Properties")]
        [Description("Signals to return all Task Ids in property 'Approval Task IDs' created by Activity, otherwise returns only IDs of Active Tasks")]
        [DisplayName("Output IDs of all created Tasks")]
        public bool OutputAllCreatedTasks { get; set; }

        /// <summary>
        /// When false, SendPush returns at once without any query or service call.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Send Push Notification")]
        public bool SendPushNotification { get; set; }
        #endregion

        #region OutArguments

        /// <summary>
        /// Holds the active task ids by default, or every created task id when
        /// OutputAllCreatedTasks is set.
        /// </summary>
        [DisplayName("Approval Task IDs")]
        [Description("Returns only Approval Tasks which were not closed automatically")]
        [Category("Outputs")]
        public OutArgument<Guid[]> ApprovalTaskIds { get; set; }
        #endregion

        /// <summary>
        /// Returning true is required because Execute may create a bookmark, and the workflow
        /// runtime lets only activities that declare they can go idle create bookmarks.
        /// </summary>
        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        /// <summary>
        /// Dynamic references contribute filter expressions. Other references are resolved to ids
        /// against the bookings. For null or empty input the descriptor comes back with nothing
        /// set.
        /// </summary>
        private DecisionMakersDescriptor GetDecisionMakers(IReadOnlyCollection<ObjectReference> objectReferences, Guid[] bookingIds, NativeActivityContext context)
        {
            DecisionMakersDescriptor result = new DecisionMakersDescriptor();
            if (objectReferences != null && objectReferences.Any())
            {
                List<String> filterExpressions = new List<string>();
                List<Guid> directReferencesIds = new List<Guid>();

                String whereExpression = null;
                // One processor serves every reference in this call, including where-expression
                // generation and id resolution.
                ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);

                foreach (var objectReference in objectReferences)
                {
                    DynamicObjectReference dynamicObjectReference = objectReference as DynamicObjectReference;
                    if (dynamicObjectReference != null)
                    {
                        // Every dynamic reference adds its base expression, whether or not its
                        // where expression is used.
                        filterExpressions.Add(dynamicObjectReference.BaseObjectExpression);
                        // Only the first non-empty where expression is kept; later ones are
                        // ignored.
                        if (String.IsNullOrEmpty(whereExpression) &&
                            dynamicObjectReference.WhereExpression != null &&
                            !String.IsNullOrEmpty(dynamicObjectReference.WhereExpression.ExpressionTemplate))
                        {
                            whereExpression = processor.GenerateObjectExpression(dynamicObjectReference.WhereExpression, dynamicObjectReference.WhereExpression.ParametersPrefix);
                        }
                    }
                    else
                    {
                        // Resolved ids are appended with no duplicate check; static references
                        // resolving to [A] and [A, B] give ObjectIds [A, A, B].
                        IEnumerable<Guid> resolvedIds = processor.GetMultipleObjectIds(objectReference, bookingIds);
                        directReferencesIds.AddRange(resolvedIds);
                    }
                }
                // Both arrays are set even when empty, so a list holding only static references
                // gives an empty filter array rather than null.
                result.AsqlFilterExpression = filterExpressions.ToArray();
                result.ObjectIds = directReferencesIds.ToArray();

                result.AsqlWhereExpression = whereExpression;
            }

            return result;
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Missing decider or form settings leave their fields on the request at their
            // defaults.
            Guid[] bookingIds = this.BookingObjectIds.Get(context);
            VisualizationStep processStep = this.ProcessStep.Get(context);

            CreateApprovalTasksInfo info = new CreateApprovalTasksInfo
            {
                BookingObjectIds = bookingIds,
                ProcessStep = processStep.Id,
            };

            List<ObjectReference> decisionMakerRoleReferences = this.DecisionMakerRoles;
            List<ObjectReference> decisionMakerReferences = this.DecisionMakers;

            IExtensionExecutor extension = context.GetExtension<IExtensionExecutor>();
            // The scope stays open for the task creation, the child references, the push
            // notifications and the bookmark creation, and is disposed when Execute returns.
            using (IWorkflowContextScope scope = extension.CreateContextScope(context))
            {
                if (decisionMakerRoleReferences != null)
                {
                    info.DecisionMakerRoles = GetDecisionMakers(decisionMakerRoleReferences, bookingIds, context);
                }

                if (decisionMakerReferences != null)
                {
                    info.DecisionMakers = GetDecisionMakers(decisionMakerReferences, bookingIds, context);
                }

                if (this.CustomFormPage != null)
                {
                    ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);
                    info.CustomFormPageId = processor.GetSingleObjectId(this.CustomFormPage);
                }

                // CustomFormUX takes precedence over CustomFormUXBase. Only a static reference
                // yields an id; any other kind leaves CustomFormUXBaseId unset.
                if (this.CustomFormUX != null || this.CustomFormUXBase != null)
                {
                    ObjectReference objectReference = this.CustomFormUX ?? this.CustomFormUXBase;
                    StaticObjectReference staticObjectReference = objectReference as StaticObjectReference;
                    if (staticObjectReference != null)
                    {
                        info.CustomFormUXBaseId = staticObjectReference.Id;
                    }
                }

                info.SkipTasksWithoutRecipients = this.SkipEmptyTaskCreation;

                // The process id comes from the scope's extension, so this step must run inside
                // the using block.
                info.WorkflowProcessInstanceId = scope.Extention.ProcessId;

                // Tasks are created in one service call; the result carries the active task ids,
                // all created task ids and an optional bookmark id.
                CreateApprovalTasksResult result =
                    extension.Execute<ICatalogOrderService, CreateApprovalTasksResult>(
                    (svc) => svc.CreateApprovalTasks(info));

                // Child references always use the active task ids, even when the output returns
                // all created tasks.
                AddChildObjectReference(context, result.TaskObjectIds, new Guid("39571d08-9879-497b-831d-1dd03d1711ff"), true);
                ApprovalTaskIds.Set(context, OutputAllCreatedTasks ? result.AllTaskObjectIds : result.TaskObjectIds);

                // Notifications are sent before the bookmark is created, while the workflow is
                // still running.
                SendPush(result.TaskObjectIds, context);

                // An empty bookmark id means there is nothing to wait for, and the activity
                // completes when Execute returns.
                if (result.BookmarkId != Guid.Empty)
                {
                    // The bookmark is named by the id's string form, which OnReadComplete parses
                    // back into a Guid.
                    context.CreateBookmark(result.BookmarkId.ToString(), OnReadComplete);
                }
            }
        }

        private void SendPush(IReadOnlyCollection<Guid> tasksObjectId, ActivityContext context)
        {
            // Nothing is queried unless notifications are enabled and at least one active task
            // exists.
            if (this.SendPushNotification && tasksObjectId != null && tasksObjectId.Count > 0)
            {
                // The data reader provider serves both the currency lookup and the task query
                // below.
                IDataReaderProvider dataReaderProvider = context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();

                // The default currency code is read from one fixed global configuration object and
                // is used both to request booking costs and to format the price.
                string defaultCurrencyCode = dataReaderProvider.GetObjectValue<string>("SPSGlobalConfigurationType", new Guid("CC0EA0CD-A84A-487C-AE1D-A68EF33E7DE1"), "RelatedSPSGlobalConfigurationClassBase.DefaultCurrency.CurrencyCode");

                List<string> conditions = new List<string>
                {
                    AsqlHelper.BuildInCondition("[Expression-ObjectId]", tasksObjectId)
                };

                // Each returned row describes one approval task: its initial decider user and
                // role, its own id, and fields of its parent order.
                string column = @"
					InitialDecider as DeciderUserId, 
					InitialDeciderRole.T(SPSSecurityClassRole).ID as DeciderRoleId, 
					Order.Type.DisplayString as OrderType, 
					Order.Requestor[LastName + ISNULL(', ' + FirstName,'')] as OrderRequestorName, 
					Order.RequestFor[LastName + ISNULL(', ' + FirstName,'')] as OrderRecipientName, 
					Order.T(SPSCommonClassBase).CostCenter.Name as OrderCostCenterName, 
					Order.SubmittedDate as OrderCreatedDate, 
					[Expression-ObjectId] as ApprovalTaskObjectId, 
					Order.[Expression-ObjectId] as OrderObjectId, 
					Order.TicketNumber as OrderTicketNumber";

                // The conditions are joined with OR; the list holds a single IN condition over all
                // task ids.
                DataRow[] taskRows = dataReaderProvider.GetDataList("SVCApprovalTaskClassBase", column, String.Join(" OR ", conditions));
                // One notification is sent per distinct order. Order-level fields are read from
                // the first row of that order, since every row of an order carries the same order
                // data.
                Guid[] orders = taskRows.Select(r => r.Field<Guid>("OrderObjectId")).Distinct().ToArray();
                // Every order id here came from taskRows, so the filter below always finds at
                // least one row and orderRows[0] exists.
                foreach (var orderObjectId in orders)
                {
                    DataRow[] orderRows = taskRows.Where(row => row.Field<Guid>("OrderObjectId") == orderObjectId).ToArray();
                    string orderType = ConvertHelper.ParseString(orderRows[0]["OrderType"], string.Empty);
                    string orderRequestor = ConvertHelper.ParseString(orderRows[0]["OrderRequestorName"], string.Empty);
                    string orderRecipient = ConvertHelper.ParseString(orderRows[0]["OrderRecipientName"], string.Empty);
                    string orderCostCenter = ConvertHelper.ParseString(orderRows[0]["OrderCostCenterName"], string.Empty);
                    // A missing or unparsable submit date falls back to the local current time.
                    DateTime orderCreatedDate = ConvertHelper.ParseDateTime(orderRows[0]["OrderCreatedDate"], DateTime.Now);
                    string orderTicketNumber = ConvertHelper.ParseString(orderRows[0]["OrderTicketNumber"], string.Empty);

                    // Bookings are fetched once per order, with costs in the default currency; the
                    // first booking's service name and the install cost total feed the payload.
                    BookingsResponseInfo bookingsResponse = context.GetExtension<IExtensionExecutor>().ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>((svc) =>
                        svc.GetBookings(new BookingsRequestInfo { OrderObjectId = orderObjectId, CostsCurrencyCode = defaultCurrencyCode }));

                    // Each user and role is listed once per order; empty ids are skipped.
                    List<Guid> deciders = new List<Guid>();
                    List<Guid> deciderRoles = new List<Guid>();
                    // For rows (U1, R1), (U1, R2) and (empty, R1), deciders becomes [U1] and
                    // deciderRoles becomes [R1, R2].
                    foreach (var row in orderRows)
                    {
                        // An unparsable or missing value becomes Guid.Empty and is then skipped by
                        // the checks below.
                        Guid deciderUserId = ConvertHelper.ParseGuid(row["DeciderUserId"], Guid.Empty);
                        Guid deciderRoleId = ConvertHelper.ParseGuid(row["DeciderRoleId"], Guid.Empty);
                        if (deciderUserId != Guid.Empty && !deciders.Contains(deciderUserId))
                            deciders.Add(deciderUserId);
                        if (deciderRoleId != Guid.Empty && !deciderRoles.Contains(deciderRoleId))
                            deciderRoles.Add(deciderRoleId);
                    }

                    // The notification goes to the collected users and roles for this order, and
                    // the service reports success as a bool.
                    var isSuccess = context.GetExtension<IExtensionExecutor>().Execute<IPushNotificationService, bool>((svc) =>
                        {
                            // The title is the first booking's service name. When it is blank, the
                            // alert is left null and only the data payload is sent.
                            string title = bookingsResponse.Bookings.Length > 0 ? bookingsResponse.Bookings[0].ServiceName : "";

                            // The event name is set both on the request and inside the payload,
                            // and the order id is sent as the item id.
                            return svc.SendNotification(new PushNotificationInfo
                            {
                                Event = "approvals",
                                UsersId = deciders.ToArray(),
                                RolesId = deciderRoles.ToArray(),
                                Payload = new PushNotificationPayload
                                {
                                    Sound = "default",
                                    DisplayData = new Dictionary<string, string>
                                    {
                                        { "title", title },
                                        { "type", orderType },
                                        { "receiver", orderRecipient },
                                        { "requestor", orderRequestor },
                                        { "costcenter", orderCostCenter },
                                        { "price", FormatPrice(bookingsResponse.InstallCosts.Total, defaultCurrencyCode) },
                                        { "orderDate", orderCreatedDate.ToString(CultureInfo.InvariantCulture) }
                                    },
                                    Event = "approvals",
                                    ItemId = orderObjectId,
                                    ItemClass = "SPSSelfServiceOrderItemClassBase",
                                    Category = "ApprovalsNotificationCategory",
                                    Alert = String.IsNullOrWhiteSpace(title) ? null :
                                        new PushNotificationPayloadAlert
                                        {
                                            Title = "New Approval",
                                            Body = title
                                        }
                                }
                            });
                        }
                    );
                    // A failed send is only logged; the workflow carries on.
                    if (!isSuccess)
                    {
                        // The order is identified by its ticket number, which is empty if the
                        // query returned none.
                        LogManager.Log.Error("Push Notification for Order = '{0}' is failed", orderTicketNumber);
                    }
                }
            }
        }

        /// <summary>
        /// The placement of the currency symbol follows the current culture, tested by formatting
        /// 10 as currency. For 1234.5 with "EUR", a prefix culture gives "EUR 1,234.50" and a
        /// suffix culture gives "1,234.50 EUR". Group and decimal separators also follow the
        /// current culture.
        /// </summary>
        public static string FormatPrice(decimal price, string currencySymbol)
        {
            //Determines whether the currency symbol is at left or right
            return string.Format(
                (10.ToString("C", CultureInfo.CurrentCulture)
                    .StartsWith(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol))
                    ? "{1} {0:#,#0.00}" : "{0:#,#0.00} {1}", price, currencySymbol);
        }

        /// <summary>
        /// The resume value is not read; resuming only reports to the bookmark service that this
        /// bookmark has finished resuming.
        /// </summary>
        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            Guid bookmarkId;
            // If the bookmark name is not a GUID, Guid.Empty is passed on to the finalise call.
            Guid.TryParse(bookmark.Name, out bookmarkId);
            IExtensionExecutor extension = context.GetExtension<IExtensionExecutor>();
            // A new context scope is opened for the finalise call, as in Execute.
            using (IWorkflowContextScope scope = extension.CreateContextScope(context))
            {
                extension.Execute<ServiceRepository.Contracts.ServiceContracts.IWorkflowBookmarkService>
                    ((svc) => svc.FinaliseBookmarkResuming(bookmarkId));
            }
        }

        protected override void CacheMetadata(System.Activities.NativeActivityMetadata metadata)
        {
            // The base class runs its own metadata setup first, and only then is the output
            // variable check added.
            base.CacheMetadata(metadata);

            // The variable check runs only when the output is bound to an expression.
            if (ApprovalTaskIds?.Expression != null)
            {
                // The property is looked up by name, so renaming ApprovalTaskIds without updating
                // this string makes the lookup return null.
                this.CheckVareables(metadata, this.GetType().GetProperty("ApprovalTaskIds"), this.ApprovalTaskIds, ApprovalTaskIds.Expression);
            }
        }
    }
}
