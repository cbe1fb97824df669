/*
 * Serves a popup for rating a booking, order, incident or knowledge article. During Init it
 * localizes the labels, fills the acceptance drop-down, and adds Cancel and Submit buttons. It
 * also hides the rating row when rating is switched off for the current RatingTarget.
 * RegisterScripts then hands the client object the control IDs, the maximum comment length read
 * from the rating class schema, and the enabled flag.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Popup dialog for rating a booking, order, incident or knowledge article. The server side
    /// builds the fields and buttons, and a client-side talnerex.RateDialog object handles the
    /// dialog in the browser.
    /// </summary>
    public class RateDialog : BaseUserControl
    {
        protected Popup rateDialogPopup;
        protected PortalDropDown acceptanceTypes;
        protected HtmlTable mainTable;
        protected HtmlTableCell textCell;
        protected HtmlTableRow acceptanceTr;
        protected HtmlTableCell acceptanceCell;
        protected HtmlTableRow ratingRow;
        protected HtmlTableCell satisfactionCell;
        protected Rating rating;
        protected HtmlTableCell commentCell;
        protected HtmlTextArea comments;

        /// <summary>
        /// These flags are read from global configuration once, when the control instance is
        /// created.
        /// </summary>
        private readonly bool _isOrderRatingEnabled = !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating;
        private readonly bool _isIncidentRatingEnabled = !GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableIncidentRating;
        private readonly bool _isKBArticleRatingEnabled = true;

        #region Enums For Rating Dialog

        public enum Target
        {
            None,
            Booking,
            Order,
            Incident,
            KBArticle
        }
        public Target RatingTarget
        {
            get
            {
                // A missing entry reads as Target.None, which IsRatingEnabled treats as enabled.
                return (ViewState["RatingTarget"] != null) ? (Target)ViewState["RatingTarget"] : Target.None;
            }
            set
            {
                ViewState["RatingTarget"] = value;
            }
        }
        #endregion
        
        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        public string PopupID
        {
            get
            {
                return this.rateDialogPopup.ID;
            }
        }

        private bool IsRatingEnabled
        {
            get
            {
                // Booking and Order share the order-rating switch, and KBArticle is always
                // enabled. None, or any other value, falls through to true.
                switch (RatingTarget)
                {
                    case Target.KBArticle:
                        return _isKBArticleRatingEnabled;
                    case Target.Incident:
                        return _isIncidentRatingEnabled;
                    case Target.Order:
                    case Target.Booking:
                        return _isOrderRatingEnabled;
                    default:
                        return true;
                }
            }
        }

        #region Init controls (not use Page.Load event)

        protected override void OnInit(EventArgs e)
        {
            // This runs in Init, before view state is loaded. InitButtons therefore sees
            // RatingTarget only if it was set before this point; otherwise it reads None and the
            // rating row stays visible.
            this.InitControls();
            base.OnInit(e);
        }

        private void InitControls()
        {
            this.InitLocalizationStrings();
            this.InitAcceptanceDropDownList();
            this.InitButtons();
        }

        private void InitLocalizationStrings()
        {
            this.acceptanceCell.InnerText = GetPageString("Acceptance");
            this.satisfactionCell.InnerText = GetPageString("Satisfaction");
            this.commentCell.InnerText = GetPageString("Comment");
        }

        /// <summary>
        /// Initializes the acceptance drop down list with localized values.
        /// </summary>
        private void InitAcceptanceDropDownList()
        {
            // Clearing first means the list always holds exactly the two items below, even if
            // items were already present.
            acceptanceTypes.Items.Clear();
            // The values are the strings "1" for Accepted and "2" for Denied.
            acceptanceTypes.Items.AddRange(new ListItem[]
			    {
					new ListItem(GetPageString("Status.Accepted"), 1.ToString()),
					new ListItem(GetPageString("Status.Denied"), 2.ToString()),
			    });
        }

        private void InitButtons()
        {
            // cancel button
            PopupButton cancelButton = new PopupButton();
            cancelButton.TextResourceID = "Button.Cancel";
            cancelButton.Tag = "cancel";

            // send button
            PopupButton sendButton = new PopupButton();
            sendButton.TextResourceID = "Button.Submit";
            sendButton.OnClientClick = "OnRateSubmit";
            sendButton.Tag = "submit";

            // add buttons to popup dialog
            rateDialogPopup.Buttons.Add(cancelButton);
            rateDialogPopup.Buttons.Add(sendButton);

            if (!IsRatingEnabled)
            {
                // The row is hidden with CSS display:none rather than removed, so it is still
                // rendered and only hidden in the browser.
                this.ratingRow.Style[HtmlTextWriterStyle.Display] = "none";
            }
        }

        #endregion

        #region RegisterScript

        /// <summary>
        /// In the script, {0} is the popup ID used as the client variable name, and RateDialogPopup
        /// is set to the same object. AttributeLength is written as a bare number and
        /// IsRatingEnabled as lowercase true or false, so both are JavaScript literals.
        /// </summary>
        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // reg js include
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/RateDialog.js"));

            // init js object
            string scriptBlock = string.Format(
                    @"	{0} = new talnerex.RateDialog('{1}', '{2}');
						{0}.AcceptanceDropDownID = '{3}';
						{0}.CommentsControlID = '{4}';
						{0}.TextControlID = '{5}';
						{0}.AcceptanceTypeContainerID = '{6}';
                        {0}.AttributeLength = {7};
						{0}.IsRatingEnabled = {8};
						RateDialogPopup = {0};",
                    PopupID, rateDialogPopup.ClientID, rating.ClientID,
                    acceptanceTypes.ClientID, comments.ClientID,
                    textCell.ClientID, acceptanceTr.ClientID, AttributeLength, IsRatingEnabled.ToString().ToLowerInvariant());
            PageHelper.RegisterStartupJS(this.Page, "RateDialogStartupJS", scriptBlock);
        }

        /// <summary>
        /// Looks up the SPSRatingClassBase attribute collection on each read and returns the length
        /// of its Comments attribute, or 0 when the collection is null. For example, a Comments
        /// length of 2000 gives the script AttributeLength = 2000.
        /// </summary>
        private int AttributeLength
        {
            get
            {
                int length = 0;
                var attributes = SPSDataEngineSchemaReader.ClassAttributeCollection("SPSRatingClassBase");
                if (attributes != null)
                {
                    SPSReaderAttribute attribute = attributes["Comments"];
                    length = attribute.AttributeLength;
                }
                return length;
            }
        }

        #endregion
    }
}
