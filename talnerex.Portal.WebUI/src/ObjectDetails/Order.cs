/*
 * Builds the details view for an order. It loads order fields through extra columns on the base
 * request and fills the summary with type, people, cost center and a currency note. It adds cost
 * details from a recalculation service and counts related bookings, approvals, forms and
 * incidents. Generate runs GenerateOrderDetails first, because every later read depends on
 * RequestResult. GenerateRelatedObjectsList maps the same localized relation labels back to their
 * queries, so the labels used in both places must match. Each related-object query returns ObjId,
 * ObjTypeId and State columns, which RelatedObjectToList turns into RelatedObject entries.
 */
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using ObjectDetailsHelper = talnerex.Portal.WebUI.Utility.ObjectDetailsHelper;


namespace talnerex.Portal.WebUI.ObjectDetails
{
	public class Order : BaseObjectDetailsGenerator
	{
		public Order(Guid typeId, Guid objectId)
			: base(typeId, objectId)
		{
		}

		/// <summary>
		/// Everything after the base load is skipped when RequestResult is null, so the result then
		/// carries only what the base generator filled in.
		/// </summary>
		public override ObjectDetailsResult Generate()
		{
			ObjectDetailsResult Result = GenerateOrderDetails();
			if (RequestResult != null)
			{
				int bookingsCount = GetRelatedBookingsTable().Count;
				int approvalsCount = GetRelatedApprovalsTable().Count;
				int incidentsCount = GetRelatedIncidentsTable().Count;



				//generate costs
				int orderType = RequestResult["OrderType"].ParseInt(0);


				string typeName = RequestResult["TypeDisplayString"].ParseString(string.Empty);
				string requestor = RequestResult["RequestorName"].ParseString(string.Empty);
				string recipient = RequestResult["RecipientName"].ParseString(string.Empty);
				string costCenter = RequestResult["CostCenterName"].ParseString(string.Empty);

				Result.ObjectName = RequestResult["TicketNumber"].ParseString(string.Empty);

				Result.Summary.Add(GetPageString("Type"), typeName);
				Result.Summary.Add(GetPageString("Requestor"), requestor);
				Result.Summary.Add(GetPageString("Recipient"), recipient);
				Result.Summary.Add(GetPageString("CostCenter"), costCenter);

				// Currency starts from the global default and switches to the user profile's
				// currency only when that code resolves to an active currency. For example, a
				// profile set to a code with no active currency keeps the default code and symbol.
				UserProfile up = UserProfileManager.Instance.GetUserProfile(Guid.Empty);

				string currencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
				string currencySymbol = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencySymbol;

				if (!string.IsNullOrEmpty(up.Currency))
				{
					Currency cr = CurrencyHelper.GetActiveCurrencyByCode(up.Currency, false);
					if (cr != null)
					{
						currencyCode = up.Currency;
						currencySymbol = cr.CurrencySymbol;
					}
				}


				// The order's costs are recalculated in the chosen currency, using the order type
				// read from the loaded fields. The code and symbol are then stamped on the
				// returned order for display.
				var order = ObjectDetailsHelper.GetService<ISelfServiceOrder>().RecalculateOrder(new RecalculateOrderInfo() { OrderObjectId = _objectId, OrderType = orderType, CostsCurrencyCode = currencyCode });


                order.CurrencySymbol = currencySymbol;
                order.CurrencyCode = currencyCode;


				// The symbol is also placed on the shared helper before GenerateCostDetails builds
				// the cost rows from the order.
				ObjectDetailsHelper.CurrencySymbol = currencySymbol;

				Utility.ObjectDetailsHelper.GenerateCostDetails(Result, order);

				// When the recalculation reports ValuesConverted as false, the note tells the user
				// that exchange rates were missing instead.
				string convertedMessage = order.ValuesConverted ? GetPageString("ValuesAreConverted") : GetPageString("ExchangeRatesMissing");


				Result.Summary.Add(GetPageString("Note"), convertedMessage);


				Result.RelatedObjects.Add(GetPageString("Bookings"), bookingsCount);

				Result.RelatedObjects.Add(GetPageString("Approvals"), approvalsCount);

				// Forms are counted by a separate query rather than by a row count, since they
				// come from both the order item and its bookings.
				Result.RelatedObjects.Add(GetPageString("Forms"), GetRelatedFormsCount());

				Result.RelatedObjects.Add(GetPageString("Incidents"), incidentsCount);
			}

			return Result;
		}

		/// <summary>
		/// Maps a localized relation label back to its query. Any label that matches none of the
		/// four yields an empty list.
		/// </summary>
		public override List<RelatedObject> GenerateRelatedObjectsList(string relObjectName)
		{
			List<RelatedObject> res = new List<RelatedObject>();
			if (relObjectName == GetPageString("Bookings"))
			{
				RelatedObjectToList(res, GetRelatedBookingsTable());
			}
			else if (relObjectName == GetPageString("Approvals"))
			{
				RelatedObjectToList(res, GetRelatedApprovalsTable());
			}
			else if (relObjectName == GetPageString("Forms"))
			{
				FillRelatedFormsList(res);
			}
			else if (relObjectName == GetPageString("Incidents"))
			{
				RelatedObjectToList(res, GetRelatedIncidentsTable());
			}
			return res;
		}
		protected override string GetPageString(string id)
		{
			return GRM.GetString(typeof(Order), id);
		}

		/// <summary>
		/// Bookings, approvals and incidents each load one table filtered on this order's object id
		/// and return its rows directly.
		/// </summary>
		private System.Data.DataRowCollection GetRelatedBookingsTable()
		{
			FragmentRequestBase fr = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.ReadFullAndSecurity, "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");
			fr.Where = string.Format("Order.[Expression-ObjectID]='{0}'", _objectId);
			fr.SuppressSecurityColumns = true;
			fr.SuppressTypeIDHelperColumn = true;
			fr.Load();

			return fr.DataSet.Tables[0].Rows;
		}

		private System.Data.DataRowCollection GetRelatedApprovalsTable()
		{
			FragmentRequestBase fr = new FragmentRequestBase("SVCApprovalTaskClassBase", ColumnSelectOption.ReadFullAndSecurity, "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");
			fr.Where = string.Format("Order.[Expression-ObjectID]='{0}'", _objectId);
			fr.SuppressSecurityColumns = true;
			fr.SuppressTypeIDHelperColumn = true;
			fr.Load();
			return fr.DataSet.Tables[0].Rows;
		}

		private System.Data.DataRowCollection GetRelatedIncidentsTable()
		{
			FragmentRequestBase fr = new FragmentRequestBase("SPSActivityClassBase", ColumnSelectOption.ReadFullAndSecurity, "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");
			// Incidents are activities of the incident type whose configuration items include this
			// order.
			fr.Where = string.Format("UsedInTypeSPSActivityTypeIncident IS NOT NULL AND ConfigurationItems.T(SPSCommonClassBase).[Expression-ObjectID]='{0}'", _objectId);
			fr.SuppressSecurityColumns = true;
			fr.SuppressTypeIDHelperColumn = true;
			fr.Load();
			return fr.DataSet.Tables[0].Rows;
		}

		/// <summary>
		/// Loads two requests together: the order item's own form, and the service or simple forms
		/// of its bookings. Rows of both result tables are appended in turn.
		/// </summary>
		private void FillRelatedFormsList(List<RelatedObject> res)
		{
			FragmentRequestList fl = new FragmentRequestList();

			FragmentRequestBase frItems = new FragmentRequestBase("SPSSelfServiceOrderItemClassBase", ColumnSelectOption.ReadFullAndSecurity, @"OrderForm.T(SPSCommonClassBase).TypeID AS ObjTypeId,
						OrderForm.T(SPSCommonClassBase).[Expression-ObjectID] AS ObjId,
						OrderForm.T(SPSCommonClassBase).State as State");
			frItems.Where = string.Format("OrderForm IS NOT NULL AND [Expression-ObjectID] = '{0}'", _objectId);
			frItems.SuppressSecurityColumns = true;
			frItems.SuppressTypeIDHelperColumn = true;
			fl.Add(frItems);

			// COALESCE prefers a simple service form's type and id, and State falls back to 0 when
			// the booking has no full service form.
			FragmentRequestBase frBookings = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.ReadFullAndSecurity, @"COALESCE(SimpleServiceForm.TypeID, ServiceForm.T(SPSCommonClassBase).TypeID) AS ObjTypeId,
						COALESCE(SimpleServiceForm.ID, ServiceForm.T(SPSCommonClassBase).[Expression-ObjectID]) AS ObjId,
						ISNULL(ServiceForm.T(SPSCommonClassBase).State, 0) as State");
			frBookings.Where = string.Format("(ServiceForm IS NOT NULL OR SimpleServiceForm IS NOT NULL) AND Order.[Expression-ObjectID] = '{0}'", _objectId);
			frBookings.SuppressSecurityColumns = true;
			frBookings.SuppressTypeIDHelperColumn = true;
			fl.Add(frBookings);

			fl.Load();

			foreach (System.Data.DataTable tbl in fl.ListDataSet.Tables)
			{
				RelatedObjectToList(res, tbl.Rows);
			}
		}

		/// <summary>
		/// Counts bookings that carry a form, plus one when the order itself has a form. For
		/// example, two such bookings and a set OrderForm give 3, while an empty result counts as
		/// 0.
		/// </summary>
		private int GetRelatedFormsCount()
		{
			System.Data.DataTable tbl = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase")
				, "COUNT(1) as BookingsFormCount"
				, string.Format("Order.[Expression-ObjectID]='{0}' AND (ServiceForm IS NOT NULL OR SimpleServiceForm IS NOT NULL)", _objectId)
				);
			int count = tbl.Rows.Count > 0 ? tbl.Rows[0]["BookingsFormCount"].ParseInt(0) : 0;

			if (RequestResult != null && RequestResult["OrderForm"] != DBNull.Value)
			{
				count++;
			}
			return count;
		}

		private static void RelatedObjectToList(List<RelatedObject> res, System.Data.DataRowCollection rows)
		{
			foreach (System.Data.DataRow rw in rows)
			{
				RelatedObject rel = new RelatedObject();
				rel.TypeId = rw["ObjTypeId"].ParseGuid();
				rel.ObjectId = rw["ObjId"].ParseGuid();
				// Missing or unparsable states become 0.
				rel.State = rw["State"].ParseInt(0);
				res.Add(rel);
			}

		}
		private ObjectDetailsResult GenerateOrderDetails()
		{
			//request "RequestorName" , "CostCenterName" , "RecipientName"
			string userDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
			string costCenterDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression");

			// The aliases set here are the keys Generate reads from RequestResult. User and cost
			// center names use each class's configured display expression, inserted as {0} and
			// {1}.
			AdditionalColumns = string.Format(
				@"RelatedSPSSelfServiceOrderItemClassBase.TicketNumber AS TicketNumber, 
				RelatedSPSSelfServiceOrderItemClassBase.Type as OrderType,
                RelatedSPSSelfServiceOrderItemClassBase.Type.DisplayString As TypeDisplayString, 
                RelatedSPSSelfServiceOrderItemClassBase.Requestor[{0}] as RequestorName, 
				RelatedSPSSelfServiceOrderItemClassBase.ICACostCenter[{1}] as CostCenterName, 
                RelatedSPSSelfServiceOrderItemClassBase.RequestFor[{0}]  as RecipientName,
				RelatedSPSSelfServiceOrderItemClassBase.OrderForm as OrderForm",
				userDisplayExpression, costCenterDisplayExpression);


			// base.Generate runs after AdditionalColumns is set, so the order fields are part of
			// the load.
			ObjectDetailsResult Result = base.Generate();

			return Result;
		}

	}
}
