/*
 * Builds a popup menu of object types the user may create and emits matching JavaScript variables
 * alongside NewPopupMenu.js. During OnPreRender, RegisterScripts clears the items and passes first
 * SecuredAllowedTypes, then DefaultTypes, to RenderTypesTable. That method fills both the menu
 * items and one shared JavaScript object literal. A shared list of type IDs keeps a type from
 * appearing twice across the two passes. Settings come from InitMenu or the properties and must be
 * set before pre-render; view state is off, so the items are rebuilt on every request.
 */
using System;
using System.Linq;
using talnerex.SPS.WebUI.Components.Forms;
using System.Text;
using talnerex.SPS.BizLayer.Utility;
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Client.Security;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    public class NewPopupMenu : BasePopupMenu
    {
        // Methods
        public void InitMenu(Guid activeClassID, bool showModalDialog, bool enableNewObject)
        {
            this._activeClassID = activeClassID;
            this._showModalDialog = showModalDialog;
            this._enableNewObject = enableNewObject;
        }


        protected override void OnPreRender(EventArgs e)
        {
            try
            {             
                // Failures while building the menu are traced and swallowed, so the page still
                // renders.
                this.RegisterScripts();
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "ERROR");
            }
            finally
            {
                // The menu always ends up with at least one item; when nothing was added, a lone
                // separator is inserted before the base pre-render.
                if (this.Items.Count == 0)
                {
                    this.Items.Add(new Item());
                    this.Items[0].Separator = true;
                }
                base.OnPreRender(e);
            }
        }

        protected virtual void RegisterScripts()
        {
		    this.Items.Clear();
		    StringBuilder builder = new StringBuilder();
		    List<Guid> lstTypes = new List<Guid>();
            List<Guid> lstDisplayTypes = new List<Guid>();
		    TypeMetaInfo[] types = null;
		    if (this.SecuredAllowedTypes != null)
		    {
			    types = TypesHelper.GetMetaInfo(this.SecuredAllowedTypes);
			    this.RenderTypesTable(types, builder, lstTypes, true);
		    }
		    Guid defaultTypeGUID = Guid.Empty;
		    if (types != null)
		    {
			    foreach (TypeMetaInfo info in types)
			    {
                    if (!info.DisableUINew)
                        lstDisplayTypes.Add(info.TypeID);
			    }
                if (lstDisplayTypes.Count > 0)
			    {
                    // The fallback default is the first displayable type in the order GetMetaInfo
                    // returned, not the alphabetical menu order.
                    if (lstDisplayTypes.Contains(this._defaultTypeID))
                    {
                        defaultTypeGUID = this._defaultTypeID;
                    }
                    else
                    {
                      defaultTypeGUID = lstDisplayTypes[0];  
                    }
			    }
		    }
		    if (this._defaultTypes != null && this._defaultTypes.Length != 0)
		    {
			    TypeMetaInfo[] defaultTypeInfos = TypesHelper.GetMetaInfo(this.DefaultTypes);
			    // Only the first entry is checked; clearing DefaultTypes makes the last g_menuInfo
			    // field 0, but the table is still rendered from these infos, and null entries are
			    // skipped there.
			    if (defaultTypeInfos[0] == null)
			    {
				    this.DefaultTypes = null;
			    }
			    // isMainTable false marks these entries in g_typeList. Types listed in the main
			    // pass are skipped, and a separator precedes the first new item, e.g. allowed A, B
			    // and defaults B, C give the items A, B, separator, C.
			    this.RenderTypesTable(defaultTypeInfos, builder, lstTypes, false);
		    }
		    if (builder.Length == 0)
		    {
			    builder.Append("var g_typeList = null;");
		    }
		    else
		    {
			    builder.Insert(0, "var g_typeList = {");
                builder.Append("};");
		    }
		    builder.AppendLine();
            // Fields in order: count of displayable types, default type ID, active class ID, modal
            // flag, new-object flag and number of default types; empty GUIDs become empty strings.
            string strFormat = "var g_menuInfo = [{0}, '{1}', '{2}', {3}, {4} , {5}];";
            builder.AppendFormat(strFormat,
                lstDisplayTypes.Count,
                (defaultTypeGUID == Guid.Empty) ? "" : defaultTypeGUID.ToString(),
                (this._activeClassID == Guid.Empty) ? "" : this._activeClassID.ToString(),
                this._showModalDialog.ToString().ToLower(),
                (builder.Length > 0)? this._enableNewObject.ToString().ToLower() : false.ToString().ToLower(),
                (this._defaultTypes != null) ? this._defaultTypes.Length : 0);

		    builder.AppendLine();
		    // The key is fixed and the type is the runtime type, so if two menus of the same class
		    // are on one page, only the first one's variables get registered.
		    this.Page.ClientScript.RegisterStartupScript(base.GetType(), "MenuVariablesScript", builder.ToString(), true);

			
			// With no EnableCreateNewObject request value, creation stays enabled; with one, it is
			// enabled only for a case-insensitive "true".
			bool enableCreateNewObject = true;
			if (!string.IsNullOrEmpty(Page.Request["EnableCreateNewObject"]))
				enableCreateNewObject = (string.Compare(Page.Request["EnableCreateNewObject"], "true", true) == 0) &&
					(builder.Length > 0);

            // The two arrays pair by position: the localized Wizard.Creation text with
            // _resNewMenuWizard and the create flag with _enableCreateNewObject.
            ScriptHelper.RegisterScriptFile(
				this.Page, 
				"/SPS/Controls/Menues/NewPopupMenu.js", 
				true,
				new string[] {"_resNewMenuWizard",
				             "_enableCreateNewObject"},
                new string[] {_res.GetTypeString("Wizard.Creation"),
				             enableCreateNewObject.ToString().ToLower()});			
            // Publishes the ClientID without underscores as newPopupMenu; the string has its own
            // script tags because no addScriptTags flag is passed.
            this.Page.ClientScript.RegisterClientScriptBlock(base.GetType(), "newPopupMenu", string.Format("<script>var newPopupMenu='{0}';</script>", this.ClientID.Replace("_", "")));
        }

	    /// <summary>
	    /// Sorts the types by display name. Each non-null type with a non-empty ID not yet in
	    /// lstTypes gets a menu item unless DisableUINew is set. Each such type also adds
	    /// 'typeId':[isMultiple, displayWizard, 'wizardId', 'name', isMain, extendedDialog,
	    /// noDialog, disableUINew] to output. A comma is added whenever output already has text, so
	    /// successive calls build one object literal. The ID goes into lstTypes even for hidden
	    /// types.
	    /// </summary>
	    protected virtual void RenderTypesTable(TypeMetaInfo[] types, StringBuilder output, List<Guid> lstTypes, bool isMainTable)
	    {
            TypeList list = new TypeList(types);
            list.Sort(new TypeMetaInfoComparer());
		    int addedTypeCount = 0;
		    foreach (TypeMetaInfo info in list)
		    {
			    if (((info == null) || (info.TypeID == Guid.Empty)) || lstTypes.Contains(info.TypeID))
			    {
				    continue;
			    }
			    lstTypes.Add(info.TypeID);
			    // A separator goes before the first type of a later pass when items already exist,
			    // even if DisableUINew then keeps that type out of the menu.
			    if ((addedTypeCount == 0) && (this.Items.Count > 0))
			    {
				    Item item = new Item();
				    item.Separator = true;
				    this.Items.Add(item);
			    }
                if (!info.DisableUINew)
                {
                    Item parentItem = new Item();
                    parentItem.Tag = info.TypeID.ToString();
                    // Menu text is HTML-encoded and the script entry uses JavaScriptStringEncode
                    // without added quotes, so quotes or markup in names stay literal.
                    parentItem.Text = info.TypeDisplayName.HtmlEncode();
                    this.Items.Add(parentItem);                    
                }
			    if (output.Length > 0)
			    {
				    output.Append(",");
			    }
			    string strFormat = "'{0}':[{1}, {2}, '{3}', '{4}', {5}, {6}, {7}, {8}]";
			    output.AppendFormat(strFormat, new object[] { info.TypeID, info.IsMultipleObjects.ToString().ToLower(), info.IsDisplayWizard.ToString().ToLower(), (info.WizardID == Guid.Empty) ? string.Empty : info.WizardID.ToString(), info.TypeDisplayName.JavaScriptStringEncode(false),  isMainTable.ToString().ToLower(), info.IsExtendedDialog.ToString().ToLower(), info.IsNoDialog.ToString().ToLower(), info.DisableUINew.ToString().ToLower()});
			    addedTypeCount++;
		    }
	    }

        // Properties
        /// <summary>
        /// Bool for open the new dialog of the modal diolog of the new object
        /// </summary>
        public bool ShowModalDialog
        {
            get { return this._showModalDialog; }
            set { this._showModalDialog = value; }
        }

        public bool EnableNewObject
        {
            get { return this._enableNewObject; }
            set { this._enableNewObject = value; }
        }
        /// <summary>
        /// Classe, die die anzuzeigenden Typen bestimmt (IN Kombination mirt der DefaultTypesView)
        /// </summary>
        public Guid ActiveClassID
        {
            get { return this._activeClassID; }
            set { this._activeClassID = value; }
        }

        public Guid DefaultTypeID
        {
            get
            {
                return this._defaultTypeID;
            }
            set
            {
                this._defaultTypeID = value;
            }
        }

        /// <summary>
        /// Anzuzeigenden Typen für die über ein Neu-Eintrag erstellt werden kann.
        /// </summary>
        public Guid[] AllowedTypes
        {
            get
            {
                return this._allowedTypes;
            }
            set
            {
                this._allowedTypes = value;
            }
        }

        public Guid[] SecuredAllowedTypes
        {
            get
            {
                // Computed once on first read and cached: AllowedTypes, else the types that use
                // ActiveClassID, else null, keeping only the types SecurityManager lets the user
                // create. Changing AllowedTypes or ActiveClassID after the first read leaves the
                // cached result as it is.
                if (this._securedAllowedTypes == null)
                {
                    Guid[] all =
                        this._allowedTypes ??
                        (this._activeClassID != Guid.Empty
                            ? SPSDataEngineSchemaReader.ClassUsedInTypes(this._activeClassID)
                            : null);
                    
                    this._securedAllowedTypes =
                        all != null
                            ? all.Where(t => SecurityManager.Instance.CanCreate(t)).ToArray()
                            : null;
                }
                return this._securedAllowedTypes;
            }
        }


        public Guid[] DefaultTypes
        {
            get
            {
                return this._defaultTypes;
            }
            set
            {
                this._defaultTypes = value;
            }
        }


        // Fields
        private Guid _activeClassID;
        private Guid _defaultTypeID = Guid.Empty;

        private Guid[] _allowedTypes;
        private Guid[] _securedAllowedTypes;
        private Guid[] _defaultTypes;
        private bool _showModalDialog;
        

        /// <summary>
        /// New-object creation is on unless InitMenu or EnableNewObject turns it off.
        /// </summary>
        private bool _enableNewObject = true;
        private static readonly ResHelper _res = GRM.GetHelper(typeof(NewPopupMenu));

        public NewPopupMenu()
        {
            // Without view state the item list isn't kept between requests and is rebuilt in each
            // pre-render.
            this.EnableViewState = false;
        }
    }
}
