/*
 * Shows a link and icon that open the custom form attached to a shopping cart, an order or a
 * booking. InformationSourceType picks the object class, the request value used in the where
 * clause, the extra columns and where the form type ID comes from, so it must be set before data
 * is requested. BindData keeps the single returned row. OnPreRender writes startup JavaScript
 * variables and sets up the link from that row. The static Ajax method lets the client check
 * permission for a form type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Ajax;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Components;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Catalog.UserControls;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class OrderAdditionalInformation : DataBoundUserControl
        {
        protected CatalogPopups CatalogPopups;
        protected Image Img;
        protected HtmlAnchor AdditionalOrderInformationLink;
        protected talnerex.Portal.UI.Controls.Panel OrderAdditionalInformationPanel;
        protected HtmlTable mainTable;
        /// <summary>
        /// Defaults to the enum's default value until a caller sets InformationSourceType.
        /// </summary>
        private OrderAdditionalInformationSourceType _informationSourceType;
        
        protected string Description
        {
            get
            {
                string description = string.Empty;

                // Bookings and any other source type get an empty description.
                switch (_informationSourceType)
                {
                    case OrderAdditionalInformationSourceType.ShoppingCart:
                        description = GetPageString("OrderAdditionalInformation.CheckoutDescription");
                        break;

                    case OrderAdditionalInformationSourceType.Order:
                        description = GetPageString("OrderAdditionalInformation.Description");
                        break;
                }

                return description;
            }
        }

        protected override Guid ObjectClassId
        {
            get
            {
                Guid objectClassId = Guid.Empty;
                // An unlisted source type yields Guid.Empty.
                switch (_informationSourceType)
                {
                    case OrderAdditionalInformationSourceType.ShoppingCart:
                        objectClassId = ShoppingCartHelper.ClassBaseId;
                        break;

                    case OrderAdditionalInformationSourceType.Booking:
                        objectClassId = PortalConsts.ServiceBookingClassBaseID;
                        break;

                    case OrderAdditionalInformationSourceType.Order:
                        objectClassId = PortalConsts.OrderClassBaseID;
                        break;
                }

                return objectClassId;
            }
        }

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }
        
        /// <summary>
		/// Used workspaceHelper or booking accordingly to the informationSource
		/// </summary>
		protected DataRow DataRow
        {
            get
            {
                return _dataRow;
            }
        }

        public OrderAdditionalInformationSourceType InformationSourceType
        {
            get
            {
                return _informationSourceType;
            }
            set
            {
                _informationSourceType = value;
            }
        }

        public Guid OrderFormObjectTypeID
        {
            get
            {
                Guid typeId = Guid.Empty;

                // For a cart the form type comes from global configuration, not from the row;
                // bookings and orders read it from the loaded row.
                switch (_informationSourceType)
                {
                    case OrderAdditionalInformationSourceType.ShoppingCart:
                        typeId = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.OrderSpecificObjectTypeID;
                        break;

                    case OrderAdditionalInformationSourceType.Booking:
                    case OrderAdditionalInformationSourceType.Order:
                        typeId = DataHelper.GetRowValue<Guid>(_dataRow, "OrderFormTypeID");
                        break;
                }

                return typeId;
            }
        }

        protected Guid OrderFormObjectID
        {
            get
            {
                return DataHelper.GetRowValue<Guid>(_dataRow, "OrderFormObjectID");
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
            }
        }

        public string OnClientCreateNewCustomFormScript
        {
            get
            {
                return _onClientCreateNewCustomFormScript;
            }
            set
            {
                _onClientCreateNewCustomFormScript = value;
            }
        }

        #region Overrides

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RegisterAdditionalScripts();
            InitAdditionalInfoLink();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        protected override string GetAdditionalColumns()
        {
            List<string> additionalColumns = new List<string>();

            switch (_informationSourceType)
            {
                case OrderAdditionalInformationSourceType.ShoppingCart:
                case OrderAdditionalInformationSourceType.Order:
        			// For carts and orders the form object and its type come from the OrderForm
        			// reference.
        			additionalColumns.Add("OrderForm.UsedInType as OrderFormObjectID");
                    additionalColumns.Add("OrderForm.TypeID as OrderFormTypeID");
        			break;

        		case OrderAdditionalInformationSourceType.Booking:
                    // COALESCE prefers the simple service form and falls back to the service form,
                    // for both the object ID and the type ID.
                    additionalColumns.Add("COALESCE(SimpleServiceForm.ID, ServiceForm.UsedInType) as OrderFormObjectID");
                    additionalColumns.Add("COALESCE(SimpleServiceForm.TypeID, ServiceForm.TypeID) as OrderFormTypeID");
                    // need these subqueries to bypass the existing problems ralated to views usage and improve speed
                    additionalColumns.Add("SUBQUERY(BasicSchemaObjectType as sot, sot.DisplayName, sot.id = COALESCE(base.SimpleServiceForm.TypeID, base.ServiceForm.TypeID)) as CustomFormTitle");
        			break;
        	}

            return string.Join(",", additionalColumns.ToArray());
        }

        protected override string GetWhereExpression()
		{
        	Guid objectId = Guid.Empty;
            string whereExpression;

			switch (_informationSourceType)
            {
                case OrderAdditionalInformationSourceType.ShoppingCart:
                    objectId = ShoppingCartHelper.GetShoppingCartId();
                    break;

                case OrderAdditionalInformationSourceType.Booking:
                    // A BookingID that is not a valid Guid leaves objectId empty.
                    string bookingIDString = Request["BookingID"];
                    if (ConvertHelper.IsGuid(bookingIDString))
                    {
                        objectId = new Guid(bookingIDString);
                    }
                    break;

				case OrderAdditionalInformationSourceType.Order:
            		objectId = Components.Order.GetOrderIDFromRequestParams(Request.Params);
					break;
			}

            // With no object ID the where expression is left empty.
            whereExpression = objectId != Guid.Empty ? string.Format("[Expression-ObjectID] = '{0}'", objectId) : string.Empty;

        	return whereExpression;
		}

        protected override void BindData(DataTable data)
        {
			// Only exactly one row is stored; otherwise _dataRow keeps its previous value, which
			// starts as null.
			if (data != null && data.Rows.Count == 1)
            {
                _dataRow = data.Rows[0];
            }
        }

        #endregion

        #region Methods

        private void InitControls()
        {
            Img.ImageUrl = ResolveUrl("~/Images/Icons/16x16/document.png");
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(Page, this.ResolveUrl("~/Portal/Pages/Workplace/UserControls/OrderAdditionalInformation.js"));
        }

        protected void RegisterAdditionalScripts()
        {
			// With a client callback named, for example "onNew", this yields
			// "function(closeResult){onNew(closeResult);}"; with none, the JavaScript literal
			// null.
			string createNewCustomFormFunction = !string.IsNullOrEmpty(OnClientCreateNewCustomFormScript) ? string.Format("function(closeResult){{{0}(closeResult);}}", OnClientCreateNewCustomFormScript) : "null";
            // objectIDCustomForm is an empty string when no form object exists yet.
            string registerScriptString = string.Format(@"var objectIDCustomForm = '{0}'; var createNewCustomFormFunc = {1};
                var typeIDCustomForm = '{2}';",
                OrderFormObjectID == Guid.Empty ? string.Empty : OrderFormObjectID.ToString(), createNewCustomFormFunction, OrderFormObjectTypeID);

			// When a form type is known but no form object exists yet, the same ShowCustomForm
			// call the link uses is added to the startup script, so it runs as soon as the page
			// loads.
			if (OrderFormObjectTypeID != Guid.Empty && OrderFormObjectID == Guid.Empty)
            {
				registerScriptString += GetShowCustomFormScript(OrderFormObjectTypeID, ReadOnly, InformationSourceType == OrderAdditionalInformationSourceType.ShoppingCart);
			}

			PageHelper.RegisterStartupJS(Page, "OrderAdditionalInformationStartupJS", registerScriptString);

			// Registers this type so the client can call UserHasPermissionsForCustomForm.
			Ajax.Utility.RegisterTypeForAjax(typeof(OrderAdditionalInformation), Page);
        }

		/// <summary>
		/// Init link appearance
		/// </summary>
		private void InitAdditionalInfoLink()
        {
			// Without a form type the link and icon keep their markup defaults.
			if (OrderFormObjectTypeID != Guid.Empty)
            {
				string tooltip = string.Empty;
				if (_informationSourceType == OrderAdditionalInformationSourceType.Booking)
				{
					//in case of booking mode we show form title on control description
					//in other cases - default title is shown
					tooltip = DataHelper.GetRowValue(_dataRow, "CustomFormTitle");
					AdditionalOrderInformationLink.Title = tooltip;
					AdditionalOrderInformationLink.InnerText = tooltip;
				}
				else
				{
					tooltip = GetPageString("OrderAdditionalInformation");
					AdditionalOrderInformationLink.InnerText = tooltip;
				}
				AdditionalOrderInformationLink.Title = tooltip;

				// The same script is the icon's onclick and the anchor's href, which is a
				// javascript: URL.
				string showCustomFormScript = GetShowCustomFormScript(OrderFormObjectTypeID, ReadOnly, InformationSourceType == OrderAdditionalInformationSourceType.ShoppingCart);
		
				Img.AlternateText = tooltip;
                Img.Attributes["onclick"] = showCustomFormScript;
				AdditionalOrderInformationLink.HRef = showCustomFormScript;
			}
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static bool UserHasPermissionsForCustomForm(string customFormTypeIDString)
		{
			bool hasPermissions = true;
			Guid customFormTypeID = ConvertHelper.ParseGuid(customFormTypeIDString, Guid.Empty);
			if (customFormTypeID != Guid.Empty)
			{
				hasPermissions = ShoppingCartHelper.UserHasPermissionsForCustomForm(customFormTypeID);
			}
			return hasPermissions;
		}

        private string GetShowCustomFormScript(Guid orderFormObjectTypeID, bool readOnly, bool isCartView)
        {
            // Lower-casing bool.ToString gives the JavaScript literals true and false, for example
            // ShowCustomForm('<type id>', false, true) for an editable cart view.
            return string.Format("javascript:ShowCustomForm('{0}', {1}, {2});",
                orderFormObjectTypeID, readOnly.ToString().ToLower(), isCartView.ToString().ToLower());
        }

        #endregion

        #region Members

        /// <summary>
        /// Set only by BindData; until then it stays null and the row-based properties read from
        /// it.
        /// </summary>
        DataRow _dataRow = null;
        bool _readOnly = false;
        private string _onClientCreateNewCustomFormScript = null;
        #endregion
    }
}
