/*
 * Builds the details view of an approval task: a summary of its status, decision data and dates,
 * followed by the costs of the bookings that belong to it. Generate first sets the extra query
 * columns in GenerateArticleDetails and only then runs the base generation, because the aliases it
 * reads back from RequestResult are the ones declared there. It then chooses a currency, with the
 * user's active currency taking the place of the global default. It fetches the booking costs
 * through GetApprovalCosts, which picks one cost set by order type, and hands them to
 * ObjectDetailsHelper. GetRelationDescriptors builds the Bookings and Orders relations once per
 * instance.
 */
using Valnonex.BizLogic.Common.PickupHelper;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;
using W42UserProfileManager = Valnonex.BizLogic.Common.UserProfile.UserProfileManager;
using ObjectDetailsHelper = talnerex.Portal.WebUI.Utility.ObjectDetailsHelper;

namespace talnerex.Portal.WebUI.ObjectDetails
{
	/// <summary>
	/// Details generator for approval tasks, building on the generic object details generation of
	/// its base class.
	/// </summary>
	public class ApprovalTask : BaseObjectDetailsGenerator
	{
		/// <summary>
		/// Built on the first call to GetRelationDescriptors and returned unchanged on later calls.
		/// </summary>
		private List<ObjectRelationDescriptor> _relationList;


		/// <summary>
		/// Initializes a new instance of the <see cref="ApprovalTask"/> class.
		/// </summary>
		/// <param name="typeId">The type id.</param>
		/// <param name="objectId">The object id.</param>
		public ApprovalTask(Guid typeId, Guid objectId)
			: base(typeId, objectId)
		{
		}


		/// <summary>
		/// Generates this instance.
		/// </summary>
		public override ObjectDetailsResult Generate()
		{
			// The extra columns have to be set before the base generation runs, and this call does
			// both in that order.
			ObjectDetailsResult result = this.GenerateArticleDetails();
			// When there is no request result, the base result is returned without summary rows or
			// cost details.
			if (RequestResult != null)
			{
				string name = ConvertHelper.ParseString(RequestResult["Name"], string.Empty);
				string decider = ConvertHelper.ParseString(RequestResult["Decider"], string.Empty);
				string deciderRole = ConvertHelper.ParseString(RequestResult["DeciderRole"], string.Empty);
				string approvalStep = ConvertHelper.ParseString(RequestResult["ApprovalStep"], string.Empty);
				string initialDecider = ConvertHelper.ParseString(RequestResult["InitialDecider"], string.Empty);
				string initialDeciderRole = ConvertHelper.ParseString(RequestResult["InitialDeciderRole"], string.Empty);
				// A missing order type becomes 0, and GetApprovalCosts treats any value other than
				// Uninstall, Repair or Rebook as an install.
				OrderType orderType = (OrderType)ConvertHelper.ParseInt(RequestResult["OrderType"], 0);
				// -1 marks a missing state, so the reason lookup below is skipped for it.
				int state = ConvertHelper.ParseInt(RequestResult["StateValue"], -1);

				result.ObjectName = name;
				string stateString = PickupHelper.ObjectStateToDisplayString(state);
				if (state != -1)
				{
					int stateReason = ConvertHelper.ParseInt(RequestResult["ObjectReason"], -1);
					// Reasons of 0 or below, including -1 for a missing value, add nothing;
					// otherwise the text becomes the state, a comma and the reason, such as
					// "state, reason".
					if (stateReason > 0)
					{
						stateString += ", " + PickupHelper.ObjectStateReasonToDisplayString(stateReason);
					}
				}
				// The status row is always added, while each text field below gets a row only when
				// it is not empty.
				result.Summary.Add(GetPageString("Status"), stateString);
				if (approvalStep.Length > 0)
					result.Summary.Add(GetPageString("ApprovalStep"), approvalStep);
				if (decider.Length > 0)
					result.Summary.Add(GetPageString("Decider"), decider);
				if (deciderRole.Length > 0)
					result.Summary.Add(GetPageString("DeciderRole"), deciderRole);
				if (initialDecider.Length > 0)
					result.Summary.Add(GetPageString("InitialDecider"), initialDecider);
				if (initialDeciderRole.Length > 0)
					result.Summary.Add(GetPageString("InitialDeciderRole"), initialDeciderRole);
				if (RequestResult["Created"] is DateTime)
				{
					// Dates are stored as UTC and shown in local time.
					result.Summary.Add(GetPageString("Created"), ConvertHelper.UTCtoLocalTime((DateTime)RequestResult["Created"]).ToString(), false, false);
				}

				if (RequestResult["Decided"] is DateTime)
				{
					result.Summary.Add(GetPageString("Decided"), ConvertHelper.UTCtoLocalTime((DateTime)RequestResult["Decided"]).ToString(), false, false);
					if (RequestResult["Created"] is DateTime)
					{
						// The span is taken from the raw stored values, so it does not depend on
						// the local time shown above; Created 08:00 on day 1 and Decided 10:30 on
						// day 3 give 2 days, 2 hours and 30 minutes, and seconds are dropped.
						var difference = (DateTime)RequestResult["Decided"] - (DateTime)RequestResult["Created"];
						result.Summary.Add(GetPageString("ProcessingTime"), string.Format(GetPageString("ProcessingTimeFormat"), difference.Days, difference.Hours, difference.Minutes), false, false);
					}
				}

				//Manage Additional column order costs and booking costs
				var userProfile = W42UserProfileManager.Instance.GetUserProfile(default(Guid));
				// Code and symbol start from the global default and are replaced as a pair only
				// when the user's currency is found as active, so they always describe the same
				// currency.
				string currencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
				string currencySymbol = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencySymbol;
				if (!string.IsNullOrEmpty(userProfile.Currency))
				{
					var currencyObject = CurrencyHelper.GetActiveCurrencyByCode(userProfile.Currency);
					if (currencyObject != null)
					{
						currencyCode = userProfile.Currency;
						currencySymbol = currencyObject.CurrencySymbol;
					}
				}

				//Asynchronous call
				GetApprovalBookingsCosts GetApprovalBookingsCosts = new GetApprovalBookingsCosts(GetApprovalCosts);
				// EndInvoke blocks until GetApprovalCosts returns, so Generate waits for the
				// costs, and an exception thrown by the call is rethrown at EndInvoke.
				IAsyncResult ar = GetApprovalBookingsCosts.BeginInvoke(currencyCode, _objectId, orderType, null, null);
				OrderCostsInfo costsInfo = GetApprovalBookingsCosts.EndInvoke(ar);
				// The chosen currency is written onto the cost info that is passed to the cost
				// details below.
				costsInfo.CurrencySymbol = currencySymbol;
				costsInfo.CurrencyCode = currencyCode;
				// Accessed through the type name, so this is a static setting, and it is set
				// before GenerateCostDetails runs.
				ObjectDetailsHelper.CurrencySymbol = currencySymbol;
				ObjectDetailsHelper.GenerateCostDetails(result, costsInfo);
			}

			return result;
		}

		/// <summary>
		/// Get order informations
		/// </summary>
		private OrderCostsInfo GetApprovalCosts(string currencyCode, Guid approvalObjectId, OrderType orderType)
		{
			// Asks the catalog order service for the bookings linked to this approval task, with
			// costs in the chosen currency; the response holds one cost set per order type.
			var bookingsResponseInfo = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>
				(svc => svc.GetBookings(new BookingsRequestInfo { WhereExpression = string.Format("ApprovalTasks.[Expression-ObjectID]='{0}'", approvalObjectId), CostsCurrencyCode = currencyCode }));
			switch (orderType)
			{
				case OrderType.Uninstall:
					return bookingsResponseInfo.UninstallCosts;
				case OrderType.Repair:
					return bookingsResponseInfo.RepairCosts;
				case OrderType.Rebook:
					return bookingsResponseInfo.RebookCosts;
				default:
					return bookingsResponseInfo.InstallCosts;
			}
		}

		/// <summary>
		/// Get order informations
		/// </summary>
		protected virtual OrderCostsInfo GetApprovalCosts()
		{
            // Loads the booking rows of this task through a data fragment with only the listed
            // columns, then has the portal order service calculate their costs.
            FragmentRequestBase calculationRequest = new FragmentRequestBase("SVCServiceBookingClassBase",
                                                                                     ColumnSelectOption.OnlySelectedColumns,
                                                                                     @"PaymentMethod, PaymentCycle, OrderAmount, PaymentAmount, AdditionalInstallationService,
					AdditionalInstallationCharge, Service.AdditionalInstallationService.Amount As AdditionalInstallationServiceAmount,
					Service.AdditionalUninstallationService.Amount As AdditionalUninstallationServiceAmount,
				Service.AmountInstallation as AdditionaAmountInstallation, Service.AmountUninstallation as AdditionaAmountUninstallation,
				OrderType, Service.InstallationCharge as InstallationCharge, Service.UninstallationCharge as UninstallationCharge"
            );
            calculationRequest.Where = string.Format("ApprovalTasks.[Expression-ObjectID]='{0}'", _objectId);
            calculationRequest.Load();

            // The rows are read from the table that the fragment names as its select table.
            DataRowCollection calculationRows = calculationRequest.DataSet.Tables[calculationRequest.SelectTableName].Rows;
			List<CalculationInfo> calculationInfoList = new List<CalculationInfo>();
			foreach (DataRow calculationRow in calculationRows)
			{
				// Payment amount, cycle and method are only filled for install rows and keep their
				// defaults for all other order types.
				var orderType = (SelfServiceOrderType)calculationRow["OrderType"];
				CalculationInfo calculationInfo = new CalculationInfo();
				if (orderType == SelfServiceOrderType.Install)
				{
					calculationInfo.PaymentAmount = ConvertHelper.ParseDecimal(calculationRow["PaymentAmount"], decimal.Zero);
					calculationInfo.CalculationPaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(calculationRow["PaymentCycle"]);
					calculationInfo.CalculationPaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(calculationRow["PaymentMethod"]);
				}
				calculationInfo.OrderAmount = ConvertHelper.ParseInt(calculationRow["OrderAmount"], 0);
				calculationInfo.AdditionalInstallationCharge = ConvertHelper.ParseDecimal(calculationRow["AdditionalInstallationCharge"], decimal.Zero);
				calculationInfo.IsAdditionalService = ConvertHelper.ParseBool(calculationRow["AdditionalInstallationService"], false);
				// Install rows read the installation columns, and every other order type reads the
				// uninstallation ones, both for the amounts and for the charge type.
				calculationInfo.AdditionaAmount = ConvertHelper.ParseDecimal(calculationRow[orderType == SelfServiceOrderType.Install ? "AdditionaAmountInstallation" : "AdditionaAmountUninstallation"], decimal.Zero);
				calculationInfo.AdditionalServiceAmount = ConvertHelper.ParseDecimal(calculationRow[orderType == SelfServiceOrderType.Install ? "AdditionalInstallationServiceAmount" : "AdditionalUninstallationServiceAmount"], decimal.Zero);
				// The charge type is parsed from the column's text, so a value that matches no
				// InstallationCharge name or number makes Enum.Parse throw.
				calculationInfo.ChargeType = (InstallationCharge)Enum.Parse(typeof(InstallationCharge), calculationRow[orderType == SelfServiceOrderType.Install ? "InstallationCharge" : "UninstallationCharge"].ToString());
				calculationInfoList.Add(calculationInfo);
			}

			// All rows are sent to the order service together in a single calculation call.
			return Client.PortalServices.GetOrderService().CalculateCosts(calculationInfoList.ToArray());
		}

		protected override List<ObjectRelationDescriptor> GetRelationDescriptors()
		{
			if (_relationList == null)
			{
				_relationList = new List<ObjectRelationDescriptor>();
				// Both relations filter on this task's ID; the Bookings relation targets the
				// booking class, and the Orders relation below targets the order item class.
				_relationList.Add(new ObjectRelationDescriptor("Bookings", "SVCServiceBookingClassBase", string.Format("ApprovalTasks.[Expression-ObjectID]='{0}'", _objectId)));
				_relationList.Add(new ObjectRelationDescriptor("Orders", "SPSSelfServiceOrderItemClassBase", string.Format("ApprovalTasks.[Expression-ObjectID] = '{0}'", _objectId)));
			}

			return _relationList;
		}

		/// <summary>
		/// Gets the page string.
		/// </summary>
		/// <param name="id">The id.</param>
		protected override string GetPageString(string id)
		{
			// Page strings come from the resources of ApprovalTask.
			return GRM.GetString(typeof(ApprovalTask), id);
		}

		/// <summary>
		/// Generates the article details.
		/// </summary>
		private ObjectDetailsResult GenerateArticleDetails()
		{
			// The user display expression is put in place of {0}, so Decider and InitialDecider
			// come back as display text.
			string displayColumnName = ClassDisplayExpressionHelper.GetDisplayExpressionByClassName("SpsUserClassBase");
			// The aliases here must match the keys that Generate reads; ApprovalStep uses the
			// workflow step name and falls back to the approval step's display string when that is
			// null.
			AdditionalColumns =
				 string.Format(@"RelatedSVCApprovalTaskClassBase.TicketNumber as Name, RelatedSVCApprovalTaskClassBase.ClosedDate as Decided,
				  RelatedSPSCommonClassBase.State as StateValue, RelatedSPSCommonClassBase.Reason as ObjectReason, ISNULL(RelatedSVCApprovalTaskClassBase.WorkflowStep.Name, RelatedSVCApprovalTaskClassBase.ApprovalStep.DisplayString) As ApprovalStep,
        		  RelatedSVCApprovalTaskClassBase.CreatedDate as Created, RelatedSVCApprovalTaskClassBase.Recipient[{0}] As Decider,
				  RelatedSVCApprovalTaskClassBase.RecipientRole.T(SPSSecurityClassRole).Name As DeciderRole, 
				  RelatedSVCApprovalTaskClassBase.Order.Type as OrderType,
                  RelatedSVCApprovalTaskClassBase.InitialDecider[{0}] as InitialDecider, RelatedSVCApprovalTaskClassBase.InitialDeciderRole.T(SPSSecurityClassRole).Name as InitialDeciderRole", displayColumnName);

			return base.Generate();
		}

		/// <summary>
		/// Local delegate used for calling WCF service Asynchronous
		/// </summary>
		private delegate OrderCostsInfo GetApprovalBookingsCosts(string currencyCode, Guid approvalObjectId, OrderType orderType);
	}
}
