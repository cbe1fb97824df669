/*
 * Backs the "New" menu page, which lists the object types that can be created on a tabulator. On
 * the first request it resolves the tabulator from the TabulatorId query string, gets its major
 * and additional types, registers the client menu variables script, and renders both type groups,
 * split by a separator, into the contentItemsList element. Each type becomes a button that opens
 * the create-object dialog, with the description and icon taken from the schema type. An exception
 * is traced, and whatever items were added before it are still rendered.
 */
using System;
using System.IO;
using Valnonex.BizLogic.Common.Utility;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using System.Linq;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
    public class New : BaseWebForm
    {
        #region Private Constants

        private const string IconsRoot = @"~/Images/Icons/48x48/";
        private const string DefaultIcon = "document_new.png";

        #endregion Private Constants

        #region Protected Controls

        protected System.Web.UI.HtmlControls.HtmlGenericControl contentItemsList;
        protected System.Web.UI.HtmlControls.HtmlTable detailsTable;

        #endregion Protected Controls

        #region Private Members

        /// <summary>
        /// Read once per page instance when the page is constructed; AddContentItems uses it to
        /// look up the schema type for each TypeID.
        /// </summary>
        private readonly SPSTypeCollection _allSchemaTypes = SPSDataEngine.Instance().GetSchemaBuilder().Types;
        private readonly ContentItemsList _contentItems = new ContentItemsList();

        #endregion Private Members

        #region Page Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks return here, so the list is built and assigned only on the first request.
            if (IsPostBack) return;

            try
            {
                string tabulatorId = Request.QueryString["TabulatorId"];

                TabulatorInfo tabulator = General.GetTabulator(tabulatorId);

                TypeMetaInfo[] majorTypes = General.GetTabulatorTypes(tabulator, General.TypeOrigin.Major);
                TypeMetaInfo[] additionalTypes = General.GetTabulatorTypes(tabulator, General.TypeOrigin.Additional);

                string menuVariablesScript = General.GetMenuVariablesScript(tabulator.ObjectClassID, majorTypes,
                    additionalTypes);
                Page.ClientScript.RegisterStartupScript(GetType(), "MenuVariablesScript", menuVariablesScript, true);
                // Major types come first, then a separator, then the additional types; each group
                // is sorted separately inside AddContentItems.
                AddContentItems(majorTypes);

                _contentItems.AddSeparator();

                AddContentItems(additionalTypes);
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Trace.WriteLine(Ex.ToString(), "ERROR");
            }
            finally
            {
                base.OnPreRender(e);
            }

            // Runs after the catch, so a failure part way through still renders the items added
            // before it, or an empty list.
            contentItemsList.InnerHtml = _contentItems.Render();
        }
        #endregion Page Handlers

        #region Private Methods
        private void AddContentItems(System.Collections.Generic.IEnumerable<TypeMetaInfo> typeMetaInfo)
        {
            // Sorts by TypeDisplayName before rendering, so the order does not depend on the order
            // the tabulator returned.
            typeMetaInfo = typeMetaInfo.OrderBy(t => t.TypeDisplayName);

            foreach (var t in typeMetaInfo)
            {
                // Types flagged DisableUINew get no button at all.
                if (t.DisableUINew) continue;

                string icon = string.Empty;
                string description = string.Empty;

                SPSType schemaType = _allSchemaTypes.FromKey(t.TypeID);
                if (schemaType != null)
                {
                    description = schemaType.Description;
                    // Only the file name of the schema's "Icon" value is kept and resolved under
                    // IconsRoot, so any folder stored in the metadata is ignored.
                    icon = schemaType.SPSMetaInfo["Icon"];

                    if (icon != null)
                    {
                        icon = ResolveUrl(IconsRoot + Path.GetFileName(icon));
                    }
                }

                // Any icon whose mapped path is not an existing file is replaced with the default
                // document icon under the same folder.
                if (!File.Exists(MapPath(icon)))
                {
                    icon = ResolveUrl(IconsRoot + DefaultIcon);
                }

                string action = string.Format(@"OpenCreateObjectDialog('{0}');", t.TypeID);
                // The TypeID string becomes the element id, and the same id is passed to the
                // client OpenCreateObjectDialog function.
                _contentItems.AddButton(t.TypeID.ToString(), action, icon, t.TypeDisplayName, description);
            }
        }
        #endregion Private Methods
    }
}
