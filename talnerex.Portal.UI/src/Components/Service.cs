using System;
using System.Collections.Generic;
using System.Data;
using System.Text;


using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.SPS.WebUI.Resources;
using Valnonex.Services.Client;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using ICatalogService = Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogService;

namespace talnerex.Portal.UI.Components
{
	public static class Service
	{
		private static readonly Type _thisType = typeof(Service);
		private static readonly ResHelper _resHelper = GRM.GetHelper(_thisType);

		/// <summary>
		/// Returns the Where-Statement that can be applied on a DataView from type Service to select
		/// only those Services that will be eligible for order.
		/// </summary>
		/// <param name="userId">The Id of the current user</param>
		/// <returns></returns>
		public static string GetUserServicesWhereExpression(Guid userId)
		{
			// The user id is quoted as a string literal; approval status is compared to 1.
			return string.Format("Bookings.Consumer = '{0}' And ApprovalStatus = {1}",
				userId,
				1);
		}

		/// <summary>
		/// /// Returns the services that the current user can order excluding the given services.
		/// </summary>
		/// <param name="serviceIds"></param>
		/// <returns></returns>
		public static Dictionary<Guid, string> GetUserServicesExcludingForService(List<Guid> serviceIds)
		{
			// Uses the session's current order recipient, not the logged-in user, for the lookup.
			Dictionary<Guid, string> result = PortalServices.GetOrderService().GetUserServicesExcludingForService(serviceIds.ToArray(), new[] { SessionHelper.CurrentOrderRecipient });
			return result;
		}

		public static DependentServiceResponse GetExcludedServices(BookingTargetInfo[] bookings)
		{
			// Excluded and required lookups are both scoped to the current recipient and shopping
			// cart.
			return PortalServices.GetOrderService().GetExcludedServices(bookings, new[] { SessionHelper.CurrentOrderRecipient }, SessionHelper.ShoppingCartId);
		}

		public static DependentServiceResponse GetRequiredServices(BookingTargetInfo[] bookings)
		{
			return PortalServices.GetOrderService().GetRequiredServices(bookings, new[] { SessionHelper.CurrentOrderRecipient }, SessionHelper.ShoppingCartId);
		}

		/// <summary>
		/// Returns the where clause of the services that the current user can order excluding the given services.
		/// </summary>
		/// <param name="serviceIds"></param>
		/// <returns></returns>
		public static string GetWhereClauseOfUserServicesExcludingForService(List<Guid> serviceIds)
		{
			// Builds the where clause from the same service ids and recipient as the dictionary
			// lookup above.
			return WorkplaceExpressions.GetWhereClauseOfUserServicesExcludingForService(serviceIds.ToArray(), SessionHelper.CurrentOrderRecipient);
		}

		/// <summary>
		/// "Expression To Select Service Exluding Services Count" euqals to "Service That The User Can Order Exluding Another Services Count"
		/// </summary>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public static string ExpressionToSelectServiceExludingServicesCount(string columnName)
		{
			return CatalogExpressions.ExpressionToSelectServiceExludingServicesCount(columnName, SessionHelper.CurrentOrderRecipient);
		}

		/// <summary>
		/// Gets the ids of the already ordered services for the current user.
		/// </summary>
		/// <returns></returns>
		public static List<Guid> GetInstalledServicesIDs()
		{
			// Collects ids of services booked for the current recipient whose order state is 1045.
			List<Guid> result = null;

			StringBuilder where = new StringBuilder();
			where.Append(WorkplaceExpressions.BasicServiceBookingWhereExpression(string.Empty, SessionHelper.CurrentOrderRecipient));
			where.AppendFormat(" AND Order.T(SPSCommonClassBase).State = {0}",
				1045);

			// Selects only the booked service's id, aliased as ID so the rows can be read by that
			// name.
			DataTable dt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "Service.ID as ID", where.ToString());

			if (dt.Rows.Count > 0)
			{
				result = new List<Guid>(dt.Rows.Count);
				foreach (DataRow row in dt.Rows)
				{
					result.Add((Guid)row["ID"]);
				}
			}

			// Never returns null; an empty result gives an empty list.
			return result ?? new List<Guid>();
		}

		/// <summary>
		/// Gets the ids of the required services that can be ordered along with the given services.
		/// </summary>
		/// <param name="serviceIds"></param>
		/// <returns></returns>
		public static KeyValuePair<Guid, ServiceRequiredServicesInfo>[] GetRequiredServicesForService(List<Guid> serviceIds)
		{
			// Leaves out required services already in the current shopping cart.
			string whereClause = string.Format("(NOT EXISTS(SUBQUERY(SVCShoppingCartClassItem AS S, S.ID, S.[Expression-ObjectID] = '{0}' AND S.Service = base.RelatedRequiredServices)))", ShoppingCartHelper.GetShoppingCartId());

			return PortalServices.GetOrderService().GetMissingRequiredServices(serviceIds.ToArray(), SessionHelper.CurrentOrderRecipient, whereClause);
		}

		/// <summary>
		/// An empty service list from the catalog comes back as an empty array instead of null.
		/// </summary>
		public static ServiceData[] GetServiceData(Guid[] serviceIDs, bool ignoreCatalogRestrictions)
		{
			var searchResult = GenericServiceFactory.ExecuteRest<ICatalogService, ServicesSearchResponse>(svc =>
				svc.GetServices(new ServicesSearchRequest
				{
					IgnoreRestrictions = ignoreCatalogRestrictions,
					CatalogId = SessionHelper.CurrentPortfolio,
					UserId = SessionHelper.CurrentOrderRecipient,
					WhereExpression = AsqlHelper.BuildInCondition("ID", serviceIDs)
				}));

			return searchResult.Services ?? new ServiceData[0];
		}

		public static string GetServiceDeliveryTimeText(DataRow row)
		{
			int? minDeliveryTime = row.Field<int?>("MinDeliveryTime");
			int? minDeliveryTimeUnit = row.Field<int?>("MinDeliveryTimeUnit");
			int? maxDeliveryTime = row.Field<int?>("MaxDeliveryTime");
			int? maxDeliveryTimeUnit = row.Field<int?>("MaxDeliveryTimeUnit");

			// A bound counts only when both its time and unit are positive; a zero or null in
			// either drops it.
			bool isMinDeliveryPresent = minDeliveryTime.HasValue && minDeliveryTime > 0 && minDeliveryTimeUnit.HasValue && minDeliveryTimeUnit > 0;
			bool isMaxDeliveryPresent = maxDeliveryTime.HasValue && maxDeliveryTime > 0 && maxDeliveryTimeUnit.HasValue && maxDeliveryTimeUnit > 0;

			// Delivery text is shown only for services with a provisioning process; a null or
			// empty id gives an empty string.
			bool hasProvisioningProcess = row.Field<Guid?>("ProvisioningProcessID").GetValueOrDefault() != Guid.Empty;
			if (hasProvisioningProcess)
			{
				string result;
				// With both bounds, e.g. 2 days to 5 days, the range text is used; with one bound,
				// the min or max text; with none, an empty string.
				if ((isMinDeliveryPresent|isMaxDeliveryPresent))
				{
					string minTimeUnitText = isMinDeliveryPresent ? PickupHelper.GetDisplayString("SVCServiceLevelAgreementPickupTimeUnit", minDeliveryTimeUnit.Value) : null;
					string maxTimeUnitText = isMaxDeliveryPresent ? PickupHelper.GetDisplayString("SVCServiceLevelAgreementPickupTimeUnit", maxDeliveryTimeUnit.Value) : null;

					if (isMinDeliveryPresent && isMaxDeliveryPresent)
					{
						result = GetString("DeliveryTimeRange", minDeliveryTime.Value, minTimeUnitText, maxDeliveryTime.Value, maxTimeUnitText);
					}
					else if (isMinDeliveryPresent)
					{
						result = GetString("MinDeliveryTime", minDeliveryTime.Value, minTimeUnitText);
					}
					else
					{
						result = GetString("MaxDeliveryTime", maxDeliveryTime.Value, maxTimeUnitText);
					}
				}
				else
				{
					result = string.Empty;
				}
				return result;
			}
			else
			{
				return string.Empty;
			}
		}

		private static string GetString(string key, params object[] args)
		{
			return _resHelper.GetTypeString(key, args);
		}
	}
}
