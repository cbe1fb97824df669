/*
 * Builds the server-side HTML pieces of a service-assignment wizard and supplies the data behind
 * them. The pieces are a header table, one row per priced service or an empty filler row, and a
 * footer with the selected count and total. GenerateHeader, GenerateServiceRow and
 * GenerateEmptyRow take the same two optional column flags, and the flags must match for the cells
 * to line up. Cell text goes through ConvertValue, which HTML-encodes strings and shows null or
 * zero as a non-breaking space. The other methods build booking objects, load services from the
 * catalog REST service filtered by recipient prerequisites, fill the wizard's service dictionary,
 * and query the data engine for additional installation charges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;
using System.Data;

namespace talnerex.Portal.WebUI.Wizards
{
    /// <summary>
    /// All members are static, and the only shared state is the two read-only fields and the script
    /// path, so the methods can be called in any order.
    /// </summary>
    internal static class AssignServicesHelper
    {
        private static readonly Type _thisType = typeof(AssignServicesHelper);
        /// <summary>
        /// Resolves resource strings keyed by this type, such as header captions, footer texts and
        /// the "None" payment text.
        /// </summary>
        private static readonly ResHelper _res = GRM.GetHelper(_thisType);

        #region Javascript

        /// <summary>
        /// App-relative path, turned into a client URL by Page.ResolveUrl in RenderClientScript.
        /// </summary>
        private const string _scriptUrl = "~/ServiceCatalog/Wizards/AssignServices.js";

        #endregion

        /// <summary>
        /// Loads the profile returned for Guid.Empty and looks up an active currency by the
        /// profile's currency code. If no active currency matches, a warning naming the user and
        /// code is logged and CurrencyHelper.DefaultCurrency is returned instead.
        /// </summary>
        public static Currency GetUserCurrency()
        {
            var userProfile = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
            var currency = CurrencyHelper.GetActiveCurrencyByCode(userProfile.Currency, false);
            if (currency == null)
            {
                LogHelper.WriteLog("User " + userProfile.Username  + " Currency " + userProfile.Currency + " is not active", LogType.WARN);
                currency = CurrencyHelper.DefaultCurrency;
            }
            return currency;
        }

        /// <summary>
        /// Each call draws a new sequential fragment id and starts the quantity at 1. Catalog stays
        /// unset unless a catalog id is passed.
        /// </summary>
        public static ServiceBookingInfo CreateServiceBokingInfo(
            Guid serviceId,
            Guid? catalogId = null)
        {
            var bookingInfo = new ServiceBookingInfo
            {
                FragmentID = SequentialGuid.NewSqlGuid(),
                ServiceID = serviceId,
                OrderAmount = 1
            };
            if (catalogId != null)
            {
                bookingInfo.Catalog = new CatalogInfo
                {
                    Id = catalogId.Value
                };
            }
            return bookingInfo;
        }

        /// <summary>
        /// Builds a booking through CreateServiceBokingInfo with no catalog, then links it to the
        /// given service element.
        /// </summary>
        public static ServiceBookingInfo CreateChildServiceBookingInfo(
            Guid serviceId,
            Guid serviceElementId)
        {
            var result = CreateServiceBokingInfo(serviceId);
            result.ServiceElementID = serviceElementId;
            return result;
        }

        /// <summary>
        /// The include is keyed by this type's full name, and ASP.NET registers a given key only
        /// once per page, so repeated calls emit the script tag once.
        /// </summary>
        public static void RenderClientScript(Page page)
        {
            page.ClientScript.RegisterClientScriptInclude(_thisType.FullName, page.ResolveUrl(_scriptUrl));
        }

        /// <summary>
        /// Adds one full-width filler row of height 100%, containing a single cell that spans every
        /// column of the grid.
        /// </summary>
        public static void GenerateEmptyRow(
            HtmlTable mainTable,
            bool hasTargetColumn = false,
            bool hasCustomFormColumn = false)
        {
            var tr = new HtmlTableRow();
            tr.Attributes.Add("class", "dataRow");
            mainTable.Rows.Add(tr);

            tr.Attributes.Add("height", "100%");

            var td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.InnerHtml = "&nbsp;";
            // The six base columns are delete, quantity, article id, name, payment and price, and
            // each flag adds one more. With both flags set this gives 6 + 1 + 1 = 8.
            td.ColSpan = 6 + (hasTargetColumn ? 1 : 0) + (hasCustomFormColumn ? 1 : 0);
            td.Attributes.Add("class", "groupCell igGridCell");
        }

        /// <summary>
        /// Appends one row of cells in the same order as GenerateHeaderRow: delete, quantity, the
        /// optional target and custom-form cells, article id, name, payment and price. Only rows
        /// that have a booking and are not child services count as deletable. Those rows get the
        /// deleteCell class, an editable quantity and the createMultipleBooking attribute.
        /// </summary>
        public static void GenerateServiceRow(
            HtmlTable mainTable,
            ServicePricingDetails pricing,
            bool withoutPrice,
            bool hasTargetColumn = false,
            bool hasCustomFormColumn = false)
        {
            var currencyId = pricing.CurrencyId;
            var hasBooking = pricing.BookingID != null;
            var canDelete = !pricing.IsChildService && hasBooking;
            // A row has a target when TargetID is set or, failing that, TargetServiceID.
            var hasTarget = (pricing.TargetID ?? pricing.TargetServiceID) != null;
            var deleteClass = "groupCell" + (canDelete ? " deleteCell" : "");
            var targetClass = "groupCell" + (hasTarget ? " targetCell" : "");
            // Empty when there is no target, so the target cell's title attribute is always
            // present and never null.
            var targetName = (hasTarget ? pricing.TargetDisplayName : null) ?? String.Empty;

            var tr = new HtmlTableRow();
            // Directly selected services get the group-row style; all other rows use the data-row
            // style.
            tr.Attributes.Add("class", pricing.IsDirectlySelected ? "groupRow igGridCell" : "dataRow igGridCell");
            if (hasBooking)
            {
                // ReSharper disable once PossibleInvalidOperationException
                tr.Attributes.Add("bookingID", pricing.BookingID.Value.ToString("D"));
            }
            if (canDelete)
            {
                tr.Attributes.Add("createMultipleBooking", pricing.CreateMultipleBooking ? "1" : "0");
            }
            mainTable.Rows.Add(tr);

            var td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "22px");
            // ConvertValue(0) yields "&nbsp;"; the cell is left empty so the deleteCell class can
            // style it.
            td.InnerHtml = ConvertValue(0);
            td.Attributes.Add("align", "center");
            td.Attributes.Add("class", deleteClass);

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "51px");
            td.Attributes.Add("align", "center");
            td.Attributes.Add("class", "groupCell");
            // An editable input appears only on deletable rows that have a quantity. Every other
            // row gets a read-only span, where a null or zero quantity shows as blank.
            td.Controls.Add(
                canDelete && pricing.Quantity.HasValue
                    ? CreateAmountInput(pricing.Quantity.Value)
                    : CreateAmountSpan(pricing.Quantity));

            // The target and custom-form cells follow the quantity cell, in the header's order.
            if (hasTargetColumn)
            {
                td = new HtmlTableCell();
                tr.Cells.Add(td);
                td.Attributes.Add("width", "22px");
                td.InnerHtml = ConvertValue(0);
                td.Attributes.Add("align", "center");
                td.Attributes.Add("class", targetClass);
                td.Attributes.Add("title", targetName);
            }

            if (hasCustomFormColumn)
            {
                td = new HtmlTableCell();
                tr.Cells.Add(td);
                td.Attributes.Add("width", "22px");
                td.InnerHtml = ConvertValue(0);
                td.Attributes.Add("align", "center");
                td.Attributes.Add("class", "groupCell");
            }

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "107px");
            td.Attributes.Add("class", "groupCell");
            td.Attributes.Add("align", "left");
            // The article number is encoded first and then clipped with an ellipsis at 105px,
            // because CutText inserts its text unchanged.
            td.InnerHtml = CutText(ConvertValue(pricing.ServiceArticleID), "105px");

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("class", "groupCell");
            td.Attributes.Add("align", "left");
            // The service name is encoded but not clipped, so this unsized column takes the
            // remaining width.
            td.InnerHtml = ConvertValue(pricing.ServiceName);

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("noWrap", "true");
            td.Attributes.Add("width", "108px");
            td.Attributes.Add("align", "left");
            td.Attributes.Add("class", "groupCell");

            // When withoutPrice is set, the payment text is replaced by the localized "None"
            // string, which is not HTML-encoded here.
            td.InnerHtml =
                CutText(withoutPrice ? _res.GetTypeString("None") : ConvertValue(pricing.Payment), "105px");

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "78px");
            td.Attributes.Add("class", "groupCell");
            td.Attributes.Add("align", "left");
            // With withoutPrice set, the price is formatted as zero in the row's currency rather
            // than left blank. The formatted string is then encoded and clipped at 73px.
            td.InnerHtml =
                CutText(
                    ConvertValue(DataHelper.FormatPrice(withoutPrice ? decimal.Zero : pricing.Price, currencyId)),
                    "73px");
        }

        /// <summary>
        /// Adapts a ServiceInfoDetail to a pricing record and renders it with both optional columns
        /// off, so it fits only a header built without those flags. BookingID is left unset, which
        /// makes the row non-deletable: the quantity shows as a span and no bookingID attribute is
        /// written.
        /// </summary>
        public static void GenerateServiceRow(
            HtmlTable mainTable,
            ServiceInfoDetail info,
            bool isDirectlySelected,
            bool withoutPrice)
        {
            var pricing = new ServicePricingDetails
            {
                IsDirectlySelected = isDirectlySelected,

                Quantity = info.Quantity,

                ServiceArticleID = info.ServiceID,
                ServiceName = info.ServiceName,
                Payment = info.Payment,
                Price = info.Price,
                CurrencySymbol = info.Catalog?.CurrencySymbol,
                CurrencyId = info.Catalog?.CurrencyID ?? Guid.Empty
            };
            GenerateServiceRow(mainTable, pricing, withoutPrice, false, false);
        }

        /// <summary>
        /// Read-only quantity display; null or 0 renders as a non-breaking space.
        /// </summary>
        private static Control CreateAmountSpan(int? value)
        {
            // ReSharper disable once UseObjectOrCollectionInitializer
            var html = new HtmlGenericControl("span");
            html.InnerHtml = ConvertValue(value);
            return html;
        }

        /// <summary>
        /// The starting value is written both as the input's value and as an originalValue
        /// attribute, so the page keeps what was rendered even after the user edits the box. For
        /// example, 3 gives value="3" and originalValue="3".
        /// </summary>
        private static Control CreateAmountInput(int value)
        {
            var originalValue = value.ToString("D");

            // ReSharper disable once UseObjectOrCollectionInitializer
            var html = new HtmlInputText();
            html.Value = originalValue;
            html.Attributes.Add("originalValue", originalValue);
            return html;
        }

        /// <summary>
        /// Wraps already-encoded HTML in a div that clips overflow with an ellipsis and stops
        /// wrapping. The width string is concatenated straight into the width attribute.
        /// </summary>
        private static string CutText(string text, string width)
        {
            var sb = new StringBuilder();
            sb.Append("<div style=\"text-overflow: ellipsis; overflow: hidden;white-space:nowrap;\" width=\"" + width + "\">");
            sb.Append(text);
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Builds a separate one-row table with four cells: a 5px spacer, the selected-service
        /// count, a localized label, and the right-aligned total. The total text comes from the
        /// install or uninstall resource, with the formatted price passed as its format argument.
        /// </summary>
        public static Control GenerateFooter(
            int servicesSelected,
            decimal total,
            Guid currencyId,
            bool isInstall)
        {
            var mainTable = new HtmlTable();
            mainTable.Attributes.Add("width", "100%");
            mainTable.Attributes.Add("class", "gridFooter m42Gradient CommonBorder");
            mainTable.CellPadding = 0;
            mainTable.CellSpacing = 0;
            mainTable.Border = 0;

            var tr = new HtmlTableRow();
            mainTable.Rows.Add(tr);

            var td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "5px");

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "25px");
            td.Align = "center";
            td.InnerHtml = servicesSelected.ToString();

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Attributes.Add("width", "100px");
            td.InnerHtml = _res.GetTypeString("Footer.ObjectTitle");
            td.Attributes.Add("class", "footerCell");

            td = new HtmlTableCell();
            tr.Cells.Add(td);
            td.Align = "right";
            td.InnerHtml = _res.GetTypeString(isInstall ? "Footer.Install.TotalCosts" : "Footer.Uninstall.TotalCosts",
                                              DataHelper.FormatPrice(total, currencyId));
            td.Attributes.Add("class", "footerCell");
            return mainTable;
        }

        /// <summary>
        /// Returns a standalone header table. Its two flags must match those given to
        /// GenerateServiceRow and GenerateEmptyRow so the columns align.
        /// </summary>
        public static Control GenerateHeader(
            bool hasTargetColumn = false,
            bool hasCustomFormColumn = false)
        {
            var mainTable = new HtmlTable();
            mainTable.Attributes.Add("width", "100%");
            mainTable.Attributes.Add("class", "headerTable CommonBorderLeft");
            mainTable.CellPadding = 0;
            mainTable.CellSpacing = 0;
            mainTable.Border = 0;

            GenerateHeaderRow(mainTable, hasTargetColumn, hasCustomFormColumn);

            return mainTable;
        }

        private static void GenerateHeaderRow(
            HtmlTable mainTable,
            bool hasTargetColumn,
            bool hasCustomFormColumn)
        {
            var tr = new HtmlTableRow();
            mainTable.Rows.Add(tr);
            tr.Attributes.Add("class", "FragmentGridStandardQueryHeader");

            // The first header cell is blank and sits above the rows' delete cell.
            var cell = new HtmlTableCell("th");
            tr.Cells.Add(cell);
            cell.InnerHtml = ConvertValue(0);
            cell.Attributes.Add("width", "15px");
            cell.Attributes.Add("class", "headerStyle igGridCell ");

            cell = new HtmlTableCell("th");
            tr.Cells.Add(cell);
            cell.InnerHtml = _res.GetTypeString("Header.Quantity");
            cell.Attributes.Add("width", "45px");
            cell.Attributes.Add("class", "headerStyle igGridCell ");

            // The optional header cells are added in the same position and order as in
            // GenerateServiceRow, directly after the quantity column.
            if (hasTargetColumn)
            {
                cell = new HtmlTableCell("th");
                tr.Cells.Add(cell);
                cell.InnerHtml = ConvertValue(0);
                cell.Attributes.Add("width", "15px");
                cell.Attributes.Add("class", "headerStyle igGridCell ");
            }

            if (hasCustomFormColumn)
            {
                cell = new HtmlTableCell("th");
                tr.Cells.Add(cell);
                cell.InnerHtml = ConvertValue(0);
                cell.Attributes.Add("width", "15px");
                cell.Attributes.Add("class", "headerStyle igGridCell ");
            }

            cell = new HtmlTableCell("th");
            tr.Cells.Add(cell);
            cell.Attributes.Add("width", "100px");
            // Header captions are set through InnerText, so ASP.NET encodes the resource strings.
            cell.InnerText = _res.GetTypeString("Header.ServiceID");
            cell.Attributes.Add("class", "headerStyle igGridCell ");

            cell = new HtmlTableCell("th");
            tr.Cells.Add(cell);
            cell.InnerText = _res.GetTypeString("Header.ServiceName");
            cell.Attributes.Add("class", "headerStyle igGridCell ");

            cell = new HtmlTableCell("th");
            tr.Cells.Add(cell);
            cell.Attributes.Add("width", "100px");
            cell.InnerText = _res.GetTypeString("Header.Payment");
            cell.Attributes.Add("class", "headerStyle igGridCell ");

            cell = new HtmlTableCell("th");
            tr.Cells.Add(cell);
            cell.Attributes.Add("width", "72px");
            cell.InnerText = _res.GetTypeString("Header.Price");
            cell.Attributes.Add("class", "headerStyle igGridCell ");
        }

        /// <summary>
        /// Null or empty becomes a non-breaking space so the cell still renders; anything else is
        /// HTML-encoded.
        /// </summary>
        private static string ConvertValue(string value)
        {
            return String.IsNullOrEmpty(value) ? "&nbsp;" : HtmlEncoder.HtmlEncode(value);
        }

        /// <summary>
        /// Null and zero both become a non-breaking space; other values print as plain integers,
        /// e.g. 5 gives "5" and -2 gives "-2".
        /// </summary>
        private static string ConvertValue(int? num)
        {
            return num == null || num.Value == 0 ? "&nbsp;" : num.Value.ToString("D");
        }

        /// <summary>
        /// Calls the catalog REST service with the selection mode sent as its integer value and
        /// returns the result without prerequisite filtering.
        /// </summary>
        [Obsolete]
        public static ServiceData[] GetServices(
            Guid recipientId,
            Guid catalogId,
            PortfolioSelectionMode catalogSelectionMode,
            string where = null)
        {
            return GenericServiceFactory.ExecuteRest<ICatalogService, talnerex.SPS.Contracts.Portal.DataContracts.ServiceData[]>(
                svc => svc.GetServicesFiltered(recipientId, catalogId, (int) catalogSelectionMode, where));
        }


        /// <summary>
        /// totalCount is the server's count taken before the prerequisite filter runs, so it can
        /// exceed the length of the returned array. A null service list in the response gives an
        /// empty array.
        /// </summary>
        public static ServiceData[] GetServices(ServicesSearchRequest request, out int totalCount)
        {
            var response =
                GenericServiceFactory
                    .ExecuteRest<
                        ICatalogService,
                        talnerex.SPS.Contracts.Portal.DataContracts.Catalog.ServicesSearchResponse>(
                        svc => svc.GetServices(request));
            totalCount = response.TotalCount;
            return response.Services?.Where(serviceData => ServicePrerequisites.RecipientMeetPrerequisites(serviceData, request.UserId)).ToArray() ?? new ServiceData[0];
        }
        /// <summary>
        /// Ensures that every id in AllServices has an entry in the Services dictionary. Services
        /// are loaded with restrictions ignored but still filtered by the order recipient's
        /// prerequisites. Existing entries, including any edited quantity, are kept; only missing
        /// ids get a new detail with quantity 1.
        /// </summary>
        public static void RecalculateServices(
            AssignServices.AssignServicesInfo customData)
        {
            var totalCount = 0;
            var servicesData = GetServices(new ServicesSearchRequest{
                IgnoreRestrictions = true,
                WhereExpression = AsqlHelper.BuildInCondition("ID", customData.AllServices),
                UserId = customData.Order.RecipientID
            }, out totalCount);
            foreach (ServiceData serviceData in servicesData)
            {
                var serviceId = serviceData.Id;
                // Ids already in the dictionary are skipped, which also protects Add from throwing
                // on duplicate keys.
                if (customData.Services.ContainsKey(serviceId)) continue;

                customData.Services.Add(serviceId, new ServiceInfoDetail
                {
                    ID = serviceId,
                    Price = serviceData.Price,
                    Quantity = 1,
                    Catalog = serviceData.Catalog,
                    PaymentMethod = serviceData.PaymentMethod,
                    PaymentCycle = serviceData.PaymentCycle,
                    AdditionalInstallationCharge = serviceData.AdditionalInstallationCharge,
                    AdditionalServiceAmount = serviceData.AdditionalInstallationService?.Price ?? decimal.Zero,
                    AmountInstallation = serviceData.AmountInstallation,
                    AllowIdenticalInstances = serviceData.AllowIdenticalInstances,
                    ChargeType = serviceData.InstallationCharge,
                    Payment = String.Format(serviceData.PaymentMethod == PaymentMethod.Recurring ? "{0}, {1}" : "{0}", serviceData.PaymentMethodDisplayString, serviceData.PaymentCycleDisplayString),
                    ServiceID = serviceData.ServiceNumber,
                    ServiceName = serviceData.Name,
                    TargetType = serviceData.TargetType,
                    CustomFormTypeID = serviceData.CustomFormTypeID,
                    TypeID = serviceData.TypeId,
                    InstanceTypeId = serviceData.InstanceTypeId,
                    ProvisioningProcessID = serviceData.ProvisioningProcessId,
                    ConsiderTarget = serviceData.ConsiderTarget
                });
            }
        }

        /// <summary>
        /// Loads one row per matching service id from the SPSArticleClassBase class, with the
        /// additional installation service's article, name, amount, payment method and cycle
        /// returned under the aliases in the column list.
        /// </summary>
        public static DataRowCollection GetAdditionalChargeList(
            Guid[] services)
        {
            var table = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
                //Gets details of additional installation service (Id, PaymentMethod and article)
                "AdditionalInstallationService.ArticleID as ArticleID, ID, PaymentMethod, PaymentCycle,\tAmount, AdditionalInstallationCharge, AdditionalInstallationService, AdditionalInstallationService.Name as AdditionalInstallationServiceName, AdditionalInstallationService.Amount As AdditionalServiceAmount, AdditionalInstallationService.PaymentMethod as AdditionalInstallationPayment, AdditionalInstallationService.PaymentMethod.DisplayString as AdditionalInstallationPaymentDisplay, AdditionalInstallationService.PaymentCycle.DisplayString as AdditionalInstallationPaymentCycleDisplay, AdditionalInstallationService.PaymentCycle as AdditionalInstallationPaymentCycle, AmountInstallation, InstallationCharge",
                AsqlHelper.BuildInCondition("[ID]", services));
            return table.Rows;
        }

        /// <summary>
        /// Returns the distinct additional installation service ids that are charged separately. It
        /// first maps each article in the set to its set membership row to read the set's price
        /// type. Then, for each given service, the additional installation service is kept only if
        /// the price type is not SetTotalPrice, the charge type is CostAddition, and an additional
        /// service is set.
        /// </summary>
        public static Guid[] GetAdditionalInstallationServicesForSetServices(
            Guid serviceSet,
            Guid[] services)
        {
            var setServices = new Dictionary<Guid, DataRow>();
            //Create service identifier list
            var serviceIdentifiers = new List<Guid> { serviceSet };
            // The set id is included alongside the service ids in the filter on the linked article
            // class.
            serviceIdentifiers.AddRange(services);
            //Create table with with services which are contained by Service Set received as a parameter
            var serviceSetArticles = FragmentRequestBase.SimpleLoad(
                            SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle"),
                            //Gets details of service set
                            "ID, Article, PriceType as ServiceSetPriceType, AdditionalCharge as ServiceSetAdditionalCharge, T(SPSArticleClassBase).PaymentMethod as ServiceSetPaymentMethod, T(SPSArticleClassBase).PaymentCycle as ServiceSetPaymentCycle, T(SPSArticleClassBase).PaymentMethod.DisplayString as ServiceSetPaymentMethodDisplay, PriceType.DisplayString as ServiceSetPriceTypeDisplay",
                            AsqlHelper.BuildInCondition("T(SPSArticleClassBase).ID", serviceIdentifiers)
                    );
            foreach (DataRow row in serviceSetArticles.Rows)
            {
                var serviceId = ConvertHelper.ParseGuid(row["Article"], Guid.Empty);
                // Rows without a parseable article and repeated articles are skipped, so the first
                // row loaded for an article decides its price type.
                if (serviceId == Guid.Empty || setServices.ContainsKey(serviceId))
                    continue;

                setServices.Add(serviceId, row);
            }

            var result = new List<Guid>();
            //Create table of additinal installation services (which are contained by Services array received as argument) with additional installation
            // service per record
            var additionalServices = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
                //Gets details of additional installation service (Id, PaymentMethods, etc)
                "AdditionalInstallationService.ArticleID as ArticleID, ID, PaymentMethod, PaymentCycle, PaymentMethod.DisplayString as PaymentMethodDisplay, PaymentCycle.DisplayString as PaymentCycleDisplay, Amount, AdditionalInstallationCharge, AdditionalInstallationService.Name as AdditionalInstallationServiceName, AdditionalInstallationService.Amount As AdditionalServiceAmount, AmountInstallation, InstallationCharge, AdditionalInstallationService, AdditionalInstallationService.PaymentMethod as AdditionalInstallationPayment, AdditionalInstallationService.PaymentMethod.DisplayString as AdditionalInstallationPaymentDisplay, AdditionalInstallationService.PaymentCycle.DisplayString as AdditionalInstallationPaymentCycle" ,
                AsqlHelper.BuildInCondition("[ID]", services));
            foreach (DataRow row in additionalServices.Rows)
            {
                //Get service id
                Guid serviceId = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
                if (serviceId == Guid.Empty)
                    continue;

                //Get service set price type
                ServicePriceType priceType = ServicePriceType.SetTotalPrice;
                DataRow settedService;
                if (setServices.TryGetValue(serviceId, out settedService))
                {
                    // Enum.Parse accepts an enum name or its numeric value as text. A DBNull value
                    // becomes an empty string, which Enum.Parse rejects with an exception.
                    priceType = (ServicePriceType)Enum.Parse(typeof(ServicePriceType), settedService["ServiceSetPriceType"].ToString());
                }
                //Get type of intallation charge service 
                InstallationCharge additionalChargeType = (InstallationCharge)Enum.Parse(typeof(InstallationCharge), row["InstallationCharge"].ToString());
                //Get additional installation fragment 
                var additionalService= ConvertHelper.ParseGuid(row["AdditionalInstallationService"], Guid.Empty);
                //If price colculation isn't "Service set total price" AND additional charge type is "Cost contributions" for a service AND
                // additional installation fragment exists THEN this installation service will be added to the result List
                if (priceType != ServicePriceType.SetTotalPrice && additionalChargeType == InstallationCharge.CostAddition && additionalService != Guid.Empty)
                {
                    // The list keeps the order in which ids are first seen and ignores repeats
                    // shared by several services.
                    if (!result.Contains(additionalService))
                    {
                        result.Add(additionalService);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Lazily walks the booking tree depth-first, yielding each parent before its children. For
        /// example, A with children B (which has child C) and D yields A, B, C, D. Null child lists
        /// are skipped, but a null bookings sequence is not checked.
        /// </summary>
        public static IEnumerable<ServiceBookingInfo> EnumerateBookingsRecursive(
            this IEnumerable<ServiceBookingInfo> bookings)
        {
            foreach (var booking in bookings)
            {
                yield return booking;
                if (booking.ChildServices == null) continue;

                foreach (var child in EnumerateBookingsRecursive(booking.ChildServices))
                {
                    yield return child;
                }
            }
        }
        /// <summary>
        /// Copies the booking's fragment id into ID, along with the service id, service name and
        /// target id. No other booking fields are carried over.
        /// </summary>
        public static BookingTargetInfo ConvertToBookingTargetInfo(
            ServiceBookingInfo bookingInfo)
        {
            return new BookingTargetInfo
            {
                ID = bookingInfo.FragmentID,
                ServiceID    = bookingInfo.ServiceID,
                ServiceName  = bookingInfo.ServiceName,
                TargetID     = bookingInfo.TargetID
            };
        }
    }
}
