/*
 * Builds the HTML of a file menu as a list of items, each of which keeps its attributes in a
 * parameter dictionary and renders by filling the bracketed placeholders of its template. On a
 * first load, or whenever Menu is null, Page_Load creates the fixed items, registers the logout
 * and exit scripts, and then adapts the "new" entries to the tabulator named in the query; every
 * load writes the rendered list into the left element. Static helpers resolve a tabulator, collect
 * the types that may be created from it, and build the client variables script listing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
    public class General : BaseWebForm
    {
        protected HtmlGenericControl left;
        protected FileMenu Menu;

        #region Inner Classes

        #region FileMenu

        public class FileMenu : Dictionary<string, FileMenuItem>
        {
            /// <summary>
            /// Builds the item from T: for FileMenuItemWithoutIcon the first extra string is the
            /// url; for FileMenuItemWithIcon the first is the icon and the second the click action.
            /// Missing extras become null, and any other T adds nothing. Items are keyed by their
            /// final Id (a generated one when id is null), and Dictionary.Add throws on a duplicate
            /// id.
            /// </summary>
            public void Add<T>(string id, string text, params string[] additional) where T : FileMenuItem
            {
                if (additional == null) { additional = new string[0]; }

                FileMenuItem menuItem;
                if (typeof(T) == typeof(FileMenuItemWithoutIcon))
                {
                    var url = additional.Length > 0 ? additional[0] : null;
                    menuItem = new FileMenuItemWithoutIcon(id, text, url);
                    Add(menuItem.Id, menuItem);
                }
                else if (typeof(T) == typeof(FileMenuItemWithIcon))
                {
                    var icon = additional.Length > 0 ? additional[0] : null;
                    var action = additional.Length > 1 ? additional[1] : null;
                    menuItem = new FileMenuItemWithIcon(id, text, icon, action);
                    Add(menuItem.Id, menuItem);
                }
            }

            /// <summary>
            /// Wraps one tab-indented line per item's Render output in a ul of class "menu".
            /// </summary>
            public string Render()
            {
                var code = new StringBuilder();
                code.AppendLine("<ul class=\"menu\">");
                foreach (var item in this)
                {
                    code.AppendLine("\t" + item.Value.Render());
                }
                code.AppendLine("</ul>");

                return code.ToString();
            }
        }

        #endregion

        #region FileMenuItem

        /// <summary>
        /// An item's whole state is the parameter dictionary, keyed by the placeholder names of its
        /// template.
        /// </summary>
        public abstract class FileMenuItem
        {
            private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

            public string Id { get { return GetParameter("id"); } private set { SetParameter("id", value); } }
            public string Text { get { return GetParameter("text"); } set { SetParameter("text", value); } }
            /// <summary>
            /// Visible is stored inverted: true stores null so that style="[visible]" renders
            /// empty, and false stores "display: none;". Disabled stores the bare attribute
            /// "disabled" or null.
            /// </summary>
            public bool Visible { get { return GetParameter("visible") == null; } set { SetParameter("visible", value ? null : "display: none;"); } }
            public bool Disabled { get { return GetParameter("disabled") == "disabled"; } set { SetParameter("disabled", value ? "disabled" : null); } }

            protected abstract string Template { get; }

            protected FileMenuItem(string id, string text)
            {
                // A null id becomes a new Guid written as 32 hex digits without dashes.
                Id = id ?? Guid.NewGuid().ToString("N");
                Text = text;
                Visible = true;
                Disabled = false;
            }

            /// <summary>
            /// An unset key gives an empty string, but a key set to null gives null; the Visible
            /// getter depends on this difference.
            /// </summary>
            protected string GetParameter(string key)
            {
                return _parameters.ContainsKey(key) ? _parameters[key] : string.Empty;
            }

            protected void SetParameter(string key, string value)
            {
                if (_parameters.ContainsKey(key))
                {
                    _parameters[key] = value;
                }
                else
                {
                    _parameters.Add(key, value);
                }
            }

            public string Render()
            {
                // Replaces every "[key]" in the template with its value, writing null as empty.
                // For example, Text "Help" fills both [text] spots of the icon template.
                // Placeholders with no parameter stay as they are.
                return _parameters.Aggregate(Template, (current, parameter) => current.Replace(string.Format("[{0}]", parameter.Key), parameter.Value ?? ""));
            }
        }

        #endregion

        #region FileMenuItemWithIcon

        public class FileMenuItemWithIcon : FileMenuItem
        {
            public string Icon { get { return GetParameter("icon"); } set { SetParameter("icon", value); } }
            public string Action { get { return GetParameter("action"); } set { SetParameter("action", value); } }

            protected override string Template { get { return "<li id=\"[id]\" class=\"withIcon\" onclick=\"[action]\" [disabled] style=\"[visible]\"><img src=\"[icon]\" alt=\"[text]\" />[text]</li>"; } }

            public FileMenuItemWithIcon(string id, string text, string icon, string action) : base(id, text)
            {
                Icon = icon;
                Action = action;
            }
        }

        #endregion

        #region FileMenuItemWithoutIcon

        public class FileMenuItemWithoutIcon : FileMenuItem
        {
            public string Url
            {
                get { return GetParameter("url"); }
                set
                {
                    if (value != null)
                    {
                        // Places a url in the current request's folder unless it already starts
                        // there. With a request path of /SPS/Menu/General.aspx the folder is
                        // /SPS/Menu/, so "New.aspx" becomes /SPS/Menu/New.aspx and "/Help.aspx"
                        // becomes /SPS/Menu/Help.aspx. This step needs HttpContext.Current.
                        var targetPath = HttpContext.Current.Request.Url.AbsolutePath;
                        targetPath = targetPath.Remove(targetPath.LastIndexOf('/') + 1);
                        if (!value.StartsWith(targetPath))
                        {
                            value = targetPath + value.TrimStart('/');
                        }
                    }

                    SetParameter("url", value);
                }
            }

            protected override string Template { get { return "<li id=\"[id]\" class=\"withoutIcon\" data-url=\"[url]\" [disabled] style=\"[visible]\">[text]</li>"; } }

            public FileMenuItemWithoutIcon(string id, string text, string url) : base(id, text)
            {
                Url = url;
            }
        }

        #endregion

        #endregion inner classes

        /// <summary>
        /// Creates the seven fixed items; NewSingle starts with no action until InitMenuByTabulator
        /// sets one. The registered script backs the LogOff and Exit items: Exit asks for
        /// confirmation with the localized texts and closes the top window only when the dialog
        /// returns 'OK'. Print is added disabled.
        /// </summary>
        private void CreateMenu()
        {
            Menu = new FileMenu();
            Menu.Add<FileMenuItemWithIcon>("NewSingle", GetPageString("New.Text"), "/SPS/Images/Icons/16x16/document_new.png");
            Menu.Add<FileMenuItemWithoutIcon>("NewMulti", GetPageString("New.Text"), "New.aspx");
            Menu.Add<FileMenuItemWithoutIcon>("Print", GetPageString("Print.Text"), "Print.aspx");
            Menu.Add<FileMenuItemWithoutIcon>("UserProfile", GetPageString("UserProfile.Text"), "UserProfile.aspx");
            Menu.Add<FileMenuItemWithoutIcon>("Help", GetPageString("Help.Text"), "Help.aspx");
            // These actions call the script functions registered below and then hide the menu
            // through the top window.
            Menu.Add<FileMenuItemWithIcon>("LogOff", GetPageString("Logout.Text"), "/SPS/Images/Icons/16x16/user_lock.png", "FileMenuLogout(); window.top.HideFileMenu();");
            Menu.Add<FileMenuItemWithIcon>("Exit", GetPageString("Exit.Text"), "/SPS/Images/Icons/16x16/exit.png", "FileMenuExit(); window.top.HideFileMenu();");

            var script = string.Format(
                        @"
				function FileMenuLogout() {{
					Valnonex.ContextAggregator.publish(new Valnonex.LogoutContext());
				}}

				function FileMenuExit() {{
					if(MessageBox.ShowDialog('{0}','{1}','','{2}','{3}')=='OK') {{
						var w = window.top;
						w.opener = this;
						w.open('','_parent', '');
						w.close();
					}}
				}}", GetPageString("Exit.Text"), GetPageString("Exit.ConfirmText"), GetPageString("Exit.OKButtonText"), GetPageString("Exit.CancelButtonText"));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "FileMenuGeneral", script, true);

            // disable submenu items
            Menu["Print"].Disabled = true;
        }

        /// <summary>
        /// Must run after CreateMenu, because it casts Menu["NewSingle"] and Menu["NewMulti"]. By
        /// default NewSingle shows disabled and NewMulti is hidden, and this stays so for an
        /// unparsable or unknown id, a tabulator with DisableActions, or no creatable type. With
        /// exactly one type, NewSingle opens the create dialog for it; with more, NewMulti links to
        /// New.aspx for the tabulator.
        /// </summary>
        private void InitMenuByTabulator(string tabulatorId)
        {
            // only displayed on requesting an back-end-object
            var newSingle = (FileMenuItemWithIcon)Menu["NewSingle"];
            var newMulti = (FileMenuItemWithoutIcon)Menu["NewMulti"];
            newSingle.Visible = true;
            newSingle.Disabled = true;
            newMulti.Visible = false;

            var tabulatorInfo = GetTabulator(tabulatorId);
            if (tabulatorInfo == null || tabulatorInfo.DisableActions) return;

            var allowedTypes = GetTabulatorTypes(tabulatorInfo);
            if (allowedTypes.Length == 0) return;

            if (allowedTypes.Length == 1)
            {
                // All allowed types, including default ones, go in as major, so each entry's last
                // flag is true.
                var menuVariablesScript = GetMenuVariablesScript(tabulatorInfo.ObjectClassID, allowedTypes);
                Page.ClientScript.RegisterStartupScript(GetType(), "MenuVariablesScript", menuVariablesScript, true);

                newSingle.Disabled = false;
                newSingle.Action = string.Format("OpenCreateObjectDialog('{0}');", allowedTypes[0].TypeID);
            }
            else
            {
                newSingle.Visible = false;

                newMulti.Visible = true;
                // The Url setter puts New.aspx in the current page's folder.
                newMulti.Url = "New.aspx?TabulatorId=" + tabulatorId;
            }
        }

        #region Event Handling

        protected void Page_Load(object sender, EventArgs e)
        {
            // On postbacks the menu is rebuilt only when Menu is null, and rendering happens on
            // every load.
            if (!IsPostBack || Menu == null)
            {
                CreateMenu();

                var tabulatorId = Request.QueryString["TabulatorId"];
                InitMenuByTabulator(tabulatorId);
            }

            left.InnerHtml = Menu.Render();
        }

        #endregion event handling


        #region Members


        /// <summary>
        /// Flags can be combined; the default of GetTabulatorTypes asks for both origins.
        /// </summary>
        [Flags] public enum TypeOrigin { Major = 1, Additional = 2 }

        public static TabulatorInfo GetTabulator(string tabulatorId)
        {
            Guid tabulatorGuid;
            return Guid.TryParse(tabulatorId, out tabulatorGuid) ? TabulatorManager.Instance.GetTabInfo(tabulatorGuid) : null;
        }

        /// <summary>
        /// Unions the tabulator's AllowedTypes (Major) with the manager's default types
        /// (Additional), so an id found in both counts once. It then loads their metadata, drops
        /// types with DisableUINew and sorts the rest by display name. tabulatorInfo must not be
        /// null, and with no ids the result is an empty array.
        /// </summary>
        public static TypeMetaInfo[] GetTabulatorTypes(TabulatorInfo tabulatorInfo, TypeOrigin origin = TypeOrigin.Major | TypeOrigin.Additional)
        {
            Guid[] majorTypeIds = new Guid[0];
            if ((origin & TypeOrigin.Major) == TypeOrigin.Major)
            {
                if (tabulatorInfo.AllowedTypes != null)
                {
                    majorTypeIds = tabulatorInfo.AllowedTypes.ToArray();
                }
            }

            Guid[] additionalTypeIds = new Guid[0];
            if ((origin & TypeOrigin.Additional) == TypeOrigin.Additional)
            {
                var defaultTypes = TabulatorManager.Instance.GetDefaultTypes();
                if (defaultTypes != null)
                {
                    additionalTypeIds = defaultTypes;
                }
            }

            var typeIds = majorTypeIds.Union(additionalTypeIds).ToArray();

            if (typeIds.Length > 0)
            {
                var metaInfos = TypesHelper.GetMetaInfo(typeIds);

                // An empty metadata result, or one whose first entry is null, yields the empty
                // array.
                if (metaInfos.Length > 0 && metaInfos[0] != null)
                {
                    return metaInfos.Where(t => !t.DisableUINew).OrderBy(t => t.TypeDisplayName).ToArray();
                }
            }

            return new TypeMetaInfo[0];
        }

        /// <summary>
        /// Writes one entry of the client object literal: 'typeId':[isDisplayWizard, 'wizardId',
        /// 'display name', isMajor]. An empty WizardID is written as '' and single quotes in the
        /// name are backslash-escaped, so a type without a wizard gives, for example, 'id':[false,
        /// '', 'Order', true]. A null type gives an empty string.
        /// </summary>
        private static string TypeInfoToString(TypeMetaInfo typeMetaInfo, TypeOrigin origin)
        {
            return typeMetaInfo == null
                ? string.Empty
                : string.Format("'{0}':[{1}, '{2}', '{3}', {4}]", typeMetaInfo.TypeID, typeMetaInfo.IsDisplayWizard ? "true" : "false", typeMetaInfo.WizardID == Guid.Empty ? "" : typeMetaInfo.WizardID.ToString(), typeMetaInfo.TypeDisplayName.Replace("'", "\\'"), origin == TypeOrigin.Major ? "true" : "false");
        }

        /// <summary>
        /// Emits three global script variables: g_objectClassID (empty for an empty Guid), the
        /// localized wizard caption g_resNewMenuWizard, and g_newTypeList, an object literal with
        /// the major types first and then the additional ones, each line ended by a line break.
        /// </summary>
        public static string GetMenuVariablesScript(Guid objectClassID, TypeMetaInfo[] majorTypeInfo, TypeMetaInfo[] additionalTypeInfo = null)
        {
            StringBuilder script = new StringBuilder();

            script.AppendFormat("var g_objectClassID = '{0}';", objectClassID == Guid.Empty ? "" : objectClassID.ToString());
            script.AppendLine();

            script.AppendFormat("var g_resNewMenuWizard = '{0}';", GRM.GetHelper(typeof(General)).GetTypeString("Wizard.Creation"));
            script.AppendLine();

            var types = new List<string>();
            types.AddRange(majorTypeInfo.Select(t => TypeInfoToString(t, TypeOrigin.Major)));
            if (additionalTypeInfo != null)
            {
                types.AddRange(additionalTypeInfo.Select(t => TypeInfoToString(t, TypeOrigin.Additional)));
            }
            script.AppendFormat("var g_newTypeList = {{{0}}};", string.Join(", ", types));
            script.AppendLine();

            return script.ToString();
        }

        #endregion Members
    }
}
