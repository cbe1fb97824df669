/*
 * Dialog page that offers object types in a drop-down so a new object can be created. The optional
 * ShowTypesOfClassID query parameter limits the list to types whose RelatedClasses contain that
 * id, and a malformed value sends the request to the error page. On the first request the matching
 * types are read from SPSDataEngineSchemaReader, sorted by name through a SortedList and added
 * with the type ID string as the item value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class GenericObjectNewDlg : DlgBase
    {
        protected System.Web.UI.WebControls.DropDownList AvailableTypes;

        protected Guid ShowTypesOfClassID;

        public GenericObjectNewDlg()
        {
            ShowTypesOfClassID = Guid.Empty;
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // A value that is not a valid GUID throws here and is handled by TransferError.
                // Without the parameter the filter stays Guid.Empty.
                if (Request.QueryString["ShowTypesOfClassID"] != null)
                    ShowTypesOfClassID = new Guid(Request.QueryString["ShowTypesOfClassID"]);
            }
            catch (Exception ex)
            {
                TransferError("Error.Title.InvalidPageRequest", "Error.Source.UI", "Error.Message.BadUrl", ex);
            }

            // Fill DropDowns
            if (!IsPostBack)
            {
                // The SortedList orders entries by type name. Adding two types with the same name
                // throws ArgumentException.
                SortedList typeList = new SortedList();
                foreach (ObjectType type in SPSDataEngineSchemaReader.ObjectTypes)
                {
                    // Guid.Empty means no filter, so every object type is listed.
                    if (ShowTypesOfClassID == Guid.Empty || type.RelatedClasses.Contains(ShowTypesOfClassID))
                    {
                        typeList.Add(type.Name, type.ID.ToString());
                    }
                }
                foreach (string key in typeList.Keys)
                {
                    AvailableTypes.Items.Add(new System.Web.UI.WebControls.ListItem(key, (string)typeList[key]));
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
		{
			// The page script is registered before base.OnPreRender runs.
			this.RegisterScriptFile("/SPS/Controls/Dialogs/GenericObjectNewDlg.js", false);
			base.OnPreRender(e);
		}


        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        #region Vom Web Form-Designer generierter Code
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
