/*
 * Shows the outcome of a catalog item import. On load it takes the session key from the ID query
 * parameter, fetches the stored CatalogItemImportResult and clears it from session, so a reload
 * finds nothing. Setting Result also looks up the catalog's display text, and the helpers
 * HTML-encode strings for the markup.
 */
using System;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;

namespace talnerex.Portal.WebUI.Wizards.ImportCatalogItems
{
    public class ImportResultPage: BaseWebForm
    {
        // Private vars
        private readonly Guid _catalogTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName(PortalConsts.CatalogTypeName);

        private CatalogItemImportResult _importResult;
        private string _catalogDisplay;

        // Properties
        protected String CatalogTypeID
        {
            get { return _catalogTypeID.ToString("D"); }
        }

        protected CatalogItemImportResult Result
        {
            get { return _importResult; }
            private set
            {
                _importResult = value;
                // Each assignment runs a catalog lookup; a null result gives null display text.
                _catalogDisplay = this.GetCatalogDisplayText(_importResult);
            }
        }

        protected String CatalogDisplayEncoded
        {
            get { return HtmlEncoder.HtmlEncode(_catalogDisplay); }
        }

        // Events
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var key = ImportCatalogItemsData.ImportResultKey;
            var sessionKey = this.Request.QueryString[@"ID"];
            // Without an ID, Result stays null and the catalog text is null.
            if(!String.IsNullOrEmpty(sessionKey)) {
                this.Result = SessionManagerHelper.GetValue<CatalogItemImportResult>(key, sessionKey);
                SessionManagerHelper.Clear<CatalogItemImportResult>(key);
            }
        }

        protected String GetEncodedPageString(string id)
        {
            return HtmlEncoder.HtmlEncode(this.GetPageString(id));
        }

        protected static string GetEncodedNames(String[] names)
        {
            return HtmlEncoder.HtmlEncode(String.Join(@"; ", names));
        }

        private string GetCatalogDisplayText(CatalogItemImportResult result)
        {
            if (result != null)
            {
                var catalogClassName = SPSDataEngineSchemaReader.TypeGetClassIDFromID(_catalogTypeID);
                // Matches the catalog row whose ID equals the result's CatalogID; only the first
                // row is used, and no row gives null.
                var catalogBase = FragmentRequestBase.SimpleLoad(catalogClassName, "RelatedSPSPortfolioClassbase.Name AS Name,RelatedSPSPortfolioClassbase.ObjectID AS CatalogID", String.Format("ID = '{0}'", result.CatalogID));

                if (catalogBase.Rows.Count > 0)
                {
                    var row = catalogBase.Rows[0];
                    // The format string receives the catalog object ID first, then the name.
                    return this.GetPageString("CatalogNameFormat", row["CatalogID"], row["Name"]);
                }
            }

            return null;
        }
    }
}
