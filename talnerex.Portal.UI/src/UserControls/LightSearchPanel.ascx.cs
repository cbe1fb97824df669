/*
 * Provides a one-box search panel that shows a localized placeholder while the box is empty and
 * raises SearchClick when a postback targets this control. Terms equal to the placeholder,
 * compared ignoring case, are always reported as empty. When RestoreSearchTermsOnButtonBack is on,
 * the terms are saved in session under the page type's name after pre-render, and written back
 * into the box when the page reports a back-button request. The client behaviour comes from an
 * included script, which gets the control IDs and the placeholder through startup variables.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.JScript;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.UserControls
{
    public class LighSearchPanelEventArgs : EventArgs
    {
        private string _searchTerms = string.Empty;
        public string SearchTerms
        {
            get { return _searchTerms; }
            set { _searchTerms = value; }
        }
        private CombineType _searchTermsCombineType = CombineType.And;
        public CombineType SearchTermsCombineType
        {
            get { return _searchTermsCombineType; }
            set { _searchTermsCombineType = value; }
        }



        public LighSearchPanelEventArgs(string searchTerms, CombineType combineType)
        {
            _searchTerms = searchTerms;
            _searchTermsCombineType = combineType;
        }
    }

    public class LightSearchPanel : BaseUserControl, IPostBackEventHandler
    {
        protected talnerex.Portal.UI.Controls.Panel lightSearchPanel;
        protected PortalButton buttonSearch;
        protected TextBox searchTerms;
        protected HtmlTableCell textCell;
        protected HtmlTableCell imageCell;
        protected HtmlTableCell bottomCell;
        protected HtmlTable mainTable;

        /// <summary>
        /// This is the localized placeholder text. It is both shown in an empty box and used to
        /// tell that nothing was typed.
        /// </summary>
        private string _searchTermsString = GRM.GetString(typeof(LightSearchPanel), "SearchTermsString");
        private string _restoreSearchTermsOnButtonBackViewStateKey = "RestoreSearchTermsOnButtonBack";
        public bool RestoreSearchTermsOnButtonBack
        {
            // This defaults to true when nothing has been stored in view state.
            get { return (ViewState[_restoreSearchTermsOnButtonBackViewStateKey] is bool ? (bool)ViewState[_restoreSearchTermsOnButtonBackViewStateKey] : true); }
            set { ViewState[_restoreSearchTermsOnButtonBackViewStateKey] = value; }
        }

        public CombineSearchTypes SearchTermCombineType;

        private bool _validateSearchTerms = true;
        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        /// <summary>
        /// Gets or sets whether the search button's click event should be validated
        /// that the search text provided by the user is not empty.
        /// </summary>
        public bool ValidateSearchTerms
        {
            get { return _validateSearchTerms; }
            set { _validateSearchTerms = value; }
        }
        string _bottomHtml = string.Empty;
        public string BottomHtml
        {
            get { return _bottomHtml; }
            set { _bottomHtml = value; ; }
        }
        string _imageSkinID = string.Empty;
        public string ImageSkinID
        {
            get { return _imageSkinID; }
            set { _imageSkinID = value; }
        }

        public string SearchTerms
        {
            get
            {
                // Reading the terms can first overwrite the box with the saved session value on a
                // back-button request. Because of this, the getter has a side effect on the text
                // box.
                if (RestoreSearchTermsOnButtonBack)
                    RestoreSearchTerms();

                String terms = searchTerms.Text;

                // The comparison uses the invariant culture and ignores case. For example, with
                // the placeholder "Search...", a box holding "search..." returns an empty string.
                if (String.Compare(terms, _searchTermsString, true, CultureInfo.InvariantCulture) == 0)
                {
                    terms = String.Empty;
                }

                return terms;
            }
            set
            {
                searchTerms.Text = value;
            }
        }
        public string HeaderTextResourceID
        {
            get { return (lightSearchPanel.HeaderTextResourceID); }
            set { lightSearchPanel.HeaderTextResourceID = value; }
        }

        private string _textResourceID = string.Empty;
        public string TextResourceID
        {
            get { return (_textResourceID); }
            set { _textResourceID = value; }
        }

        private string _searchTermsResourceID = string.Empty;
        public string SearchTermsResourceID
        {
            get { return (_searchTermsResourceID); }
            set { _searchTermsResourceID = value; ; }
        }

        #region- Events -

        /// <summary>
        /// A single static key is used to store the handlers in the control's Events list. The
        /// SearchClick accessors and OnSearchClick depend on it.
        /// </summary>
        static readonly object _onSearchClickEventKey = new object();
        public event EventHandler<LighSearchPanelEventArgs> SearchClick
        {
            add { Events.AddHandler(_onSearchClickEventKey, value); }
            remove { Events.RemoveHandler(_onSearchClickEventKey, value); }
        }
        protected virtual void OnSearchClick(LighSearchPanelEventArgs e)
        {
            EventHandler<LighSearchPanelEventArgs> handler = (EventHandler<LighSearchPanelEventArgs>)Events[_onSearchClickEventKey];
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region- Methods -

        protected override void OnInit(EventArgs e)
        {
            // The save is hooked to the page's PreRenderComplete, so it runs after the page has
            // finished pre-render.
            this.Page.PreRenderComplete += new EventHandler(PagePreRenderComplete);
            base.OnInit(e);
        }

        private void PagePreRenderComplete(object sender, EventArgs e)
        {
            if (RestoreSearchTermsOnButtonBack)
            {
                // The key depends only on the page type, so every instance of this panel on one
                // page type shares one session entry.
                String dataKey = String.Format("{0}_SearchData", this.Page.GetType().Name);
                this.Session[dataKey] = this.SearchTerms;
            }
        }

        private void RestoreSearchTerms()
        {
            BasePage basePage = this.Page as BasePage;

            if (basePage != null && basePage.IsButtonBack)
            {
                String dataKey = String.Format("{0}_SearchData", this.Page.GetType().Name);
                // The box is overwritten only when the page is a BasePage that reports a
                // back-button request. In any other case it keeps its posted text.
                this.searchTerms.Text = ((String)this.Session[dataKey]);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        protected override void CreateChildControls()
        {
            if (!string.IsNullOrEmpty(ImageSkinID))
            {
                System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
                img.SkinID = ImageSkinID;
                img.CssClass = "listImage";
                imageCell.Controls.Add(img);
            }
            if (!string.IsNullOrEmpty(BottomHtml))
            {
                bottomCell.InnerHtml = BottomHtml;
            }
        }

        private void InitControls()
        {
            // The flag is written into the script call as a JavaScript literal "true" or "false".
            buttonSearch.OnClientClick = string.Format("OnLightSearchClick({0});", ValidateSearchTerms.ToString().ToLower());

            lightSearchPanel.Height = System.Web.UI.WebControls.Unit.Percentage(100);
            if (!string.IsNullOrEmpty(TextResourceID))
            {
                textCell.InnerHtml = GetPageString(TextResourceID);
            }

            // An empty box is filled with the placeholder. SearchTerms and RaisePostBackEvent
            // treat it as empty again.
            if (String.IsNullOrEmpty(this.searchTerms.Text))
            {
                this.searchTerms.Text = this._searchTermsString;
            }

            this.searchTerms.Attributes["onfocus"] = "OnFocusSearchTerms(this);";
            this.searchTerms.Attributes["onblur"] = "OnBlurSearchTerms(this);";
            // Enter in the box clicks the search button. This uses the searchButtonClientID
            // variable set in the startup script.
            this.searchTerms.Attributes["onkeydown"] = "talnerex.DOM.clickButtonOnEnter(searchButtonClientID, event);";
            this.searchTerms.Attributes["maxlength"] = "200";
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/LightSearchPanel.js"));

            // The placeholder is escaped on the server with JScript escape and unescaped on the
            // client, so quotes in it cannot break the string literal.
            String startupScript = String.Format(@"var searchButtonClientID = '{0}'; var searchTermsControlID = '{1}'; 
											var lightSearchPanelUniqueID = '{2}'; var searchTermsString = unescape('{3}');",
                        this.buttonSearch.ClientID,
                        this.searchTerms.ClientID,
                        this.UniqueID,
                        GlobalObject.escape(_searchTermsString));

            PageHelper.RegisterStartupJS(this.Page, "LightSearchPanelStartupJS", startupScript);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string terms = eventArgument;

            // The argument is checked against the placeholder in the same way as in the
            // SearchTerms getter, so a search on the untouched box sends empty terms.
            if (String.Compare(eventArgument, _searchTermsString, true, CultureInfo.InvariantCulture) == 0)
            {
                terms = String.Empty;
            }

            LighSearchPanelEventArgs ev = new LighSearchPanelEventArgs(terms, SearchTermCombineType.Type);
            OnSearchClick(ev);
        }

        #endregion
    }
}
