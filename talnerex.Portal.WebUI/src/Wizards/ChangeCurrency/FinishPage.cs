/*
 * Lets the user pick a new currency for the catalog selected before the wizard started, then sends
 * the change to the catalog service. On the first wizard load it reads the catalog's fragment ID
 * and current currency into the link controls. Pre-render passes the client IDs of the
 * exchange-rate label and both currency links, plus two localized messages, to a client script
 * file. Validation requires both a catalog and a new currency. Only then does OnComplete build an
 * UpdateCatalogInfo, whose ReCalculateAmount flag comes from the ChangeAmount radio button.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Engines;
using talnerex.Portal.Client;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Client;
using talnerex.Portal.Common;
using Valnonex.Contracts.Platform;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;

namespace talnerex.Portal.WebUI.Wizards.ChangeCurrency
{
    /// <summary>
    /// Wizard page whose data is a Guid; it requires a data context.
    /// </summary>
    public class FinishPage : WizardDataPageControl<Guid>
    {
        #region protected fields

        protected TextBoxLink tblPortfolio;
        protected TextBoxLink OldCurrency;
        protected TextBoxLink NewCurrency;

        protected RadioButton ChangeCurrency;
        protected RadioButton ChangeAmount;

        /// <summary>
        /// Its client ID is handed to the script as textfieldClientId, and the server sets its text
        /// to the no-new-currency message on every render.
        /// </summary>
        protected Label exchangeRateID;

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        #region Properties
        public override bool RequiresDataContext
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region protected methods

        protected override void OnPreRender(EventArgs e)
        {
            // Registers the portal Ajax service type with the page so that client-side proxies for
            // it are emitted.
            Ajax.Utility.RegisterTypeForAjax(typeof(DlgControls.Common.PortalAjaxService), Page);

            // A missing page string becomes empty, so neither the label nor the serializer below
            // receives null.
            string _noCatalogSelected = GetPageString("NoCatalogSelected") ?? string.Empty;
            string _noNewCurrencySelected = GetPageString("NoNewCurrencySelected") ?? string.Empty;

            // Set on every pre-render, replacing any text the label carried from an earlier
            // request.
            exchangeRateID.Text = _noNewCurrencySelected;

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ChangeCurrencyJS"))
            {
                var jsSerializer = new JavaScriptSerializer();

                // Declares global script variables for the label, the two currency links' client
                // controls and the two messages, for FinishPage.js to read. The final true makes
                // ASP.NET wrap the text in script tags.
                this.Page.ClientScript.RegisterClientScriptBlock(
                                            this.GetType(),
                                            "ExchangeServices",
                                            string.Format(@"
                                                                    var textfieldClientId = '{0}'; 
                                                                    var sourceClientId = '{1}'; 
                                                                    var targetClientId = '{2}'; 
                                                                    var noCatalogMessage = '{3}';
                                                                    var noNewCurrencyMessage = '{4}';
                                                                    ",
                                                                                        exchangeRateID.ClientID,
                                                                                        OldCurrency.ClientControlID,
                                                                                        NewCurrency.ClientControlID,
                                                                                        jsSerializer.Serialize(_noCatalogSelected),
                                                                                        jsSerializer.Serialize(_noNewCurrencySelected)),
                                                                                        true);

            }
            // The script file is registered on every pre-render, apart from the once-only variable
            // block.
            RegisterScriptFile(ResolveUrl("~/ServiceCatalog/Wizards/ChangeCurrency/FinishPage.js"), false);

            base.OnPreRender(e);
        }

        protected override void OnWizardLoad()
        {
            // Defaults come from the server only on the wizard's first load, so later loads keep
            // what the user picked.
            if (this.IsWizardFirstLoad)
            {
                FillControlsByDefault();
            }

            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            // Only the first selected object is used as the catalog. ReCalculateAmount is true
            // when the ChangeAmount option is checked; the ChangeCurrency option is not read here.
            UpdateCatalogInfo updateInfo = new UpdateCatalogInfo()
            {
                Currency = NewCurrency.ReferencedFragmentID,
                PortfolioObjectId = UserData.SelectObjects[0].ObjectId,
                PortfolioFragmentId = tblPortfolio.ReferencedFragmentID,
                ReCalculateAmount = ChangeAmount.Checked
            };

            // Runs the update through the REST service client; nothing is returned to the page.
            GenericServiceFactory.ExecuteRest<ICatalogService>(svc => svc.UpdateCatalogCurrency(updateInfo));
        }

        public override bool ValidatePageData()
        {
            // Guid.Empty means no catalog is linked, for example when the default fill found no
            // record; an alert is registered and validation fails.
            if (tblPortfolio.ReferencedFragmentID == Guid.Empty)
            {
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.NoSelectedServiceCatalog"));
                return false;
            }

            // Checked after the catalog, so at most one alert is shown per attempt.
            if (NewCurrency.ReferencedFragmentID == Guid.Empty)
            {
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.NoSelectedNewCurrency"));
                return false;
            }

            // With both links set, the base class's validation decides the result.
            return base.ValidatePageData();
        }
        #endregion


        #region Methods

        /// <summary>
        /// Reads the ID and Currency of the portfolio record whose object ID matches the selected
        /// object, with the Guid formatted into the ASQL where clause.
        /// </summary>
        private void FillControlsByDefault()
        {
            //old currency
            FragmentRequestBase basePortalObjectParamsRequest = new FragmentRequestBase(
               "SPSPortfolioClassbase",
               ColumnSelectOption.AllItems,
               "ID, Currency");

            basePortalObjectParamsRequest.Where = string.Format("[Expression-ObjectID] = '{0}'", UserData.SelectObjects[0].ObjectId);
            basePortalObjectParamsRequest.Load();
            DataRowCollection catalogRecords = basePortalObjectParamsRequest.DataSet.Tables[0].Rows;

            // When no record matches, both links keep their current values, and the validation
            // above rejects an empty catalog link.
            if (catalogRecords.Count > 0)
            {
                // A null or unparsable value yields Guid.Empty for either link.
                this.OldCurrency.ReferencedFragmentID = ConvertHelper.ParseGuid(catalogRecords[0]["Currency"], Guid.Empty);
                this.tblPortfolio.ReferencedFragmentID = ConvertHelper.ParseGuid(catalogRecords[0]["ID"], Guid.Empty);
            }
        }
        #endregion
    }
}
