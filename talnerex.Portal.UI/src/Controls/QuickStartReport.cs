/*
 * Builds a report quick-start panel: an image beside the description and a link showing Name,
 * whose click runs the Link value as script. Its settings live in view state, and the table is
 * rebuilt each time child controls are created.
 */
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace talnerex.Portal.UI.Controls
{
	/// <summary>
	/// Summary description for QuickStart.
	/// </summary>
    [ParseChildren(ChildrenAsProperties=false), ToolboxData("<{0}:QuickStartReport runat=server></{0}:QuickStartReport>")]
	public class QuickStartReport : Panel
	{
        /// <summary>
        /// Link for current report
        /// </summary>	
        [Category("Behaviour"), Description("Link for current report")]
        public string Link
        {
            get 
            {
                // Each getter returns an empty string when the key is unset or holds a non-string
                // value, such as after null is assigned.
                return (ViewState["Link"] is string) ? (string)ViewState["Link"] : string.Empty;
            }
            set 
            {
                ViewState["Link"] = value;
            }
        }

        /// <summary>
        /// Report name 
        /// </summary>
        [Category("Appearance"), Description("Report name")]
        public string Name
        {
            get 
            {
                return (ViewState["Name"] is string) ? (string)ViewState["Name"] : string.Empty;
            }
            set 
            {
                ViewState["Name"] = value;
            }
        }

        /// <summary>
        /// Report description
        /// </summary>
        [Category("Appearance"), Description("Report description")]
        public string Description
        {
            get 
            {
                return (ViewState["Description"] is string) ? (string)ViewState["Description"] : string.Empty;
            }
            set 
            {
                ViewState["Description"] = value;
            }
        }

        /// <summary>
        /// Image URL
        /// </summary>
        [Category("Appearance"), Description("Image URL")]
        public string ImageUrl
        {
            get 
            {
                return (ViewState["ImageUrl"] is string) ? (string)ViewState["ImageUrl"] : string.Empty;
            }
            set 
            {
                ViewState["ImageUrl"] = value;
            }
        }

        /// <summary>
        /// Image ImageSkinID
        /// </summary>
        [Category("Appearance"), Description("Image ImageSkinID")]
        public string ImageSkinID
        {
            get 
            {
                return (ViewState["ImageSkinID"] is string) ? (string)ViewState["ImageSkinID"] : string.Empty;
            }
            set 
            {
                ViewState["ImageSkinID"] = value;
            }
        }

        /// <summary>
        /// Create child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first drops any existing children, including ones parsed from markup, so
            // only the generated table remains.
            this.Controls.Clear();
            GenerateContent();
            base.CreateChildControls();
        }

        /// <summary>
        /// Genenrate content
        /// </summary>
        void GenerateContent()
        {
            HtmlTable container = new HtmlTable();
            HtmlTableRow row = new HtmlTableRow();
            // A single row holds two cells: the image cell and the cell with the text and link.
            container.Rows.Add(row);
            HtmlTableCell cell = new HtmlTableCell();
            row.Cells.Add(cell);
            cell.RowSpan = 5;
            Image image = new Image();
            // The image takes its skin ID and URL from the matching properties, each empty when
            // unset.
            image.SkinID = ImageSkinID;
            image.ImageUrl = ImageUrl;
            cell.Controls.Add(image);

            cell = new HtmlTableCell();
            row.Cells.Add(cell);

            // Description is added as literal markup, followed by a line break before the link.
            cell.Controls.Add(new LiteralControl(Description));
            cell.Controls.Add(new HtmlGenericControl("BR"));
            HtmlAnchor anchor = new HtmlAnchor();
            // The href points within the page, while Link is used as onclick script rather than as
            // the target.
            anchor.HRef = "#" + ClientID;
            anchor.Attributes["onclick"] = Link;
            // Name supplies both the tooltip and the visible link text.
            anchor.Title = Name;
            anchor.InnerText = Name;
            cell.Controls.Add(anchor);
			
            anchor = new HtmlAnchor();
            anchor.Name = "#" + ClientID;
            cell.Controls.Add(anchor);

            // The table becomes the panel's only child.
            Controls.Add(container);
        }
	}
}
