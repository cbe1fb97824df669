/*
 * Shows the checkout page either for the shopping cart or for a set of bookings being returned,
 * repaired or rebooked. On each load, InitServicesListAdapter moves any booking IDs the session
 * holds into view state and clears the session entry. The header, panel, delivery-information and
 * pre-render logic then tell the mode from which of the three view-state arrays is non-null.
 * OnInit locks removal of cart items named in the recipient's relations. The static Ajax methods,
 * registered in RegisterScripts, let client script read or change the cart and session: order
 * form, item count, cost center, target and custom-form checks, and rebook checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;
using Ajax;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.Client;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Components.ServiceList;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client.Common;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{
    public class OrderCheckout : BaseUserControl
    {
        protected talnerex.Portal.UI.Controls.Panel panelShoppingCart;
        protected ServicesList servicesList;
        protected talnerex.Portal.UI.Controls.Panel panelAdditionalInformation;
        protected OrderAdditionalInformation orderAdditionalInformation;
        protected talnerex.Portal.UI.Controls.Panel panelDeliveryInformation;
        protected OrderDeliveryInformation orderDeliveryInformation;
        protected ChangeRecipient changeRecipientControl;

        /// <summary>
        /// Returns null, so this control exposes no main table.
        /// </summary>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get
            {
                return null;
            }
        }

        #region Serialization Structures
        /// <summary>
        /// Структура, описывающая объект, связывающий заказ и пользователя, которому он предназначается.
        /// </summary>
        [Serializable]
        public class OrderFormInfo
        {
            private Guid _orderFormTypeId;
            private Guid _orderFormId;

            /// <summary>
            /// Filled by GetCurrentOrderForm from the service catalog configuration.
            /// </summary>
            public Guid OrderFormTypeId
            {
                get { return _orderFormTypeId; }
                set { _orderFormTypeId = value; }
            }

            public Guid OrderFormId
            {
                get { return _orderFormId; }
                set { _orderFormId = value; }
            }
        }
        #endregion

        /// <summary>
        /// Kept in view state so the return mode survives postbacks after the session entry has
        /// been cleared. The getter yields null when the entry is missing or is not a Guid array,
        /// and null means the control is not in this mode.
        /// </summary>
        public Guid[] UninstallationBookings
        {
            get
            {
                return ViewState["UninstallationBookings"] is Guid[] ? (Guid[])ViewState["UninstallationBookings"] : null;
            }
            set
            {
                ViewState["UninstallationBookings"] = value;
            }
        }

        /// <summary>
        /// Repair counterpart of UninstallationBookings, with the same null rule.
        /// </summary>
        public Guid[] RepairBookings
        {
            get
            {
                return ViewState["RepairBookings"] is Guid[] ? (Guid[])ViewState["RepairBookings"] : null;
            }
            set
            {
                ViewState["RepairBookings"] = value;
            }
        }

        /// <summary>
        /// Rebook counterpart of UninstallationBookings, with the same null rule.
        /// </summary>
        public Guid[] RebookBookings
        {
            get
            {
                return ViewState["RebookBookings"] is Guid[] ? (Guid[])ViewState["RebookBookings"] : null;
            }
            set
            {
                ViewState["RebookBookings"] = value;
            }
        }

        /// <summary>
        /// Checks the modes in this order: rebook, return, repair. The first non-null array picks
        /// the text, and the booking total goes into the format. With none set, the cart item count
        /// is used instead.
        /// </summary>
        protected string HeaderText
        {
            get
            {
                if (RebookBookings != null)
                {
                    return string.Format(GetPageString("YouAreAboutToRebook"), BookingsCount);
                }

                if (UninstallationBookings != null)
                {
                    return string.Format(GetPageString("YouAreAboutToReturn"), BookingsCount);
                }

                if (RepairBookings != null)
                {
                    return string.Format(GetPageString("YouAreAboutToRepair"), BookingsCount);
                }

                return string.Format(GetPageString("YouAreAboutToOrder"), ShoppingCartHelper.ShoppingCartItemsCount);
            }
        }

        /// <summary>
        /// Sums the OrderAmount column over the rows the list adapter produced. For example, rows
        /// of 2 and 3 give 5. Null or empty data gives 0. The adapter is only set in OnLoad, so the
        /// sum only reflects the bookings after that.
        /// </summary>
        private int BookingsCount
        {
            get
            {
                int bookingsCount = 0;
                DataTable requestServicesData = servicesList.Data;

                if (requestServicesData != null)
                {
                    foreach (DataRow row in requestServicesData.Rows)
                    {
                        bookingsCount += DataHelper.GetRowValue<int>(row, "OrderAmount");
                    }
                }

                return bookingsCount;
            }
        }

        public Guid TabulatorId
        {
            get
            {
                BasePage basePage = Page as BasePage;
                // Gives Guid.Empty when the control sits on a page that is not a BasePage.
                return basePage != null ? basePage.TabulatorId : Guid.Empty;
            }
        }

        protected bool IsCostCenterDeciderView
        {
            get
            {
                // True whenever the request carries this key, whatever its value, even an empty
                // one.
                return (Request["IsCostCenterView"]) != null;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Hooked here so visibility is decided after every control's pre-render has run and
            // the order form type is known.
            Page.PreRenderComplete += PagePreRenderComplete;
            // Every ID found in the relation values becomes non-removable in the list. Keys are
            // not added.
            Dictionary<Guid, Guid[]> relations = ShoppingCartHelper.BuildRequiredCartItemsRelations(SessionHelper.CurrentOrderRecipient);

            foreach (KeyValuePair<Guid, Guid[]> relation in relations)
            {
                for (int i = 0; i < relation.Value.Length; i++)
                {
                    Guid shoppingCartItemId = relation.Value[i];
                    // An ID can appear under several keys, so this test keeps the list free of
                    // duplicates.
                    if (!servicesList.DisabledRemoveItems.Contains(shoppingCartItemId))
                    {
                        servicesList.DisabledRemoveItems.Add(shoppingCartItemId);
                    }
                }
            }
            
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        /// <summary>
        /// Looks up the object with the given object ID. Only when exactly one row matches does it
        /// write that row's ID into the cart's OrderForm field and return "success". A non-GUID
        /// input, or zero or several matches, gives "failure".
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string UpdateShoppingCartField_OrderForm(string orderFormObjectID)
        {
            string res = "failure";
            if (ConvertHelper.IsGuid(orderFormObjectID))
            {
                DataTable dt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
                    "ID",
                    string.Format("[Expression-ObjectID] = '{0}'", orderFormObjectID));

                if (dt != null && dt.Rows.Count == 1)
                {
                    ShoppingCartHelper.UpdateShoppingCartField("SVCShoppingCartClassBase", "OrderForm", new Guid(dt.Rows[0]["ID"].ToString()));
                    res = "success";
                }
            }
            return res;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static OrderFormInfo GetCurrentOrderForm()
        {
            // Pairs the configured order-specific object type with the form ID currently set on
            // the cart, so the client gets both in one call.
            OrderFormInfo res = new OrderFormInfo();

            res.OrderFormTypeId = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.OrderSpecificObjectTypeID;
            res.OrderFormId = ShoppingCartHelper.GetOrderFormId();

            return res;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string GetCartItemsCount()
        {
            return ShoppingCartHelper.GetShoppingCartItemsCount(true).ToString();
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string GetCurrentOrderCostCenter()
        {
            // The session's cost center for the current order, returned as text for the client.
            return SessionHelper.CurrentOrderCostCenter.ToString();
        }

        /// <summary>
        /// Finds the first cart item that could install a duplicate on a chosen target and returns
        /// its service's ServiceID, or null when there is none.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string ValidateTechnicalTargets()
        {
            //Проверка на повторные инстанции сервисов, для которых выбраны конкретные цели поставки.
            var shoppingCart = GenericServiceFactory.ExecuteRest<ICatalogShoppingCartService, ShoppingCartInfo>(svc => svc.GetShoppingCart());


            List<ShoppingCartItemInfoDetails> servicesWithTargets = new List<ShoppingCartItemInfoDetails>();
            // Visits every item, nested ones included, and keeps those with a target whose service
            // does not allow identical instances.
            Hierarchy.PassThrougHierarchy(shoppingCart.Items, c => c.Items, cartItem =>
            {
                if (cartItem.TargetId != Guid.Empty && !cartItem.Service.AllowIdenticalInstances)
                {
                    servicesWithTargets.Add(cartItem);
                }
            });

            // Items are checked in traversal order. The first item for which the
            // installed-services check returns true ends the search.
            foreach (var serviceWithTargetToCheck in servicesWithTargets)
            {
                var isValueValid = AjaxCatalog.CheckTargetHasAlreadyInstalledServices(serviceWithTargetToCheck.TargetId.ToString(), serviceWithTargetToCheck.ServiceId.ToString(),
                    new string[] { serviceWithTargetToCheck.ServiceId.ToString() });

                if (isValueValid)
                {
                    return serviceWithTargetToCheck.Service.ServiceID;
                }
            }

            return null;
        }

        /// <summary>
        /// Получает сервисы каталога с не заполнеными пользовательскими формами.
        /// </summary>
        /// <returns>результат - словарь, где ключ - ID сервиса, значение - ServicePortalName получаемого сервиса.</returns>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static Dictionary<Guid, string> GetServicesWithNotFilledCustomForms()
        {
            // Besides reporting, this method removes items from the cart, so each call can change
            // the cart.
            var shoppingCart = GenericServiceFactory.ExecuteRest<ICatalogShoppingCartService, ShoppingCartInfo>(svc => svc.GetShoppingCart());
            var servicesWithoutFilledCustomForms = new Dictionary<Guid, string>();
            var cartItemsToRemove = new List<Guid>();

            Hierarchy.PassThrougHierarchy(shoppingCart.Items, c => c.Items, cartItem =>
            {
                // True when the service has a custom form type, despite the variable's name.
                var isCustomFormTypeEmpty = cartItem.Service.CustomFormTypeID != Guid.Empty;
                var isFormIdSet = cartItem.FormId;
                var isFormOpt = cartItem.Service.SSPFormIsOptional;

                // An item qualifies when it is not an additional service, its service has a form
                // type, the item has no form yet, and the form is not optional.
                if (!cartItem.IsAdditionalService && isCustomFormTypeEmpty && isFormIdSet == Guid.Empty && !isFormOpt)
                {
                    Guid cartItemId = cartItem.ID;
                    Guid serviceId = cartItem.ServiceId;
                    string servicePortalName = cartItem.Service.ServicePortalName;

                    // Each service is reported only once, and a Guid.Empty service ID is never
                    // reported. Every qualifying item is still removed. For example, two items of
                    // one service give one entry and two removals.
                    if (serviceId != Guid.Empty && !servicesWithoutFilledCustomForms.ContainsKey(serviceId))
                    {
                        servicesWithoutFilledCustomForms.Add(serviceId, servicePortalName);
                    }
                    cartItemsToRemove.Add(cartItemId);
                }
            });
            if (cartItemsToRemove.Count > 0)
            {
                // Called once for all collected items, and only when at least one qualifies.
                // Parent and child items go with them.
                ShoppingCartHelper.RemoveItemsWithParentAndChilds(shoppingCart.ObjectId, cartItemsToRemove);
            }

            return servicesWithoutFilledCustomForms;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static CheckRebookInfo CheckRebook(string bookingsIds, string newRecipient)
        {
            var serializer = new JavaScriptSerializer();
            // bookingsIds must be a JSON array of GUID strings. An invalid recipient becomes
            // Guid.Empty rather than throwing.
            Guid[] ids = serializer.Deserialize<Guid[]>(bookingsIds);
            Guid recipient = ConvertHelper.ParseGuid(newRecipient, Guid.Empty);

            return PortalServices.GetOrderService().CheckRebook(ids, recipient);
        }

        private void PagePreRenderComplete(object sender, EventArgs e)
        {
            // The recipient can only be changed in plain cart mode.
            changeRecipientControl.Visible = UninstallationBookings == null && RepairBookings == null && RebookBookings == null;
            // The additional-information panel also needs an order form type. Without one it stays
            // hidden even in cart mode.
            panelAdditionalInformation.Visible = UninstallationBookings == null && RepairBookings == null && RebookBookings == null &&
                orderAdditionalInformation.OrderFormObjectTypeID != Guid.Empty;
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // Lets client script call the static AjaxMethod members of this class.
            Ajax.Utility.RegisterTypeForAjax(typeof(OrderCheckout), Page);

            if (RebookBookings != null)
            {
                var serializer = new JavaScriptSerializer();
                // The array is emitted as JSON text inside a quoted string, so the client receives
                // a string, not an array.
                PageHelper.RegisterClientScriptBlock(Page, "OrderCheckoutScriptBlock",
                    string.Format("var rebookBookingsArray = '{0}';", serializer.Serialize(RebookBookings)));
            }

            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Catalog/UserControls/OrderCheckout.js"));
        }

        /// <summary>
        /// InitServicesList must run before InitPanelHeaders and InitOrderDeliveryInformation. On
        /// the first load, the booking arrays are only copied from the session there, and both
        /// later steps read them.
        /// </summary>
        private void InitControls()
        {
            InitAdditionalOrderInformation();
            InitServicesList();
            InitPanelHeaders();
            InitOrderDeliveryInformation();
        }

        private void InitOrderDeliveryInformation()
        {
            // The delivery details are always taken from the current order recipient. The flags
            // mirror which booking array is set.
            orderDeliveryInformation.SourceType = OrderDeliveryInformationSourceType.User;
            orderDeliveryInformation.SourceObjectID = SessionHelper.CurrentOrderRecipient;
            orderDeliveryInformation.IsReturnProcess = UninstallationBookings != null;
            orderDeliveryInformation.IsRepairProcess = RepairBookings != null;
            orderDeliveryInformation.IsRebookProcess = RebookBookings != null;
        }

        private void InitPanelHeaders()
        {
            panelShoppingCart.HeaderText = GetPageString("CheckoutSummary");
            panelAdditionalInformation.HeaderText = GetPageString("OrderAdditionalInformation");

            // Checks the modes in the order return, repair, rebook, and falls back to plain
            // delivery.
            if (UninstallationBookings != null)
            {
                panelDeliveryInformation.HeaderText = GetPageString("PickupInformation");
            }
            else if (RepairBookings != null)
            {
                panelDeliveryInformation.HeaderText = GetPageString("LocationInformation");
            }
            else if (RebookBookings != null)
            {
                panelDeliveryInformation.HeaderText = GetPageString("RebookInformation");
            }
            else
            {
                panelDeliveryInformation.HeaderText = GetPageString("DeliveryInformation");
            }
        }

        private void InitServicesList()
        {
            InitServicesListAdapter();
        }

        private void InitServicesListAdapter()
        {
            // Only the first non-null session entry, in the order return, repair, rebook, is taken
            // per load. It is cleared right after being copied, so the handoff is one-time and
            // later postbacks rely on view state.
            if (SessionHelper.BookingsForUninstallation != null)
            {
                UninstallationBookings = SessionHelper.BookingsForUninstallation;
                orderDeliveryInformation.UninstallationBookings = UninstallationBookings;
                SessionHelper.BookingsForUninstallation = null;
            }
            else if (SessionHelper.BookingsForRepair != null)
            {
                RepairBookings = SessionHelper.BookingsForRepair;
                orderDeliveryInformation.RepairBookings = RepairBookings;
                SessionHelper.BookingsForRepair = null;
            }
            else if (SessionHelper.BookingsForRebook != null)
            {
                RebookBookings = SessionHelper.BookingsForRebook;
                orderDeliveryInformation.RebookBookings = RebookBookings;
                SessionHelper.BookingsForRebook = null;
            }

            // The adapter is rebuilt on every load from the view-state arrays, with rebook checked
            // first. When no booking array is set, the cart is shown.
            IServicesList adapter = null;
            if (RebookBookings != null)
            {
                adapter = new RebookBookingsList(RebookBookings);
            }
            else if (UninstallationBookings != null)
            {
                adapter = new UninstallBookingsList(UninstallationBookings);
                ((UninstallBookingsList)adapter).ShowRecipient = IsCostCenterDeciderView;
            }
            else if (RepairBookings != null)
            {
                adapter = new RepairBookingsList(RepairBookings);
                ((RepairBookingsList)adapter).ShowRecipient = IsCostCenterDeciderView;
            }
            else
            {
                ShoppingCartServicesList shoppingCartAdapter = new ShoppingCartServicesList();
                // In cart mode the list shows per-item costs, not only totals.
                shoppingCartAdapter.ShowOnlyTotalCosts = false;
                adapter = shoppingCartAdapter;
            }

            servicesList.SetAdapter(adapter);
        }

        private void InitAdditionalOrderInformation()
        {
            // Names the client-side function the additional-information control calls when a new
            // custom form is created. The information comes from the shopping cart.
            orderAdditionalInformation.OnClientCreateNewCustomFormScript = "OnCreationNewCustomForm";
            orderAdditionalInformation.InformationSourceType = OrderAdditionalInformationSourceType.ShoppingCart;
        }
    }
}
