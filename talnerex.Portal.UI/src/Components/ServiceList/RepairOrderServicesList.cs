/*
 * Configures the shared order services list for repair orders. The constructor sets the repair
 * flag and hides additional forms, the recipient is hidden, and data loading is left to the base
 * class. SelectAdditionalColumns supplies the query's column list. It pairs each booking with its
 * additional installation child booking through subqueries and adds the show-decide checkbox
 * columns when approval tasks are present.
 */
namespace talnerex.Portal.UI.Components.ServiceList
{
	using Valnonex.ServiceCatalog.Contracts.DataContracts;
	using Microsoft.JScript;
	using System.Collections.Specialized;
	using System.Resources;
	using talnerex.Portal.Common;
	using talnerex.Portal.Common.DataContracts;
	using talnerex.SPS.DataLayer;

	/// <summary>
	/// The implementation of the repair order
	/// </summary>
	public class RepairOrderServicesList : OrderServicesList
	{
		#region Properties

		public override SelfServiceOrderType OrderType => SelfServiceOrderType.Repair;

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RepairOrderServicesList"/> class.
		/// </summary>
		public RepairOrderServicesList()
		{
			_isRepairProcess = true;
			_showAdditionalForms = false;
		}
		#endregion Constructors

		#region ShowRecipient
		public override bool ShowRecipient => false;
		#endregion ShowRecipient

		#region GetDataSource
		public override System.Data.DataTable GetDataSource(NameValueCollection parameters)
		{
			// Only forwards to the base implementation, passing the parameters on unchanged.
			return base.GetDataSource(parameters);
		}
		#endregion GetDataSource

		/// <summary>
		/// Each Subquery picks the booking whose ParentBooking is this row's ID and whose
		/// AdditionalInstallationService is 1, and returns one field of it. A booking with such a
		/// child therefore gets the child's id, name, amounts, article and payment details in the
		/// RepairService and AdditionalRepairService columns. Constants fill the columns that have
		/// no source here: AmountRepair is 1, ServiceAmount is 0, and both service form ids are
		/// NULL. Because the text goes through string.Format, its only placeholder is the {0} in
		/// Consumer[{0}], filled with the DisplayExpression metadata of SPSUserClassBase. Any other
		/// literal brace would need doubling.
		/// </summary>
		protected override string SelectAdditionalColumns()
		{
			// need to select the AdditionalInstallationService Booking
			string select = string.Format(
						@"BookingID, ServiceName, ID, [Expression-ObjectID] as ItemID, 
ParentBooking as ParentItem, OrderAmount, 
ServiceID as ServiceArticleID, AdditionalInstallationService,

Service.AdditionalRepairCharge as AdditionalRepairChargeType, 
Service.AdditionalRepairCharge as AdditionalRepairService,

Subquery(SVCServiceBookingClassBase as bok, bok.[Expression-ObjectID], base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as RepairServiceID,
Subquery(SVCServiceBookingClassBase as bok, bok.ServiceName, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as RepairServiceName,
1 as AmountRepair,
Subquery(SVCServiceBookingClassBase as bok, bok.OrderAmount, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalServiceOrderAmount,
Subquery(SVCServiceBookingClassBase as bok, bok.PaymentAmount, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as RepairServiceAmount,
Subquery(SVCServiceBookingClassBase as bok, bok.ServiceID, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as RepairServiceArticleID,
Subquery(SVCServiceBookingClassBase as bok, bok.PaymentMethod, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalRepairServicePaymentMethod,
Subquery(SVCServiceBookingClassBase as bok, bok.PaymentMethod.DisplayString, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalRepairServicePaymentMethodString,
Subquery(SVCServiceBookingClassBase as bok, bok.PaymentCycle.DisplayString, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalRepairServicePaymentCycleString,

Service.AllowIdenticalInstances as AllowIdenticalInstances,
Service.CreateMultipleBookings as CreateMultipleBookings,

ChargeType as RepairChargeType,
ChargeType.DisplayString as RepairChargeDisplay,
Service.AdditionalRepairCharge as AdditionalRepairCharge,
Service.ID as ServiceID,
NULL as ServiceFormObjectID,
NULL as ServiceFormTypeID,
Service.TargetType as ServiceTargetType,
Target as TechnicalTarget,
Service.UsedInTypeSPSArticleTypeGroup as UsedInTypeSPSArticleTypeGroup,
Service.UsedInTypeSVCServiceTypeBundle as UsedInTypeSVCServiceTypeBundle,
Service.UsedInTypeSVCServiceTypeConfigGroup as UsedInTypeSVCServiceTypeConfigGroup,
0 as ServiceAmount,
PaymentMethod as PaymentMethod, 
PaymentMethod.DisplayString as PaymentMethodDisplay, 
PaymentCycle.DisplayString as PaymentCycleDisplay,
Consumer[{0}] as RecipientDisplayName,
ParentBooking.PaymentCycle.DisplayString as SetPaymentCycleDisplay, 
ParentBooking.PaymentMethod.DisplayString as SetPaymentMethodDisplay, 
ParentBooking.PaymentMethod as SetPaymentMethod,
PriceType as ServiceSetPriceType,
Subquery(SVCServicePickupPaymentMethod as pay, pay.DisplayString, pay.Value=2) as FreeOfCharge",
						SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"));

			// The checkbox fragment is appended directly after the last column, with no separator
			// added here.
			if (ApprovalTaskIds != null && ApprovalTaskIds.Length > 0)
			{
				select += GetShowDecideCheckBoxQuery(SelfServiceOrderType.Repair);
			}

			return select;
		}
	}
}
