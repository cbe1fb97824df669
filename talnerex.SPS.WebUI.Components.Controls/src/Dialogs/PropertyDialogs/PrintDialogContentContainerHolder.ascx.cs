/*
 * Renders a print view of an object's property dialog: every tab configured for the object's type
 * is loaded at once and stacked in the Content container, below a toolbar with Cancel and Print
 * buttons. CreateChildControls fetches the tabs through the static LoadTabs, which groups them by
 * node type and orders each group by position. LoadContentControl then sorts the groups by node
 * type and adds a header, a divider and the tab's user control for each tab. Page_Load, wired up
 * in InitializeComponent, builds the toolbar, fills the header icon and title and sets the browser
 * title. The title it stores in _objectTitle is what LoadContentControl prints above the tabs, so
 * the title only shows when Page_Load has run before the child controls are built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebToolbar;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.BizLayer.Client.ObjectDialogs;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Utility;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// DialogContentContainerHolder.
    /// </summary>
    public class PrintDialogContentContainerHolder
                                : PropertyDialogUserControl, IPostBackEventHandler
                                , IDialogContentContainerHolder, IPrintContainer
    {
        #region variables

        /// <summary>
        /// Resource strings are looked up under the DialogContentContainerHolder type, so the error
        /// texts traced in LoadContentControl come from that type's resource set.
        /// </summary>
        private static readonly ResHelper Resource = GRM.GetHelper(typeof(DialogContentContainerHolder));

        protected HtmlGenericControl Content;
        protected BasicToolbar PrintToolbar;
        protected PropertyDialogObjectTitle PropertyDialogObjectTitle;
        /// <summary>
        /// This control is loaded above the tab control of every tab whose IsOwnership flag is set.
        /// </summary>
        protected const string OwnershipControlPath = "/SPS/Controls/Dialogs/Ownership/OwnershipSection.ascx";
        /// <summary>
        /// Filled in Page_Load from the display expression and written above the tabs by
        /// LoadContentControl. It stays empty if no title control is found on the page.
        /// </summary>
        private string _objectTitle = String.Empty;
        /// <summary>
        /// TabInfoComparer is used to sort the tabs by name for action handling.
        /// </summary>
        private class TabInfoComparer : IComparer<KeyValuePair<int, List<DialogTabInfo>>>
        {
            #region IComparer<DialogTabInfo> Members

            /// <summary>
            /// Orders tab groups by their node type key, ascending; for example, groups 2, 0, 1
            /// come out as 0, 1, 2, which is the order the groups are printed in.
            /// </summary>
            public int Compare(KeyValuePair<int, List<DialogTabInfo>> x, KeyValuePair<int, List<DialogTabInfo>> y)
            {
                return x.Key.CompareTo(y.Key);
            }

            #endregion
        }

        /// <summary>
        /// TabComparer is used to sort tabs.
        /// </summary>
        private class TabComparer : IComparer<DialogTabInfo>
        {
            #region IComparer<DialogTabInfo> Members

            /// <summary>
            /// Orders tabs by ascending Position, and equal positions compare as 0. List.Sort is
            /// not stable, so the relative order of tabs with the same position is not fixed.
            /// </summary>
            public int Compare(DialogTabInfo x, DialogTabInfo y)
            {
                if (x.Position < y.Position)
                {
                    return -1;
                }
                else
                    if (x.Position == y.Position)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
            }

            #endregion
        }
        /// <summary>
        /// Set when a postback announces new content and cleared again in OnPreRender, so it only
        /// lasts for one request.
        /// </summary>
        private bool _currentContentChangePending;

        private Guid _objectType;
        private Guid _objectId;
        private bool _isObjectLoaded = false;
        #endregion variables

        private Dictionary<int, List<DialogTabInfo>> _tabs = new Dictionary<int, List<DialogTabInfo>>();

        #region properties

        public Guid ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        public Guid ObjectID
        {
            get { return _objectId; }
            set { _objectId = value; }
        }

        /// <summary>
        /// All tabs are rendered together in the print view, so there is no current content: the
        /// getter always returns an empty string and assigned values are discarded.
        /// </summary>
        public string CurrentContent
        {
            get { return string.Empty; }
            set { }
        }
        public bool IsObjectLoaded
        {
            get { return _isObjectLoaded; }
            set { _isObjectLoaded = value; }
        }

        protected Dictionary<int, List<DialogTabInfo>> Tabs
        {
            get { return _tabs; }
        }

        /// <summary>
        /// Returns a new dictionary keyed by node type, with each list sorted by TabComparer; a
        /// null result from the tab manager yields an empty dictionary. Example: tabs A(node 1, pos
        /// 5), B(node 0, pos 2) and C(node 1, pos 3) give {1: [C, A], 0: [B]}.
        /// </summary>
        public static Dictionary<int, List<DialogTabInfo>> LoadTabs(Guid objectTypeID)
        {
            Dictionary<int, List<DialogTabInfo>> tabs = new Dictionary<int, List<DialogTabInfo>>();

            List<DialogTabInfo> allTabs = DialogTabManager.Instance.GetDialogTabs(objectTypeID) ?? new List<DialogTabInfo>();
            foreach (var tab in allTabs)
            {
                if (!tabs.ContainsKey(tab.NodeType))
                {
                    tabs[tab.NodeType] = new List<DialogTabInfo>();
                }
                tabs[tab.NodeType].Add(tab);
            }

            foreach (var navigator in tabs.Keys)
            {
                tabs[navigator].Sort(new TabComparer());
            }

            return tabs;
        }

       

        

        public string GlobalActionsScriptPath
        {
            get { return ViewState["GlobalActionsScriptPath"] as string; }
            set { ViewState["GlobalActionsScriptPath"] = value; }
        }

        #endregion properties

        #region protected

        /// <summary>
        /// Page_Load.
        /// </summary>
        /// <param name="sender">object instance that raised page load event.</param>
        /// <param name="e">instance of <see cref="EventArgs"/>.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            CreateToolBarCollection();


            // Set header texts
            DisplayExpressionGetter exprGetter = new DisplayExpressionGetter(DataObject.TypeID, DataObject.ObjectID, false);

            // Header controls are found anywhere in the page by part of their ID, and each is
            // filled only when it exists.
            HtmlImage objectIcon = (HtmlImage)this.Page.FindControlByPartOfIdRecursive("PropertyDialogObjectIcon");
            if (objectIcon != null)
                objectIcon.Src = exprGetter.GetObjectIcon();

            HtmlGenericControl objectTitle = (HtmlGenericControl)this.Page.FindControlByPartOfIdRecursive("PropertyDialogObjectName");
            if (objectTitle != null)
            {
                _objectTitle = exprGetter.GetObjectTitle();
                objectTitle.Attributes["title"] = _objectTitle;
                // Titles longer than 40 characters are cut to 40 and get " ..." appended; a
                // 55-character title therefore shows its first 40 characters, while the full text
                // stays in the tooltip.
                objectTitle.InnerText = _objectTitle.Length > 40 ? _objectTitle.Substring(0, 40) + " ..." : _objectTitle;
            }

            string objectName = exprGetter.GetObjectName(true);
            // Falls back to the type name when the object name is null, empty or whitespace.
            string object_header = (!string.IsNullOrWhiteSpace(objectName) ? objectName : exprGetter.GetTypeName(true));

            // The browser title reads "<object or type name> - <default window title>".
            Page.Header.Title = string.Format(@"{0} - {1}", object_header, GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultWindowTitle);
        }

        protected override void CreateChildControls()
        {
            // Tabs are loaded for the object's type each time child controls are created. With no
            // tabs, nothing is loaded into Content.
            _tabs = PrintDialogContentContainerHolder.LoadTabs(DataObject.TypeID);

            // If we create all controls anyway there is no need for postbacks

            if (Tabs.Count != 0)
            {
                IsObjectLoaded = false;
                LoadContentControl();
            }

            base.CreateChildControls();
        }

        protected bool StartPrinting
        {
            get
            {
                bool value;
                // A missing or unparsable StartPrinting value leaves the flag false.
                bool.TryParse(Request["StartPrinting"], out value);
                return value;
            }
        }

        protected string PrintingUrl
        {
            get
            {
                // Produces the same request with StartPrinting=true appended, which the
                // StartPrinting property then reads back as true.
                return Request.RawUrl + "&StartPrinting=true";
            }
        }

        /// <summary>
        /// Loads the content controls of all tabs, ordered by node type, one below the other,
        /// each with its tab name as header.
        /// </summary>
        protected void LoadContentControl()
        {
            try
            {
                // Content is cleared first, so a repeated call does not add the tabs a second
                // time.
                Content.Controls.Clear();
                // The dictionary entries are copied into a list because dictionary order is not
                // defined; sorting the copy fixes the group order by node type.
                List<KeyValuePair<int, List<DialogTabInfo>>> tabsList = new List<KeyValuePair<int, List<DialogTabInfo>>>(this.Tabs);

                tabsList.Sort(new TabInfoComparer());

                //adding space below toolbar
                Content.Controls.Add(new HtmlGenericControl
                                         {
                                             TagName = "div",
                                             InnerHtml = "&#160;"
                                         });


                //adding object name
                HtmlGenericControl objectNameContainerOuter = new HtmlGenericControl("div");
                HtmlGenericControl objectNameContainerInner = new HtmlGenericControl("span");
                objectNameContainerInner.InnerText = _objectTitle;
                objectNameContainerInner.Style.Add(HtmlTextWriterStyle.PaddingLeft,"10px");
                objectNameContainerOuter.Controls.Add(objectNameContainerInner);
                Content.Controls.Add(objectNameContainerOuter);

                
                //adding space below object name
                Content.Controls.Add(new HtmlGenericControl
                {
                    TagName = "div",
                    InnerHtml = "&#160;"
                });

                foreach (var x in tabsList)
                {
                    foreach (DialogTabInfo tab in x.Value)
                    {
                        // The tab's control is loaded before any markup is added for the tab. If
                        // loading throws, the catch below skips this tab and every tab after it.
                        Control control = this.Page.LoadControl(tab.ControlUrl);
                        HtmlGenericControl container = new HtmlGenericControl("div");
                        HtmlGenericControl headerLabel = new HtmlGenericControl("span");
                        headerLabel.InnerText = tab.Name;
                        headerLabel.Attributes["class"] = "headerText";
                        container.Controls.Add(headerLabel);
                        Content.Controls.Add(container);
                        
                        //adding line divider after each tab header
                        HtmlGenericControl lineDivider = new HtmlGenericControl("div");
                        lineDivider.Attributes["class"] = "lineDivider";
                        Content.Controls.Add(lineDivider);

                        // The ID is built from the hash of the control path, cast to uint so it
                        // carries no minus sign; a hash of -1, for example, gives
                        // "ContentUserContol4294967295". Tabs with the same control path get the
                        // same ID.
                        control.ID = "ContentUserContol" + ((uint)(tab.ControlUrl.GetHashCode())).ToString();

                        HtmlGenericControl inner_container = new HtmlGenericControl("div");                        
                        inner_container.Attributes["class"] = "propertyPageContainer";

                        HtmlGenericControl space_container = new HtmlGenericControl("div");
                        space_container.InnerHtml = "&#160;";
                        inner_container.Controls.Add(space_container);


                        // The ownership section goes between the spacer and the tab's control,
                        // inside the same container.
                        if (tab.IsOwnership)
                        {
                            inner_container.Controls.Add(this.Page.LoadControl(OwnershipControlPath));
                        }
                        inner_container.Controls.Add(control);

                        Content.Controls.Add(inner_container);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the content is only written to the trace output;
                // controls already added to Content stay on the page.
                System.Diagnostics.Trace.WriteLine(Resource.GetTypeString("Error") + Resource.GetTypeString("Text360", "skdhf") + @"; " + ex, @"CONSOLE");
            }
        }

        #region Event Handling

        public event EventHandler ContentControlChange;

        /// <summary>
        /// OnPreRender.
        /// </summary>
        /// <param name="e"></param>
        override protected void OnPreRender(EventArgs e)
        {
            // Clears the flag set by RaisePostBackEvent before the control renders.
            if (_currentContentChangePending)
                _currentContentChangePending = false;

            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Dialogs/PropertyDialogs/PrintDialogContentContainerHolder.js", true);

            base.OnPreRender(e);
        }

        #endregion Event Handling

        /// <summary>
        /// Overridden OnInit.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }


        /// <summary>
        /// RaisePostBackEvent.
        /// </summary>
        /// <param name="eventArgument">postback event argument.</param>
        public void RaisePostBackEvent(string eventArgument)
        {
            // Only arguments of the form "NewContent_<value>" raise ContentControlChange; all
            // other arguments are ignored. Replace removes every occurrence of the prefix, so
            // "NewContent_" on its own leaves an empty value and raises nothing.
            if (eventArgument.StartsWith(@"NewContent_"))
            {
                string strNewContent = eventArgument.Replace(@"NewContent_", @"");
                if (!string.IsNullOrEmpty(strNewContent))
                {
                    _currentContentChangePending = true;
                    ContentControlChange?.Invoke(this, new EventArgs());
                }
            }
        }

        #endregion protected

        #region public

        #region ToolbarEvents

        private void CreateToolBarCollection()
        {
            string closeButtonText = this.GetPageString("Button.Cancel");
            string printButtonText = this.GetPageString("Button.Print");


            // Button settings are held in parallel arrays indexed by the loop counter, so each
            // array needs an entry for every command in buttonCommands.
            int[] BtnWidth = new int[]{70, 70};

          

            string[] buttonCommands = new string[]
                                          {
                                              "Cancel", //Cancel
                                              "Print" // Print

                                          };

            string[] buttonTitles = new string[] {closeButtonText, printButtonText};


            string[] buttonTooltips = new string[]{closeButtonText,printButtonText};

            string[] buttonImages = new string[]
                                        {
                                            "/SPS/Images/Icons/24x24/exit.png", //Cancel
                                            "/SPS/Images/Icons/24x24/printer.png" // Print
                                        };

            for (int i = 0; i < buttonCommands.Length; i++)
            {
                TBarButton btnbutton = PrintToolbar.Items.AddButton(buttonTitles[i], buttonCommands[i]);
                btnbutton.Image = buttonImages[i];
                btnbutton.DefaultStyle.Width = Unit.Pixel(BtnWidth[i]);
                btnbutton.DefaultStyle.Height = Unit.Pixel(25);
                btnbutton.DefaultStyle.CssClass = "MainToolbarDefault";
                btnbutton.ToolTip = buttonTooltips[i];
                
                if (i == 1) // ... dann noch den Separator rechts von zweiten Button
                {
                    TBSeparator sepButton = PrintToolbar.Items.AddSeparator();
                    sepButton.Image = "/SPS/Images/Icons/24x24/PropertyDialog_Toolbar_Separator.png";
                }
            }
            // Toolbar actions are sent to the parent browser frame.
            PrintToolbar.BrowserTarget = Infragistics.WebUI.UltraWebToolbar.BrowserTarget._Parent;

        }

        #endregion


        #endregion public
    }
}
