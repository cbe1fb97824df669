/*
 * Renders the top bar as a div holding a list of tab links built from DataSource and, when
 * ShowSearchBar is true, a search area with a text box and a clickable span. The text box is
 * created as a child control, so it gets its id under this naming container, but it is written out
 * by hand inside RenderContents.
 */
namespace talnerex.Portal.UI.Controls
{
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Top bar of the portal: one link per top level tab of DataSource (the active one marked) and,
    /// when ShowSearchBar is set, the portal search box with its search image.
    /// </summary>
    [ToolboxData("<{0}:MainToolbar runat=server></{0}:MainToolbar>")]
    public class MainToolbar : WebControl, INamingContainer
    {
        /// <summary>
        /// Tabs are kept in a plain field, not in view state, so DataSource must be set again on
        /// every request before rendering.
        /// </summary>
        private List<NavigationItem> _items = new List<NavigationItem>();
        private TextBox _searchTextBox;

        public List<NavigationItem> DataSource
        {
            get { return _items; }
            // Assigning null stores an empty list, so rendering never iterates a null.
            set { _items = value ?? new List<NavigationItem>(); }
        }

        public bool ShowSearchBar
        {
            get { return ViewState["ShowSearchBar"] is bool && (bool)ViewState["ShowSearchBar"]; }
            set { ViewState["ShowSearchBar"] = value; }
        }

        /// <summary>
        /// Client script run when the search image is clicked.
        /// </summary>
        public string OnSearchImageClick
        {
            get { return ViewState["OnSearchImageClick"] as string ?? string.Empty; }
            set { ViewState["OnSearchImageClick"] = value; }
        }

        public TextBox SearchTextBox
        {
            get
            {
                // Ensures the text box exists before it is returned, even when this is called
                // before child controls would otherwise be created.
                EnsureChildControls();
                return _searchTextBox;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps repeated calls from adding a second text box.
            Controls.Clear();
            _searchTextBox = new TextBox();
            _searchTextBox.ID = "searchTextBox";
            _searchTextBox.CssClass = "mainToolbarSearchText";
            Controls.Add(_searchTextBox);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "mainToolbarTabs");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (NavigationItem item in _items)
            {
                // The active tab gets a different class instead of an additional one.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, item.IsActive ? "mainToolbarTabActive" : "mainToolbarTab");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, item.ID);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, item.Url);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(item.Text);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            if (ShowSearchBar)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "mainToolbarSearch");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // RenderContents does not call the base version, so the text box is written only
                // here and only when the search bar is shown.
                SearchTextBox.RenderControl(writer);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "mainToolbarSearchImage");
                if (OnSearchImageClick.Length > 0)
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, OnSearchImageClick);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }
    }
}
