/*
 * Configures a vertical tab strip with left-flipped text that posts back whenever a tab is
 * selected. It sets fixed styles for default, selected and separator tabs, and uses non-rounded
 * tab images. Render captures the base markup into a buffer, removes two specific separator-row
 * fragments by exact string match, and writes the rest to the page. Inititalize is overridden with
 * an empty body.
 */
#region Using Directives

using System;
using System.Text;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

using Infragistics.WebUI.UltraWebTab;

using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.UltraWebGrid;

using talnerex.SPS.WebUI.Components;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Tabs
{
    /// <summary>
    /// Вертикальная закладка
    /// </summary>
    public class VerticalTab : BaseTab
    {

        #region Constructors

        public VerticalTab()
            : base()
        {
            this.AutoPostBack = true;
            // A zero-pixel width is set here, while each tab's own style width is set to 100
            // percent below.
            this.Width = Unit.Pixel(0);
            this.TabOrientation = TabOrientation.VerticalLeftFlippedText;
            this.BrowserTarget = BrowserTarget.UpLevel;

            // Стиль закладки по умолчанию
            this.ResetDefaultTabStyle();
            this.DefaultTabStyle.Width = Unit.Percentage(100);
            this.DefaultTabStyle.Height = Unit.Pixel(24);
           
            this.DefaultTabStyle.BackgroundImage = "/SPS/Images/NavHeaderBack.png";
            // repeat-x tiles the header background image horizontally across each tab.
            this.DefaultTabStyle.CustomRules = "text-align: left; vertical-align: middle; background-repeat: repeat-x;";
            this.DefaultTabStyle.Padding.Bottom = Unit.Pixel(2);
            this.DefaultTabStyle.Padding.Left = Unit.Pixel(4);
            this.DefaultTabStyle.Padding.Top = Unit.Pixel(4);
            this.DefaultTabStyle.Padding.Right = Unit.Pixel(0);
            this.DefaultTabStyle.Margin.Bottom = Unit.Pixel(0);

            this.SelectedTabStyle.BackgroundImage = "/SPS/Images/tab_selection.png";
            this.SelectedTabStyle.CssClass = "workspaceTabActive";


            //Стиль закладки-разделителя
            this.ResetDefaultTabSeparatorStyle();
            this.DefaultTabSeparatorStyle.CssClass = "workspaceSeparator";


            this.RoundedImage.LeftSideWidth = 7;
            this.RoundedImage.RightSideWidth = 2;
            this.RoundedImage.ShiftOfImages = 2;
            this.RoundedImage.SelectedImage = "ig_tab_winXP1.gif";
            this.RoundedImage.NormalImage = "ig_tab_winXP3.gif";
            this.RoundedImage.HoverImage = "ig_tab_winXP2.gif";
            // NonRounded fill is set together with the image names and side widths above.
            this.RoundedImage.FillStyle = RoundedImageStyle.NonRounded;


        }

        #endregion Constructors

        /// <summary>
        /// Implementation of class rendering mechanism
        /// </summary>

        protected override void Render(HtmlTextWriter output)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            HtmlTextWriter intExpHTW = new HtmlTextWriter(stringWriter);
            // The base markup is written to an in-memory writer so it can be edited before it
            // reaches the real output.
            base.Render(intExpHTW);
            // Flush makes sure all buffered markup is in sb before the replacements run.
            intExpHTW.Flush();

            // The match is exact, including the carriage returns and tabs, so any change in the
            // base markup's whitespace or attributes leaves this separator row in place.
            sb.Replace("<tr>\r\n\t\t\t\t<td nowrap=\"true\" align=\"center\" id=\"sep\" style=\"font-size:2px;\" class=\"ContentTab_s workspaceSeparator\">&nbsp;</td>\r\n\t\t\t</tr>", @"");

            // A second separator-row form is removed the same way, again by exact text.
            sb.Replace(@"<tr><td nowrap style=""font-size:2px;cursor:default;border-width:0px 2px 0px 0px;border-color:LightGrey;border-style:Inset;height:5%;"">&nbsp;</td></tr>", string.Empty);

            output.Write(sb.ToString());

        }

        /// <summary>
        /// The empty override does nothing when it is called.
        /// </summary>
        protected override void Inititalize()
        {
        }
    }
}
