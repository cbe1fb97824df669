/*
 * Renders the attachment link view as a small table instead of an input box. The table's CSS class
 * depends on ReadOnly, it uses the control's width and a fixed 20px height, and a single cell
 * holds the Text. Base rendering is not called, so none of the text box's own markup is emitted.
 */
using System;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    internal class SpsAttachmentTextBoxView : SpsTextBox
    {
        #region Public methods
        
		protected override void Render( HtmlTextWriter writer )
		{
            //Start Rendering Table
            writer.WriteBeginTag("table");

            if (ReadOnly)
            {
                writer.WriteAttribute("class", "spsAttachmentTextBoxDisabled");
            }
            else
            {
                writer.WriteAttribute("class", "spsAttachmentTextBox");
            }


            writer.WriteAttribute("CELLPADDING", "0");
            writer.WriteAttribute("CELLSPACING", "0");

            writer.WriteAttribute("width", Width.ToString());
            writer.WriteAttribute("height", "20");

            writer.Write(System.Web.UI.HtmlTextWriter.TagRightChar);

            writer.WriteFullBeginTag("tr");

            writer.WriteBeginTag("td");
            writer.Write(System.Web.UI.HtmlTextWriter.TagRightChar);

			// Text is written without encoding because it already holds the link HTML. An empty
			// Text leaves the cell empty.
			if (!String.IsNullOrEmpty( Text ))
				writer.Write( Text );

			writer.WriteEndTag( "td" );
            writer.WriteEndTag("tr");
            writer.WriteEndTag("table");

            // End of Rendering Table
		}

        #endregion
    }
}
