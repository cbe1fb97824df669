/*
 * Builds the object-details view for a service booking: a summary of order, payment and cost
 * fields, counts of related objects, and the lists behind those counts. GenerateOrderDetails sets
 * AdditionalColumns and then runs the base generation, and Generate reads the resulting
 * RequestResult row by the aliases defined there. Costs are converted into the user's currency
 * before they are formatted. Each related category has its own query returning ObjId, ObjTypeId
 * and State columns. Generate counts the rows of each query, and GenerateRelatedObjectsList runs
 * the query matching a localized category name and converts its rows through RelatedObjectToList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;

namespace talnerex.Portal.WebUI.ObjectDetails
{
    public class ServiceBooking : BaseObjectDetailsGenerator
    {
        public ServiceBooking(Guid typeId, Guid objectId) : base(typeId, objectId)
        {
            // Sets the base flag ShowRelatedWorkflowProcesses for every booking details instance.
            ShowRelatedWorkflowProcesses = true;
        }

        public override ObjectDetailsResult Generate()
        {
            // This must run before RequestResult is read, since it defines the extra columns the
            // summary reads.
            var def = GenerateOrderDetails();

            // With no result row, the base definition is returned without summary lines or related
            // counts.
            if (RequestResult != null)
            {
                // Each count runs a full related query, and GenerateRelatedObjectsList runs the
                // same query again when a category is opened.
                int svcCount = GetRelatedServicesTable().Count;
                int orderCount = GetRelatedOrdersTable().Count;
                int approvalsCount = GetRelatedApprovalsTable().Count;
                int declinalsCount = GetRelatedDeclinalsTable().Count;
                int adjustmentsCount = GetRelatedAdjustmentsTable().Count;
                int tasksCount = GetRelatedTicketsTable(SVMConst.TaskTypeId).Count;
                int changesCount = GetRelatedTicketsTable(SVMConst.ChangeRequestTypeId).Count;

                var formCount = 0;

                // The forms count ranges from 0 to 2: one for the order form and one for the
                // service form, each counted when its column isn't DBNull.
                if (RequestResult["OrderForm"] != DBNull.Value)
                {
                    formCount++;
                }

                if (RequestResult["ServiceForm"] != DBNull.Value)
                {
                    formCount++;
                }
                
                UserProfile prof = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
                // The currency falls back in two steps: the profile currency if set, else the
                // global default code. If that code has no active currency, the symbol comes from
                // the global default and currID stays Guid.Empty.
                string userCurrency = !String.IsNullOrEmpty(prof.Currency) ? prof.Currency : GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
                Currency curr = CurrencyHelper.GetActiveCurrencyByCode(userCurrency, false);
                string currSym = curr != null ? curr.CurrencySymbol : GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencySymbol;
                Guid currID = curr != null ? curr.ID : Guid.Empty;

                string costsCC = ConvertHelper.ParseString(RequestResult["CostsCC"], GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode);
                decimal rate = decimal.One;
                // The comparison is ordinal, so codes that differ only in case are treated as
                // different and fetch a rate; equal codes keep the rate at 1.
                if (string.CompareOrdinal(costsCC, userCurrency) != 0)
                {
                    // EndInvoke is called right after BeginInvoke, so the request waits for the
                    // rate just as a direct call to GetCurrencyRate would.
                    GetRateDelegate rateAsync = new GetRateDelegate(GetCurrencyRate);
                    IAsyncResult itfAR = rateAsync.BeginInvoke(costsCC, userCurrency, null, null);
                    rate = rateAsync.EndInvoke(itfAR);
                }
                // -1 marks a missing amount, which hides the Amount summary line.
                int amount = ConvertHelper.ParseInt(RequestResult["Amount"], -1);
                decimal additionalInstallationCharge = ConvertHelper.ParseDecimal(RequestResult["AdditionalInstallationCharge"], 0.0M);
                // Both charges are multiplied by the rate; for example, costs of 100 at a rate of
                // 1.1 become 110 in the user's currency.
                additionalInstallationCharge = additionalInstallationCharge * rate;
                decimal costs = ConvertHelper.ParseDecimal(RequestResult["Costs"], 0.0M);
                costs = costs * rate;
                string payment = ConvertHelper.ParseString(RequestResult["Payment"], string.Empty);
                string cycle = ConvertHelper.ParseString(RequestResult["Cycle"], string.Empty);
                int cycleValue = ConvertHelper.ParseInt(RequestResult["CycleValue"], 0);
                string svcId = ConvertHelper.ParseString(RequestResult["ServiceID"], string.Empty);
                string svc = ConvertHelper.ParseString(RequestResult["service"], string.Empty);
                string cons = ConvertHelper.ParseString(RequestResult["Consumer"], string.Empty);
                string costCenter = ConvertHelper.ParseString(RequestResult["CostCenterName"], string.Empty);
                // A missing order type parses as 0 before the cast to SelfServiceOrderType.
                SelfServiceOrderType orderType = (SelfServiceOrderType)ConvertHelper.ParseInt(RequestResult["OrderType"], 0);

                def.ObjectName = ConvertHelper.ParseString(RequestResult["Title"], string.Empty);
                if (amount != -1) def.Summary.Add(GetPageString("Amount"), amount.ToString(), false, false);
                def.Summary.Add(GetPageString("ServiceID"), svcId, false, true);
                def.Summary.Add(GetPageString("Service"), svc, false, true);
                def.Summary.Add(GetPageString("Consumer"), cons, false, true);
                def.Summary.Add(GetPageString("CostCenter"), costCenter, false, true);
                def.Summary.Add(GetPageString("Payment"), payment, false, true);
                def.Summary.Add(GetPageString("Cycle"), cycle, false, true);
                // Cost lines appear only for a positive converted cost; zero or missing costs add
                // nothing.
                if (costs > 0)
                {
                    def.Summary.Add(GetPageString("Costs"), DataHelper.FormatPrice(costs, currID), false, true);

                    // A cycle value of 0 is replaced by 12, which makes the yearly figure costs ×
                    // amount. For example, costs 50, amount 2 and cycleValue 3 give 50 × 2 × 12 /
                    // 3 = 400.
                    if (cycleValue == 0) cycleValue = 12;
                    def.Summary.Add(GetPageString("SummaryCostsPerYear"), DataHelper.FormatPrice(costs*amount*12/cycleValue, currID), false, true);
                }
                if (additionalInstallationCharge > 0)
                {
                    def.Summary.Add(GetPageString("InstallationCharge"), DataHelper.FormatPrice(additionalInstallationCharge, currID), false, true);
                }

                // Categories are added in this order, with Adjustments only for SourcingReorder
                // orders. The labels are the same localized strings that
                // GenerateRelatedObjectsList matches on.
                def.RelatedObjects.Add(GetPageString("Orders"), orderCount);
                if (orderType == SelfServiceOrderType.SourcingReorder)
                {
                    def.RelatedObjects.Add(GetPageString("Adjustments"), adjustmentsCount);
                }
                def.RelatedObjects.Add(GetPageString("Services"), svcCount);
                def.RelatedObjects.Add(GetPageString("Approvals"), approvalsCount);
                def.RelatedObjects.Add(GetPageString("Declinals"), declinalsCount);
                def.RelatedObjects.Add(GetPageString("Forms"), formCount);
                def.RelatedObjects.Add(GetPageString("Tasks"), tasksCount);
                def.RelatedObjects.Add(GetPageString("Changes"), changesCount);
            }
            return def;
        }

        public decimal GetCurrencyRate(string sourceCurrencyCode, string targetCurrencyCode)
        {
            // The service receives the target code first and the source code second; Generate
            // multiplies amounts in the booking's cost currency by the returned Rate to get the
            // user's currency.
            ExchangeRateInfo info =
                GenericServiceFactory.ExecuteRest<ICatalogService, ExchangeRateInfo>(
                    svc => svc.GetCurrencyRate(targetCurrencyCode, sourceCurrencyCode));
            return info.Rate;
        }

        /// <summary>
        /// The signature matches GetCurrencyRate so Generate can invoke it through BeginInvoke and
        /// EndInvoke.
        /// </summary>
        private delegate decimal GetRateDelegate(string sourceCurrencyCode, string targetCurrencyCode);

        public override List<RelatedObject> GenerateRelatedObjectsList(string relObjectName)
        {
            List<RelatedObject> res = new List<RelatedObject>();

            // Names are compared with the labels Generate uses, so a label from the summary maps
            // back to its query, and unmatched names go to the base implementation. Adjustments
            // are listed here whatever the order type.
            if (relObjectName == GetPageString("Services"))
            {
                RelatedObjectToList(res, GetRelatedServicesTable());
            }
            else if (relObjectName == GetPageString("Orders"))
            {
                RelatedObjectToList(res, GetRelatedOrdersTable());
            }
            else if (relObjectName == GetPageString("Approvals"))
            {
                RelatedObjectToList(res, GetRelatedApprovalsTable());
            }
            else if (relObjectName == GetPageString("Declinals"))
            {
                RelatedObjectToList(res, GetRelatedDeclinalsTable());
            }
            else if (relObjectName == GetPageString("Adjustments"))
            {
                RelatedObjectToList(res, GetRelatedAdjustmentsTable());
            }
            else if (relObjectName == GetPageString("Forms"))
            {
                AddRelatedForms(res);
            }
            else if (relObjectName == GetPageString("Tasks"))
            {
                RelatedObjectToList(res, GetRelatedTicketsTable(SVMConst.TaskTypeId));
            }
            else if (relObjectName == GetPageString("Changes"))
            {
                RelatedObjectToList(res, GetRelatedTicketsTable(SVMConst.ChangeRequestTypeId));
            }
            else 
            {
                res = base.GenerateRelatedObjectsList(relObjectName);
            }

            return res;
        }

        protected override string GetPageString(string id)
        {
            // Resources are looked up by the ServiceBooking type, so every label used here must
            // exist in that type's resource set.
            return GRM.GetString(typeof(ServiceBooking), id);
        }

        private DataRowCollection GetRelatedAdjustmentsTable()
        {
            // Reads this booking's own order type to decide which way the AdjustmentBooking
            // relation is followed.
            SelfServiceOrderType orderType = (SelfServiceOrderType)ConvertHelper.ParseInt(
                talnerex.SPS.DataLayer.DataReader.ObjectReader.GetValue(PortalConsts.ServiceBookingTypeID, _objectId, "RelatedSVCServiceBookingClassBase.OrderType"),
                0);

            // We need to see all adjustments so no state in select
            List<string> columns = new List<string>();
            columns.Add("T(SPSCommonClassBase).TypeID as ObjTypeId");
            columns.Add("T(SPSCommonClassBase).State as State");

            string thisID = string.Empty;
            string otherID = string.Empty;
            // For an Adjustment booking, the query starts at this booking and returns the booking
            // in its AdjustmentBooking field; otherwise it returns the bookings whose
            // AdjustmentBooking points at this one.
            if (orderType == SelfServiceOrderType.Adjustment)
            {
                thisID = "AdjustmentBooking.[Expression-ObjectID]";
                otherID = "[Expression-ObjectID]";
            }
            else
            {
                otherID = "AdjustmentBooking.[Expression-ObjectID]";
                thisID = "[Expression-ObjectID]";
            }

            columns.Add(string.Format("{0} AS ObjId", thisID));
            string where = string.Format("{0} = '{1}'", otherID, _objectId);

            FragmentRequestBase dc = new FragmentRequestBase(
                "SVCServiceBookingClassBase",
                ColumnSelectOption.SelectSpecificityColumns,
                string.Join(",", columns.ToArray()));

            dc.Where = where;
            dc.SuppressSecurityColumns = true;
            dc.SuppressTypeIDHelperColumn = true;
            dc.Load();

            return dc.DataSet.Tables[0].Rows;
        }

        private DataRowCollection GetRelatedOrdersTable()
        {
            FragmentRequestBase dc = new FragmentRequestBase(
                "SPSSelfServiceOrderItemClassBase",
                ColumnSelectOption.SelectSpecificityColumns,
                "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");

            // Returns order items whose Bookings relation includes this booking;
            // RelatedObjectToList reads the aliases ObjId, ObjTypeId and State.
            dc.Where = string.Format("Bookings.[Expression-ObjectID]='{0}'", _objectId);
            dc.SuppressSecurityColumns = true;
            dc.SuppressTypeIDHelperColumn = true;
            dc.Load();

            return dc.DataSet.Tables[0].Rows;
        }

        private DataRowCollection GetRelatedServicesTable()
        {
            FragmentRequestBase dc = new FragmentRequestBase(
                "SPSArticleClassBase",
                ColumnSelectOption.SelectSpecificityColumns,
                "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");

            // Articles linked to this booking through Bookings, in any state.
            dc.Where = string.Format("Bookings.[Expression-ObjectID]='{0}'", _objectId);
            dc.SuppressSecurityColumns = true;
            dc.SuppressTypeIDHelperColumn = true;
            dc.Load();

            return dc.DataSet.Tables[0].Rows;
        }

        private DataRowCollection GetRelatedApprovalsTable()
        {
            FragmentRequestBase dc = new FragmentRequestBase(
                "SVCApprovalTaskClassBase",
                ColumnSelectOption.SelectSpecificityColumns,
                "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");

            // Approval tasks linked through Bookings, with no state filter, so every task in the
            // Declinals list is also in this one.
            dc.Where = string.Format("Bookings.[Expression-ObjectID]='{0}'", _objectId);
            dc.SuppressSecurityColumns = true;
            dc.SuppressTypeIDHelperColumn = true;
            dc.Load();

            return dc.DataSet.Tables[0].Rows;
        }

        private DataRowCollection GetRelatedDeclinalsTable()
        {
            FragmentRequestBase dc = new FragmentRequestBase(
                "SVCApprovalTaskClassBase",
                ColumnSelectOption.SelectSpecificityColumns,
                "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");

            // {0} is this booking's ID, used twice, and {1} is the Closed approval state. A task
            // is kept only if it is closed, linked through Bookings, and not matched by the NOT
            // EXISTS subquery on ApprovedBookings and ApprovedByTasks in the task-to-booking
            // relation.
            dc.Where = string.Format(
                "T(SPSCommonClassBase).State = {1} AND Bookings.[Expression-ObjectID]='{0}' AND NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0] As AB, AB.ID, AB.ApprovedBookings = base.ID AND AB.ApprovedByTasks.[Expression-ObjectID] = '{0}'))", 
                _objectId, 
                (int)talnerex.SPS.Contracts.Portal.DataContracts.ApprovalTaskState.Closed);

            dc.SuppressSecurityColumns = true;
            dc.SuppressTypeIDHelperColumn = true;
            dc.Load();

            return dc.DataSet.Tables[0].Rows;
        }

        private void AddRelatedForms(List<RelatedObject> res)
        {
            // A single query fetches both forms. For the service form, COALESCE prefers
            // SimpleServiceForm over ServiceForm and a missing state reads as 0; the order form
            // comes through the booking's Order.
            DataTable dt = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase"),
                @"COALESCE(SimpleServiceForm.TypeID, ServiceForm.T(SPSCommonClassBase).TypeID) AS FormTypeId,
						COALESCE(SimpleServiceForm.ID, ServiceForm.T(SPSCommonClassBase).[Expression-ObjectID]) AS FormObjId,
						ISNULL(ServiceForm.T(SPSCommonClassBase).State, 0) as FormState,
						Order.OrderForm.T(SPSCommonClassBase).TypeID AS OrderFormTypeId,
						Order.OrderForm.T(SPSCommonClassBase).[Expression-ObjectID] AS OrderFormObjId,
						Order.OrderForm.T(SPSCommonClassBase).State as OrderFormState",
                string.Format("[Expression-ObjectID] = '{0}'", _objectId));

            // Nothing is added unless exactly one booking row comes back.
            if (dt.Rows.Count == 1)
            {
                DataRow row = dt.Rows[0];
                RelatedObject o = new RelatedObject();
                o.TypeId = ConvertHelper.ParseGuid(row["FormTypeId"], Guid.Empty);
                o.ObjectId = ConvertHelper.ParseGuid(row["FormObjId"], Guid.Empty);
                o.State = ConvertHelper.ParseInt(row["FormState"], 0);

                // Each form is added only when both its IDs parse to non-empty GUIDs, so the list
                // gains zero, one or two entries.
                if (!o.TypeId.Equals(Guid.Empty) && !o.ObjectId.Equals(Guid.Empty))
                {
                    res.Add(o);
                }

                o = new RelatedObject();
                o.TypeId = ConvertHelper.ParseGuid(row["OrderFormTypeId"], Guid.Empty);
                o.ObjectId = ConvertHelper.ParseGuid(row["OrderFormObjId"], Guid.Empty);
                o.State = ConvertHelper.ParseInt(row["OrderFormState"], 0);

                if (!o.TypeId.Equals(Guid.Empty) && !o.ObjectId.Equals(Guid.Empty))
                {
                    res.Add(o);
                }
            }
        }

        private DataRowCollection GetRelatedTicketsTable(Guid ticketTypeId)
        {
            FragmentRequestBase dc = new FragmentRequestBase(
                "SPSActivityClassBase",
                ColumnSelectOption.SelectSpecificityColumns,
                "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State");

            // The query starts with the configuration-item match on this booking; a type-specific
            // condition is then appended and the parts are joined with AND, giving "...='<id>' AND
            // UsedInTypeSPSActivityTypeBase IS NOT NULL" for tasks.
            List<string> whereElements = new List<string>(
                new[]
                    {
                        string.Format("ConfigurationItems.T(SPSCommonClassBase).[Expression-ObjectID]='{0}'", _objectId)
                    });

            if (ticketTypeId == SVMConst.TaskTypeId)
            {
                whereElements.Add("UsedInTypeSPSActivityTypeBase IS NOT NULL");
            }
            else if (ticketTypeId == SVMConst.ChangeRequestTypeId)
            {
                whereElements.Add("UsedInTypeSVMChangeRequestType IS NOT NULL");
            }

            // Any other ticket type gets only the configuration-item condition.
            dc.Where = string.Join(" AND ", whereElements.ToArray());
            dc.SuppressSecurityColumns = true;
            dc.SuppressTypeIDHelperColumn = true;
            dc.Load();

            return dc.DataSet.Tables[0].Rows;
        }

        private static void RelatedObjectToList(List<RelatedObject> res, DataRowCollection rows)
        {
            // Rows are appended to the caller's list rather than replacing it, and a missing State
            // becomes 0.
            foreach (DataRow row in rows)
            {
                RelatedObject o = new RelatedObject();
                o.TypeId = ConvertHelper.ParseGuid(row["ObjTypeId"]);
                o.ObjectId = ConvertHelper.ParseGuid(row["ObjId"]);
                o.State = ConvertHelper.ParseInt(row["State"], 0);

                res.Add(o);
            }
        }

        private ObjectDetailsResult GenerateOrderDetails()
        {
            // These display expressions are inserted into Consumer[...] and CostCenter[...] so
            // those columns come back as display text.
            string userFieldExpress = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
            string costCenterFieldExpress = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression");

            // Generate reads these aliases (Title, Costs, CostsCC, CycleValue, OrderType and the
            // rest) as keys from RequestResult, so renaming one means changing both places. Title
            // joins BookingID and the order type's display string with " - ".
            AdditionalColumns = string.Format(@"RelatedSVCServiceBookingClassBase.BookingID + ' - ' + RelatedSVCServiceBookingClassBase.OrderType.DisplayString AS Title, 
                RelatedSVCServiceBookingClassBase.PaymentMethod.DisplayString As Payment, 
                RelatedSVCServiceBookingClassBase.PaymentCycle.DisplayString As Cycle, 
				RelatedSVCServiceBookingClassBase.PaymentCycle.Value As CycleValue, 
                RelatedSVCServiceBookingClassBase.ServiceID as ServiceID, 
				RelatedSVCServiceBookingClassBase.OrderAmount as Amount, 
				RelatedSVCServiceBookingClassBase.PaymentAmount as Costs,
				RelatedSVCServiceBookingClassBase.PaymentAmount__CC as CostsCC,
				RelatedSVCServiceBookingClassBase.AdditionalInstallationCharge as AdditionalInstallationCharge, 
				RelatedSVCServiceBookingClassBase.Consumer[{0}] as Consumer,
				RelatedSVCServiceBookingClassBase.CostCenter[{1}] as CostCenterName, 
                RelatedSVCServiceBookingClassBase.Service.Name as Service,
				RelatedSVCServiceBookingClassBase.Order.OrderForm as OrderForm,
				RelatedSVCServiceBookingClassBase[COALESCE(SimpleServiceForm,ServiceForm)] as ServiceForm,
				RelatedSVCServiceBookingClassBase.Order.Type as OrderType,
				RelatedSVCServiceBookingClassBase.OrderType as BookingOrderType",
                userFieldExpress, costCenterFieldExpress);

            return base.Generate();
        }

    }
}
