/*
 * Builds the last page of the service-unassignment wizard, which shows a summary of the services
 * being removed and then places the uninstall order. OnLoad runs on every load. It sends the
 * chosen booking IDs to the catalog order service, which returns the related bookings, and it
 * replaces UserData.CustomData.Bookings with that set. It then loads those bookings, flattens them
 * into a DataTable, turns them into checkout items and renders them as rows, adding a header and a
 * footer with the count and the total. OnComplete later uses the replaced booking set to create
 * the order, so the summary and the order cover the same bookings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using Valnonex.ServiceRepository.Contracts;
using talnerex.Portal.BizLayer;
using talnerex.Portal.Client;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Resources;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.ExtensioMethods;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.WebUI.Wizards.UnassignServices
{
    public class FinishPage : WizardDataPageControl<UnassignServicesInfo>
    {
        protected Label RecipientLbl;
        protected PlaceHolder SummaryContentHeader;
        protected HtmlGenericControl SummaryContent;
        protected PlaceHolder SummaryContentFooter;
        protected CheckBox SkipApproval;
        protected HtmlTableCell SummaryStringCell;
        protected HtmlTableCell RecipientStringCell;
        protected DropDownList IncidentHandlingDropDown;
        protected HtmlTableRow HandlingIncidentRow;
        protected HtmlTableCell HandlingIncidentLabelCell;

        /// <summary>
        /// True only when the wizard was started on exactly one or more selected objects and the
        /// first of them is an incident; it decides whether the incident-handling row is shown,
        /// collected and attached to the order.
        /// </summary>
        protected bool OpenedFromIncident => (UserData.SelectObjects.Count > 0 && UserData.SelectObjects[0].TypeId == SVMConst.IncidentTypeId);

        /// <summary>
        /// Reads true only while no value is stored under the view-state key, so after OnLoad
        /// stores false it stays false for every postback of this page.
        /// </summary>
        private bool IsFirstLoaded
        {
            get
            {
                object result = ViewState["IsFirstLoaded"];
                return result == null;
            }
            set
            {
                ViewState["IsFirstLoaded"] = value;
            }
        }

        #region Event handlers

        protected override void OnLoad(EventArgs e)
        {
            // The currency code filters the cost figures in the booking request, and the currency
            // ID goes to the footer.
            GlobalConfiguration.Currency currency = AssignServicesHelper.GetUserCurrency();
            SummaryContentHeader.Controls.Add(AssignServicesHelper.GenerateHeader(false, false));

            int servicesSelected;
            decimal total;
            // GenerateMainTable must run before the footer is built, because it fills in
            // servicesSelected and total through its out parameters.
            SummaryContent.Controls.Add(GenerateMainTable(out servicesSelected, currency.CurrencyCode, out total));

            SummaryContentFooter.Controls.Add(AssignServicesHelper.GenerateFooter(servicesSelected, total, currency.ID, false));

            RecipientLbl.Text = UserData.CustomData.RecipientName;

            InitLabels();

            // The incident-handling row starts out hidden and is shown only here. The dropdown is
            // filled once, and view state keeps its items and selection across postbacks, so
            // refilling it would reset the user's choice.
            if ((OpenedFromIncident)
                && (IsFirstLoaded))
            {
                HandlingIncidentLabelCell.InnerText = GetPageString("HandleRelatedIncident");
                HandlingIncidentRow.Visible = true;
                PickupHelper.FillDropDownListFromPickupClass(IncidentHandlingDropDown, "SVCServiceAssignmentPickupIncidentHandling", string.Empty, "Value");
            }

            IsFirstLoaded = false;

            base.OnLoad(e);
        }

        protected virtual void InitLabels()
        {
            SummaryStringCell.InnerText = GRM.GetString(typeof(FinishPage), "Summary");
            RecipientStringCell.InnerText = GRM.GetString(typeof(FinishPage), "Recipient");
            SkipApproval.Text = GRM.GetString(typeof(FinishPage), "SkipApproval");
        }

        /// <summary>
        /// Books the order for whatever keys are in Bookings at this point, which GenerateMainTable
        /// has already replaced with the related booking IDs. The skip-approval checkbox decides
        /// automatic approval, and the service returns the new order's ID.
        /// </summary>
        protected virtual Guid CreateOrder()
        {
            UserData.CustomData.Order.BookingIds = new List<Guid>(UserData.CustomData.Bookings.Keys).ToArray();
            UserData.CustomData.Order.AutomaticApproval = SkipApproval.Checked;
            return GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, Guid>(svc => svc.CreateUninstallOrder(UserData.CustomData.Order));
        }

        #endregion

        public override void CollectPageData()
        {
            if (OpenedFromIncident)
            {
                // A missing or non-numeric selection parses to 0 and is then cast to
                // TicketHandling.
                UserData.CustomData.RelatedIncidentHandling = (TicketHandling)ConvertHelper.ParseInt(IncidentHandlingDropDown.SelectedValue, 0);
            }

            base.CollectPageData();
        }

        /// <summary>
        /// Reads only the first selected object as the incident, and lists the keys of ServiceNames
        /// as the services to provision.
        /// </summary>
        protected virtual HandlingTicketInfo GetRelatedIncidentHandlingInfo()
        {
            return new HandlingTicketInfo
            {
                TicketObjectId = UserData.SelectObjects[0].ObjectId,
                PauseTicketAndProceedProvisioningComments = GetPageString("TicketWillBeProgressedAfterProvisioning"),
                TicketWillBeClosedAfterProvisioningComments = GetPageString("TicketWillBeClosedAfterProvisioning"),
                RelatedTicketHandling = (int)UserData.CustomData.RelatedIncidentHandling,
                ServiceIds = UserData.CustomData.ServiceNames.Keys.ToArray(),
                Action = ActivityAction.ProvisionServicesAndClosingIncident,
            };
        }

        /// <summary>
        /// The handling info must be set on the order before CreateOrder sends it. The returned
        /// order ID is ignored here.
        /// </summary>
        protected override void OnComplete()
        {
            if (OpenedFromIncident)
            {
                HandlingTicketInfo relatedIncidentHandlingInfo = GetRelatedIncidentHandlingInfo();
                if (relatedIncidentHandlingInfo != null)
                {
                    UserData.CustomData.Order.HandlingTicket = relatedIncidentHandlingInfo;
                }
            }
            CreateOrder();
        }

        #region Render services

        protected virtual Control GenerateMainTable(out int servicesSelected, string currencyCode, out decimal total)
        {
            HtmlTable mainTable = new HtmlTable();
            mainTable.Attributes.Add("width", "100%");
            mainTable.Attributes.Add("height", "100%");
            mainTable.Attributes.Add("class", "table");
            mainTable.Border = 0;
            mainTable.CellPadding = 0;
            mainTable.CellSpacing = 0;

            // Expands the chosen bookings into the full set of related bookings for the recipient.
            // The dictionary is cleared and refilled with those IDs, each with an empty list, and
            // duplicates are added once. Because OnLoad runs on every load, each postback sends
            // the set produced by the previous call.
            Guid[] relatedBookingIds = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, Guid[]>(svc => svc.PrepareUninstallBookings(new RelatedBookingsRequestInfo { BookingIds = UserData.CustomData.Bookings.Keys.ToArray(), UserId = UserData.CustomData.Order.RecipientID }));
            UserData.CustomData.Bookings.Clear();
            relatedBookingIds.ToList().ForEach(b =>
            {
                if (!UserData.CustomData.Bookings.ContainsKey(b))
                {
                    UserData.CustomData.Bookings.Add(b, new List<Guid>());
                }
            });

            // The where clause restricts the query to the related booking IDs through an IN
            // condition on the object ID. Children are loaded so that MakeServicesRow can flatten
            // them.
            BookingsRequestInfo bookingRequest = new BookingsRequestInfo
            {
                WhereExpression = string.Format(UninstallationOrderHelper.BookingClauseForServiceDesk, AsqlHelper.BuildInCondition("[Expression-ObjectID]", relatedBookingIds)),
                CostsCurrencyCode = currencyCode,
                ForUninstallation = true,
                LoadChildren = true,
                ExcludeAdditionalServices = true,
                UseCatalogFromBookingOrRecipient = true,
            };
            BookingsResponseInfo originalBookingInfo = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(svc => svc.GetBookings(bookingRequest));

            CheckoutServiceInfo[] checkout = GetCheckout(originalBookingInfo, UninstallationOrderHelper.ColumnDefinitions);
            RenderServices(checkout, mainTable, out servicesSelected);
            AssignServicesHelper.GenerateEmptyRow(mainTable, false, false);

            // The displayed total comes from the service's uninstall costs, not from adding up the
            // rendered rows.
            total = originalBookingInfo.UninstallCosts.Total;

            return mainTable;
        }

        /// <summary>
        /// Builds one row value for each entry of ColumnDefinitions, reading the booking property
        /// that the entry's value names. An empty Guid becomes null, so the cell holds no ID
        /// instead of all-zero.
        /// </summary>
        private static object[] MakeServiceRow(ServiceBookingInfo service)
        {
            string[] properties = UninstallationOrderHelper.ColumnDefinitions.Values.ToArray();
            object[] result = new object[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                object value = service.GetPropertyValue(properties[i]);
                if ((value is Guid)
                    && (((Guid)value) == Guid.Empty))
                {
                    value = null;
                }
                result[i] = value;
            }
            return result;
        }

        /// <summary>
        /// Column names come from the dictionary keys and column types from the ServiceBookingInfo
        /// property that each value names, with string used when no type is found. Because
        /// MakeServiceRow walks the same dictionary's values, each cell lines up with its column.
        /// </summary>
        private static DataColumn[] GenerateDataColumns(IDictionary<string, string> columnsDescriptor)
        {
            Type objType = typeof (ServiceBookingInfo);
            Type defType = typeof (string);
            return columnsDescriptor.Keys
                .Select(colName => new DataColumn(colName, objType.GetPropertyType(columnsDescriptor[colName]) ?? defType))
                .ToArray();
        }

        protected CheckoutServiceInfo[] GetCheckout(BookingsResponseInfo response, IDictionary<string, string> columnMapping)
        {
            DataTable servicesTable = new DataTable(PortalConsts.ServiceBookingClassName);
            servicesTable.Columns.AddRange(GenerateDataColumns(columnMapping));

            MakeServicesRow(response.Bookings, servicesTable);

            return GetCheckout(servicesTable);
        }

        /// <summary>
        /// Adds each booking, then its child services, depth-first into one flat table. For
        /// example, parent A with children B and C, followed by D, gives the rows A, B, C, D. A
        /// null array or table adds nothing.
        /// </summary>
        private void MakeServicesRow(ServiceBookingInfo[] bookings, DataTable table)
        {
            if ((bookings != null)
                && (table != null))
            {
                foreach (ServiceBookingInfo booking in bookings)
                {
                    table.Rows.Add(MakeServiceRow(booking));
                    if (booking.ChildServices != null)
                    {
                        MakeServicesRow(booking.ChildServices, table);
                    }
                }
            }
        }

        protected virtual CheckoutServiceInfo[] GetCheckout(DataTable dataTable)
        {
            // The extra columns must be appended before the conversion, which reads the table into
            // checkout items.
            OrderHelper.AppendAdditionalColumns(dataTable, false);
            return OrderHelper.GetCheckout(dataTable, true, false, false, false);
        }

        /// <summary>
        /// Counts units as well as rendering rows. Each item adds its OrderAmount. A per-contract
        /// item with an additional service adds it again, so OrderAmount 2 counts as 4, while an
        /// additional charge for a per-occasion item adds a row but nothing to the count.
        /// </summary>
        protected void RenderServices(CheckoutServiceInfo[] checkout, HtmlTable mainTable, out int servicesSelected)
        {
            servicesSelected = 0;

            foreach (CheckoutServiceInfo checkoutItem in checkout)
            {
                AssignServicesHelper.GenerateServiceRow(mainTable, ConvertToServiceInfo(checkoutItem), true, true);
                servicesSelected = servicesSelected + checkoutItem.OrderAmount;
                if (checkoutItem.ChargeType == InstallationCharge.PerContract)
                {
                    if (checkoutItem.AdditionalService != null)
                    {
                        AssignServicesHelper.GenerateServiceRow(mainTable, ConvertToServiceInfo(checkoutItem.AdditionalService), false, false);
                        servicesSelected = servicesSelected + checkoutItem.OrderAmount;
                    }
                }
                else if (checkoutItem.ChargeType == InstallationCharge.PerOccassionOrSingleUse)
                {
                    if (checkoutItem.AdditionalCharge != null)
                    {
                        AssignServicesHelper.GenerateServiceRow(mainTable, ConvertToServiceInfo(checkoutItem.AdditionalCharge), false, false);
                    }
                }

                RenderServiceSetServices(checkoutItem, mainTable, ref servicesSelected);
            }
        }

        /// <summary>
        /// Renders the members of a service set recursively. Each member, and each per-contract
        /// additional service under it, adds the OrderAmount of the item passed in and not its own.
        /// A member marked SkipCharge gets no additional-service or charge row but is still
        /// counted.
        /// </summary>
        private void RenderServiceSetServices(CheckoutServiceInfo checkoutItem, HtmlTable mainTable, ref int servicesSelected)
        {
            if ((checkoutItem.ServiceSetServices != null) && (checkoutItem.ServiceSetServices.Count > 0))
            {
                foreach (CheckoutServiceInfo serviceInSet in checkoutItem.ServiceSetServices)
                {
                    AssignServicesHelper.GenerateServiceRow(mainTable, ConvertToServiceInfo(serviceInSet), false, true);
                    servicesSelected = servicesSelected + checkoutItem.OrderAmount;

                    if (!serviceInSet.SkipCharge)
                    {
                        if (serviceInSet.ChargeType == InstallationCharge.PerContract)
                        {
                            if (serviceInSet.AdditionalService != null)
                            {
                                AssignServicesHelper.GenerateServiceRow(mainTable, ConvertToServiceInfo(serviceInSet.AdditionalService), false, false);
                                servicesSelected = servicesSelected + checkoutItem.OrderAmount;
                            }
                        }
                        else if (serviceInSet.ChargeType == InstallationCharge.PerOccassionOrSingleUse)
                        {
                            if (serviceInSet.AdditionalCharge != null)
                            {
                                AssignServicesHelper.GenerateServiceRow(mainTable, ConvertToServiceInfo(serviceInSet.AdditionalCharge), false, false);
                            }
                        }
                    }

                    RenderServiceSetServices(serviceInSet, mainTable, ref servicesSelected);
                }
            }
        }

        /// <summary>
        /// Copies only the fields the shared row renderer uses. The catalog carries just the
        /// currency symbol and ID.
        /// </summary>
        private static ServiceInfoDetail ConvertToServiceInfo(CheckoutServiceInfo checkoutItem)
        {
            return new ServiceInfoDetail
            {
                ServiceName = checkoutItem.ServiceFullName,
                Payment = checkoutItem.Payment,
                Price = checkoutItem.Price,
                ServiceID = checkoutItem.ServiceArticleID,
                Quantity = checkoutItem.OrderAmount,
                Catalog = new CatalogInfo { CurrencySymbol = checkoutItem.ServiceCatalogCurrencySymbol, CurrencyID = checkoutItem.ServiceCatalogCurrencyId }
            };
        }

        #endregion
    }
}
