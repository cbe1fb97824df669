/*
 * Shows one knowledge-base article, chosen by the ArticleID query-string value, with its
 * attachments, related articles, related services and rating controls. The base data-bound control
 * loads rows using this class's columns and where expression and passes them to BindData. BindData
 * keeps the row only when exactly one matched, and every GetDataValue call reads from that kept
 * row, falling back to defaults when it is absent. OnLoad wires the attachment list and builds the
 * related-link lists. OnPreRender then either hides everything and asks the page to show a
 * not-found confirmation, or sets the buttons and renders the article's solution as transformed,
 * sanitized HTML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.ServiceManager.BizLogic.Services;
using Microsoft.JScript;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.ServiceManager.Client;
using talnerex.Portal.UI.UserControls;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class KBArticle : DataBoundUserControl
    {
        #region Controls

        protected HtmlTableCell SolutionCell;

        protected FrameDescription FrameDescription;

        protected UserControl kbArticleActions;

        protected HtmlTable mainTable;

        protected Image kbArticleImage;

        protected HtmlTableRow relatedTopicsPlaceHolder;

        protected HtmlTableCell relatedTopicsTr;

        protected HtmlTableCell relatedArticlesContainer;

        protected HtmlTableRow relatedServicesPlaceHolder;

        protected HtmlTableCell relatedServicesTr;

        protected HtmlTableCell relatedServicesContainer;

        protected HtmlTableRow attachmentsPlaceHolder;

        protected AttachmentsList attachmentsList;

        protected PortalButton ButtonBack;

        protected PortalButton RateButton;

        #endregion Controls

        #region Overrided properties

        protected override Guid ObjectClassId
        {
            get { return SPSDataEngineSchemaReader.ClassGetIDFromName("SVMKBArticleClassBase"); }
        }

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        #endregion

        #region Properties

        public Guid TabulatorId
        {
            get
            {
                Guid tabID = Guid.Empty;

                BasePage basePage = Page as BasePage;
                if (basePage != null)
                {
                    tabID = basePage.TabulatorId;
                }

                return tabID;
            }
        }

        /// <summary>
        /// True when BindData found no row or more than one.
        /// </summary>
        public bool ArticleIsNotFound
        {
            get
            {
                return _dataSourceRow == null;
            }
        }

        #endregion Properties

        #region Protected members

        protected Guid ArticleID
        {
            get
            {
                // A malformed or missing value gives Guid.Empty, which the queries below then use
                // as the article ID.
                return ConvertHelper.ParseGuid(Request["ArticleID"], Guid.Empty);
            }
        }

        protected string RatingString
        {
            get
            {
                // Example: an average of 4.5 from 12 ratings formats as 4.50 followed by (12 and
                // the Label.Votes text), since f uses the culture's default decimals, usually two;
                // without a row both values are zero.
                float ratingAvg = GetDataValue<float>("RatingAverage");
                int ratingCount = GetDataValue<int>("RatingCount");
                return string.Format("{0:f} ({1} {2})", ratingAvg, ratingCount, GetPageString("Label.Votes"));
            }
        }

        protected bool IsRatingEnabled
        {
            get
            {
                return _isRatingEnabled;
            }
        }

        protected string RateKBArticleJS
        {
            get
            {
                string rateStatement = string.Empty;

                Guid expressionObjectID = GetDataValue<Guid>("Expression-ObjectID");
                // Without a row or an object ID the statement stays empty, so the rate button gets
                // no client action.
                if (expressionObjectID != Guid.Empty)
                {
                    rateStatement = string.Format("RateKBArticle('{0}')", expressionObjectID);
                }

                return rateStatement;
            }
        }

        #endregion Protected members

        #region Overrided methods

        protected override string GetAdditionalColumns()
        {
            return SupportHelper.GetKBArticleAdditionalColumns();
        }

        protected override string GetWhereExpression()
        {
            string whereClause = SupportHelper.GetKBArticleBasicWhereExpression();

            // The article filter is appended to the basic knowledge-base filter; the value comes
            // from a parsed Guid, so the literal is always in Guid format.
            whereClause += string.Format(" AND [Expression-ObjectID] = '{0}'", ArticleID);

            return whereClause;
        }

        protected override void BindData(DataTable data)
        {
            // Zero or several rows leave _dataSourceRow null, which ArticleIsNotFound and
            // OnPreRender treat as no article.
            if (data != null && data.Rows.Count == 1)
            {
                _dataSourceRow = data.Rows[0];
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Runs after base.OnLoad and depends only on ArticleID from the request, not on the
            // bound row.
            InitControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Reads _dataSourceRow, so BindData must have run by this point.
            CheckArticle();

            // With no article every section and both buttons are hidden, leaving only the
            // not-found confirmation.
            if (_dataSourceRow == null)
            {
                attachmentsPlaceHolder.Visible = false;
                attachmentsList.Visible = false;

                relatedTopicsPlaceHolder.Visible = false;
                relatedServicesPlaceHolder.Visible = false;
                RateButton.Visible = false;
                BackButton.Visible = false;
            }
            else
            {

                InitButtons();

                // The attachments row shows only when the list, set up in InitControls, has items.
                attachmentsPlaceHolder.Visible = !attachmentsList.IsEmpty;

                // Read without HTML encoding because the value is HTML that is sanitized further
                // down.
                string solution = GetDataValue("Solution", false);
                if (!string.IsNullOrWhiteSpace(solution))
                {
                    // The transform gets two callbacks: GetKBArticleSubject to build article
                    // titles and ConvertIdToObjId to map a table's ID to its object ID. Blank
                    // solutions skip the transform.
                    solution = KbArticleService.TransformSolution(solution, RequestTransformSolutionFrom.Portal,
                        GetKBArticleSubject, ConvertIdToObjId);
                }

                // Sanitizing comes after the transform, so HTML the transform produces is cleaned
                // too; an empty result gives an empty frame.
                string sanitizedSolution = !string.IsNullOrEmpty(solution)
                                            ? HtmlSanitizer.SanitizeHtml(solution)
                                            : string.Empty;

                FrameDescription.Html = string.IsNullOrEmpty(sanitizedSolution)
                                            ? string.Empty
                                            : UIHelper.FixUrlTarget(sanitizedSolution);
            }
        }

        private string GetKBArticleSubject(Guid kbID, string subject)
        {
            // Loads only ArticleID and Subject for the article with this ID.
            var frag = new FragmentRequestBase("SVMKBArticleClassBase",
                ColumnSelectOption.DataTableColumns, "ArticleID, Subject") { Where = string.Format("ID = '{0}'", kbID) };
            frag.Load();

            // Returns ArticleID: subject, preferring the passed subject and falling back to the
            // stored one when it is blank; ArticleID KB12 with an empty subject and stored Subject
            // Printing gives KB12: Printing. No match returns an empty string.
            if (frag.DataSet.Tables[0].Rows.Count > 0)
            {
                DataRow row = frag.DataSet.Tables[0].Rows[0];
                // A DBNull ArticleID or Subject becomes an empty string.
                return System.Convert.ToString(row["ArticleID"]) + ": "
                        + (String.IsNullOrWhiteSpace(subject) ? System.Convert.ToString(row["Subject"]) : subject);
            }
            return String.Empty;
        }

        private Guid ConvertIdToObjId(string tblName, Guid id)
        {
            // Reads Expression-ObjectId from the row with this ID in the named table; returns
            // Guid.Empty when no row matches.
            var frag = new FragmentRequestBase(tblName, ColumnSelectOption.DataTableColumns, "[Expression-ObjectId]") { Where = string.Format("ID = '{0}'", id) };
            frag.Load();

            if (frag.DataSet.Tables[0].Rows.Count > 0)
                return (Guid)frag.DataSet.Tables[0].Rows[0]["Expression-ObjectId"];

            return Guid.Empty;
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // The ArticleID goes through JScript escape here and unescape in the browser, so
            // quotes or other special characters in it cannot end the string literal early.
            string jsSnippet = string.Format("var kbImageWindowTitle = unescape('{0}');",
                GlobalObject.escape(GetDataValue("ArticleID", false)));
            PageHelper.RegisterStartupJS(Page, "ServiceDetailsStartupJS", jsSnippet);
        }

        #endregion Overrided methods

        #region Implementation

        private void InitControls()
        {
            // The attachment list is pointed at the article ID from the request, not at the bound
            // row.
            attachmentsList.ObjectID = ArticleID;
            attachmentsList.ObjectTypeID = SVMConst.KBArticleTypeId;

            InitRelatedArticles();
            InitRelatedServices();
        }

        

        private void InitButtons()
        {
            // The rate button appears only when the row's AllowRate is 1; the back button is made
            // major only when the rate button is hidden, so whichever of them leads is the major
            // one.
            RateButton.Visible = GetDataValue<int>("AllowRate") == 1;
            RateButton.IsMajor = true;
            RateButton.OnClientClick = RateKBArticleJS;
            BackButton.IsMajor = !RateButton.Visible;
        }

        public override PortalButton BackButton
        {
            get
            {
                return ButtonBack;
            }
        }

        private void InitRelatedArticles()
        {
            // DisplayString joins ArticleID with ': ' plus Subject; ISNULL drops the whole ': '
            // part when Subject is null, so ArticleID KB7 without a subject shows as KB7. Related
            // articles must also pass the basic knowledge-base filter.
            var fragReq = new FragmentRequestBase("SVMKBArticleClassbase",
                ColumnSelectOption.DataTableColumns,
                "Subject, ISNULL(ArticleID,'') + ISNULL(': ' + Subject,'') As DisplayString, [Expression-ObjectID] As ObjID")
            {
                Where = string.Format("RelatedByArticles.[Expression-ObjectID] = '{0}' AND {1}", ArticleID,
                    SupportHelper.GetKBArticleBasicWhereExpression())
            };
            // Sorts related articles by Subject, ascending.
            fragReq.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "Subject", "ASC" }));
            fragReq.Load();

            DataTable articlesTable = fragReq.DataSet.Tables[0];
            // With no related articles the section row is hidden and the container is left
            // untouched.
            if (articlesTable.Rows.Count == 0)
            {
                relatedTopicsPlaceHolder.Visible = false;
                return;
            }

            StringBuilder sb = new StringBuilder();

            foreach (DataRow row in articlesTable.Rows)
            {
                Guid objID = DataHelper.GetRowValue<Guid>(row, "ObjID");
                string url = GetKBArticleDetailsURL(objID);

                // Link text is HTML-encoded; the URL from SupportHelper is written as given.
                sb.AppendFormat("<a href=\"{0}\">{1}</a><br/>", url, HtmlEncoder.HtmlEncode(System.Convert.ToString(row["DisplayString"])));
            }

            relatedArticlesContainer.InnerHtml = sb.ToString();
        }

        private void InitRelatedServices()
        {
            // Service names prefer SSPName and fall back to Name, and the list is sorted by that
            // chosen name; each link goes to the catalog's service details page for its
            // FragmentID.
            var fragReq = new FragmentRequestBase("SPSArticleClassBase",
                ColumnSelectOption.DataTableColumns,
                "ISNULL(SSPName, Name) AS ServiceName, ArticleID, ISNULL(ArticleID,'') + ISNULL(': ' + ISNULL(SSPName, Name),'') As DisplayString, ID As FragmentID")
            {
                Where = string.Format("RelatedServices.[Expression-ObjectID] = '{0}'", ArticleID)
            };
            fragReq.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "ServiceName", "ASC" }));
            fragReq.Load();

            DataTable articlesTable = fragReq.DataSet.Tables[0];
            if (articlesTable.Rows.Count == 0)
            {
                relatedServicesPlaceHolder.Visible = false;
                return;
            }

            StringBuilder sb = new StringBuilder();

            foreach (DataRow row in articlesTable.Rows)
            {
                Guid fragmentID = DataHelper.GetRowValue<Guid>(row, "FragmentID");
                string url = CatalogHelper.GetServiceDetailsUrl(Page, fragmentID, Constants.TabulatorId_Catalog, string.Empty);

                sb.AppendFormat("<a href=\"{0}\">{1}</a><br/>", url, HtmlEncoder.HtmlEncode(System.Convert.ToString(row["DisplayString"])));
            }

            relatedServicesContainer.InnerHtml = sb.ToString();
        }

        private string GetKBArticleDetailsURL(Guid kbArticleID)
        {
            List<string> parameters = new List<string>();

            return SupportHelper.GetKBArticleDetailsURL(Page, kbArticleID, TabulatorId,
                                                        string.Join("&", parameters.ToArray()));
        }

        protected string GetDataValue(string columnName, bool encode = true)
        {
            // Encodes by default so values can go straight into markup; pass false for values that
            // are escaped or sanitized later, as Solution and ArticleID are.
            return encode ? HtmlEncoder.HtmlEncode(GetDataValue<string>(columnName)) : GetDataValue<string>(columnName);
        }

        protected T GetDataValue<T>(string columnName)
        {
            // With no bound row this returns default(T): null for strings, 0 for numbers and
            // Guid.Empty for Guids.
            T value = default(T);

            if (_dataSourceRow != null)
            {
                value = DataHelper.GetRowValue<T>(_dataSourceRow, columnName);
            }

            return value;
        }

        protected DateTime GetDataLocalDate(string columnName)
        {
            // Returns DateTime.MinValue when there is no bound row.
            DateTime value = DateTime.MinValue;

            if (_dataSourceRow != null)
            {
                value = DataHelper.GetRowLocalDate(_dataSourceRow, columnName);
            }

            return value;
        }


        private void CheckArticle()
        {
            if (_dataSourceRow == null)
            {
                // Adds an onLoad handler to the master page's pageBody element so the browser
                // shows the not-found confirmation; nothing happens if that element is missing.
                HtmlGenericControl pageBody = Page.Master.FindControl("pageBody") as HtmlGenericControl;
                if (pageBody != null)
                {
                    pageBody.Attributes.Add("onLoad", "KBArticleNotFoundConfirmation.show();");
                }
            }
        }

        #endregion Implementation

        #region Fields

        /// <summary>
        /// Read once, when the control instance is created, from the service desk configuration.
        /// </summary>
        private readonly bool _isRatingEnabled = !GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableKBArticleRating;

        private DataRow _dataSourceRow = null;

        #endregion fields

    }
}
