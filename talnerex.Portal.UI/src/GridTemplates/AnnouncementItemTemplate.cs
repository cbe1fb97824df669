/*
 * Builds the display text and the details link for one announcement row in a grid. Its properties
 * read the current row through the base template's GetValue, GetLocalDateValue and GetPageString
 * helpers, so they only give meaningful results while a row is bound. InitTemplateButtons extends
 * the base button setup by pointing DetailsButton at the computed details URL.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.WebUI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.UI.GridTemplates
{
    /// <summary> 
    /// Provides controls and funtionality for the announcement grid item template, using the <see cref="BaseGridTemplate"/> as a base.
    /// </summary>
    public class AnnouncementItemTemplate : BaseGridTemplate
    {
        #region WebControls

        /// <summary>
        /// Gets or sets the buttons control of the user control.
        /// </summary>
        /// <value>The buttons control.</value>
        public override System.Web.UI.Control ButtonsContainer
        {
            get { return buttonsContainer; }
        }

        /// <summary> Gets the main table control of the user control. </summary>
        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public PortalButton DetailsButton;
        public HtmlTableCell buttonsContainer;
        public HtmlTable mainTable;

        #endregion

        #region Properties

        protected string AnnouncementString
        {
            get { return GetPageString("Announcem"); }
        }

        protected string Message
        {
            // A null MessageHTML value becomes an empty string, so the sanitizer always receives a
            // string, and the markup is sanitized on every read.
            get { return HtmlSanitizer.SanitizeHtml(GetValue("MessageHTML", false) ?? string.Empty); }
        }

        protected string ValidString
        {
            get
            {
                string validString = string.Empty;

                // Only the Infinitely and Intervallically cases set text; any other visibility
                // value leaves the result empty.
                var visible = GetValue<AnnouncementVisibility>("Visible");

                switch (visible)
                {
                    case AnnouncementVisibility.Infinitely:
                        validString = GetPageString("ValidWithoutLimitations");
                        break;

                    case AnnouncementVisibility.Intervallically:

                        DateTime visibleFrom = GetLocalDateValue("VisibleFrom");
                        DateTime visibleUntil = GetLocalDateValue("VisibleUntil");

                        // The flags are named crosswise: isVisibleFrom is true when an end date
                        // exists and isVisibleUntil when a start date exists. DateTime.MinValue
                        // counts as a missing date.
                        bool isVisibleFrom = (visibleUntil != DateTime.MinValue);
                        bool isVisibleUntil = (visibleFrom != DateTime.MinValue);

                        // With both dates set the text reads "ValidFrom <from> Until <until>".
                        // With only a start date it reads "ValidFrom <from>", with only an end
                        // date "ValidUntil <until>", and with neither it stays empty.
                        if (isVisibleFrom && isVisibleUntil)
                        {
                            var validFrom = GetPageString("ValidFrom");
                            var until = GetPageString("Until");

                            // The dates go through string.Format, so their default current-culture
                            // DateTime format is used.
                            validString = string.Format("{0} {1} {2} {3}", validFrom, visibleFrom, until, visibleUntil);
                        }
                        else if (isVisibleUntil)
                        {
                            var validFrom = GetPageString("ValidFrom");

                            validString = string.Format("{0} {1}", validFrom, visibleFrom);
                        }
                        else if (isVisibleFrom)
                        {
                            var validUntil = GetPageString("ValidUntil");

                            validString = string.Format("{0} {1}", validUntil, visibleUntil);
                        }

                        break;
                }

                return validString;
            }
        }

        protected string AnnouncementDetailsUrl
        {
            get
            {
                string url = string.Empty;

                var announcementID = GetValue<Guid>("Expression-ObjectID");
                // A row without an object ID yields an empty URL rather than a link with an empty
                // ID.
                if (announcementID != Guid.Empty)
                {
                    var announcementDetailsPageUrl = ResolveUrl("~/Portal/Pages/Support/AnnouncementDetails.aspx");
                    // For example, an announcement ID of 1111… on a BasePage whose TabulatorId is
                    // 2222… gives
                    // ".../AnnouncementDetails.aspx?AnnouncementID=1111…&TabulatorId=2222…". Any
                    // other page sends Guid.Empty as the tab.
                    url = string.Format("{0}?AnnouncementID={1}&TabulatorId={2}",
                                        announcementDetailsPageUrl,
                                        announcementID,
                                        (Page is BasePage) ? ((Page as BasePage).TabulatorId) : Guid.Empty);
                }

                return url;
            }
        }

        #endregion

        #region Overrides

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            DetailsButton.NavigateUrl = AnnouncementDetailsUrl;
        }

        #endregion
    }
}
