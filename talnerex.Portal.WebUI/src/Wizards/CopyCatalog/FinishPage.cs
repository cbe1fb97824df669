/*
 * Copies the catalog selected before the wizard started, letting the user choose a currency, how
 * custom prices are handled, and whether audience restrictions are copied too. On the first load
 * the custom-price option list is filled with every CustomPriceCopyMode value and the catalog's
 * service items are counted. Both currency links are also set to the catalog's current currency.
 * Pre-render passes client IDs, escaped messages and the Finish button's client ID to
 * FinishPage.js. Once validation confirms a new currency, OnComplete calls the copy service and
 * emits a startup script that opens the property dialog of the returned portfolio item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.JScript;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.Portal.Client;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;

namespace talnerex.Portal.WebUI.Wizards.CopyCatalog
{
    /// <summary>
    /// Wizard page whose data is a list of Guids; it needs a data context.
    /// </summary>
    public class FinishPage : WizardDataPageControl<List<Guid>>
    {
        #region Protected fields

        protected RadioButtonList CustomPricesOptionsRadioButtonList;
        protected CheckBox CopyAudienceRestrictionsCheckBox;
        protected Label ExchangeRateLabel;
        protected TextBoxLink OldCurrencyTextBoxLink;
        protected TextBoxLink NewCurrencyTextBoxLink;
        /// <summary>
        /// Number of the catalog's service items, set during the default fill, which decides
        /// whether the price options are enabled. As a plain field it holds a value only on
        /// requests where the fill ran.
        /// </summary>
        protected int CatalogItemsCount;

        #endregion

        #region Properties

        public override bool RequiresDataContext
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Protected methods

        protected override void OnPreRender(EventArgs e)
        {
            Ajax.Utility.RegisterTypeForAjax(typeof(DlgControls.Common.PortalAjaxService), Page);

            // The same key is used for both the check and the registration, so the variable block
            // is emitted once per page.
            string script = "CopyCatalogJS";
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(script))
            {
                // The Finish button is looked up in the wizard by ID; if it is not found, the
                // script gets an empty buttonFinishId.
                Button finish = this.Wizard.FindControl("btnFinish") as Button;

                string buttonFinishId = string.Empty; 
                
                if (finish != null)
                {
                    buttonFinishId = finish.ClientID;
                }

                // GlobalObject.escape percent-encodes the messages as the JavaScript escape
                // function does, and the script reverses this with unescape. Quotes or line breaks
                // in the text therefore cannot end the string literal early.
                this.Page.ClientScript.RegisterClientScriptBlock(
                                        this.GetType(),
                                        script,
                                        String.Format(@"
                                                var textfieldClientId = '{0}'; 
                                                var sourceClientId = '{1}'; 
                                                var targetClientId = '{2}'; 
                                                var noNewCurrency = unescape('{3}');
                                                var noRatesMessage = unescape('{4}');
                                                var buttonFinishId = '{5}';",
                                                             this.ExchangeRateLabel.ClientID,
                                                             this.OldCurrencyTextBoxLink.ClientControlID,
                                                             this.NewCurrencyTextBoxLink.ClientControlID,
                                                             GlobalObject.escape(GetPageString("NoNewCurrencySelected")),
                                                             GlobalObject.escape(GetPageString("NoRatesMessage")),
                                                             buttonFinishId),
                                        true);
            }
            
            // Registered on every pre-render, unlike the once-only variable block above.
            RegisterScriptFile(ResolveUrl("~/ServiceCatalog/Wizards/CopyCatalog/FinishPage.js"), false);
                       
            base.OnPreRender(e);
        }

        protected override void OnWizardLoad()
        {
            // Defaults are filled only when the page is first shown; later postbacks keep the user's
            // choices from view state.
            if (this.CustomPricesOptionsRadioButtonList.Items.Count == 0)
            {
                FillControlsByDefault();
            }

            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            Guid ownerPortfolioItemId;
            // Enum.Parse maps the selected item's value, an enum name written by the default fill,
            // back to CustomPriceCopyMode; the portfolio is the first selected object.
            CopyCatalogInfo copyInfo = new CopyCatalogInfo()
                                           {
                                               CopyAudienceRestrictions = this.CopyAudienceRestrictionsCheckBox.Checked,
                                               Currency = this.NewCurrencyTextBoxLink.ReferencedFragmentID,
                                               CustomPriceCopyMode = (CustomPriceCopyMode)Enum.Parse(typeof(CustomPriceCopyMode), this.CustomPricesOptionsRadioButtonList.SelectedValue),
                                               PortfolioObjectId = UserData.SelectObjects[0].ObjectId
                                           };

            // The copy service returns the ID of the new portfolio item, which is then used to
            // open its property dialog.
            ownerPortfolioItemId = GenericServiceFactory.ExecuteRest<ICatalogService, Guid>(svc => svc.CopyCatalog(copyInfo));           

            // The startup script runs when the response loads in the browser and calls
            // openPropertyDialog with the portfolio type ID and the new item's ID. The script tags
            // are written out literally because the addScriptTags flag is not passed.
            this.Page.ClientScript.RegisterStartupScript(
                    this.GetType(),
                    "openPropertyDialog",
                    string.Format("<script>openPropertyDialog('{0}', '{1}')</script>",
                                  SPSDataEngineSchemaReader.TypeGetIDFromName("SPSPortfolioType"),
                                  ownerPortfolioItemId));
        }


        public override bool ValidatePageData()
        {
            // Only the new currency is required. The default fill already sets it to the current
            // currency when the catalog record is found, so this fails when no record matched.
            if (this.NewCurrencyTextBoxLink.ReferencedFragmentID == Guid.Empty)
            {
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.NoSelectedNewCurrency"));
                return false;
            }
            return base.ValidatePageData();
        }

        #endregion

        #region Events handlers

        protected void CustomPricesOptionsRadioButtonList_PreRender(object sender, EventArgs e)
        {
            // The client ID of the option list is exposed only on the first render of this page,
            // together with the other defaults.
            if (!IsPagePostBack)
            {
                // Declares customPriceOptionsClientId as a global variable for the client script.
                this.Page.ClientScript.RegisterClientScriptBlock(
                    GetType(),
                    "RegisterCustomPriceOptionsClientId",
                    string.Format("var customPriceOptionsClientId = '{0}'; ", CustomPricesOptionsRadioButtonList.ClientID),
                    true);
            }
        }

        #endregion

        #region Private methods

        private void FillControlsByDefault()
        {
            // Цены в каталоге
            this.CustomPricesOptionsRadioButtonList.Items.AddRange(
                (from CustomPriceCopyMode mode in Enum.GetValues(typeof(CustomPriceCopyMode))
                select new ListItem()
                    {
                        // Value holds the enum name so that Enum.Parse can read it back in
                        // OnComplete, and Text holds the page string keyed by that same name. Only
                        // the NewCurrency mode starts selected.
                        Value = mode.ToString(),
                        Text = GetPageString(mode.ToString()),
                        Selected = mode == CustomPriceCopyMode.NewCurrency
                    }).ToArray());


            //валюта
            this.ExchangeRateLabel.Text = this.GetPageString("NoNewCurrencySelected");

            // Количество элементов каталога
            DataTable dt = FragmentRequestBase.SimpleLoad(
                                                SPSDataEngineSchemaReader.ClassGetIDFromName("SVCPortfolioClassServiceItem"), 
                                                "COUNT(base.*) as Result",
                                                string.Format("[Expression-ObjectID] = '{0}'", UserData.SelectObjects[0].ObjectId.ToString()));
            

            // COUNT yields a single row, so Rows[0] holds the total; a value that does not parse
            // gives 0, which disables the price options below.
            this.CatalogItemsCount = dt.Rows[0]["Result"].ParseInt(0);

            // Валюта каталога, обладетеля
            FragmentRequestBase frbInputObjectParamsRequest = new FragmentRequestBase(
                "SPSPortfolioClassbase",
                ColumnSelectOption.AllItems,
                "ID, Currency");

            // The where clause is built from the same object ID as the count query, so both read
            // the same catalog.
            frbInputObjectParamsRequest.Where = "[Expression-ObjectID] = '" + UserData.SelectObjects[0].ObjectId.ToString() + "'";            
            frbInputObjectParamsRequest.Load();
            DataRowCollection catalogRecords = frbInputObjectParamsRequest.DataSet.Tables[0].Rows;


            // A count of 0 disables the price options, while for example 3 items leave them
            // enabled.
            this.CustomPricesOptionsRadioButtonList.Enabled = CatalogItemsCount > 0;
            // Audience restrictions start unticked, so they are copied only when the user checks
            // the box.
            this.CopyAudienceRestrictionsCheckBox.Checked = false;

            if (catalogRecords.Count > 0)
            {
                // Both links start at the catalog's current currency, so finishing without a
                // change keeps it; a missing value leaves Guid.Empty, which validation rejects.
                this.OldCurrencyTextBoxLink.ReferencedFragmentID = catalogRecords[0]["Currency"].ParseGuid(Guid.Empty);
                this.NewCurrencyTextBoxLink.ReferencedFragmentID = catalogRecords[0]["Currency"].ParseGuid(Guid.Empty);
            }
        }

        #endregion
    }

}
