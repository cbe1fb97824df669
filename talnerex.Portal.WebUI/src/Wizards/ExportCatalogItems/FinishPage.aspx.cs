/*
 * Last step of a catalog-items export wizard. On finish, PrepareFile calls the catalog service for
 * the selected catalogs, copies the returned stream into a temp file, and hands that file name to
 * the download script. When the page later loads with a download file name, OnLoad sends the file
 * as an .xlsx named after the catalog query value. Otherwise OnLoad fills two object links from
 * the first selected object and a catalog query.
 */
using System;
using System.Data;
using System.IO;
using System.ServiceModel;

using System.Diagnostics.CodeAnalysis;

using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;

using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;


namespace talnerex.Portal.WebUI.Wizards.ExportCatalogItems
{
    public class FinishPage : WizardDataPageControl<bool>
    {
#region Member
        #region constants
        private const string ExportFileNameFormat = "CatalogItems_{0}.xlsx";
        #endregion

        protected ObjectLink ItemsObjectLink;
        protected ObjectLink CatalogObjectLink;
#endregion

        #region Overrides of WizardDataPageControl<bool>
        /// <summary>
        /// False while a download file name is present, so the download request runs without the
        /// wizard data context.
        /// </summary>
        public override bool RequiresDataContext
        {
            get { return !FileHelper.HasDownloadFileName(); }
        }

        public string ExportCatalogID
        {
            get { return Request.QueryString["catalog"]; }
        }
#endregion


        #region Overrides of WizardPageControl

        public override bool OnFinish()
        {
            FileHelper.FlushWizardFileDownloadScript(PrepareFile());
            return base.OnFinish();
        }

        override protected void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (FileHelper.HasDownloadFileName())
            {
                var catalogID = ExportCatalogID ?? string.Empty;
                var fileName = string.Format(ExportFileNameFormat, catalogID);
                // For example, catalog "C-12" gives "CatalogItems_C-12.xlsx", and a missing value
                // gives "CatalogItems_.xlsx". If the transmission fails, the normal page is built
                // instead.
                if (FileHelper.TransmitFileToClient(fileName, true, "")) return;
            }

            // Throws if no object is selected, since only index 0 is read.
            Guid typeID = this.UserData.SelectObjects[0].TypeId;
            Guid objectID = this.UserData.SelectObjects[0].ObjectId;
            
            ItemsObjectLink.Text = GetPageString("CatalogItemsTitle");
            ItemsObjectLink.SelectedObjects.Clear();
            ItemsObjectLink.DisplayMode = ObjectLinkDisplayMode.Custom;
            var item = ItemsObjectLink.SelectedObjects.Add(objectID, typeID);
            item.CurrentTab = "/SPS/DlgControls/Portal/SPSPortfolioType/CatalogItems.ascx";
            
            var tableItem = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.CatalogClassName),
                "ObjectID, Name," +
                "SUBQUERY(SVCPortfolioClassServiceItem AS I, COUNT(I.*), I.[Expression-ObjectID]=base.[Expression-ObjectID]) AS ItemCount",
                string.Format("[Expression-ObjectID] = '{0}'", objectID));
            
            // If no catalog row matches, CatalogObjectLink stays unset and no placeholders are
            // added.
            if (tableItem.Rows.Count == 0) return;
            var infoCatalog = tableItem.Rows[0];
            
            CatalogObjectLink.Text = GetPageString("CatalogDisplayFormat", infoCatalog["ObjectID"], infoCatalog["Name"]);
            CatalogObjectLink.SelectedObjects.Clear();
            CatalogObjectLink.SelectedObjects.Add(objectID, typeID);

            // ItemCount falls back to -1 when unparsable. Empty placeholders bring the items link
            // to ItemCount entries: a count of 3 adds 2 beside the real one, while 0 or -1 adds
            // none.
            var imageCount = ConvertHelper.ParseInt(infoCatalog["ItemCount"], -1);
            for (int i = 1; i < imageCount; i++)
            {
            	ItemsObjectLink.SelectedObjects.Add(Guid.Empty, Guid.Empty);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The Finish button is shown and relabelled before base prerendering.
            Wizard.ShowFinishButton();
            Wizard.FinishButton.Text = GetPageString("Export");
            
            base.OnPreRender(e);
        }
        #endregion

        #region private helper methods
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private string PrepareFile()
        {
            var tempName = FileHelper.GenerateTempFileName(".dat");
            string catalogID;
            try
            {
                using (var targetFile = File.OpenWrite(FileHelper.GetTempFileLocation(tempName)))
                {
                    var catalogs = UserData.SelectObjects.ObjectIDs;
                    // All selected object IDs are exported in one service call.
                    Stream importStream = GenericServiceFactory.ExecuteRest<ICatalogService, Stream>(svc => svc.ExportCatalogItems(catalogs));
                    // The catalog ID is read from the first selected catalog only, and becomes an
                    // empty string when no value is found.
                    catalogID = ConvertHelper.ParseString(ClassReader.GetValue(
                        SPSDataEngineSchemaReader.TypeGetClassIDFromName(PortalConsts.CatalogTypeName), catalogs[0],
                        "RelatedSPSPortfolioClassbase.ObjectID"), string.Empty);
                    using(importStream)
                        importStream.CopyTo(targetFile);
                }
            }
            catch (FaultException<Valnonex.ServiceRepository.Contracts.Faults.FaultWithMessage> ex)
            {
                // The service fault is rethrown as a plain exception with localized text keyed
                // "Fault." plus its code, keeping the fault as the inner exception.
                throw new Exception(GetPageString("Fault." + ExceptionHelper.GetCode(ex), ExceptionHelper.GetArguments(ex)), ex);
            }
            // For example, "x.dat" and "C-12" give "x.dat&catalog=C-12", where "catalog" is the
            // query key that ExportCatalogID reads.
            var fileName = !string.IsNullOrEmpty(catalogID) ? tempName + "&catalog=" + catalogID : tempName;
            return fileName;
        }
#endregion
    }
}
