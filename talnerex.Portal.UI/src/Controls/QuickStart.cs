/*
 * Renders a shortcut panel as a table: an icon on the left and, on the right, either a bulleted
 * list of links or a table of activity rows, followed by a description text. The first DataSource
 * item picks the layout, and since QuickStartActivityItem derives from QuickStartItem it has to be
 * tested first. Description, ImageUrl and ImageToolTip are kept in view state, while DataSource is
 * a plain field that must be set on every request before rendering. RenderChildren writes this
 * markup ahead of any child controls declared inside the panel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// QuickStart item
    /// </summary>
    public class QuickStartActivityItem : QuickStartItem
    {
        /// <summary>
        /// Both link URLs are optional; when one is null or empty, RenderMyActivityChildren writes
        /// the matching caption without an anchor.
        /// </summary>
        private string _firstLinkUrl;
        private string _secondLinkUrl;

        /// <summary>
        /// Captions written in the second and third cells of an activity row; writer.Write outputs
        /// them as given, without HTML encoding.
        /// </summary>
        private string _textSecond;
        private string _textFirst;

        public string TextSecond
        {
            get { return _textSecond; }
            set { _textSecond = value; }
        }

        public string TextFirst
        {
            get { return _textFirst; }
            set { _textFirst = value; }
        }

        /// <summary>
        /// URL of first link
        /// </summary>
        public string FirstLinkUrl
        {
            get { return _firstLinkUrl; }
            set { _firstLinkUrl = value; }
        }
        /// <summary>
        /// URL of second link
        /// </summary>
        public string SecondLinkUrl
        {
            get { return _secondLinkUrl; }
            set { _secondLinkUrl = value; }
        }
        /// <summary>
        /// Default ctr
        /// </summary>
        public QuickStartActivityItem(){}
        
        /// <summary>
        /// non default ctr for identical behaviour
        /// </summary>
        /// <param name="text"></param>
        public QuickStartActivityItem(string text) : base(text, string.Empty){}
    }

    /// <summary>
    /// QuickStart item
    /// </summary>
    public class QuickStartItem
    {
        /// <summary>
        /// Written into the list entry or into the first cell of an activity row; a null or empty
        /// _url makes RenderQuickStartChildren write plain text instead of a link.
        /// </summary>
        private string _text;
        /// <summary>
        /// URL of item
        /// </summary>
        private string _url;

        /// <summary>
        /// Text of item
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
		/// <summary>
		/// URL of item
		/// </summary>
		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

        /// <summary>
        /// default ctr.
        /// </summary>
        public QuickStartItem(){}
        /// <summary>
        /// param. ctr.
        /// </summary>
        /// <param name="text">Item text</param>
        /// <param name="url">Item URL</param>
        public QuickStartItem(string text, string url)
        {
            _text = text;
            _url = url;
        }
    }

	/// <summary>
	/// QuickStart panel, needed for rendering special view of shortcut panel
	/// with list of links and additional text
	/// </summary>
	[ToolboxData("<{0}:QuickStart runat=server></{0}:QuickStart>")]
	public class QuickStart : Panel
    {
        /// <summary>
        /// Additional text
        /// </summary>
        [Category("Appearance")]
        [Description("Description of QuickStart block")]
        public string Description
        {
            // Returns String.Empty when nothing, or something other than a string, is stored, so
            // GenerateContent can write it without a null check.
            get { return (ViewState["Description"] is string) ? (string)ViewState["Description"] : String.Empty; }
            set { ViewState["Description"] = value; }
        }

        /// <summary>
        /// Image of panel, littel icon displayed on the left side of panel
        /// </summary>
        [Category("Appearance")]
        [Description("Image of QuickStart block")]
        public string ImageUrl
        {
            // An empty value still renders the img tag, with an empty src attribute.
            get { return (ViewState["ImageUrl"] is string) ? (string)ViewState["ImageUrl"] : String.Empty; }
            set { ViewState["ImageUrl"] = value; }
        }

        /// <summary>
        /// Tooltip that will be displayed for image in QuickStart
        /// </summary>
        [Category("Appearance")]
        [Description("Image tooltip of QuickStart block")]
        public string ImageToolTip
        {
            get { return (ViewState["ImageToolTip"] is string) ? (string)ViewState["ImageToolTip"] : String.Empty; }
            set { ViewState["ImageToolTip"] = value; }
        }

		/// <summary>
		/// Not kept in view state, so after a postback it is null unless set again, and then only
		/// the icon and the description render.
		/// </summary>
		private object _dataSource;

        /// <summary>
        /// Data items, must be a list of QuickStartItem or QuickStartActivityItem
        /// </summary>
        [Category("Content")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        [Description("Collection of data source items. List of QuickStart.QuickStartItem or QuickStart.QuickStartActivityItem")]
		[NotifyParentProperty(true)]
		public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
		}

        /// <summary>
        /// GenerateContent content to render
        /// </summary>
        private void GenerateContent(HtmlTextWriter writer)
        {
            // GenerateContent table tag
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartPanel");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            // The outer table has one row with two cells, the icon cell and then the content cell;
            // the three RenderEndTag calls at the end of GenerateContent close the content cell,
            // the row and the table in that order.
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            // GenerateContent TD for image
            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartPanelCell");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            // GenerateContent image
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl);
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, ImageToolTip);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();

            writer.RenderEndTag();

            // GenerateContent TD for data items and additional text

            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartPanelCell");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            // GenerateContent DataSource items
            if (DataSource != null  && DataSource is IList)
            {
                IList ds = (IList)DataSource;
                // A DataSource that is not an IList, or an empty list, renders no items and raises
                // no error; only a non-empty list whose first item is of an unknown type throws.
                if (ds.Count > 0)
                {
                    // Only the first item decides the layout. The activity test must come first,
                    // because a QuickStartActivityItem is also a QuickStartItem and would
                    // otherwise get the plain list layout.
                    if (ds[0] is QuickStartActivityItem)
                    {
                        RenderMyActivityChildren(writer);
                    }
                    else if (ds[0] is QuickStartItem)
                    {
                        RenderQuickStartChildren(writer);
                    }
                    else
                    {
                        // For example, a list of strings stops rendering here with
                        // InvalidDataException.
                        throw new InvalidDataException("Type of DataSource is unknown");
                    }
                }
            }
            
            // Description
            writer.Write(Description);

            // Closes the content cell after the description, which comes after the items and is
            // written without encoding.
            writer.RenderEndTag();

            writer.RenderEndTag();

            // GenerateContent tag
            writer.RenderEndTag();
        }

        private void RenderMyActivityChildren(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartPanelTableMyActivity");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            // The foreach casts every item, so each entry, not only the first, must be a
            // QuickStartActivityItem, or an InvalidCastException is thrown partway through
            // rendering.
            foreach (QuickStartActivityItem item in (IEnumerable)DataSource)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartMyActivityItemTextCell");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                // GenerateContent item text
                writer.Write(item.Text);
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartMyActivityItemFirstLinkCell");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                // The anchor opens only when FirstLinkUrl has a value, and the same flag decides
                // whether to close it, which keeps the opened and closed tags in step.
                bool needLink = !String.IsNullOrEmpty(item.FirstLinkUrl);
                if (needLink)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, item.FirstLinkUrl);
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }

                //GenerateContent url link
                writer.Write(item.TextFirst);

                if (needLink)
                {
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "quickStartMyActivityItemSecondLinkCell");

                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                // Same pattern as the first link: the caption is always written, and the anchor
                // around it appears only for a non-empty SecondLinkUrl.
                bool needAnotherLink = !String.IsNullOrEmpty(item.SecondLinkUrl);
                if (needAnotherLink)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, item.SecondLinkUrl);
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }

                writer.Write(item.TextSecond);

                if (needAnotherLink)
                {
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();

                // Ends a row of three cells: item text, first link and second link.
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }

        private void RenderQuickStartChildren(HtmlTextWriter writer)
        {
            
            //GenerateContent big list of links
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);

            // The cast here is to QuickStartItem, so when the first item is a plain
            // QuickStartItem, later activity items also render in this layout, showing only their
            // Text and Url.
            foreach (QuickStartItem item in (IEnumerable)DataSource)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                // Items without a Url become plain text entries; the rest are wrapped in a link to
                // that Url.
                if (String.IsNullOrEmpty(item.Url))
                {
                    writer.Write(item.Text);
                }
                else
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, item.Url);
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write(item.Text);
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }
	
		/// <summary>
		/// The generated table comes first, then the controls declared inside the panel, all within
		/// the element that Panel renders around its children.
		/// </summary>
		protected override void RenderChildren(HtmlTextWriter writer)
		{
			GenerateContent(writer);

			base.RenderChildren(writer);
		}
	}
}
