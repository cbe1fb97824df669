/*
 * Loads one service booking and copies its order, requester, recipient, delivery, form and cost
 * values into the activity's output arguments. Execute hands off to InitOutput, which gets the
 * executor extension from the workflow context and opens a context scope. Inside that scope it
 * resolves a data reader and a schema reader, builds a single query against the booking definition
 * and maps the first returned row column by column onto the outputs. Nothing is kept between runs
 * except the definition name, and a booking that is not found leaves every output unset.
 */
using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.Platform.Data;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.Common;
using Valnonex.Workflows.Contracts;
using System;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Reads a single service booking and fans its order, requester, recipient, delivery, form and
    /// cost fields out to output arguments.
    /// </summary>
    public class GetOrderData : ObjectReferenceActivity
    {
        /// <summary>
        /// Names the data definition that InitOutput queries; paths in the select list such as
        /// Order.Requestor or Consumer are resolved from this definition.
        /// </summary>
        private string _bookingDataDefinition = "SVCServiceBookingClassBase";

        public GetOrderData()
        {
            // Sets the name the activity shows in the workflow designer.
            this.DisplayName = "Get Order Data";
        }

        /// <summary>
        /// Its Guid value is formatted straight into the filter text as [Expression-ObjectID] =
        /// '&lt;guid&gt;', so it selects the booking by object ID.
        /// </summary>
        [Category("Input")]
        [Browsable(true)]
        [RequiredArgument]
        [DisplayName("Service Booking ID")]
        public InArgument<Guid> ServiceBookingId { get; set; }

        /// <summary>
        /// Set only when the OrderId column actually holds a Guid; any other value yields
        /// Guid.Empty.
        /// </summary>
        [Category("Output")]
        [DisplayName("Order")]
        [Description("Returns Object ID of the Order")]
        public OutArgument<Guid> Order { get; set; }

        /// <summary>
        /// Filled by casting the parsed integer column to OrderType.
        /// </summary>
        [Category("Output")]
        [DisplayName("Order Type")]
        public OutArgument<OrderType> TypeOfOrder { get; set; }

        /// <summary>
        /// Taken from the order's common-class State field and parsed as an integer.
        /// </summary>
        [Category("Output")]
        [DisplayName("Status")]
        public OutArgument<int> Status { get; set; }

        [Category("Output")]
        [DisplayName("Submitted Date")]
        public OutArgument<DateTime> SubmittedDate { get; set; }

        [Category("Output")]
        [DisplayName("Booking Service Name")]
        public OutArgument<string> ServiceName { get; set; }

        [Category("Output")]
        [DisplayName("Requestor Name")]
        public OutArgument<string> RequestorName { get; set; }

        /// <summary>
        /// Comes from the same Order.Requestor path as RequestorName, but as the raw reference
        /// rather than its display text.
        /// </summary>
        [Category("Output")]
        [Description("Returns fragment ID of the Service Booking Requestor")]
        public OutArgument<Guid> Requestor { get; set; }

        [Category("Output")]
        [DisplayName("Recipient Name")]
        public OutArgument<string> RecipientName { get; set; }

        /// <summary>
        /// Read from the booking's Consumer field, not from the order.
        /// </summary>
        [Category("Output")]
        [Description("Returns fragment ID of the Service Booking Consumer/Recipient")]
        public OutArgument<Guid> Recipient { get; set; }

        /// <summary>
        /// Read from the booking's own CostCenter field, not from the order.
        /// </summary>
        [Category("Output")]
        [DisplayName("Cost Center")]
        [Description("Returns fragment ID of the Booking Cost Center")]
        public OutArgument<Guid> CostCenter { get; set; }

        [Category("Output")]
        [DisplayName("Comment")]
        [Description("Returns Order Comment")]
        public OutArgument<string> Comment { get; set; }

        [Category("Output")]
        [DisplayName("Delivery Recipient")]
        [Description("Returns fragment ID of the Delivery Recipient")]
        public OutArgument<Guid> DeliveryRecipient { get; set; }

        [Category("Output")]
        [DisplayName("Delivery Location")]
        [Description("Returns fragment ID of the Delivery Location")]
        public OutArgument<Guid> DeliveryLocation { get; set; }

        [Category("Output")]
        [DisplayName("Delivery Address Street")]
        public OutArgument<string> DeliveryAddressStreet { get; set; }

        [Category("Output")]
        [DisplayName("Delivery Address Zip Code")]
        public OutArgument<string> DeliveryAddressZipCode { get; set; }

        [Category("Output")]
        [DisplayName("Delivery Address City")]
        public OutArgument<string> DeliveryAddressCity { get; set; }

        /// <summary>
        /// Delivered as the integer stored in Order.DeliveryCountry, not as text like the other
        /// address fields.
        /// </summary>
        [Category("Output")]
        [DisplayName("Delivery Address Country")]
        public OutArgument<int> DeliveryAddressCountry { get; set; }

        /// <summary>
        /// Filled from the query column aliased ServiceFormId, which is the service's form object
        /// ID.
        /// </summary>
        [Category("Output")]
        [DisplayName("Service Form")]
        [Description("Returns object ID of the Service Configuration Form")]
        public OutArgument<Guid> ServiceForm { get; set; }

        [Category("Output")]
        [DisplayName("Service Booking Form")]
        [Description("Returns object ID of the Form which submitted on Service ordering")]
        public OutArgument<Guid> ServiceBookingForm { get; set; }

        [Category("Output")]
        [DisplayName("Order Form")]
        [Description("Returns object ID of the Form which submitted for the Order")]
        public OutArgument<Guid> OrderForm { get; set; }

        /// <summary>
        /// Parsed as a decimal from Order.OrderTotalAmount.
        /// </summary>
        [Category("Output")]
        [DisplayName("Order Total Amount")]
        public OutArgument<decimal> OrderTotalAmount { get; set; }

        /// <summary>
        /// All work happens synchronously in InitOutput and no child activity is scheduled, so the
        /// activity completes as soon as the method returns.
        /// </summary>
        protected override void Execute(NativeActivityContext context)
        {
            InitOutput(context);
        }

        private void InitOutput(NativeActivityContext context)
        {
            // The host must register this extension on the workflow; every service used below is
            // resolved through it.
            var executionService = context.GetExtension<IExtensionExecutor>();

            // The providers obtained inside this block are used only while the scope is open, so
            // every read has to stay inside the using.
            using (executionService.CreateContextScope(context))
            {
                // Provides row data for the booking query.
                var drp = executionService.Get<IDataReaderProvider>();
                // Provides schema metadata, used here only to look up the user display expression.
                var sp = executionService.Get<ISchemaReaderProvider>();

                // The user display expression is substituted for {0} so requester and recipient
                // names come back as display text, not just references.
                var primaryKey = sp.GetMetaInfo("SPSUserClassBase", "DisplayExpression");
                // Queries the booking definition filtered by the booking's object ID; every alias
                // in the select list must match a key read from the first row below.
                var dataRows = drp.GetDataList(_bookingDataDefinition,
                    string.Format(@"ID, Order.[Expression-ObjectID] AS OrderId,
						ServiceName,
						OrderType AS OrderType,
						Order.T(SPSCommonClassBase).State AS Status,
						Order.SubmittedDate AS SubmittedDate,
						Order.Requestor[{0}] AS RequestorName,
						Order.Requestor AS Requestor,
						Consumer[{0}] as RecipientName,
						Consumer as Recipient,
						CostCenter AS CostCenter,
						Order.Reason AS Comment,
						Order.DeliveryRecipient AS DeliveryRecipient,
						Order.DeliveryLocation AS DeliveryLocation,
						Order.DeliveryStreet AS DeliveryAddressStreet,
						Order.DeliveryZip AS DeliveryAddressZipCode,
						Order.DeliveryCity AS DeliveryAddressCity,
						Order.DeliveryCountry AS DeliveryAddressCountry,
						Service.ServiceForm.[Expression-ObjectID] as ServiceFormId,
						COALESCE(SimpleServiceForm.ID, ServiceForm.[Expression-ObjectID]) as ServiceBookingForm,
						Order.OrderForm.[Expression-ObjectID] as OrderForm,
						Order.OrderTotalAmount AS OrderTotalAmount",
                    primaryKey), string.Format("[Expression-ObjectID] = '{0}'", ServiceBookingId.Get(context)));

                // An unknown booking ID leaves every output unset rather than failing the
                // workflow.
                if (dataRows.Length == 0) return;

                // Only the first row is used; the filter is on a single object ID, so more rows
                // are not expected.
                var firstRow = dataRows[0];
                // A non-Guid or missing OrderId yields Guid.Empty instead of an invalid cast
                // exception.
                Order.Set(context, firstRow["OrderId"] is Guid ? (Guid) firstRow["OrderId"] : Guid.Empty);
                // The numeric order type is cast straight to OrderType without a range check, so
                // an unknown number passes through as an undefined enum value.
                TypeOfOrder.Set(context, (OrderType) ConvertHelper.ParseInt(firstRow["OrderType"]));
                // Unlike Order, the remaining columns go through ConvertHelper, so how a null or
                // mistyped value is mapped depends on its Parse methods.
                Status.Set(context, ConvertHelper.ParseInt(firstRow["Status"]));
                SubmittedDate.Set(context, ConvertHelper.ParseDateTime(firstRow["SubmittedDate"]));
                RequestorName.Set(context, ConvertHelper.ParseString(firstRow["RequestorName"]));
                // The raw Requestor reference and RequestorName both come from Order.Requestor;
                // the name differs only because of the display expression that was substituted
                // into the query.
                Requestor.Set(context, ConvertHelper.ParseGuid(firstRow["Requestor"]));
                RecipientName.Set(context, ConvertHelper.ParseString(firstRow["RecipientName"]));
                // Recipient is the booking's Consumer field, while the delivery fields below come
                // from the order.
                Recipient.Set(context, ConvertHelper.ParseGuid(firstRow["Recipient"]));
                CostCenter.Set(context, ConvertHelper.ParseGuid(firstRow["CostCenter"]));
                Comment.Set(context, ConvertHelper.ParseString(firstRow["Comment"]));
                // DeliveryRecipient and DeliveryLocation are references on the order and are set
                // independently of the street, zip and city text fields that follow.
                DeliveryRecipient.Set(context, ConvertHelper.ParseGuid(firstRow["DeliveryRecipient"]));
                DeliveryLocation.Set(context, ConvertHelper.ParseGuid(firstRow["DeliveryLocation"]));
                DeliveryAddressStreet.Set(context, ConvertHelper.ParseString(firstRow["DeliveryAddressStreet"]));
                DeliveryAddressZipCode.Set(context, ConvertHelper.ParseString(firstRow["DeliveryAddressZipCode"]));
                DeliveryAddressCity.Set(context, ConvertHelper.ParseString(firstRow["DeliveryAddressCity"]));
                // The country is kept as the integer value of the column, with no mapping to a
                // name.
                DeliveryAddressCountry.Set(context, ConvertHelper.ParseInt(firstRow["DeliveryAddressCountry"]));
                // The query aliases this column ServiceFormId, unlike the ServiceForm output name.
                ServiceForm.Set(context, ConvertHelper.ParseGuid(firstRow["ServiceFormId"]));
                // The query takes SimpleServiceForm.ID when present and otherwise falls back to
                // the service's form object ID.
                ServiceBookingForm.Set(context, ConvertHelper.ParseGuid(firstRow["ServiceBookingForm"]));
                // The order's own form ID, separate from ServiceBookingForm, which comes from the
                // booking.
                OrderForm.Set(context, ConvertHelper.ParseGuid(firstRow["OrderForm"]));
                // Decimal parsing keeps the order total as a decimal value instead of converting
                // it to a floating-point type.
                OrderTotalAmount.Set(context, ConvertHelper.ParseDecimal(firstRow["OrderTotalAmount"]));
                // ServiceName comes from the booking's own column; each output is set
                // independently, so the order of these Set calls has no effect.
                ServiceName.Set(context, ConvertHelper.ParseString(firstRow["ServiceName"]));
            }
        }
    }
}
