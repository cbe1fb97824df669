/*
 * Renders one knowledge-base article row: a shortened solution text, a state line with the last
 * revision date and reviser, a details link and an optional star rating. Whether rating appears at
 * all depends on the DisableKBArticleRating switch, read once when the template instance is
 * created. InitControls fills or hides the rating label and stars, and InitTemplateButtons wires
 * the details and rate buttons.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.Common.DataContracts;

namespace talnerex.Portal.UI.GridTemplates
{
    public class KBArticleItemTemplate : BaseGridTemplate
    {
        public HtmlTable mainTable;
        protected Image kbArticleImage;
        public Rating rateControl;
        public HtmlGenericControl labelDiv;
        public HtmlTableCell buttonsContainer;
        public PortalButton RateButton;
        public PortalButton DetailsButton;
        /// <summary>
        /// Evaluated once per template instance by the field initializer; the rating display and
        /// the Rate button both use this value.
        /// </summary>
        readonly bool _isRatingEnabled = !GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableKBArticleRating;
        
        public override HtmlTable MainTableControl { get { return mainTable; } }
        public override Control ButtonsContainer { get { return buttonsContainer; } }
        protected string KBArticleString
        {
            get
            {
                return GetPageString("KBArticle");
            }
        }

        protected string KBArticleDetailsUrl
        {
            // Empty when the row has no article ID. Otherwise it carries ArticleID and the hosting
            // BasePage's TabulatorId, which falls back to Guid.Empty when the page is not a
            // BasePage.
            get
            {
                string detailsUrl = string.Empty;
                Guid articleID = GetValue<Guid>("Expression-ObjectID");
                if (articleID != Guid.Empty)
                {
                    detailsUrl = string.Format("{0}?ArticleID={1}&TabulatorId={2}",
                        ResolveUrl("~/Portal/Pages/Support/KBArticleDetails.aspx"),
                        articleID, Page is BasePage ? (Page as BasePage).TabulatorId : Guid.Empty);
                }

                return detailsUrl;
            }
        }

        string RateKBArticleJS
        {
            // Stays empty when the row has no article ID, which leaves the Rate button without a
            // client script.
            get
            {
                string rateJs = string.Empty;
                Guid articleID = GetValue<Guid>("Expression-ObjectID");
                if (articleID != Guid.Empty)
                {
                    rateJs = string.Format("RateKBArticle('{0}')", articleID);
                }

                return rateJs;
            }
        }

        protected string Content
        {
            // Passes SolutionText, a limit of 300 and an ellipsis marker to PageHelper.CutString.
            get
            {
                return PageHelper.CutString(GetValue("SolutionText"), 300, "...");
            }
        }

        protected string StateString
        {
            get
            {
                string lastReviewedOnLabel = GetPageString("LastReviewedOn");
                string byLabel = GetPageString("By");
                string strState = GetValue("StateString");
                DateTime lastRevised = GetLocalDateValue("LastRevisedOn");
                string revisedByString = GetValue("LastRevisedByString");

                // Produces "<state>, <LastReviewedOn label> <LastRevisedOn date> <By label>
                // <LastRevisedByString>".
                return string.Format("{0}, {1} {2} {3} {4}",strState,lastReviewedOnLabel, lastRevised, byLabel, revisedByString);
            }
        }

        protected override void InitControls()
        {
            // The rating setup runs after the base control initialization.
            base.InitControls();
            InitRateControl();
        }

        private void InitRateControl()
        {
            if (_isRatingEnabled)
            {
                // RatingAverage defaults to 0 when it cannot be parsed and is rounded to two
                // decimals for the label. The stars use Math.Round on that value, which rounds
                // decimal halves to even: 3.456 shows "3.46" and 3 stars, and 2.50 shows 2 stars.
                decimal ratingAverage = decimal.Round(ConvertHelper.ParseDecimal(DataRow["RatingAverage"], decimal.Zero), 2);
                labelDiv.InnerText = string.Format("{0} {1} ({2} {3})", GetPageString("Rating"), ratingAverage, GetValue<int>("RatingCount"), GetPageString("Rates"));
                rateControl.Value = (int)Math.Round(ratingAverage);
            }
            else
            {
                // With rating disabled, both the label and the stars are hidden.
                labelDiv.Visible = false;
                rateControl.Visible = false;
            }
        }

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            DetailsButton.NavigateUrl = KBArticleDetailsUrl;
            ItemTemplateButtonsColorPriority.Add(DetailsButton, 1);

            // The Rate button requires the global rating switch to be on and the row's AllowRate
            // flag to be 1.
            RateButton.Visible = _isRatingEnabled && GetValue<int>("AllowRate") == 1;
            RateButton.OnClientClick = RateKBArticleJS;
            // Details ranks ahead of Rate in the button colour priority.
            ItemTemplateButtonsColorPriority.Add(RateButton, 2);
        }
    }
}
